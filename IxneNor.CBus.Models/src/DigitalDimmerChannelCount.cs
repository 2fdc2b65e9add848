namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Dimmer channel count. Unknown is 0, so it is the default value.
    /// </summary>
    public enum DigitalDimmerChannelCount
    {
        Unknown,
        FourChannel,
        EightChannel
    }
}
