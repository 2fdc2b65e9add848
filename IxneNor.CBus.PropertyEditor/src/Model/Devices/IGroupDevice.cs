/*
 * Receives DynamicData change sets of Group models keyed by int.
 */
using DynamicData;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IGroupDevice
    {
        void GroupUpdated(IChangeSet<Group, int> change);
    }
}
