/*
 * Action codes a key input link can perform, numbered explicitly from 0x00 to 0x0F.
 */
namespace IxneNor.CBus.Core
{
    public enum NccKeyInputLinkedActionType
    {
        TurnOn = 0x00,
        TurnOff = 0x01,
        Preset = 0x02,
        TurnOnAndStartTimer = 0x03,
        TurnOffAndStartTimer = 0x04,
        StartTimer = 0x05,
        TriggerEvent = 0x06,
        EnableEvent = 0x07,
        /// <summary>
        /// From here the values are written as single hex digits but continue the same run, 8 to
        /// 15.
        /// </summary>
        DimmerOff = 0x8,
        DimmerSetLevel = 0x9,
        DimmerToggle = 0xA,
        TimerOff = 0xB,
        TimerSetLevel = 0xC,
        TimerStart = 0xD,
        TriggerAction = 0xE,
        TriggerToggle = 0xF
    }
}
