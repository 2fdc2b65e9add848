namespace IxneNor.CBus.PropertyEditor
{
    /// <summary>
    /// A scene trigger map slot without an action: the off level 256, outside the 0-255 levels.
    /// </summary>
    public static class SceneTriggerMapEntry
    {
        public const int NONE = 256;
    }

    /// <summary>
    /// Two-state attribute values stored as 0 and 1.
    /// </summary>
    public enum OnOffEnum
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// Power state as stored in the power recovery attribute.
    /// </summary>
    public enum SelectedPowerState
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// A channel in no interlock set has mask and priority 0.
    /// </summary>
    public enum NccInterlockChannelPriorityValues
    {
        NoInterlockPriority = 0
    }

    /// <summary>
    /// C-Bus application addresses the property models pick by name.
    /// </summary>
    public enum KnownApplication
    {
        TRIGGER = 202
    }

    /// <summary>
    /// Names of unit database attributes written by the property models.
    /// </summary>
    public static class DeviceDbAttribue
    {
        public const string SwitchablePowerSupplyEnabled = "SwitchablePowerSupplyEnabled";
    }
}
