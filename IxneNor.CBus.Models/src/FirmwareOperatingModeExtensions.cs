/*
 * Turns a firmware operating mode into display text; any value outside the four named modes shows
 * as "Unknown".
 */
namespace IxneNor.CBus.Models
{

    public static class FirmwareOperatingModeExtensions
    {

        public static string ToDisplayString(this FirmwareOperatingMode firmwareOperatingMode)
        {
            return firmwareOperatingMode switch
            {
                FirmwareOperatingMode.Normal => "Normal",
                FirmwareOperatingMode.BootLoader => "Boot Loader",
                FirmwareOperatingMode.FlashLoader => "Flash Loader",
                FirmwareOperatingMode.Updater => "Updater",
                _ => "Unknown",
            };
        }

        public static string ToUpperDisplayString(this FirmwareOperatingMode firmwareOperatingMode)
        {
            // Upper-cases with the current culture, so "Boot Loader" becomes "BOOT LOADER".
            return firmwareOperatingMode.ToDisplayString().ToUpper();
        }

    }

}
