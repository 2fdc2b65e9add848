/*
 * Relay channel count. Unknown is 0, so it is the default value.
 */
namespace IxneNor.CBus.Models
{
    public enum RelayChannelCount
    {
        Unknown,
        FourChannel,
        EightChannel,
        SixteenChannel
    }
}
