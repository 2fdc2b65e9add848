/*
 * Talks to eDLT devices over a serial port. It writes short text commands, each ending in a
 * carriage return, and parses the reply lines into the rawidentifyvalues, rawnccidentifyvalues and
 * rawnccupdatevalues dictionaries. Each send method writes one command, and the matching Process
 * method fills that command's dictionary. The matching HaveFull method then tells whether the
 * dictionary already holds every key a complete reply needs. The identify reply comes in several
 * firmware layouts, so its check first picks a layout from the hardware version or from other
 * telling keys. Commands these devices lack throw NotSupportedException from both their send and
 * process overrides.
 */
namespace IxneNor.CBus.Models {
	using System;
	using System.Collections.Generic;
	using System.IO.Ports;

	public class EdltFirmwareSerialInterface : BaseFirmwareSerialInterface {
		#region Public Constants

		/// <summary>
		/// Each command carries its own trailing carriage return, because the send methods write
		/// these strings as they stand with no terminator added.
		/// </summary>
		public const string IdentificationCommand = "id\r";

		public const string NccVersionCommand = "nv\r";

		public const string NccUpdateCommand = "nu\r";

		public const string RestartCommand = "rs\r";

		/// <summary>
		/// Keys ending in 1, 2 and 3 name the fields of the three identify reply layouts. Many
		/// share the same text (all three Manufacturer keys are equal, for example), so one parsed
		/// entry satisfies every layout check that names it.
		/// </summary>
		public const string ManufacturerKey1 = "Manufacturer";

		public const string ModelKey1 = "Model";

		public const string SerialNumberKey1 = "Serial Number";

		public const string FirmwareVersionKey1 = "Version";

		public const string AuthorsKey1 = "Authors";

		public const string CpuSpeedKey1 = "Cpu_Speed";

		public const string UnitAddressKey1 = "Unit Address";

		public const string ManufacturerKey2 = "Manufacturer";

		public const string ModelKey2 = "Product";

		public const string SerialNumberKey2 = "Serial Number";

		public const string HardwareVersionKey2 = "HW Version";

		public const string FirmwareVersionKey2 = "FW Version";

		public const string AuthorsKey2 = "Authors";

		public const string CpuSpeedKey2 = "Cpu_Speed";

		public const string UnitAddressKey2 = "Unit Address";

		public const string ManufacturerKey3 = "Manufacturer";

		public const string ModelKey3 = "Product";

		public const string SerialNumberKey3 = "Serial Number";

		public const string HardwareVersionKey3 = "HW Version";

		public const string FirmwareVersionKey3 = "FW Version";

		public const string CpuSpeedKey3 = "CPU Speed";

		public const string UnitAddressKey3 = "Unit Address";

		public const string NccVersionKey3 = "NCC Version";

		/// <summary>
		/// Keys and status lines for the NCC version and NCC update replies. The update ones are
		/// whole reply lines stored as keys, not prefixes of a key/value line.
		/// </summary>
		public const string NccVersionKey = "NCC Version";

		public const string NccCurrentVersion = "NCC current version";

		public const string NccEmbeddedVersion = "NCC embedded version";

		public const string NccUpdateUpdating = "Updating NCC Firmware..";

		public const string NccUpdateStarted = "Update Started";

		public const string NccUpdateComplete = "Update Complete";

		/// <summary>
		/// Version lists kept as plain strings rather than Version objects.
		/// </summary>
		public static readonly string[] FontData1Versions = {
			"1.0.0",
			"1.1.0",
			"1.2.0",
			"1.3.0",
			"1.4.0",
			"1.5.0",
			"1.6.0",
			"1.7.0",
		};

		/// <summary>
		/// Unlike the font data list, this one has no 1.6.0 entry; the Tiva NCC list starts at
		/// 1.6.0.
		/// </summary>
		public static readonly string[] StellarisPciSupportedPackageVersions = { 
			"1.0.0",
			"1.1.0",
			"1.2.0",
			"1.3.0",
			"1.4.0",
			"1.5.0",
			"1.7.0"
		};		 
		public static readonly string[] TivaPciSupportedPackageVersions = { 
			"1.5.0",
			"1.7.0"
		};
		public static readonly string[] TivaNccSupportedPackageVersions = { 
			"1.6.0",
			"1.7.0"
		};

