/*
 * Connection states for two interface kinds; NA is zero, so it is the default for both.
 */
namespace IxneNor.CBus.Core
{
    public enum NetworkInterfaceState
    {
        // General states
        NA,

        // CNI states
        CLOSED,
        OPEN,
        OPENING,
        CLOSING,

        // BNI states
        Accessible,
        NotAccessible,
        Error,
        Available,
        Failed,
        Unconfigured
    }
}
