/*
 * Exposes the BaseDevice behind a property, together with its network and application addresses,
 * all read-only.
 */
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Interfaces
{
    public interface IDeviceProperty
    {
        BaseDevice Unit { get; }

        int NetworkAddress { get; }

        int ApplicationAddress { get; }
    }
}
