namespace IxneNor.CBus.Core
{
    public enum NccKeyInputWidgetType
    {
        /// <summary>
        /// Unused is 0xFF and zero is Lighting, so a default value reads as Lighting.
        /// </summary>
        Unused = 0xFF,
        Lighting = 0x00,
        Timer = 0x01,
        ShutterRelay = 0x02,
        Enable = 0x03,
        FanCycle = 0x04,
        Scene = 0x05,
        Sequence = 0x06,
        Audio = 0x07,
        Linked = 0x08,
        MultiToggle = 0x09
    }
}
