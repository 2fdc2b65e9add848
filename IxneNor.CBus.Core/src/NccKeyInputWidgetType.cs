/*
 * Lists key input widget types as an enum with explicit hex values, with Unused set apart at 0xFF.
 */
namespace IxneNor.CBus.Core
{
    public enum NccKeyInputWidgetType
    {
        /// <summary>
        /// Unused is 0xFF and zero is Lighting, so a default value reads as Lighting.
        /// </summary>
        Unused = 0xFF,
        /// <summary>
        /// Lighting through NotSupported run from 0x00 to 0x17 without a gap.
        /// </summary>
        Lighting = 0x00,
        Timer = 0x01,
        ShutterRelay = 0x02,
        Enable = 0x03,
        FanCycle = 0x04,
        Scene = 0x05,
        Sequence = 0x06,
        Audio = 0x07,
        Linked = 0x08,
        MultiToggle = 0x09,
        App = 0xA,
        HVAC = 0xB,
        RGB = 0xC,
        Shutter = 0xD,
        Ramping = 0xE,
        MultipleFunctions = 0xF,
        Complementary = 0x10,
        AnalogButton = 0x11,
        PresetLevel = 0x12,
        KeysOnly = 0x13,
        Empty = 0x14,
        Unknown = 0x15,
        NccLocalNamedVar = 0x16,
        NotSupported = 0x17,
        /// <summary>
        /// No member has 0x18, so Dimmer at 0x19 leaves a gap after NotSupported.
        /// </summary>
        Dimmer = 0x19,
        OnOff = 0x1A,
        Colour = 0x1B
    }
}
