/*
 * Removes an interlock set that is passed in as an untyped object item.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IChannelInterlockRemoveSupport
    {
        void RemoveInterlockSet(object item);
    }
}