		#endregion

		#region Public methods

		/// <summary>
		/// Builds the port from the inherited line settings and returns it unopened, as a new
		/// SerialPort starts closed. Callers must open it first, because every send method rejects
		/// a closed port.
		/// </summary>
		protected override SerialPort CreateSerialPort(string portid)
		{
			return new SerialPort(portid, BaudRate, Parity, DataBits, StopBits) { Handshake = Handshake };
		}

		protected override bool HaveFullIdResponse(IDictionary<string, string> values) {
			// no values are returned
			if (!base.HaveFullIdResponse(values)) {
				return false;
			}

			// There are two variants of eDLT firmware:
			// Variant1: Manufacturer, Model, Serial Number, Version, Authors, Cpu_Speed, Unit Address
			// Variant2: Manufacturer, Product, Serial Number, FW Version, HW Version, Cpu_Speed, Unit Address, (Field3 (future use))

			// Devices can be either one a number of hardware boards:
			// Variant1:
			//  1 (Stellaris) - Stellaris
			//  2 (Tiva) - Tiva
			// Variant2:
			//  1.00 (Stellaris + PCI)
			//  2.00 (Tiva + PCI)
			//  3.00 (Tiva + NCC)

			// for the moment all I can go on is the presence of the NCC Version response to detect the thirds variant

			string HWVersion = string.Empty;
			// If the HW Version key is missing, HWVersion stays empty and the check goes to the
			// compatibility branch below.
			if (values.ContainsKey(HardwareVersionKey3)) {
				HWVersion = values[HardwareVersionKey3];
			}
			else if (values.ContainsKey(HardwareVersionKey2)) {
				HWVersion = values[HardwareVersionKey2];
			}
			// A non-empty hardware version that has no known board marker returns false, so the
			// reply counts as incomplete.
			if (!string.IsNullOrWhiteSpace(HWVersion)) {
				// Markers are matched as substrings ignoring case, so a value like "2.00 (TIVA +
				// PCI)" selects the variant 2 check.
				if (HWVersion.IndexOf("(Tiva)", StringComparison.OrdinalIgnoreCase) > -1 || HWVersion.IndexOf("(Tiva + PCI)", StringComparison.OrdinalIgnoreCase) > -1 || HWVersion.IndexOf("(Stellaris + PCI)", StringComparison.OrdinalIgnoreCase) > -1) {
					return HaveFullVariant2IdResponse(values);
				}
				if (HWVersion.IndexOf("(Tiva + NCC)", StringComparison.OrdinalIgnoreCase) > -1) {
					return HaveFullVariant3IdResponse(values);
				}
			}
			else {
				// Compatibility has an empty HW Version and output an NCC Version
				if (values.ContainsKey(NccVersionKey3)) {
					// The variant 3 check still requires the HW Version key. So this passes only
					// when the reply sent that key with a blank value, such as the line "HW
					// Version=", which the parser stores as an empty string.
					return HaveFullVariant3IdResponse(values);
				}

				// Compatibility with older versions which had the model key 
				if (values.ContainsKey(ModelKey1)) {
					// Variant 1 replies send no HW Version key, so they reach here with HWVersion
					// empty.
					return HaveFullVariant1IdResponse(values);
				}
			}

			// Reached when no layout could be chosen, so the reply counts as not yet complete.
			return false;
		}

		/// <summary>
		/// The NCC version reply is complete only once both version lines have been parsed into
		/// keys, on top of the base check.
		/// </summary>
		protected override bool HaveFullNccIdResponse(IDictionary<string, string> values)
		{
			return base.HaveFullNccIdResponse(values)
					&& values.ContainsKey(NccCurrentVersion)
					&& values.ContainsKey(NccEmbeddedVersion);

		}

