/*
 * Drives a dimmer unit over a serial port with short text commands and turns its line-based
 * replies into key/value dictionaries inherited from the base class. The SendDeviceSpecific*
 * methods write commands to a port that must already be open. The Process*Response methods fold
 * received lines into one dictionary per reply type, and the HaveFull*Response predicates check
 * the keys gathered so far to decide whether a reply is complete. One set of key constants serves
 * both the normal and the updater firmware, and the predicates pick a layout by which marker key
 * has arrived. NCC identification is not offered, and both of its methods throw
 * NotSupportedException.
 */
using System.Linq;

namespace IxneNor.CBus.Models
{
    public class DigitalDimmerFirmwareSerialInterface : BaseFirmwareSerialInterface
    {
        /// <summary>
        /// Every command ends in a carriage return and is written as it stands by the
        /// SendDeviceSpecific* methods.
        /// </summary>
        public const string IdentificationCommand = "id\r";
        public const string UnitStatusCommand = "us\r";
        public const string RestartCommand = "rs\r";
        public const string BootLoaderCommand = "bl\r";
        /// <summary>
        /// Shares the "bl" text with BootLoaderCommand but takes an argument: the channel number
        /// for a dimmer channel update, or 0 for the NCC update. That makes "bl 0\r" the echo that
        /// ProcessNccUpdateResponse skips.
        /// </summary>
        public const string ControlledItemUpdateCommand = "bl {0}\r";
        /// <summary>
        /// The placeholder is filled with the channel id, so channel 2 is sent as "di 2\r".
        /// </summary>
        public const string ControlledItemInformationCommand = "di {0}\r";
        public const string InvalidCommandResponse = "COMMAND NOT VALID";
        /// <summary>
        /// ProcessIdResponse matches these texts case-insensitively with Contains. The updater
        /// constants below repeat several of the same texts, so keys written under the Normal*
        /// names also satisfy the updater checks.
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
        public const string UpdaterIdBuiltForKey = "Firmware Updater Built for Dimmer";
        public const string UpdaterIdNccKey = "NCC";
        public const string UpdaterIdDimmerCoreKey = "Dimmer Core";
        public const string UpdaterIdTargetDetectedKey = "Target Detected";
        public const string UpdaterIdUidKey = "UID";
        /// <summary>
        /// The 23 constants from here through the I2C key are exactly the set
        /// HaveFullDeviceStatusResponse requires from the normal firmware, which is why it
        /// pre-checks for at least 23 entries.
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
        /// The updater firmware reports status per channel, and the "{0}" placeholders take 1-based
        /// channel numbers, e.g. "Ch 3" for the third channel.
        /// </summary>
        public const string UpdaterDeviceStatusNccStatusKey = "NCC";
        public const string UpdaterDeviceStatusChannelStatusKey = "Ch {0}";
        public const string UpdaterDeviceStatusNccInitiatingKey = "Initiating NCC Update";
        public const string UpdaterDeviceStatusChannelInitiatingKey = "Initiating Dimmer Channel {0} Update";
        public const string UpdaterDeviceStatusChannelUpdatingKey = "Ch {0}: Updating";
        /// <summary>
        /// HaveFullControlledItemUpdateResponse never formats this key; it searches every key for
        /// the "Failed at stage" substring instead.
        /// </summary>
        public const string UpdaterDeviceStatusChannelUpdateFailedKey = "Ch {0} Failed at stage";
        public const string UpdaterDeviceStatusChannelStatusOfflineKey = "Ch {0}: Offline";
        public const string UpdaterDeviceStatusUpdateInProgressKey = "Update already in progress";
        public const string UpdaterDeviceStatusNccUpdateSuccessfulKey = "NCC Update Successful";
        public const string UpdaterDeviceStatusChannelUpdateSuccessfulKey = "Ch {0} Update Successful";
        /// <summary>
        /// Same texts as the updater keys for NCC initiation and success; HaveFullNccUpdateResponse
        /// needs both to be present.
        /// </summary>
        public const string NccUpdateStarted = "Initiating NCC Update";
        public const string NccUpdateComplete = "NCC Update Successful";
        /// <summary>
        /// HaveFullControlledItemInformationResponse requires all 17 channel keys from here to the
        /// end. Each one is the text before the colon on one reply line.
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
        /// Builds the port from the inherited line settings with DTR and RTS asserted. The port is
        /// returned unopened, and the SendDeviceSpecific* methods refuse to write until it has been
        /// opened.
        /// </summary>
        protected override System.IO.Ports.SerialPort CreateSerialPort(string portid)
        {
            var port = new System.IO.Ports.SerialPort(portid, BaudRate, Parity, DataBits, StopBits)
            {
                Handshake = Handshake,
                DtrEnable = true,
                RtsEnable = true,
            };
            return port;
        }

