/*
 * Holds settings for a dimmer firmware upgrade. Text settings default to empty strings, and
 * firmware images are kept per channel count in a dictionary created in the constructor and
 * exposed without a setter.
 */
namespace IxneNor.CBus.Models
{
    public class DigitalDimmerUpgradeArgs : IFirmwareUpgradeArgs
    {
        private readonly System.Collections.Generic.IDictionary<DigitalDimmerChannelCount, FirmwareImage> firmwareimages;

        public string BlHostApplication { get; set; } = string.Empty;

        public string FirmwarePackage { get; set; } = string.Empty;

        public string FirmwarePackageVersion { get; set; } = string.Empty;

        public string FirmwareVersion { get; set; } = string.Empty;

        public string SerialPortId { get; set; } = string.Empty;

        public string UpgradeVersion { get; set; } = string.Empty;

        public DigitalDimmerUpgradeArgs()
        {
            firmwareimages = new System.Collections.Generic.Dictionary<DigitalDimmerChannelCount, FirmwareImage>();

        }

        public DigitalDimmerChannelCount ChannelCount { get; set; }

        /// <summary>
        /// Returns the same dictionary instance each time, so callers add images to it directly.
        /// </summary>
        public System.Collections.Generic.IDictionary<DigitalDimmerChannelCount, FirmwareImage> FirmwareImages => firmwareimages;

        public System.Func<byte[], string> PFunc { get; set; }
    }
}
