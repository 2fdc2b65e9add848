namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// DALI catalogue channel types
    /// </summary>
    public enum DaliCatalogChannelType
    {
        /// <summary>
        /// The values are implicit by position; P201_DT0 is 0 and is the default.
        /// </summary>
        P201_DT0,
        P202_DT1, // Generic DT 1
        P202_DT1_A, // Relay switch	
        P202_DT1_B, //Relays with RF Filter
        P202_DT1_C, //Partial Brightness
        P202_DT1_D, //Partial Brightness with RF filter
        P207_DT6, //Extended DT 6
        P209_DT8, // TC Ramper (Protocol Converter)
        DALI_LINE_DIMMING_CHANNEL,
        DALI_LINE_RELAY_CHANNEL,
        DALI_LINE_ACTUATOR_CHANNEL,
        DALI_EMERGENCY_AUTO_CHANNEL,
        DALI_EMERGENCY_MANT_CHANNEL,
        DALI_EMERGENCY_MIN_1_CHANNEL
    }
}
