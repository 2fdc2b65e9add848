/*
 * Kinds of step in a key input sequence; Delay is zero, which makes it the default kind.
 */
namespace IxneNor.CBus.Core
{
    public enum NccKeyInputSequenceItemType
    {
        Delay,
        Lighting,
        Trigger,
        Enable,
        Security,
        Audio,
        LightingLabel,
        SceneTriggerLabel,
        MediaTransport,
        ShortInformationMessage,
        ClimateControl
    }
}