		/// <summary>
		/// All three progress lines must have arrived, so this stays false until the "Update
		/// Complete" line has been parsed.
		/// </summary>
		protected override bool HaveFullNccUpdateResponse(IDictionary<string, string> values)
		{
			return base.HaveFullNccUpdateResponse(values)
					&& values.ContainsKey(NccUpdateUpdating)
					&& values.ContainsKey(NccUpdateStarted)
					&& values.ContainsKey(NccUpdateComplete);

		}


		/// <summary>
		/// Needs all seven variant 1 keys, including Authors, which the later layout checks do not
		/// require.
		/// </summary>
		private static bool HaveFullVariant1IdResponse(IDictionary<string, string> values) {
			return values.ContainsKey(ManufacturerKey1)
				&& values.ContainsKey(ModelKey1)
				&& values.ContainsKey(SerialNumberKey1)
				&& values.ContainsKey(FirmwareVersionKey1)
				&& values.ContainsKey(AuthorsKey1)
				&& values.ContainsKey(CpuSpeedKey1)
				&& values.ContainsKey(UnitAddressKey1);
		}

		/// <summary>
		/// Accepts either CPU speed spelling, "Cpu_Speed" or "CPU Speed"; every other key listed
		/// must be present.
		/// </summary>
		private static bool HaveFullVariant2IdResponse(IDictionary<string, string> values) {
			return values.ContainsKey(ManufacturerKey2)
				&& values.ContainsKey(ModelKey2)
				&& values.ContainsKey(SerialNumberKey2)
				&& values.ContainsKey(HardwareVersionKey2)
				&& values.ContainsKey(FirmwareVersionKey2)
				&& (values.ContainsKey(CpuSpeedKey2) || values.ContainsKey(CpuSpeedKey3))
				&& values.ContainsKey(UnitAddressKey2);
		}

		/// <summary>
		/// The variant 2 key set plus NCC Version, but with only the "CPU Speed" spelling accepted.
		/// </summary>
		private static bool HaveFullVariant3IdResponse(IDictionary<string, string> values) {
			return values.ContainsKey(ManufacturerKey3)
				&& values.ContainsKey(ModelKey3)
				&& values.ContainsKey(SerialNumberKey3)
				&& values.ContainsKey(HardwareVersionKey3)
				&& values.ContainsKey(FirmwareVersionKey3)
				&& values.ContainsKey(CpuSpeedKey3)
				&& values.ContainsKey(UnitAddressKey3)
				&& values.ContainsKey(NccVersionKey3);
		}

		/// <summary>
		/// Unsupported replies throw rather than being ignored, so a caller routing one of these
		/// replies to an eDLT interface gets an error instead of empty data.
		/// </summary>
		protected override void ProcessControlledItemInformationResponse(string[] values) {
			// id, min, max, range, defaultvalue, min, max, stepsize
			throw new NotSupportedException("eDLT devices do not support the controlled item information command");
		}

		protected override void ProcessControlledItemUpdateResponse(string[] values) {
			// id, command
			throw new NotSupportedException("eDLT devices do not support the controlled item update command");
		}

		protected override void ProcessDeviceStatusResponse(string[] values) {
			// inputid, state, outputid, state, outputid, state ...
			// 1,1,4,0,6,0
			throw new NotSupportedException("eDLT devices do not support the status command");
		}

		/// <summary>
		/// Null input or a missing target dictionary makes this return without parsing, leaving
		/// earlier values in place.
		/// </summary>
		protected override void ProcessIdResponse(string[] values) {
			if (values == null) {
				return;
			}
			if (this.rawidentifyvalues == null) {
				return;
			}
			foreach (var line in values) {
				// Splitting at the first '=' keeps any later '=' in the value. For "Unit Address =
				// 7" the key is "Unit Address" and the value is "7".
				var splitatindex = line.IndexOf('=');
				if (splitatindex == -1) {
					// A line with no '=' still records its trimmed text as a key with an empty
					// value, so presence checks can count it.
					this.rawidentifyvalues[line.Trim()] = string.Empty;
					continue;
				}
				var key = line.Substring(0, splitatindex).Trim();
				var value = line.Substring(splitatindex + 1, line.Length - (splitatindex + 1)).Trim();
				// Indexer assignment lets a repeated key overwrite the earlier value instead of
				// throwing as Add would.
				this.rawidentifyvalues[key] = value;
			}
		}

