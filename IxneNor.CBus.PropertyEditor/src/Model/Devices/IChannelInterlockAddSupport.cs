/*
 * Adds an interlock set from an untyped item; an implementation must cast it before using any of
 * its members.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IChannelInterlockAddSupport
    {
        void AddInterlockSet(object item);
    }
}
