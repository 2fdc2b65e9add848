namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Firmware operating modes. Unknown is 0, so it is the default value.
    /// </summary>
    public enum FirmwareOperatingMode
    {
        Unknown,
        Normal,
        BootLoader,
        FlashLoader,
        Updater,
    }
}
