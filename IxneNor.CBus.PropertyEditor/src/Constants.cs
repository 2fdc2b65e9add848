namespace IxneNor.CBus.PropertyEditor
{
    /// <summary>
    /// Literal values the property models share when splitting and reading attribute text.
    /// </summary>
    public static class Constants
    {
        public const char CHAR_SPACE = ' ';
        public const int INT_0 = 0;
        public const int INT_1 = 1;
        public const int INT_2 = 2;
        public const int INT_3 = 3;
    }

    /// <summary>
    /// Names of project (PP) attributes read and written by the property models.
    /// </summary>
    public static class KnownPP
    {
        public const string RelayInterlockSwitchingDelay = "RelayInterlockSwitchingDelay";
        public const string UnitOverTemperatureClearThreshold = "UnitOverTemperatureClearThreshold";
        public const string UnitOverTemperatureSetThreshold = "UnitOverTemperatureSetThreshold";
    }

    /// <summary>
    /// Address values that mean "not used": 0xFF for an application slot or a group.
    /// </summary>
    public enum Addresses
    {
        UnusedApplication = 0xFF,
        UnusedGroup = 0xFF
    }
}