        /// <summary>
        /// Complete only when the base check passes and all 17 channel keys have been parsed.
        /// ProcessControlledItemInformationResponse drops lines with more than one colon, so a
        /// channel line whose value holds a colon leaves its key missing and this stays false.
        /// </summary>
        protected override bool HaveFullControlledItemInformationResponse(System.Collections.Generic.IDictionary<string, string> received, int controlleditemid)
        {
            var haveallvalues = base.HaveFullControlledItemInformationResponse(received, controlleditemid) &&
                received.ContainsKey(ChannelConfigKey) &&
                received.ContainsKey(ChannelCBusAssignmentKey) &&
                received.ContainsKey(ChannelMinLevelKey) &&
                received.ContainsKey(ChannelMaxLevelKey) &&
                received.ContainsKey(ChannelLogicEnableKey) &&
                received.ContainsKey(ChannelPowerOnDelayKey) &&
                received.ContainsKey(ChannelLevelStoreEnabledKey) &&
                received.ContainsKey(ChannelDimmerModeKey) &&
                received.ContainsKey(ChannelDimmerModeOverriddenKey) &&
                received.ContainsKey(ChannelDimmingCurveKey) &&
                received.ContainsKey(ChannelProfileKey) &&
                received.ContainsKey(ChannelWBOKey) &&
                received.ContainsKey(ChannelDimmerCoreInfoKey) &&
                received.ContainsKey(ChannelFirmwareVersionKey) &&
                received.ContainsKey(ChannelHardwareVersionKey) &&
                received.ContainsKey(ChannelMinConductionTimeKey) &&
                received.ContainsKey(ChannelMaxConductionTimeKey);
            return haveallvalues;
        }

