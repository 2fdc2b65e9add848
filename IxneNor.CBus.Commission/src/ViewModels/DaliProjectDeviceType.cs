namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The shape of a DALI project row: a device with one or several channels, a device whose child
/// rows are channels, or a group of devices.
/// </summary>
public enum DaliProjectDeviceType
{
    SingleChannel,
    MultiChannel,
    SingleDeviceWithChannel,
    MultiDevice
}
