/*
 * Carries the outcome of a firmware upgrade: a result code and text, an optional exit code, and
 * the device's firmware and NCC version strings.
 */
namespace IxneNor.CBus.Models {
	using CBus.Language;
    using System;
	using System.Xml.Serialization;

	[Serializable]
	public class FirmwareUpgradeResult {
		/// <summary>
		/// Public parameterless constructor, which XmlSerializer requires; it sets Result to None
		/// explicitly and clears the exit code and text.
		/// </summary>
		public FirmwareUpgradeResult() {
			ExitCode = null;
			this.Result = UpgradeResult.None;
			this.ResultText = string.Empty;
		}

		/// <summary>
		/// Leaves ExitCode null and ResultText empty from their declarations; the longer overloads
		/// chain here and add one or two fields each.
		/// </summary>
		public FirmwareUpgradeResult(UpgradeResult result) {
			this.Result = result;
		}

		public FirmwareUpgradeResult(UpgradeResult result, string resulttext) : this(result) {
			this.ResultText = resulttext;
		}

        public FirmwareUpgradeResult(UpgradeResult result, string resulttext, int? exitcode) : this(result, resulttext) {
			this.ExitCode = exitcode;
		}

		/// <summary>
		/// Only this overload sets the device version strings, which otherwise stay null rather
		/// than empty.
		/// </summary>
		public FirmwareUpgradeResult(UpgradeResult result, string resulttext, int? exitcode, string firmwareVersion, string nccVersion) : this(result, resulttext, exitcode) {
			this.DeviceFirmwareVersion = firmwareVersion;
			this.DeviceNccVersion = nccVersion;
		}


		/// <summary> Firmware upgrade exit code.</summary>
		public int? ExitCode { get; set; }

		/// <summary> UpgradeResult result code.</summary>
		public UpgradeResult Result { get; set; }

		/// <summary> UpgradeResult result text.</summary>
		public string ResultText { get; set; } = string.Empty;

		/// <summary> Device Firmware Version Text.</summary>
		public string DeviceFirmwareVersion { get; set; } = null;

		/// <summary> Device NCC Version Text.</summary>
		public string DeviceNccVersion { get; set; } = null;
	}
}
