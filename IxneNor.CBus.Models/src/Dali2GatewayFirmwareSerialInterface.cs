/*
 * Fills in the serial hooks for a gateway that takes short text commands ending in a carriage
 * return and answers in CRLF lines. Ports are built from the base settings with DTR and RTS
 * enabled. The identify and bootloader commands are written one character at a time with
 * half-second pauses, while the others go out in a single write. Identify lines are matched
 * against known labels, NCC identify lines are split at their first colon, and NCC update lines
 * become bare keys. The controlled item commands and status parsing throw NotSupportedException,
 * which the base turns into a failed result or a timeout.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace IxneNor.CBus.Models
{
    public class Dali2GatewayFirmwareSerialInterface : BaseFirmwareSerialInterface
    {
        /// <summary>
        /// Two-letter commands, each closed by a carriage return.
        /// </summary>
        public const string IdentificationCommand = "id\r";
        public const string NccVersionCommand = "nv\r";
        public const string NccUpdateCommand = "nu\r";
        public const string RestartCommand = "rs\r";
        public const string BootLoaderCommand = "bl\r";
        public const string StatusCommand = "us\r";

        /// <summary>
        /// Labels searched for in identify reply lines; each one is also the key its value is
        /// stored under in the identify dictionary.
        /// </summary>
        public const string ManufacturerVersionKey = "Zallanex-Electric";
        public const string ModelVersionKey = "C-Bus DALI Gateway Model";
        public const string HardwareVersionKey = "Hardware";
        public const string FirmwareVersionKey = "Firmware";
        public const string NccVersionKey = "NCC";
        public const string DaliStackVersionKey = "DALI Stack";

        /// <summary>
        /// Keys that ProcessNccIdResponse must produce from the text before a colon for the NCC
        /// identify reply to count as complete.
        /// </summary>
        public const string NccCurrentVersion = "NCC current version";
        public const string NccEmbeddedVersion = "NCC embedded version";

        /// <summary>
        /// Lines that, once trimmed, must all have been received before an NCC update counts as
        /// complete.
        /// </summary>
        public const string NccUpdateUpdating = "Updating NCC Firmware..";
        public const string NccUpdateStarted = "Update Started";
        public const string NccUpdateComplete = "Update Complete";

        public const string UnitStatusKey = "Unit Status";
        public const string CoreTempKey = "Core Temp";
        public const string CBusStatusKey = "C-Bus";
        public const string AppUptimeKey = "APP Uptime";
        public const string NccUptimeKey = "NCC Uptime";

        public const string PowerStateKey = "Power State";
        public const string UnitFlagsKey = "Unit Flags";
        public const string EepromVersionMismatchKey = "EEPROM Version Mismatch";
        public const string EepromBlankKey = "EEPROM Blank";
        public const string EepromFactoryDefaultKey = "EEPROM Factory Default";

        public const string DaliConfigVersionMismatchKey = "DALI Config Version Mismatch";
        public const string DaliConfigBlankKey = "DALI Config Blank";
        public const string DaliConfigCorruptKey = "DALI Config Corrupt";
        public const string DaliConfigFactoryDefaultKey = "DALI Config Factory Default";
        public const string DaliConfigFlashWearoutKey = "DALI Config Flash Wearout";

        public const string CBusOfflineKey = "C-Bus Offline";
        public const string CBusMacNeedsUpdateKey = "C-Bus MAC Needs Update";
        public const string CBusMacUpdateFailedKey = "C-Bus MAC Update Failed";
        public const string CBusMacUpdateInProgressKey = "C-Bus MAC Update in Progress";

        public const string UnitOverTemperatureKey = "Unit Over Temperature";

        public const string FactoryModeKey = "Factory Mode";
        public const string MainsPowerPresentKey = "Mains Power Present";
        public const string MainsPowerStableKey = "Mains Power Stable";
        public const string UsbPowerPresentKey = "USB Power Present";

        public const string MaxDaliStackTimerJobsKey = "Max dalistack timer jobs";

        public const string ToBeContinuedKey = "To be continued..";

        /// <summary>
        /// Builds the port without opening it, because the base Send methods open and close it. DTR
        /// and RTS are asserted while the port is open.
        /// </summary>
        protected override SerialPort CreateSerialPort(string portid)
        {
            return new SerialPort(
                portid,
                BaudRate,
                Parity,
                DataBits,
                StopBits)
            {
                Handshake = Handshake,
                DtrEnable = true,
                RtsEnable = true
            };
        }

        /// <summary>
        /// Needs all six keys. The manufacturer line is stored under ManufacturerVersionKey
        /// whatever else the line holds.
        /// </summary>
        protected override bool HaveFullIdResponse(IDictionary<string, string> values)
        {
            return base.HaveFullIdResponse(values)
                && values.ContainsKey(ManufacturerVersionKey)
                && values.ContainsKey(ModelVersionKey)
                && values.ContainsKey(HardwareVersionKey)
                && values.ContainsKey(FirmwareVersionKey)
                && values.ContainsKey(NccVersionKey)
                && values.ContainsKey(DaliStackVersionKey);
        }

        /// <summary>
        /// Both the current and embedded version keys must be present. Keys are the trimmed text
        /// before the first colon, so a line "NCC current version : 5" counts.
        /// </summary>
        protected override bool HaveFullNccIdResponse(IDictionary<string, string> values)
        {
            return base.HaveFullNccIdResponse(values)
                && values.ContainsKey(NccCurrentVersion)
                && values.ContainsKey(NccEmbeddedVersion);
        }

        /// <summary>
        /// All three progress lines are required, so a reply that stops after Update Started keeps
        /// the wait going until the base interval runs out.
        /// </summary>
        protected override bool HaveFullNccUpdateResponse(IDictionary<string, string> values)
        {
            return base.HaveFullNccUpdateResponse(values)
                && values.ContainsKey(NccUpdateUpdating)
                && values.ContainsKey(NccUpdateStarted)
                && values.ContainsKey(NccUpdateComplete);
        }

        /// <summary>
        /// The base handler catches and logs this exception, so lines for this command are dropped.
        /// </summary>
        protected override void ProcessControlledItemInformationResponse(string[] values)
        {
            throw new NotSupportedException("DALI-2 gateway devices do not support the channel information command");
        }

        protected override void ProcessControlledItemUpdateResponse(string[] values)
        {
            throw new NotSupportedException("DALI-2 gateway devices do not support the channel update command");
        }

        /// <summary>
        /// Thrown inside the DataReceived handler and logged there, so SendDeviceStatusCommand gets
        /// no keys and returns null after its 10-second timeout.
        /// </summary>
        protected override void ProcessDeviceStatusResponse(string[] values)
        {
            throw new NotSupportedException("Responses to the device status command were received, but are currently not supported");
        }

        /// <summary>
        /// Each line is tested against the labels in order and stored under the first label it
        /// contains, so a line holding both Hardware and Firmware goes under Hardware. The value is
        /// the text after the label, skipping one character for the model label and two for the
        /// rest: for "Hardware: X" the start is 0 + 8 + 2 = 10, which gives "X".
        /// </summary>
        protected override void ProcessIdResponse(string[] values)
        {
            if (values == null)
            {
            }
            else
            {
                if (rawidentifyvalues == null)
                {
                    return;
                }

                foreach (var value in values)
                {
                    if (value.Contains(ManufacturerVersionKey))
                    {
                        rawidentifyvalues[ManufacturerVersionKey] = "";
                    }
                    else if (value.Contains(ModelVersionKey))
                    {
                        rawidentifyvalues[ModelVersionKey] = value.Substring(value.IndexOf(ModelVersionKey) + ModelVersionKey.Length + 1);
                    }
                    else if (value.Contains(HardwareVersionKey))
                    {
                        // If a line ends fewer characters after its label than are skipped,
                        // Substring throws; the handler logs this and the remaining lines of that
                        // batch are not stored.
                        rawidentifyvalues[HardwareVersionKey] = value.Substring(value.IndexOf(HardwareVersionKey) + HardwareVersionKey.Length + 2);
                    }
                    else if (value.Contains(FirmwareVersionKey))
                    {
                        rawidentifyvalues[FirmwareVersionKey] = value.Substring(value.IndexOf(FirmwareVersionKey) + FirmwareVersionKey.Length + 2);
                    }
                    else if (value.Contains(NccVersionKey))
                    {
                        rawidentifyvalues[NccVersionKey] = value.Substring(value.IndexOf(NccVersionKey) + NccVersionKey.Length + 2);
                    }
                    else if (value.Contains(DaliStackVersionKey))
                    {
                        rawidentifyvalues[DaliStackVersionKey] = value.Substring(value.IndexOf(DaliStackVersionKey) + DaliStackVersionKey.Length + 2);
                    }
                }
            }
        }

        /// <summary>
        /// Splits each line at its first colon into a trimmed key and value. A line with no colon
        /// becomes a trimmed key with an empty value, which is how the base's invalid-command text
        /// is detected. A later line with the same key overwrites the earlier value, and a blank
        /// line adds an empty key.
        /// </summary>
        protected override void ProcessNccIdResponse(string[] values)
        {
            if (values == null)
            {
            }
            else
            {
                if (rawnccidentifyvalues == null)
                {
                    return;
                }

                foreach (var value in values)
                {
                    var separator = value.IndexOf(':');

                    if (separator == -1)
                    {
                        rawnccidentifyvalues[value.Trim()] = string.Empty;
                    }
                    else
                    {
                        var key = value.Substring(0, separator).Trim();
                        // Everything after the first colon is kept, so further colons stay in the
                        // value: "a: b:c" gives key "a" and value "b:c".
                        var val = value.Substring(separator + 1, value.Length - (separator + 1)).Trim();

                        rawnccidentifyvalues[key] = val;
                    }
                }
            }
        }

        /// <summary>
        /// Each line, trimmed, becomes a key with an empty value, and duplicate lines collapse into
        /// one entry.
        /// </summary>
        protected override void ProcessNccUpdateResponse(string[] values)
        {
            if (values == null)
            {
            }
            else
            {
                if (rawnccupdatevalues == null)
                {
                    return;
                }

                foreach (var value in values)
                {
                    rawnccupdatevalues[value.Trim()] = string.Empty;
                }
            }
        }

        /// <summary>
        /// The three characters "b", "l" and carriage return are written separately with a 500 ms
        /// pause after each, so the call takes about 1.5 seconds before the base closes the port.
        /// </summary>
        protected override void SendDeviceSpecificBootLoaderCommand(SerialPort port)
        {
            // These guards repeat the base's own null and open checks, so a call from elsewhere
            // with a missing or closed port throws before writing.
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            if (!port.IsOpen)
            {
                throw new Exception("Not connected to device");
            }

            var command = BootLoaderCommand;

            for (var i = 0; i < command.Length; i++)
            {
                var c = command[i];

                port.Write($"{c}");

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Thrown inside the base Send method's try after the port is opened, so
        /// SendControlledItemInformationCommand returns null and SendControlledItemUpdateCommand
        /// returns Failed.
        /// </summary>
        protected override void SendDeviceSpecificControlledItemInformationCommand(SerialPort port, int controlleditemid)
        {
            throw new NotSupportedException("DALI-2 gateway devices do not support the controlled item information command");
        }

        protected override void SendDeviceSpecificControlledItemUpdateCommand(SerialPort port, int channelid)
        {
            throw new NotSupportedException("DALI-2 gateway devices do not support the controlled item update command");
        }

        /// <summary>
        /// Uses the same paced write as the bootloader command; the base starts its 10-second
        /// deadline only after these roughly 1.5 seconds of writing.
        /// </summary>
        protected override void SendDeviceSpecificIdCommand(SerialPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            if (!port.IsOpen)
            {
                throw new Exception("Not connected to device");
            }

            var command = IdentificationCommand;

            for (var i = 0; i < command.Length; i++)
            {
                var c = command[i];

                port.Write($"{c}");

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Written in a single call, unlike the identify and bootloader commands.
        /// </summary>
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

            port.Write(NccVersionCommand);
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

            port.Write(NccUpdateCommand);
        }

        /// <summary>
        /// The restart and status commands are also written in a single call after the same port
        /// checks.
        /// </summary>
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

            port.Write(RestartCommand);
        }

        protected override void SendDeviceSpecificStatusCommand(SerialPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            if (!port.IsOpen)
            {
                throw new Exception("Not connected to device");
            }

            port.Write(StatusCommand);
        }
    }
}
