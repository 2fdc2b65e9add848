namespace IxneNor.CBus.Models
{
    using System;

    public class FirmwareImage
    {

        public string Firmware { get; set; } = string.Empty;

        public string FirmwareSignature { get; set; } = string.Empty;

        public Version FirmwareVersion { get; set; } = new Version(0, 0, 0, 0);

        public string Updater { get; set; } = string.Empty;

        public string UpdaterSignature { get; set; } = string.Empty;

        public Version UpdaterVersion { get; set; } = new Version(0, 0, 0, 0);

        public Version UpdaterNccVersion { get; set; } = new Version(0, 0, 0, 0);

        public string Certificate { get; set; } = string.Empty;

        public FirmwareImage() { }

        public FirmwareImage(string firmware) {
            this.Firmware = firmware;
        }

        public FirmwareImage(string firmware, string signature) : this(firmware) {
            this.FirmwareSignature = signature;
        }

        /// <summary>
        /// Parses with Version's string constructor, which throws on null or malformed text.
        /// "1.7.0" gives revision -1, so it compares lower than new Version(1, 7, 0, 0).
        /// </summary>
        public FirmwareImage(string firmware, string signature, string firmwareversion) : this(firmware, signature) {
            this.FirmwareVersion = new Version(firmwareversion);
        }

        public FirmwareImage(string firmware, string signature, Version firmwareversion) : this(firmware, signature) {
            this.FirmwareVersion = firmwareversion;
        }
        public FirmwareImage(string firmware, string signature, Version firmwareversion, string certificate) : this(firmware, signature, firmwareversion) {
            this.Certificate = certificate;
        }

    }
}
