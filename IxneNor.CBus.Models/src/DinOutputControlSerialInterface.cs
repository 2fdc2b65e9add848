/*
 * Talks to a DIN output control unit over a serial port using a line-based text protocol. The Send
 * methods write short commands that end in a carriage return. The Process methods split the reply
 * lines into key/value entries in inherited dictionaries. The HaveFull methods then decide from
 * those keys whether a reply is complete. Replies come in two shapes, one from the normal firmware
 * and one from the firmware updater, and the identity and status checks choose a key set by
 * looking for a marker key. Every Send method needs a non-null, open port, and NCC identification
 * throws NotSupportedException.
 */
namespace IxneNor.CBus.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Fills in the base firmware interface's hooks with this device's command text and reply keys.
    /// The HaveFull checks look these constants up as dictionary keys, so changing a constant
    /// changes what counts as a complete reply.
    /// </summary>
    public class DinOutputControlSerialInterface : BaseFirmwareSerialInterface
    {
        /// <summary>
        /// Keys of a channel information reply. HaveFullControlledItemInformationResponse needs all
        /// seventeen of them.
        /// </summary>
        public const string ChannelConfigKey = "Channel";
        public const string ChannelCBusAssignmentKey = "C-Bus";
        public const string ChannelMinLevelKey = "Min Level";
        public const string ChannelMaxLevelKey = "Max Level";
        public const string ChannelLogicEnableKey = "Logic";
        public const string ChannelPowerOnDelayKey = "PowerOn Delay";
        public const string ChannelLevelStoreEnabledKey = "Level Store Enabled";
        public const string ChannelDimmerModeKey = "Dimmer mode";
        public const string ChannelDimmerModeOverriddenKey = "Dimmer mode overridden";
        public const string ChannelDimmingCurveKey = "Dimming Curve";
        public const string ChannelProfileKey = "Channel Profile";
        public const string ChannelWBOKey = "WBO";
        public const string ChannelDimmerCoreInfoKey = "Dimmer Core";
        public const string ChannelFirmwareVersionKey = "FW";
        public const string ChannelHardwareVersionKey = "HW";
        public const string ChannelMinConductionTimeKey = "Abs Min Cond Time";
        public const string ChannelMaxConductionTimeKey = "Abs Max Cond Time";

        /// <summary>
        /// Each command ends in a carriage return. The {0} forms take a channel number, and the NCC
        /// update sends the bl form with 0.
        /// </summary>
        public const string IdentificationCommand = "id\r";
        public const string UnitStatusCommand = "us\r";
        public const string RestartCommand = "rs\r";
        public const string BootLoaderCommand = "bl\r";
        public const string ControlledItemUpdateCommand = "bl {0}\r";
        public const string ControlledItemInformationCommand = "di {0}\r";

        public const string InvalidCommandResponse = "COMMAND NOT VALID";

        /// <summary>
        /// Identity keys for the normal firmware. The manufacturer, model, firmware, NCC and UID
        /// text is the same as in the updater constants below, so one stored key satisfies both
        /// sets of checks.
        /// </summary>
        public const string NormalIdManufacturerKey = "Zallanex-Electric";
        public const string NormalIdModelKey = "C-Bus DIN Control";
        public const string NormalIdFirmwareKey = "Firmware";
        public const string NormalIdFieldTrialKey = "FIELD TRIAL BUILD";
        public const string NormalIdBuiltForKey = "Built for";
        public const string NormalIdHardwareKey = "Hardware";
        public const string NormalIdNccKey = "NCC";
        public const string NormalIdUidKey = "UID";

        public const string WrongUpdaterFirmwareKey = "ERROR - Wrong Updater Firmware for detected target!";
        public const string UpdaterIdManufacturerKey = "Zallanex-Electric";
        public const string UpdaterIdModelKey = "C-Bus DIN Control";
        public const string UpdaterIdFirmwareKey = "Firmware";
        public const string UpdaterIdBuiltForKey = "Firmware Updater Built for";
        public const string UpdaterIdNccKey = "NCC";
        public const string UpdaterIdDimmerCoreKey = "Dimmer Core";
        public const string UpdaterIdTargetDetectedKey = "Target Detected";
        public const string UpdaterIdUidKey = "UID";

        /// <summary>
        /// Keys of a normal unit status reply. There are 23 of them, which matches the count test
        /// in HaveFullDeviceStatusResponse.
        /// </summary>
        public const string NormalDeviceStatusUnitStatusKey = "Unit Status";
        public const string NormalDeviceStatusInternalTempKey = "Internal Temp";
        public const string NormalDeviceStatusPowerSupplyEnabledKey = "C-Bus PS Enabled";
        public const string NormalDeviceStatusPowerSupplyLoadKey = "C-Bus PS Load";
        public const string NormalDeviceStatusCBusStatusKey = "C-Bus";
        public const string NormalDeviceStatusAppUptimeKey = "APP Uptime";
        public const string NormalDeviceStatusNCCUptimeKey = "NCC Uptime";
        public const string NormalDeviceStatusPowerStateKey = "Power State";
        public const string NormalDeviceStatusPgReadingKey = "PG Reading";
        public const string NormalDeviceStatusUnitFlagsKey = "Unit Flags";
        public const string NormalDeviceStatusEepromInitFailKey = "EEPROM Init Fail";
        public const string NormalDeviceStatusEepromVersionMismatchKey = "EEPROM Version Mismatch";
        public const string NormalDeviceStatusEepromBlankKey = "EEPROM Blank";
        public const string NormalDeviceStatusEepromFactoryDefaultKey = "EEPROM Factory Default";
        public const string NormalDeviceStatusCBusOfflineKey = "C-Bus Offline";
        public const string NormalDeviceStatusCBusMacUpdateKey = "C-Bus MAC Update in Progress";
        public const string NormalDeviceStatusUnitOverTemperatureKey = "Unit Over Temperature";
        public const string NormalDeviceStatusPcbTestModeKey = "PCB Test Mode";
        public const string NormalDeviceStatusFGTestModeKey = "FG Test Mode";
        public const string NormalDeviceStatusMainsPowerPresentKey = "Mains Power Present";
        public const string NormalDeviceStatusMainsPowerStableKey = "Mains Power Stable";
        public const string NormalDeviceStatusUSBPowerPresentKey = "USB Power Present";
        public const string NormalDeviceStatusI2CTransactionFailuresKey = "I2C transaction failures";

        /// <summary>
        /// Status and progress lines from the updater. {0} takes a channel number, so channel 3
        /// gives "Ch 3: Updating".
        /// </summary>
        public const string UpdaterDeviceStatusNccStatusKey = "NCC";
        public const string UpdaterDeviceStatusChannelStatusKey = "Ch {0}";
        public const string UpdaterDeviceStatusNccInitiatingKey = "Initiating NCC Update";
        public const string UpdaterDeviceStatusChannelInitiatingKey = "Initiating Dimmer Channel {0} Update";
        public const string UpdaterDeviceStatusChannelUpdatingKey = "Ch {0}: Updating";
        public const string UpdaterDeviceStatusChannelUpdateFailedKey = "Ch {0} Failed at stage";
        public const string UpdaterDeviceStatusChannelStatusOfflineKey = "Ch {0}: Offline";
        public const string UpdaterDeviceStatusUpdateInProgressKey = "Update already in progress";
        public const string UpdaterDeviceStatusNccUpdateSuccessfulKey = "NCC Update Successful";
        public const string UpdaterDeviceStatusChannelUpdateSuccessfulKey = "Ch {0} Update Successful";

        /// <summary>
        /// Same text as the updater's NCC start and success keys. HaveFullNccUpdateResponse needs
        /// both to be present.
        /// </summary>
        public const string NccUpdateStarted = "Initiating NCC Update";
        public const string NccUpdateComplete = "NCC Update Successful";

        protected override SerialPort CreateSerialPort(string portid)
        {
            // Baud rate, parity, data bits, stop bits and handshake come from the base class's
            // properties. DTR and RTS are raised while the port is open.
            return new SerialPort(portid, BaudRate, Parity, DataBits, StopBits) { Handshake = Handshake, DtrEnable = true, RtsEnable = true };
        }

        protected override bool HaveFullControlledItemInformationResponse(IDictionary<string, string> received, int controlleditemid)
        {
            // The base check runs first, then every channel key must be present. A key only
            // reaches the dictionary from a reply line with at most one colon.
            return base.HaveFullControlledItemInformationResponse(received, controlleditemid)
                && received.ContainsKey(ChannelConfigKey)
                && received.ContainsKey(ChannelCBusAssignmentKey)
                && received.ContainsKey(ChannelMinLevelKey)
                && received.ContainsKey(ChannelMaxLevelKey)
                && received.ContainsKey(ChannelLogicEnableKey)
                && received.ContainsKey(ChannelPowerOnDelayKey)
                && received.ContainsKey(ChannelLevelStoreEnabledKey)
                && received.ContainsKey(ChannelDimmerModeKey)
                && received.ContainsKey(ChannelDimmerModeOverriddenKey)
                && received.ContainsKey(ChannelDimmingCurveKey)
                && received.ContainsKey(ChannelProfileKey)
                && received.ContainsKey(ChannelWBOKey)
                && received.ContainsKey(ChannelDimmerCoreInfoKey)
                && received.ContainsKey(ChannelFirmwareVersionKey)
                && received.ContainsKey(ChannelHardwareVersionKey)
                && received.ContainsKey(ChannelMinConductionTimeKey)
                && received.ContainsKey(ChannelMaxConductionTimeKey);
        }

        protected override bool HaveFullControlledItemUpdateResponse(IDictionary<string, string> received, int channelid)
        {
            // For channel 3 this needs "Initiating Dimmer Channel 3 Update" plus either "Ch 3
            // Update Successful" or a failure line.
            return base.HaveFullControlledItemUpdateResponse(received, channelid)
                && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelInitiatingKey, channelid))
                && (received.ContainsKey(string.Format(UpdaterDeviceStatusChannelUpdateSuccessfulKey, channelid))
                || received.Any((x) => x.Key.Contains("Failed at stage", StringComparison.OrdinalIgnoreCase)));
        }

        protected override bool HaveFullDeviceStatusResponse(IDictionary<string, string> received)
        {
            // A null or empty dictionary is never complete, so callers keep waiting for more
            // lines.
            if (received == null)
            {
                return false;
            }

            if (!received.Any())
            {
                return false;
            }

            // A normal status reply has 23 keys. The cheap count test runs before the 23 lookups,
            // and a reply with fewer entries drops to the updater branch.
            if (received.ContainsKey(NormalDeviceStatusUnitStatusKey) && received.Count >= 23)
            {
                return received.ContainsKey(NormalDeviceStatusUnitStatusKey)
                && received.ContainsKey(NormalDeviceStatusInternalTempKey)
                && received.ContainsKey(NormalDeviceStatusPowerSupplyEnabledKey)
                && received.ContainsKey(NormalDeviceStatusPowerSupplyLoadKey)
                && received.ContainsKey(NormalDeviceStatusCBusStatusKey)
                && received.ContainsKey(NormalDeviceStatusAppUptimeKey)
                && received.ContainsKey(NormalDeviceStatusNCCUptimeKey)
                && received.ContainsKey(NormalDeviceStatusPowerStateKey)
                && received.ContainsKey(NormalDeviceStatusPgReadingKey)
                && received.ContainsKey(NormalDeviceStatusUnitFlagsKey)
                && received.ContainsKey(NormalDeviceStatusEepromInitFailKey)
                && received.ContainsKey(NormalDeviceStatusEepromVersionMismatchKey)
                && received.ContainsKey(NormalDeviceStatusEepromBlankKey)
                && received.ContainsKey(NormalDeviceStatusEepromFactoryDefaultKey)
                && received.ContainsKey(NormalDeviceStatusCBusOfflineKey)
                && received.ContainsKey(NormalDeviceStatusCBusMacUpdateKey)
                && received.ContainsKey(NormalDeviceStatusUnitOverTemperatureKey)
                && received.ContainsKey(NormalDeviceStatusPcbTestModeKey)
                && received.ContainsKey(NormalDeviceStatusFGTestModeKey)
                && received.ContainsKey(NormalDeviceStatusMainsPowerPresentKey)
                && received.ContainsKey(NormalDeviceStatusMainsPowerStableKey)
                && received.ContainsKey(NormalDeviceStatusUSBPowerPresentKey)
                && received.ContainsKey(NormalDeviceStatusI2CTransactionFailuresKey);
            }
            else if (received.ContainsKey(UpdaterDeviceStatusNccStatusKey))
            {
                // An updater status reply lists the NCC line plus one "Ch n" line per channel.
                // Only 4- and 8-channel units are handled here, and any other ControlledItemCount
                // falls through to false.
                switch (ControlledItemCount)
                {
                    case 4:
                        return received.ContainsKey(UpdaterDeviceStatusNccStatusKey)
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 1))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 2))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 3))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 4));
                    case 8:
                        return received.ContainsKey(UpdaterDeviceStatusNccStatusKey)
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 1))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 2))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 3))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 4))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 5))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 6))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 7))
                        && received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 8));
                }
            }

            return false;
        }

        protected override bool HaveFullIdResponse(IDictionary<string, string> received)
        {
            // The base check must pass before either key set is tried.
            if (!base.HaveFullIdResponse(received))
            {
                return false;
            }

            // The "Firmware Updater Built for" key marks an updater identity reply, which also
            // needs the dimmer core and target-detected keys.
            if (received.ContainsKey(UpdaterIdBuiltForKey))
            {
                return received.ContainsKey(UpdaterIdManufacturerKey)
                    && received.ContainsKey(UpdaterIdModelKey)
                    && received.ContainsKey(UpdaterIdFirmwareKey)
                    && received.ContainsKey(UpdaterIdBuiltForKey)
                    && received.ContainsKey(UpdaterIdNccKey)
                    && received.ContainsKey(UpdaterIdDimmerCoreKey)
                    && received.ContainsKey(UpdaterIdTargetDetectedKey)
                    && received.ContainsKey(UpdaterIdUidKey);
            }
            else
            {
                // A normal identity reply needs seven keys. The field-trial key is recorded but
                // not required.
                return received.ContainsKey(NormalIdManufacturerKey)
                    && received.ContainsKey(NormalIdModelKey)
                    && received.ContainsKey(NormalIdFirmwareKey)
                    && received.ContainsKey(NormalIdBuiltForKey)
                    && received.ContainsKey(NormalIdHardwareKey)
                    && received.ContainsKey(NormalIdNccKey)
                    && received.ContainsKey(NormalIdUidKey);
            }
        }

        protected override bool HaveFullNccUpdateResponse(IDictionary<string, string> received)
        {
            // Completion needs both the start line and the success line to be present after the
            // base check.
            return base.HaveFullNccUpdateResponse(received)
                && received.ContainsKey(NccUpdateStarted)
                && received.ContainsKey(NccUpdateComplete);
        }

        protected override void ProcessControlledItemInformationResponse(string[]? values)
        {
            if (values == null)
            {
                return;
            }

            // Nothing is recorded until the collecting dictionary exists, so the reply is dropped
            // silently.
            if (rawcontrollediteminfovalues == null)
            {
                return;
            }

            foreach (var line in values)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // "Min Level: 10" gives the key "Min Level" with value "10". A line with no colon
                // is stored with an empty value. A line with two or more colons is dropped. A
                // repeated key keeps the last value.
                var items = line.Trim().Split(":");
                if (items.Length == 1)
                {
                    rawcontrollediteminfovalues[items[0].Trim()] = string.Empty;
                }
                else if (items.Length == 2)
                {
                    rawcontrollediteminfovalues[items[0].Trim()] = items[1].Trim();
                }
            }
        }

        protected override void ProcessControlledItemUpdateResponse(string[]? values)
        {
            if (values == null)
            {
                return;
            }

            if (rawchannelupdatevalues == null)
            {
                return;
            }

            foreach (var line in values)
            {
                // Blank lines are not skipped here, so a blank line stores an empty-string key.
                string value = line;
                if (value.StartsWith(">", StringComparison.OrdinalIgnoreCase))
                {
                    // Removes a leading ">" prompt, so ">Ch 3 Update Successful" is stored as "Ch
                    // 3 Update Successful", the key HaveFullControlledItemUpdateResponse looks
                    // for.
                    value = line[1..];
                }

                // The whole line is the key and the value is empty, so a failure line keeps its
                // full text for the "Failed at stage" search.
                rawchannelupdatevalues[value.Trim()] = string.Empty;
            }
        }

        protected override void ProcessDeviceStatusResponse(string[]? values)
        {
            if (values == null)
            {
                return;
            }

            if (rawdevicestatusvalues == null)
            {
                return;
            }

            foreach (var line in values)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // Uses the same split rules as the channel information parser: no colon gives an
                // empty value, one colon gives a pair, and more colons drop the line.
                var items = line.Trim().Split(":");
                if (items.Length == 1)
                {
                    // The EEPROM Blank line has no colon, so its value is taken as the third
                    // space-separated word. "EEPROM Blank X" stores "X". The line must hold at
                    // least three words, or the index throws.
                    if (items[0].StartsWith(NormalDeviceStatusEepromBlankKey, StringComparison.OrdinalIgnoreCase))
                    {
                        items = line.Trim().Split(" ");
                        rawdevicestatusvalues[NormalDeviceStatusEepromBlankKey] = items[2].Trim();
                    }
                    else
                    {
                        rawdevicestatusvalues[items[0].Trim()] = string.Empty;
                    }
                }
                else if (items.Length == 2)
                {
                    rawdevicestatusvalues[items[0].Trim()] = items[1].Trim();
                }
            }
        }

        protected override void ProcessIdResponse(string[]? values)
        {
            if (values == null)
            {
                return;
            }

            if (rawidentifyvalues == null)
            {
                return;
            }

            // Branches are tested in order and only the first match is used, so a line holding
            // several key words is filed under the earliest one.
            foreach (var line in values)
            {
                // Both manufacturer constants hold the same text, so one Contains test covers both
                // firmware modes.
                if (line.Contains(NormalIdManufacturerKey, StringComparison.OrdinalIgnoreCase)
                    || line.Contains(UpdaterIdManufacturerKey, StringComparison.OrdinalIgnoreCase))
                {
                    // The manufacturer line is stored under the whole trimmed line and under the
                    // constant (with the model if the line holds it). The built-for line is stored
                    // with the whole trimmed line as the key, so HaveFullIdResponse finds it only if
                    // the line is exactly the constant.
                    rawidentifyvalues[line.Trim()] = string.Empty;
                    rawidentifyvalues[NormalIdManufacturerKey] = string.Empty;
                    if (line.Contains(NormalIdModelKey, StringComparison.OrdinalIgnoreCase)
                        || line.Contains(UpdaterIdModelKey, StringComparison.OrdinalIgnoreCase))
                    {
                        rawidentifyvalues[NormalIdModelKey] = string.Empty;
                    }
                }
                else if (line.Contains(NormalIdModelKey, StringComparison.OrdinalIgnoreCase)
                    || line.Contains(UpdaterIdModelKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Model-only lines record just the model key.
                    rawidentifyvalues[NormalIdModelKey] = string.Empty;
                }
                else if (line.Contains(UpdaterIdBuiltForKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Tested before the Firmware and Built for branches, because the updater's
                    // built-for line contains both of those words.
                    rawidentifyvalues[line.Trim()] = string.Empty;
                }
                else if (line.Contains(NormalIdFirmwareKey, StringComparison.OrdinalIgnoreCase)
                    || line.Contains(UpdaterIdFirmwareKey, StringComparison.OrdinalIgnoreCase))
                {
                    // The value starts two characters past the key. "Firmware: 1.2.3" gives an
                    // index of 0 + 8 + 2 = 10, which yields "1.2.3". A line with fewer than two
                    // characters after the key makes the range throw.
                    rawidentifyvalues[NormalIdFirmwareKey] = line[(line.IndexOf(NormalIdFirmwareKey, StringComparison.OrdinalIgnoreCase) + NormalIdFirmwareKey.Length + 2)..];
                }
                else if (line.Contains(NormalIdFieldTrialKey, StringComparison.OrdinalIgnoreCase))
                {
                    rawidentifyvalues[NormalIdFieldTrialKey] = string.Empty;
                }
                else if (line.Contains(NormalIdBuiltForKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Skips only one character after the key, so "Built for ABC" gives 0 + 9 + 1 =
                    // 10, which yields "ABC".
                    rawidentifyvalues[NormalIdBuiltForKey] = line[(line.IndexOf(NormalIdBuiltForKey, StringComparison.OrdinalIgnoreCase) + NormalIdBuiltForKey.Length + 1)..];
                }
                else if (line.Contains(NormalIdHardwareKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Skips two characters after "Hardware", as the firmware branch does.
                    rawidentifyvalues[NormalIdHardwareKey] = line[(line.IndexOf(NormalIdHardwareKey, StringComparison.OrdinalIgnoreCase) + NormalIdHardwareKey.Length + 2)..];
                }
                else if (line.Contains(NormalIdNccKey, StringComparison.OrdinalIgnoreCase)
                    || line.Contains(UpdaterIdNccKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Takes the rest of the line two characters past "NCC". Any line containing
                    // "NCC" that no earlier branch caught lands here.
                    rawidentifyvalues[NormalIdNccKey] = line[(line.IndexOf(NormalIdNccKey, StringComparison.OrdinalIgnoreCase) + NormalIdNccKey.Length + 2)..];
                }
                else if (line.Contains(UpdaterIdUidKey, StringComparison.OrdinalIgnoreCase)
                    || line.Contains(UpdaterIdUidKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Skips one character after "UID".
                    rawidentifyvalues[NormalIdUidKey] = line[(line.IndexOf(NormalIdUidKey, StringComparison.OrdinalIgnoreCase) + NormalIdUidKey.Length + 1)..];
                }
                else if (line.Contains(UpdaterIdDimmerCoreKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Skips two characters after "Dimmer Core".
                    rawidentifyvalues[UpdaterIdDimmerCoreKey] = line[(line.IndexOf(UpdaterIdDimmerCoreKey, StringComparison.OrdinalIgnoreCase) + UpdaterIdDimmerCoreKey.Length + 2)..];
                }
                else if (line.Contains(UpdaterIdTargetDetectedKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Takes everything from two characters past the first colon, not from the
                    // key's position.
                    rawidentifyvalues[UpdaterIdTargetDetectedKey] = line[(line.IndexOf(":", StringComparison.OrdinalIgnoreCase) + 2)..];
                }
            }
        }

        protected override void ProcessNccIdResponse(string[]? values)
        {
            // This device has no separate NCC identification reply.
            throw new NotSupportedException("NCC identification command not supported by device");
        }

        protected override void ProcessNccUpdateResponse(string[]? values)
        {
            if (values == null)
            {
                return;
            }

            if (rawnccupdatevalues == null)
            {
                return;
            }

            foreach (var line in values)
            {
                // Skips any line that contains the text of the NCC update command, "bl 0\r".
                if (line.Contains(string.Format(ControlledItemUpdateCommand, 0), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string value = line;
                // Strips a leading ">" prompt so the stored key matches NccUpdateStarted or
                // NccUpdateComplete after trimming.
                if (value.StartsWith(">", StringComparison.OrdinalIgnoreCase))
                {
                    value = line[1..];
                }

                rawnccupdatevalues[value.Trim()] = string.Empty;
            }
        }

        protected override void SendDeviceSpecificBootLoaderCommand(SerialPort port)
        {
            // Each Send method checks for a non-null port and an open connection before writing.
            // They throw ArgumentNullException and a plain Exception respectively.
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            if (!port.IsOpen)
            {
                throw new Exception("Not connected to device");
            }

            // Writes the whole command once, then writes it again one character at a time with a
            // 500 ms pause after each. For the three characters of "bl\r" this blocks the calling
            // thread for about 1.5 seconds.
            port.Write(BootLoaderCommand);
            foreach (var c in BootLoaderCommand)
            {
                port.Write($"{c}");
                Thread.Sleep(500);
            }
        }

        protected override void SendDeviceSpecificControlledItemInformationCommand(SerialPort port, int controlleditemid)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            if (!port.IsOpen)
            {
                throw new Exception("Not connected to device");
            }

            // Channel 3 sends "di 3\r". The reply is parsed by
            // ProcessControlledItemInformationResponse.
            port.Write(string.Format(ControlledItemInformationCommand, controlleditemid));
        }

        protected override void SendDeviceSpecificControlledItemUpdateCommand(SerialPort port, int controlleditemid)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            if (!port.IsOpen)
            {
                throw new Exception("Not connected to device");
            }

            // Channel 3 sends "bl 3\r". Channel 0 would send the same text as the NCC update.
            port.Write(string.Format(ControlledItemUpdateCommand, controlleditemid));
        }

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

            // Sends "id\r". The reply shape depends on whether the normal firmware or the updater
            // answers.
            port.Write(IdentificationCommand);
        }

        protected override void SendDeviceSpecificNccIdCommand(SerialPort port)
        {
            // Throws NotSupportedException, so callers must not request NCC identification from
            // this device.
            throw new NotSupportedException("NCC identification command not supported by device");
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

            // The NCC update is the bl command with 0. ProcessNccUpdateResponse filters out lines
            // containing this command text.
            port.Write(string.Format(ControlledItemUpdateCommand, 0));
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

            // Sends "rs\r" without waiting for a reply.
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

            // Sends "us\r". Either the normal or the updater status key set may come back.
            port.Write(UnitStatusCommand);
        }
    }
}
