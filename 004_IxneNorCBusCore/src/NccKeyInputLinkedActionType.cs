namespace IxneNor.CBus.Core
{
    public enum NccKeyInputLinkedActionType
    {
        /// <summary>
        /// The explicit values 0x00 to 0x07 are contiguous; TurnOn is the default.
        /// </summary>
        TurnOn = 0x00,
        TurnOff = 0x01,
        Preset = 0x02,
        TurnOnAndStartTimer = 0x03,
        TurnOffAndStartTimer = 0x04,
        StartTimer = 0x05,
        TriggerEvent = 0x06,
        EnableEvent = 0x07
    }
}
