namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// B Dali Control Gear - Device Types Mapping DCG Device Type - Where LAMP = Lamp Unit (DT0), EMERGENCY = Emergency (DT1), LED = LED Module (DT6) and COLOUR_CONTROL = Colour Control (DT8) - 01 Lamp Unit (DT0) - 10 Emergency (DT1) - 11 LED Module (DT6) - 12 Colour Control (DT8) - _xx_xxxx = Emergency Sub Type - 10_0 000x Standard Emergency - 10_0 001x Emergency Type A - 10_0 010x Emergency Type B - 10_0 011x Emergency Type C - 10_0 100x Emergency Type D - 10_1 00xx No Ordinary (100) Linear (101) Logarithmic (110) Chandelier (Residential).
    /// </summary>
    public enum DaliDeviceType
    {
        /// <summary>
        /// The implicit values 0 to 3 follow the listed order, not the numbering given in the
        /// summary.
        /// </summary>
        LAMP,
        EMERGENCY,
        LED,
        COLOUR_CONTROL,
        DALI_DEVICE_TYPE_RELAY,
        DALI_DEVICE_TYPE_ACTUATOR
    }

    /// <summary>
    /// GENERIC is 0 and is the default sub-type; A to D follow as 1 to 4.
    /// </summary>
    public enum DaliEmergencySubType
    {
        GENERIC,
        A,
        B,
        C,
        D,
        Blended,
        EmergencyOnly,
        LogicOnly,
        Maintained
    }
}
