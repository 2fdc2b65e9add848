/*
 * Gives a parent device a single call to raise an interlock-set section change.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IChannelInterlockSetParentDevice
    {
        void RaiseInterlockSetSectionChange();
    }
}
