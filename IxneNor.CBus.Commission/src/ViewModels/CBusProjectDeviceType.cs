/*
 * Four device and channel layouts for a project device; MultiDevice is 0 and therefore the default
 * value.
 */
namespace IxneNor.CBus.Commission.ViewModels;

public enum CBusProjectDeviceType
{
    MultiDevice,
    SingleDeviceWithChannel,
    SingleChannel,
    MultiChannel,
}