		protected override void ProcessNccIdResponse(string[] values)
		{
			if (values == null)
			{
				return;
			}
			if (this.rawnccidentifyvalues == null)
			{
				return;
			}
			foreach (var line in values)
			{
				// NCC replies use ':' as the separator. "NCC current version: 1.2" yields the key
				// "NCC current version" and the value "1.2".
				var splitatindex = line.IndexOf(':');
				if (splitatindex == -1)
				{
					this.rawnccidentifyvalues[line.Trim()] = string.Empty;
					continue;
				}
				var key = line.Substring(0, splitatindex).Trim();
				var value = line.Substring(splitatindex + 1, line.Length - (splitatindex + 1)).Trim();
				this.rawnccidentifyvalues[key] = value;
			}
		}

		protected override void ProcessNccUpdateResponse(string[] values)
		{
			if (values == null)
			{
				return;
			}
			if (this.rawnccupdatevalues == null)
			{
				return;
			}
			foreach (var line in values)
			{
				// Progress lines carry no values, so each whole trimmed line becomes a key whose
				// presence HaveFullNccUpdateResponse checks.
				this.rawnccupdatevalues[line.Trim()] = string.Empty;
			}
		}

		/// <summary>
		/// The send side refuses these commands before anything is written to the port.
		/// </summary>
		protected override void SendDeviceSpecificControlledItemInformationCommand(SerialPort port, int controlleditemid) {
			throw new NotSupportedException("eDLT devices do not support the controlled item information command");
		}

		protected override void SendDeviceSpecificControlledItemUpdateCommand(SerialPort port, int channelid) {
			throw new NotSupportedException("eDLT devices do not support the controlled item update command");
		}

		protected override void SendDeviceSpecificStatusCommand(SerialPort port) {
			throw new NotSupportedException("eDLT devices do not support the status command");
		}

		protected override void SendDeviceSpecificBootLoaderCommand(SerialPort port)
		{
			throw new NotSupportedException("eDLT devices do not support a bootloader mode");
		}

		protected override void SendDeviceSpecificIdCommand(SerialPort port) {
			// Every send method checks the port the same way: null throws ArgumentNullException,
			// and a closed port throws before any write.
			if (port == null) {
				throw new ArgumentNullException(nameof(port));
			}
			if (!port.IsOpen) {
				throw new Exception("Not connected to device");
			}
			// Only writes the command text; no reply is read here.
			port.Write(EdltFirmwareSerialInterface.IdentificationCommand);
		}

		protected override void SendDeviceSpecificNccIdCommand(SerialPort port)
		{
			if (port == null)
			{
				throw new ArgumentNullException(nameof(port));
			}
			if (!port.IsOpen)
			{
				throw new Exception("Not connected to device");
			}
			port.Write(EdltFirmwareSerialInterface.NccVersionCommand);
		}

		protected override void SendDeviceSpecificNccUpdateCommand(SerialPort port)
		{
			if (port == null)
			{
				throw new ArgumentNullException(nameof(port));
			}
			if (!port.IsOpen)
			{
				throw new Exception("Not connected to device");
			}
			port.Write(EdltFirmwareSerialInterface.NccUpdateCommand);
		}

		protected override void SendDeviceSpecificRestartCommand(SerialPort port)
		{
			if (port == null)
			{
				throw new ArgumentNullException(nameof(port));
			}
			if (!port.IsOpen)
			{
				throw new Exception("Not connected to device");
			}
			port.Write(EdltFirmwareSerialInterface.RestartCommand);
		}

		#endregion
	}
}
