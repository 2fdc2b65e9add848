/*
 * Holds the strings, flags and per-variant image settings an eDLT firmware upgrade needs. Setting
 * HardwareVersion chooses the Variant, and FirmwareImage then returns the image set for that
 * variant, so HardwareVersion should be set before FirmwareImage is read.
 */
namespace IxneNor.CBus.Models {
	using IxneNor.CBus.Core.Exceptions;

	public class EdltUpgradeArgs: IFirmwareUpgradeArgs {

		#region Private Fields

		private string hardwareversion = string.Empty;

		#endregion

		#region Public Properties

		public string DfuProgApplication { get; set; } = string.Empty;

		public string FirmwareAddress { get; set; } = string.Empty;

		public string FirmwareArchive { get; set; } = string.Empty;

		public string FirmwareImage { 
			get { 
				// Unknown, which is also the default before HardwareVersion is set, throws
				// FirmwareUpgradeException rather than returning an empty image.
				return this.Variant switch
				{
					EdltVariant.StellarisPCI => this.StellarisPCIFirmwareImage,
					EdltVariant.TivaPCI => this.TivaPCIFirmwareImage,
					EdltVariant.TivaNCC => this.TivaNCCFirmwareImage,
					_ => throw new FirmwareUpgradeException($"Unknown hardware variant {this.Variant}"),
				};
			}
		}

		public string FirmwareVersion { get; set; } = string.Empty;

        public bool ForceFontDataUpgrade { get; set; } = false;

		public bool SkipFontDataUpgrade { get; set; } = false;

		public string FontData { get; set; } = string.Empty;

		public string HardwareVersion {
			get=> hardwareversion;
			set {
				// do not impose a default value for the HW version, v1 firmware doesnt provide it
				hardwareversion = value;
				// Blank input maps to StellarisPCI, not Unknown. Other values must match exactly,
				// except "2 (Tiva)", which ignores case: "2 (TIVA)" gives TivaPCI, but "2.0 (tiva
				// + pci)" gives Unknown.
				if (string.IsNullOrWhiteSpace(value)) {
					this.Variant = EdltVariant.StellarisPCI;
				}
				else if ( value == "1 (Stellaris)" || value == "1.0 (Stellaris + PCI)") {
					this.Variant = EdltVariant.StellarisPCI;
				}
				else if (string.Compare(value, "2 (Tiva)", System.StringComparison.OrdinalIgnoreCase) == 0 || value == "2.0 (Tiva + PCI)") {
					this.Variant = EdltVariant.TivaPCI;
				}
				else if (value=="3.0 (Tiva + NCC)") {
					this.Variant = EdltVariant.TivaNCC;
				}
				else {
					this.Variant = EdltVariant.Unknown;
				}
			}
		}

        /// <summary>
        /// Has no default, so it stays null until assigned.
        /// </summary>
        public System.Func<byte[], string> PFunc { get; set; }

		public string SerialPortId { get; set; } = string.Empty;

		public string StellarisPCIFirmwareImage { get; set; } = string.Empty;

		public string TivaPCIFirmwareImage { get; set; } = string.Empty;

		public string TivaNCCFirmwareImage { get; set; } = string.Empty;

		public string UpgradeFirmwareVersion { get; set; } = string.Empty;

		/// <summary>
		/// Writable directly, so assigning it after HardwareVersion replaces the choice the setter
		/// made.
		/// </summary>
		public EdltVariant Variant { get; set; } = EdltVariant.Unknown;

		#endregion
	}
}