        /// <summary>
        /// Requires the base check, then this channel's initiating line, then either this channel's
        /// success line or any key containing "Failed at stage". For channelid 3 that means
        /// "Initiating Dimmer Channel 3 Update" plus "Ch 3 Update Successful" or a failure line.
        /// The failure test ignores the channel number, so a failure line for another channel also
        /// returns true.
        /// </summary>
        protected override bool HaveFullControlledItemUpdateResponse(System.Collections.Generic.IDictionary<string, string> received, int channelid)
        {
            if (base.HaveFullControlledItemUpdateResponse(received, channelid))
            {
                if (received.ContainsKey(string.Format(UpdaterDeviceStatusChannelInitiatingKey, channelid)))
                {
                    return received.ContainsKey(string.Format(UpdaterDeviceStatusChannelUpdateSuccessfulKey, channelid)) || received.Any(x => x.Key.Contains("Failed at stage", System.StringComparison.OrdinalIgnoreCase));
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts two layouts. Normal firmware reports "Unit Status" and the 23 status keys, while
        /// updater firmware reports an "NCC" line plus one "Ch N" line per channel. Null or empty
        /// input is never complete.
        /// </summary>
        protected override bool HaveFullDeviceStatusResponse(System.Collections.Generic.IDictionary<string, string> received)
        {
            if (received == null)
            {
                return false;
            }
            if (!received.Any())
            {
                return false;
            }
            // The count test is only a cheap precheck and extra keys are allowed. With fewer than
            // 23 entries the method falls through to the updater test rather than returning false
            // at once.
            if (received.ContainsKey(NormalDeviceStatusUnitStatusKey) && received.Count >= 23)
            {
                return received.ContainsKey(NormalDeviceStatusUnitStatusKey) &&
                    received.ContainsKey(NormalDeviceStatusInternalTempKey) &&
                    received.ContainsKey(NormalDeviceStatusPowerSupplyEnabledKey) &&
                    received.ContainsKey(NormalDeviceStatusPowerSupplyLoadKey) &&
                    received.ContainsKey(NormalDeviceStatusCBusStatusKey) &&
                    received.ContainsKey(NormalDeviceStatusAppUptimeKey) &&
                    received.ContainsKey(NormalDeviceStatusNCCUptimeKey) &&
                    received.ContainsKey(NormalDeviceStatusPowerStateKey) &&
                    received.ContainsKey(NormalDeviceStatusPgReadingKey) &&
                    received.ContainsKey(NormalDeviceStatusUnitFlagsKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromInitFailKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromVersionMismatchKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromBlankKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromFactoryDefaultKey) &&
                    received.ContainsKey(NormalDeviceStatusCBusOfflineKey) &&
                    received.ContainsKey(NormalDeviceStatusCBusMacUpdateKey) &&
                    received.ContainsKey(NormalDeviceStatusUnitOverTemperatureKey) &&
                    received.ContainsKey(NormalDeviceStatusPcbTestModeKey) &&
                    received.ContainsKey(NormalDeviceStatusFGTestModeKey) &&
                    received.ContainsKey(NormalDeviceStatusMainsPowerPresentKey) &&
                    received.ContainsKey(NormalDeviceStatusMainsPowerStableKey) &&
                    received.ContainsKey(NormalDeviceStatusUSBPowerPresentKey) &&
                    received.ContainsKey(NormalDeviceStatusI2CTransactionFailuresKey);
            }
            if (received.ContainsKey(UpdaterDeviceStatusNccStatusKey))
            {
                // ControlledItemCount sets how many "Ch N" keys are needed. Only 4 and 8 are
                // handled, so any other count leaves the switch and returns false.
                switch (ControlledItemCount)
                {
                    case 4:
                        return received.ContainsKey(UpdaterDeviceStatusNccStatusKey) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 1)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 2)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 3)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 4));
                    case 8:
                        return received.ContainsKey(UpdaterDeviceStatusNccStatusKey) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 1)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 2)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 3)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 4)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 5)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 6)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 7)) &&
                        received.ContainsKey(string.Format(UpdaterDeviceStatusChannelStatusKey, 8));
                }
            }
            return false;
        }

        /// <summary>
        /// After the base check, the "Firmware Updater Built for Dimmer" key selects the updater
        /// layout, which also needs the dimmer core and target detected lines. Otherwise the normal
        /// layout needs hardware and "Built for" values, and the field trial marker is optional.
        /// ProcessIdResponse stores the updater marker under the whole trimmed line, so the key
        /// exists only when that trimmed line is the marker text itself.
        /// </summary>
        protected override bool HaveFullIdResponse(System.Collections.Generic.IDictionary<string, string> received)
        {
            if (!base.HaveFullIdResponse(received))
            {
                return false;
            }
            if (received.ContainsKey(UpdaterIdBuiltForKey))
            {
                return received.ContainsKey(UpdaterIdManufacturerKey) &&
                    received.ContainsKey(UpdaterIdModelKey) &&
                    received.ContainsKey(UpdaterIdFirmwareKey) &&
                    received.ContainsKey(UpdaterIdBuiltForKey) &&
                    received.ContainsKey(UpdaterIdNccKey) &&
                    received.ContainsKey(UpdaterIdDimmerCoreKey) &&
                    received.ContainsKey(UpdaterIdTargetDetectedKey) &&
                    received.ContainsKey(UpdaterIdUidKey);
            }
            // The manufacturer key is stored under the constant whenever a line contains the
            // manufacturer text.
            return received.ContainsKey(NormalIdManufacturerKey) &&
                received.ContainsKey(NormalIdModelKey) &&
                received.ContainsKey(NormalIdFirmwareKey) &&
                received.ContainsKey(NormalIdBuiltForKey) &&
                received.ContainsKey(NormalIdHardwareKey) &&
                received.ContainsKey(NormalIdNccKey) &&
                received.ContainsKey(NormalIdUidKey);
        }

        /// <summary>
        /// Complete when the base check passes and ProcessNccUpdateResponse has stored both the
        /// initiation and the success lines. That method strips a leading "&gt;", so the stored
        /// keys match these constants.
        /// </summary>
        protected override bool HaveFullNccUpdateResponse(System.Collections.Generic.IDictionary<string, string> received)
        {
            return base.HaveFullNccUpdateResponse(received) &&
                received.ContainsKey(NccUpdateStarted) &&
                received.ContainsKey(NccUpdateComplete);
        }

        /// <summary>
        /// Splits each non-blank line on ':' into a trimmed key and value, e.g. "Min Level: 10"
        /// gives key "Min Level" and value "10". A line with no colon becomes a key with an empty
        /// value, and a line with two or more colons is dropped. Repeated keys keep the last value,
        /// and the method does nothing when either the lines or the target dictionary is null.
        /// </summary>
        protected override void ProcessControlledItemInformationResponse(string[] values)
        {
            if (values == null)
            {
                return;
            }
            if (rawcontrollediteminfovalues == null)
            {
                return;
            }
            foreach (var value in values)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }
                var tkey = value.Trim().Split(':');
                if (tkey.Length == 1)
                {
                    rawcontrollediteminfovalues[tkey[0].Trim()] = string.Empty;
                    continue;
                }
                if (tkey.Length == 2)
                {
                    rawcontrollediteminfovalues[tkey[0].Trim()] = tkey[1].Trim();
                    continue;
                }
            }
        }

        /// <summary>
        /// Turns every line into a key with an empty value, because
        /// HaveFullControlledItemUpdateResponse only checks whether progress lines are present.
        /// Unlike the colon-splitting parsers, this one does not filter out blank lines.
        /// </summary>
        protected override void ProcessControlledItemUpdateResponse(string[] values)
        {
            if (values == null)
            {
                return;
            }
            if (rawchannelupdatevalues == null)
            {
                return;
            }
            foreach (var value in values)
            {
                var fullkey = value;
                // Drops one leading ">", so ">Ch 2 Update Successful" is stored as "Ch 2 Update
                // Successful" and matches the formatted key.
                if (fullkey.StartsWith(">", System.StringComparison.OrdinalIgnoreCase))
                {
                    fullkey = value.Substring(1, value.Length - 1);
                }
                rawchannelupdatevalues[fullkey.Trim()] = string.Empty;
                continue;
            }
        }

        /// <summary>
        /// Uses the same colon split as ProcessControlledItemInformationResponse, plus one special
        /// case for the "EEPROM Blank" line, which has no colon.
        /// </summary>
        protected override void ProcessDeviceStatusResponse(string[] values)
        {
            if (values == null)
            {
                return;
            }
            if (rawdevicestatusvalues == null)
            {
                return;
            }
            foreach (var value in values)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }
                var tkey = value.Trim().Split(':');
                if (tkey.Length == 1)
                {
                    // Takes the value as the third space-separated word: "EEPROM Blank 1" splits
                    // into "EEPROM", "Blank", "1" and stores "1". The split is on single spaces,
                    // so the line needs at least three parts, and a double space shifts the index.
                    if (tkey[0].StartsWith(NormalDeviceStatusEepromBlankKey, System.StringComparison.OrdinalIgnoreCase))
                    {
                        tkey = value.Trim().Split(' ');
                        rawdevicestatusvalues[NormalDeviceStatusEepromBlankKey] = tkey[2].Trim();
                    }
                    else
                    {
                        rawdevicestatusvalues[tkey[0].Trim()] = string.Empty;
                    }
                    continue;
                }
                if (tkey.Length == 2)
                {
                    rawdevicestatusvalues[tkey[0].Trim()] = tkey[1].Trim();
                    continue;
                }
            }
        }

        /// <summary>
        /// Tests each line against the known markers in a fixed order and stops at the first match,
        /// so the order matters. Manufacturer is tested before model and firmware, and the updater
        /// "Built for" marker comes before the plain "Firmware" test that its text would also
        /// satisfy. Matching is case-insensitive Contains, and each value is cut from the line just
        /// after its marker.
        /// </summary>
        protected override void ProcessIdResponse(string[] values)
        {
            if (values == null)
            {
                return;
            }
            if (rawidentifyvalues == null)
            {
                return;
            }
            foreach (var value in values)
            {
                // The manufacturer line is kept under its full trimmed text and also under the
                // constant.
                if (value.Contains(NormalIdManufacturerKey, System.StringComparison.OrdinalIgnoreCase) || value.Contains(UpdaterIdManufacturerKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    rawidentifyvalues[value.Trim()] = string.Empty;
                    rawidentifyvalues[NormalIdManufacturerKey] = string.Empty;
                    // The model text can share the manufacturer line. It is recorded here because
                    // the continue below skips the separate model test.
                    if (value.Contains(NormalIdModelKey, System.StringComparison.OrdinalIgnoreCase) || value.Contains(UpdaterIdModelKey, System.StringComparison.OrdinalIgnoreCase))
                    {
                        rawidentifyvalues[NormalIdModelKey] = string.Empty;
                    }
                    continue;
                }
                if (value.Contains(NormalIdModelKey, System.StringComparison.OrdinalIgnoreCase) || value.Contains(UpdaterIdModelKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    rawidentifyvalues[NormalIdModelKey] = string.Empty;
                    continue;
                }
                if (value.Contains(UpdaterIdBuiltForKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    rawidentifyvalues[value.Trim()] = string.Empty;
                    continue;
                }
                if (value.Contains(NormalIdFirmwareKey, System.StringComparison.OrdinalIgnoreCase) || value.Contains(UpdaterIdFirmwareKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Skips the marker plus two characters, the colon and a space: "Firmware:
                    // 1.2.3" starts at 0 + 8 + 2 = 10 and stores "1.2.3". A line that ends right
                    // after the marker makes Substring throw.
                    rawidentifyvalues[NormalIdFirmwareKey] = value.Substring(value.IndexOf(NormalIdFirmwareKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdFirmwareKey.Length + 2, value.Length - (value.IndexOf(NormalIdFirmwareKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdFirmwareKey.Length + 2));
                    continue;
                }
                if (value.Contains(NormalIdFieldTrialKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    rawidentifyvalues[NormalIdFieldTrialKey] = string.Empty;
                    continue;
                }
                if (value.Contains(NormalIdBuiltForKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Skips the marker and only one character, so "Built for X" stores "X".
                    rawidentifyvalues[NormalIdBuiltForKey] = value.Substring(value.IndexOf(NormalIdBuiltForKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdBuiltForKey.Length + 1, value.Length - (value.IndexOf(NormalIdBuiltForKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdBuiltForKey.Length + 1));
                    continue;
                }
                if (value.Contains(NormalIdHardwareKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Same offset as firmware: "Hardware: B" starts at 8 + 2 and stores "B".
                    rawidentifyvalues[NormalIdHardwareKey] = value.Substring(value.IndexOf(NormalIdHardwareKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdHardwareKey.Length + 2, value.Length - (value.IndexOf(NormalIdHardwareKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdHardwareKey.Length + 2));
                    continue;
                }
                if (value.Contains(NormalIdNccKey, System.StringComparison.OrdinalIgnoreCase) || value.Contains(UpdaterIdNccKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Both constants hold "NCC", so either test matches the same lines; the value
                    // starts two characters after the marker.
                    rawidentifyvalues[NormalIdNccKey] = value.Substring(value.IndexOf(NormalIdNccKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdNccKey.Length + 2, value.Length - (value.IndexOf(NormalIdNccKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdNccKey.Length + 2));
                    continue;
                }
                if (value.Contains(NormalIdUidKey, System.StringComparison.OrdinalIgnoreCase) || value.Contains(UpdaterIdUidKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Skips only one character after the marker, e.g. "UID:ABC" stores "ABC".
                    rawidentifyvalues[NormalIdUidKey] = value.Substring(value.IndexOf(NormalIdUidKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdUidKey.Length + 1, value.Length - (value.IndexOf(NormalIdUidKey, System.StringComparison.OrdinalIgnoreCase) + NormalIdUidKey.Length + 1));
                    continue;
                }
                if (value.Contains(UpdaterIdDimmerCoreKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    rawidentifyvalues[UpdaterIdDimmerCoreKey] = value.Substring(value.IndexOf(UpdaterIdDimmerCoreKey, System.StringComparison.OrdinalIgnoreCase) + UpdaterIdDimmerCoreKey.Length + 2, value.Length - (value.IndexOf(UpdaterIdDimmerCoreKey, System.StringComparison.OrdinalIgnoreCase) + UpdaterIdDimmerCoreKey.Length + 2));
                    continue;
                }
                if (value.Contains(UpdaterIdTargetDetectedKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Here the offset comes from the first colon rather than the marker, so
                    // "Target Detected: X" stores "X".
                    rawidentifyvalues[UpdaterIdTargetDetectedKey] = value.Substring(value.IndexOf(":", System.StringComparison.OrdinalIgnoreCase) + 2, value.Length - (value.IndexOf(":", System.StringComparison.OrdinalIgnoreCase) + 2));
                    continue;
                }
            }
        }


        /// <summary>
        /// Not offered by this device; every call throws NotSupportedException, as
        /// SendDeviceSpecificNccIdCommand does.
        /// </summary>
        protected override void ProcessNccIdResponse(string[] values)
        {
            throw new System.NotSupportedException("NCC identification command not supported by device");
        }

        /// <summary>
        /// Stores every line as a presence key after skipping the echoed "bl 0\r" command and
        /// stripping one leading "&gt;". The echo test includes the trailing carriage return, so a
        /// line is skipped only while it still contains that character.
        /// </summary>
        protected override void ProcessNccUpdateResponse(string[] values)
        {
            if (values == null)
            {
                return;
            }
            if (rawnccupdatevalues == null)
            {
                return;
            }
            foreach (var value in values)
            {
                if (value.Contains(string.Format(ControlledItemUpdateCommand, 0), System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var fullkey = value;
                if (fullkey.StartsWith(">", System.StringComparison.OrdinalIgnoreCase))
                {
                    fullkey = value.Substring(1, value.Length - 1);
                }
                rawnccupdatevalues[fullkey.Trim()] = string.Empty;
                continue;

            }
        }

        /// <summary>
        /// Writes "bl\r" in one go, then again one character at a time with a 500 ms pause after
        /// each. After the first write the call therefore blocks the thread for about 3 × 500 =
        /// 1500 ms.
        /// </summary>
        protected override void SendDeviceSpecificBootLoaderCommand(System.IO.Ports.SerialPort port)
        {
            // Every sender uses the same guards: a null port throws ArgumentNullException and a
            // closed port throws a plain Exception. None of them opens the port.
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            port.Write(BootLoaderCommand);
            foreach (var t in BootLoaderCommand)
            {
                port.Write($"{t}");
                System.Threading.Thread.Sleep(500);
            }
        }

        protected override void SendDeviceSpecificControlledItemInformationCommand(System.IO.Ports.SerialPort port, int controlleditemid)
        {
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            // Sends "di N\r"; the id is not range-checked.
            port.Write(string.Format(ControlledItemInformationCommand, controlleditemid));
        }

        protected override void SendDeviceSpecificControlledItemUpdateCommand(System.IO.Ports.SerialPort port, int controlleditemid)
        {
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            // Sends "bl N\r" for a channel, e.g. "bl 4\r" for channel 4, again with no range
            // check.
            port.Write(string.Format(ControlledItemUpdateCommand, controlleditemid));
        }

        protected override void SendDeviceSpecificIdCommand(System.IO.Ports.SerialPort port)
        {
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            port.Write(IdentificationCommand);
        }

        protected override void SendDeviceSpecificNccIdCommand(System.IO.Ports.SerialPort port)
        {
            // Always throws, because the device offers no separate NCC identification.
            throw new System.NotSupportedException("NCC identification command not supported by device");
        }

        protected override void SendDeviceSpecificNccUpdateCommand(System.IO.Ports.SerialPort port)
        {
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            // Addresses the NCC as channel 0 of the update command, which gives "bl 0\r".
            port.Write(string.Format(ControlledItemUpdateCommand, 0));
        }

        protected override void SendDeviceSpecificRestartCommand(System.IO.Ports.SerialPort port)
        {
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            // No Process method in this class parses a reply to the restart text.
            port.Write(RestartCommand);
        }

        protected override void SendDeviceSpecificStatusCommand(System.IO.Ports.SerialPort port)
        {
            if (port == null)
            {
                throw new System.ArgumentNullException("port");
            }
            if (!port.IsOpen)
            {
                throw new System.Exception("Not connected to device");
            }
            // Written as one string, unlike the paced bootloader command.
            port.Write(UnitStatusCommand);
        }
    }
}
