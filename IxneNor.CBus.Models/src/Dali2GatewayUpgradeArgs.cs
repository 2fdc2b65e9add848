/*
 * Carries an upgrade's settings as seven string properties, each starting as an empty string
 * rather than null, so callers can read any of them before it is set.
 */
namespace IxneNor.CBus.Models
{
    public class Dali2GatewayUpgradeArgs
        : IFirmwareUpgradeArgs
    {
        public string BlHostApplication { get; set; } = string.Empty;
        public string FirmwareImage { get; set; } = string.Empty;
        public string FirmwareVersion { get; set; } = string.Empty;
        public string FlashLoaderImage { get; set; } = string.Empty;
        public string SdpHostApplication { get; set; } = string.Empty;
        public string SerialPortId { get; set; } = string.Empty;
        public string UpgradeFirmwareVersion { get; set; } = string.Empty;
    }
}
