namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// How a new network is reached: serial port, Ethernet or through a C-Bus bridge.
/// </summary>
public enum InterfaceType
{
    Serial,
    Ethernet,
    CBus
}
