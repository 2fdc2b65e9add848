/*
 * Three bridge device kinds; the leading underscores make the two names that begin with digits
 * valid identifiers.
 */
namespace IxneNor.CBus.Commission.ViewModels;

public enum BridgeDevice
{
    _5500NB,
    _5100B,
    _SLC5500NB
}
