/*
 * Defines the key input widget micro-function codes as one enum with explicit hex values, so each
 * name is tied to a fixed number rather than to its position in the list.
 */
namespace IxneNor.CBus.Core
{
    public enum NccKeyInputWidgetMicroFunctionType
    {
        /// <summary>
        /// The values run from 0x00 to 0x0F with no gaps; Idle is 0 and is the default.
        /// </summary>
        Idle = 0x00,
        Store1 = 0x01,
        Dncycle = 0x02,
        MemTog2 = 0x03,
        DnKey = 0x04,
        UpKey = 0x05,
        Recall2 = 0x06,
        Retrig = 0x07,
        Start = 0x08,
        RampOff = 0x09,
        RampRecall1 = 0x0A,
        Toggle = 0x0B,
        Recall1 = 0x0C,
        OnKey = 0x0D,
        EndRamp = 0x0E,
        OffKey = 0x0F,
        /// <summary>
        /// Disabled at 0x10 comes straight after OffKey, and the KEY_FUNC_ members then take 0x11
        /// to 0x1A in order.
        /// </summary>
        Disabled = 0x10,
        KEY_FUNC_ON = 0x11,
        KEY_FUNC_FORCED_ON = 0x12,
        KEY_FUNC_PANIC_ON = 0x13,
        KEY_FUNC_PRESET_LEVEL = 0x14,
        KEY_FUNC_RAMPING_ON = 0x15,
        KEY_FUNC_SET_TIMER = 0x16,
        KEY_FUNC_STEP_ON = 0x17,
        KEY_FUNC_TIMER_ON = 0x18,
        KEY_FUNC_USER_LEVEL_OFF_ON_RAMP = 0x19,
        KEY_FUNC_USER_LEVEL_ON = 0x1A,
        /// <summary>
        /// The Microfunction_ members continue from 0x1B to 0x29 with no gaps, and 0x29 is the
        /// highest value, so a number above it matches no member.
        /// </summary>
        Microfunction_Enable_Disable_Output = 0x1B,
        Microfunction_Off = 0x1C,
        Microfunction_On = 0x1D,
        Microfunction_Ramp_Down_Restore = 0x1E,
        Microfunction_Ramp_Down_Stop = 0x1F,
        Microfunction_Ramp_Up_Restore = 0x20,
        Microfunction_Ramp_Up_Stop = 0x21,
        Microfunction_Restore = 0x22,
        Microfunction_Select_Preset_1 = 0x23,
        Microfunction_Select_Preset_2 = 0x24,
        Microfunction_Select_Preset_3 = 0x25,
        Microfunction_Select_Preset_4 = 0x26,
        Microfunction_Toggle_On_Off = 0x27,
        Microfunction_Toggle_Preset_1_2 = 0x28,
        Microfunction_Toggle_Preset_3_4 = 0x29
    }
}
