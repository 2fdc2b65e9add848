namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Row order of the advanced dimmer channel properties. Warn-before-off time and level share a
    /// slot.
    /// </summary>
    public enum ChannelPropertyDisplayOrder
    {
        PropertyEditorWarnBeforeOffTime = 1,
        PropertyEditorLampProfile,
        PropertyEditorDimmingCurve,
        PropertyEditorPowerRecovery,
        PropertyEditorPowerOnDelay,
        PropertyEditorDimmerChannelLogic,
    }

    /// <summary>
    /// Row order of the dimmer status rows, after the output device status rows (3 to 9).
    /// </summary>
    public enum NccDimmerDevicePropertyDisplayOrder
    {
        PropertyEditorHardwareVersion = 10,
        PropertyEditorFirmwareVersion,
    }

    /// <summary>
    /// Row order in the dimmer global section: the slot left free by NccGlobalSection (1 to 4, 6 to 8).
    /// </summary>
    public enum NccGlobalSectionDisplayOrder
    {
        PropertyEditorlDisableDimmerModeChange = 5,
    }
}
