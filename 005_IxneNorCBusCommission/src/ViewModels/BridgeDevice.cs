namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The C-Bus network bridges a bridged network can be created through.
/// </summary>
public enum BridgeDevice
{
    _5500NB,
    _5100B,
    _SLC5500NB
}
