/*
 * Drives a key input unit over a serial line using short text commands, each ended by a carriage
 * return. The SendDeviceSpecific methods check the port and write one command. The Process methods
 * take the reply split into lines and write what they recognise into the raw dictionaries, keyed
 * by the constants declared here. The HaveFull methods then check that a dictionary holds every
 * key the matching Process method writes, so a reply can be judged complete only after all its
 * lines are parsed. Both NCC identification methods throw NotSupportedException instead of talking
 * to the device.
 */
namespace IxneNor.CBus.Models;

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

/// <summary>
/// Defines the <see cref="KeyInputFirmwareSerialInterface"/>
/// </summary>
public class KeyInputFirmwareSerialInterface : BaseFirmwareSerialInterface
{
    #region Fields

    /// <summary>
    /// Defines the IdentificationCommand
    /// </summary>
    public const string IdentificationCommand = "id\r";

    /// <summary>
    /// Defines the UnitStatusCommand
    /// </summary>
    public const string UnitStatusCommand = "us\r";

    /// <summary>
    /// Defines the RestartCommand
    /// </summary>
    public const string RestartCommand = "rs\r";

    /// <summary>
    /// Defines the BootLoaderCommand
    /// </summary>
    public const string BootLoaderCommand = "bl\r";

    /// <summary>
    /// Defines the ControlledItemUpdateCommand
    /// </summary>
    public const string ControlledItemUpdateCommand = "bl {0}\r";

    /// <summary>
    /// Defines the ControlledItemInformationCommand
    /// </summary>
    public const string ControlledItemInformationCommand = "di {0}\r";

    /// <summary>
    /// Defines the InvalidCommandResponse
    /// </summary>
    public const string InvalidCommandResponse = "COMMAND NOT VALID";

    /// <summary>
    /// Defines the NormalIdManufacturerKey
    /// </summary>
    public const string NormalIdManufacturerKey = "Zallanex-Electric";

    /// <summary>
    /// Defines the NormalIdModelKey
    /// </summary>
    public const string NormalIdModelKey = "C-Bus Key Input";

    /// <summary>
    /// Defines the NormalIdFirmwareKey
    /// </summary>
    public const string NormalIdFirmwareKey = "Firmware";

    /// <summary>
    /// Defines the NormalIdBuiltForKey
    /// </summary>
    public const string NormalIdBuiltForKey = "key build";

    /// <summary>
    /// Defines the NormalIdConfiguredForKey
    /// </summary>
    public const string NormalIdConfiguredForKey = "Configured for";

    /// <summary>
    /// Defines the NormalIdHardwareKey
    /// </summary>
    public const string NormalIdHardwareKey = "Hardware";

    /// <summary>
    /// Defines the NormalIdNccKey
    /// </summary>
    public const string NormalIdNccKey = "NCC";

    /// <summary>
    /// Defines the NormalIdUidKey
    /// </summary>
    public const string NormalIdUidKey = "UID";

    /// <summary>
    /// Defines the NormalDeviceStatusUnitStatusKey
    /// </summary>
    public const string NormalDeviceStatusUnitStatusKey = "Unit Status";

    /// <summary>
    /// Defines the NormalDeviceStatusTemperatureKey
    /// </summary>
    public const string NormalDeviceStatusTemperatureKey = "Temperature";

    /// <summary>
    /// Defines the NormalDeviceStatusRawKey
    /// </summary>
    public const string NormalDeviceStatusRawKey = "(raw)";

    /// <summary>
    /// Defines the NormalDeviceStatusAdjustedKey
    /// </summary>
    public const string NormalDeviceStatusAdjustedKey = "(adjusted)";

    /// <summary>
    /// Defines the NormalDeviceStatusOffsetKey
    /// </summary>
    public const string NormalDeviceStatusOffsetKey = "(offset)";

    /// <summary>
    /// Defines the NormalDeviceStatusHumidityKey
    /// </summary>
    public const string NormalDeviceStatusHumidityKey = "Humidity";

    /// <summary>
    /// Defines the NormalDeviceStatusCBusStatusKey
    /// </summary>
    public const string NormalDeviceStatusCBusStatusKey = "C-Bus";

    /// <summary>
    /// Defines the NormalDeviceStatusAppUptimeKey
    /// </summary>
    public const string NormalDeviceStatusAppUptimeKey = "APP Uptime";

    /// <summary>
    /// Defines the NormalDeviceStatusNCCUptimeKey
    /// </summary>
    public const string NormalDeviceStatusNCCUptimeKey = "NCC Uptime";

    /// <summary>
    /// Defines the NormalDeviceStatusUnitFlagsKey
    /// </summary>
    public const string NormalDeviceStatusUnitFlagsKey = "Unit Flags";

    /// <summary>
    /// Defines the NormalDeviceStatusEepromInitFailKey
    /// </summary>
    public const string NormalDeviceStatusEepromInitFailKey = "EEPROM Init Fail";

    /// <summary>
    /// Defines the NormalDeviceStatusEepromVersionMismatchKey
    /// </summary>
    public const string NormalDeviceStatusEepromVersionMismatchKey = "EEPROM Version Mismatch";

    /// <summary>
    /// Defines the NormalDeviceStatusEepromBlankKey
    /// </summary>
    public const string NormalDeviceStatusEepromBlankKey = "EEPROM Blank";

    /// <summary>
    /// Defines the NormalDeviceStatusEepromFactoryDefaultKey
    /// </summary>
    public const string NormalDeviceStatusEepromFactoryDefaultKey = "EEPROM Factory Default";

    /// <summary>
    /// Defines the NormalDeviceStatusCBusOfflineKey
    /// </summary>
    public const string NormalDeviceStatusCBusOfflineKey = "C-Bus Offline";

    /// <summary>
    /// Defines the NormalDeviceStatusMacUpdateKey
    /// </summary>
    public const string NormalDeviceStatusMacUpdateKey = "C-Bus MAC Update in Progress";

    /// <summary>
    /// Defines the NormalDeviceStatusHighTempAlarmKey
    /// </summary>
    public const string NormalDeviceStatusHighTempAlarmKey = "High Temperature Alarm";

    /// <summary>
    /// Defines the NormalDeviceStatusLowTempAlarmKey
    /// </summary>
    public const string NormalDeviceStatusLowTempAlarmKey = "Low Temperature Alarm";

    /// <summary>
    /// Defines the NormalDeviceStatusHighHumidAlarmKey
    /// </summary>
    public const string NormalDeviceStatusHighHumidAlarmKey = "High Humidity Alarm";

    /// <summary>
    /// Defines the NormalDeviceStatusLowHumidAlarmKey
    /// </summary>
    public const string NormalDeviceStatusLowHumidAlarmKey = "Low Humidity Alarm";

    /// <summary>
    /// Defines the NormalDeviceStatusPcbTestModeKey
    /// </summary>
    public const string NormalDeviceStatusPcbTestModeKey = "PCB Test Mode";

    /// <summary>
    /// Defines the NormalDeviceStatusFGTestModeKey
    /// </summary>
    public const string NormalDeviceStatusFGTestModeKey = "FG Test Mode";

    /// <summary>
    /// Defines the NormalDeviceStatusDBOverflowKey
    /// </summary>
    public const string NormalDeviceStatusDBOverflowKey = "Database Overflow";

    /// <summary>
    /// Defines the NccUpdateStarted
    /// </summary>
    public const string NccUpdateStarted = "Initiating NCC Update";

    /// <summary>
    /// Defines the NccUpdateComplete
    /// </summary>
    public const string NccUpdateComplete = "NCC Update Successful";

    #endregion

    #region Methods

    /// <summary>
    /// The CreateSerialPort
    /// </summary>
    /// <param name="portid">The portid<see cref="string"/></param>
    /// <returns>The <see cref="SerialPort"/></returns>
    protected override SerialPort CreateSerialPort(string portid) => new SerialPort(portid, BaudRate, Parity, DataBits, StopBits) { Handshake = Handshake, DtrEnable = true, RtsEnable = true };

    /// <summary>
    /// The HaveFullDeviceStatusResponse
    /// </summary>
    /// <param name="received">The received<see cref="IDictionary{string, string}"/></param>
    /// <returns>The <see cref="bool"/></returns>
    protected override bool HaveFullDeviceStatusResponse(IDictionary<string, string> received)
    {
        // A null dictionary means nothing has been collected, so the status reply cannot be
        // complete.
        if (received == null)
        {
            return false;
        }

        // An empty dictionary means no status line has been parsed yet.
        if (!received.Any())
        {
            return false;
        }

        // The Unit Status key acts as a gate: ProcessDeviceStatusResponse stores it from the
        // header line, and without it the key list below is never checked.
        if (received.ContainsKey(NormalDeviceStatusUnitStatusKey))
        {
            // The final check needs 25 distinct keys, so any dictionary with fewer entries can
            // never pass; this returns early and skips the 25 lookups.
            if (received.Count < 25)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        // Each name must match what ProcessDeviceStatusResponse writes, including the composed "
        // (raw)", " (adjusted)" and " (offset)" names. Changing a constant or suffix on only one
        // side makes this never return true. Humidity has raw and adjusted entries but no offset
        // entry.
        return received.ContainsKey(NormalDeviceStatusUnitStatusKey) &&
                    received.ContainsKey(NormalDeviceStatusTemperatureKey) &&
                    received.ContainsKey(NormalDeviceStatusTemperatureKey + " (raw)") &&
                    received.ContainsKey(NormalDeviceStatusTemperatureKey + " (adjusted)") &&
                    received.ContainsKey(NormalDeviceStatusTemperatureKey + " (offset)") &&
                    received.ContainsKey(NormalDeviceStatusHumidityKey) &&
                    received.ContainsKey(NormalDeviceStatusHumidityKey + " (raw)") &&
                    received.ContainsKey(NormalDeviceStatusHumidityKey + " (adjusted)") &&
                    received.ContainsKey(NormalDeviceStatusCBusStatusKey) &&
                    received.ContainsKey(NormalDeviceStatusAppUptimeKey) &&
                    received.ContainsKey(NormalDeviceStatusNCCUptimeKey) &&
                    received.ContainsKey(NormalDeviceStatusUnitFlagsKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromInitFailKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromVersionMismatchKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromBlankKey) &&
                    received.ContainsKey(NormalDeviceStatusEepromFactoryDefaultKey) &&
                    received.ContainsKey(NormalDeviceStatusCBusOfflineKey) &&
                    received.ContainsKey(NormalDeviceStatusMacUpdateKey) &&
                    received.ContainsKey(NormalDeviceStatusHighTempAlarmKey) &&
                    received.ContainsKey(NormalDeviceStatusLowTempAlarmKey) &&
                    received.ContainsKey(NormalDeviceStatusHighHumidAlarmKey) &&
                    received.ContainsKey(NormalDeviceStatusLowHumidAlarmKey) &&
                    received.ContainsKey(NormalDeviceStatusPcbTestModeKey) &&
                    received.ContainsKey(NormalDeviceStatusFGTestModeKey) &&
                    received.ContainsKey(NormalDeviceStatusDBOverflowKey);
    }

    /// <summary>
    /// The HaveFullIdResponse
    /// </summary>
    /// <param name="received">The received<see cref="IDictionary{string, string}"/></param>
    /// <returns>The <see cref="bool"/></returns>
    protected override bool HaveFullIdResponse(IDictionary<string, string> received)
    {
        // The base check must pass first; only then are the eight identification keys required.
        if (!base.HaveFullIdResponse(received))
        {
            return false;
        }

        // The manufacturer entry is looked up by the constant, under which ProcessIdResponse
        // stores it whatever else the line holds.
        return received.ContainsKey(NormalIdManufacturerKey) &&
                received.ContainsKey(NormalIdModelKey) &&
                received.ContainsKey(NormalIdFirmwareKey) &&
                received.ContainsKey(NormalIdBuiltForKey) &&
                received.ContainsKey(NormalIdConfiguredForKey) &&
                received.ContainsKey(NormalIdHardwareKey) &&
                received.ContainsKey(NormalIdNccKey) &&
                received.ContainsKey(NormalIdUidKey);
    }

    /// <summary>
    /// The HaveFullNccUpdateResponse
    /// </summary>
    /// <param name="received">The received<see cref="IDictionary{string, string}"/></param>
    /// <returns>The <see cref="bool"/></returns>
    protected override bool HaveFullNccUpdateResponse(IDictionary<string, string> received) => base.HaveFullNccUpdateResponse(received);

    /// <summary>
    /// The ProcessControlledItemInformationResponse
    /// </summary>
    /// <param name="values">The values<see cref="string[]"/></param>
    protected override void ProcessControlledItemInformationResponse(string[] values)
    {
        // A null line array is ignored without error.
        if (values == null)
        {
            return;
        }

        // With no target dictionary the lines are dropped, not buffered, so they cannot be
        // recovered later.
        if (rawcontrollediteminfovalues == null)
        {
            return;
        }

        foreach (var value in values)
        {
            // Blank or whitespace-only lines carry no entry and are skipped.
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            // Splits on every colon, not just the first, which decides which branch below applies.
            var components = value.Trim().Split(":");

            // A line with no colon, such as a heading, becomes a key with an empty value.
            if (components.Length == 1)
            {
                rawcontrollediteminfovalues[components[0].Trim()] = string.Empty;
            }
            else if (components.Length == 2)
            {
                // A line such as "Level: 128" gives key "Level" and value "128". A line with two
                // or more colons, such as a time "10:15:00", splits into three or more parts and
                // is skipped by both branches. A later line with the same key overwrites the
                // earlier one.
                rawcontrollediteminfovalues[components[0].Trim()] = components[1].Trim();
            }
        }
    }

    /// <summary>
    /// The ProcessControlledItemUpdateResponse
    /// </summary>
    /// <param name="values">The values<see cref="string[]"/></param>
    protected override void ProcessControlledItemUpdateResponse(string[] values)
    {
        // A null line array is ignored without error.
        if (values == null)
        {
            return;
        }

        // With no target dictionary the update lines are dropped.
        if (rawchannelupdatevalues == null)
        {
            return;
        }

        foreach (var value in values)
        {
            var val = value;
            // One leading '>' prompt character is removed, so ">OK" and "OK" both end up under the
            // key "OK".
            if (val.StartsWith(">", StringComparison.OrdinalIgnoreCase))
            {
                val = value[1..];
            }

            // The whole trimmed line becomes the key and the value stays empty. Repeated lines
            // fold into one entry, and the indexer overwrites instead of throwing on a duplicate.
            rawchannelupdatevalues[val.Trim()] = string.Empty;
        }
    }

    /// <summary>
    /// The ProcessDeviceStatusResponse
    /// </summary>
    /// <param name="values">The values<see cref="string[]"/></param>
    protected override void ProcessDeviceStatusResponse(string[] values)
    {
        // A null line array is ignored without error.
        if (values == null)
        {
            return;
        }

        // With no target dictionary the status lines are dropped.
        if (rawdevicestatusvalues == null)
        {
            return;
        }

        // Branches are tried in order and the first match wins. Several keys contain others ("High
        // Temperature Alarm" contains "Temperature", "High Humidity Alarm" contains "Humidity"),
        // so reordering the branches sends lines to the wrong key. Matching is case-insensitive.
        foreach (var value in values)
        {
            // The Unit Status line is a header; only its presence is recorded, with an empty
            // value.
            if (value.Contains(NormalDeviceStatusUnitStatusKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusUnitStatusKey] = string.Empty;
            }
            else if (value.Contains(NormalDeviceStatusHighTempAlarmKey, StringComparison.OrdinalIgnoreCase))
            {
                // Alarm values are the text after the first colon: "High Temperature Alarm: Off"
                // gives "Off". With no colon, IndexOf returns -1, the slice starts at 0 and the
                // whole trimmed line is kept.
                rawdevicestatusvalues[NormalDeviceStatusHighTempAlarmKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusLowTempAlarmKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusLowTempAlarmKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusTemperatureKey, StringComparison.OrdinalIgnoreCase))
            {
                // Reached only after both temperature alarm checks fail; the Temperature line is a
                // header stored with an empty value.
                rawdevicestatusvalues[NormalDeviceStatusTemperatureKey] = string.Empty;
            }
            else if (value.Contains(NormalDeviceStatusRawKey, StringComparison.OrdinalIgnoreCase))
            {
                // A line gets here only if it names none of the earlier keys, so a bare reading
                // such as "45.2% (raw)" is expected. A '%' sends it to the humidity raw key and
                // anything else to the temperature raw key. The stored value is the text before
                // the marker, here "45.2%".
                if (value.Contains('%', StringComparison.OrdinalIgnoreCase))
                {
                    rawdevicestatusvalues[NormalDeviceStatusHumidityKey + " (raw)"] = value[..value.IndexOf(NormalDeviceStatusRawKey)].Trim();
                }
                else
                {
                    rawdevicestatusvalues[NormalDeviceStatusTemperatureKey + " (raw)"] = value[..value.IndexOf(NormalDeviceStatusRawKey)].Trim();
                }
            }
            else if (value.Contains(NormalDeviceStatusAdjustedKey, StringComparison.OrdinalIgnoreCase))
            {
                // Same split as the raw branch: a '%' reading goes to humidity adjusted, any other
                // to temperature adjusted, keeping the text before "(adjusted)".
                if (value.Contains('%', StringComparison.OrdinalIgnoreCase))
                {
                    rawdevicestatusvalues[NormalDeviceStatusHumidityKey + " (adjusted)"] = value[..value.IndexOf(NormalDeviceStatusAdjustedKey)].Trim();
                }
                else
                {
                    rawdevicestatusvalues[NormalDeviceStatusTemperatureKey + " (adjusted)"] = value[..value.IndexOf(NormalDeviceStatusAdjustedKey)].Trim();
                }
            }
            else if (value.Contains(NormalDeviceStatusOffsetKey, StringComparison.OrdinalIgnoreCase))
            {
                // Offset readings always go to the temperature offset key, because there is no
                // humidity offset key.
                rawdevicestatusvalues[NormalDeviceStatusTemperatureKey + " (offset)"] = value[..value.IndexOf(NormalDeviceStatusOffsetKey)].Trim();
            }
            else if (value.Contains(NormalDeviceStatusHighHumidAlarmKey, StringComparison.OrdinalIgnoreCase))
            {
                // Checked before the plain Humidity branch, because the alarm line also contains
                // "Humidity".
                rawdevicestatusvalues[NormalDeviceStatusHighHumidAlarmKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusLowHumidAlarmKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusLowHumidAlarmKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusHumidityKey, StringComparison.OrdinalIgnoreCase))
            {
                // The Humidity line is a header stored with an empty value; its readings come from
                // the raw and adjusted branches.
                rawdevicestatusvalues[NormalDeviceStatusHumidityKey] = string.Empty;
            }
            else if (value.Contains("C-Bus:", StringComparison.OrdinalIgnoreCase))
            {
                // The colon in "C-Bus:" keeps the "C-Bus Offline" and "C-Bus MAC Update in
                // Progress" lines out of this branch, since their next character after "C-Bus" is
                // a space, so they reach their own branches further down.
                rawdevicestatusvalues[NormalDeviceStatusCBusStatusKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusAppUptimeKey, StringComparison.OrdinalIgnoreCase))
            {
                // Only the first colon splits the line, so "APP Uptime: 1:02:03" keeps "1:02:03"
                // whole.
                rawdevicestatusvalues[NormalDeviceStatusAppUptimeKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusNCCUptimeKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusNCCUptimeKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusUnitFlagsKey, StringComparison.OrdinalIgnoreCase))
            {
                // The Unit Flags line is a header; the flag values come from the EEPROM, alarm and
                // test-mode lines that follow.
                rawdevicestatusvalues[NormalDeviceStatusUnitFlagsKey] = string.Empty;
            }
            else if (value.Contains(NormalDeviceStatusEepromInitFailKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusEepromInitFailKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusEepromVersionMismatchKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusEepromVersionMismatchKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusEepromBlankKey, StringComparison.OrdinalIgnoreCase))
            {
                // Unlike the other flags, the value is taken by word position. "EEPROM Blank: 0"
                // trimmed and split on spaces gives "EEPROM", "Blank:", "0", and the third word is
                // stored. A double space adds an empty word and shifts the position.
                var components = value.Trim().Split(" ");
                rawdevicestatusvalues[NormalDeviceStatusEepromBlankKey] = components[2].Trim();
            }
            else if (value.Contains(NormalDeviceStatusEepromFactoryDefaultKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusEepromFactoryDefaultKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusCBusOfflineKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusCBusOfflineKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusMacUpdateKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusMacUpdateKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusPcbTestModeKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusPcbTestModeKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusFGTestModeKey, StringComparison.OrdinalIgnoreCase))
            {
                rawdevicestatusvalues[NormalDeviceStatusFGTestModeKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
            else if (value.Contains(NormalDeviceStatusDBOverflowKey, StringComparison.OrdinalIgnoreCase))
            {
                // Lines matching no key, such as an echoed command or a blank line, fall through
                // every branch and change nothing.
                rawdevicestatusvalues[NormalDeviceStatusDBOverflowKey] = value[(value.IndexOf(":") + 1)..].Trim();
            }
        }
    }

    /// <summary>
    /// The ProcessIdResponse
    /// </summary>
    /// <param name="values">The values<see cref="string[]"/></param>
    protected override void ProcessIdResponse(string[] values)
    {
        // A null line array is ignored without error.
        if (values == null)
        {
            return;
        }

        // With no target dictionary the identification lines are dropped.
        if (rawidentifyvalues == null)
        {
            return;
        }

        foreach (var value in values)
        {
            // The manufacturer and model lines count only by presence; their values are stored
            // empty.
            if (value.Contains(NormalIdManufacturerKey, StringComparison.OrdinalIgnoreCase))
            {
                rawidentifyvalues[NormalIdManufacturerKey] = "";
            }
            else if (value.Contains(NormalIdModelKey, StringComparison.OrdinalIgnoreCase))
            {
                rawidentifyvalues[NormalIdModelKey] = "";
            }
            else if (value.Contains(NormalIdBuiltForKey, StringComparison.OrdinalIgnoreCase))
            {
                // Checked before the Firmware branch, so a line containing both texts is stored
                // under the build key. The value is the text before "key build", so "v3 key build"
                // gives "v3".
                rawidentifyvalues[NormalIdBuiltForKey] = value[..value.IndexOf(NormalIdBuiltForKey)].Trim();
            }
            else if (value.Contains(NormalIdFirmwareKey, StringComparison.OrdinalIgnoreCase))
            {
                // Skips the key plus two characters, expected to be ": ". "Firmware: 1.4.0" gives
                // "1.4.0". The result is not trimmed, so trailing spaces stay.
                rawidentifyvalues[NormalIdFirmwareKey] = value[(value.IndexOf(NormalIdFirmwareKey, StringComparison.OrdinalIgnoreCase) + NormalIdFirmwareKey.Length + 2)..];
            }
            else if (value.Contains(NormalIdConfiguredForKey, StringComparison.OrdinalIgnoreCase))
            {
                // The slice is measured from the start of the line, not from the match, so the
                // line must begin with the key. "Configured for" is 14 characters, +1 skips the
                // colon, and "Configured for: XYZ" gives " XYZ", trimmed to "XYZ".
                rawidentifyvalues[NormalIdConfiguredForKey] = value[(NormalIdConfiguredForKey.Length + 1)..].Trim();
            }
            else if (value.Contains(NormalIdHardwareKey, StringComparison.OrdinalIgnoreCase))
            {
                // Same offset rule as Firmware: the key length plus two characters is skipped, and
                // the result is not trimmed.
                rawidentifyvalues[NormalIdHardwareKey] = value[(value.IndexOf(NormalIdHardwareKey, StringComparison.OrdinalIgnoreCase) + NormalIdHardwareKey.Length + 2)..];
            }
            else if (value.Contains(NormalIdNccKey, StringComparison.OrdinalIgnoreCase))
            {
                // Same offset rule as Firmware. Because NCC is checked before UID, a line
                // containing both is stored under the NCC key.
                rawidentifyvalues[NormalIdNccKey] = value[(value.IndexOf(NormalIdNccKey, StringComparison.OrdinalIgnoreCase) + NormalIdNccKey.Length + 2)..];
            }
            else if (value.Contains(NormalIdUidKey, StringComparison.OrdinalIgnoreCase))
            {
                // Skips only one character after the key. "UID:ABCD" gives "ABCD", but "UID: ABCD"
                // keeps the leading space, since the result is not trimmed.
                rawidentifyvalues[NormalIdUidKey] = value[(value.IndexOf(NormalIdUidKey, StringComparison.OrdinalIgnoreCase) + NormalIdUidKey.Length + 1)..];
            }
        }
    }

    /// <summary>
    /// The ProcessNccIdResponse
    /// </summary>
    /// <param name="values">The values<see cref="string[]"/></param>
    protected override void ProcessNccIdResponse(string[] values) => throw new NotSupportedException("NCC identification command not supported by device");

    /// <summary>
    /// The ProcessNccUpdateResponse
    /// </summary>
    /// <param name="values">The values<see cref="string[]"/></param>
    protected override void ProcessNccUpdateResponse(string[] values)
    {
        // A null line array is ignored without error.
        if (values == null)
        {
            return;
        }

        // With no target dictionary the update lines are dropped.
        if (rawnccupdatevalues == null)
        {
            return;
        }

        foreach (var value in values)
        {
            // Formatting the update command with 0 gives "bl 0" plus a carriage return, the same
            // text SendDeviceSpecificNccUpdateCommand writes. Lines holding that text are skipped.
            if (value.Contains(string.Format(ControlledItemUpdateCommand, 0), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var val = value;
            if (val.StartsWith(">", StringComparison.OrdinalIgnoreCase))
            {
                // One leading '>' prompt character is removed before the line is used as a key.
                val = value[1..];
            }

            // Each remaining line becomes a key with an empty value; the NccUpdateStarted and
            // NccUpdateComplete constants hold progress and success texts.
            rawnccupdatevalues[val.Trim()] = string.Empty;
        }
    }

    /// <summary>
    /// The SendDeviceSpecificBootLoaderCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
    protected override void SendDeviceSpecificBootLoaderCommand(SerialPort port)
    {
        // Every send method uses the same guard: a null port throws ArgumentNullException, and a
        // closed port throws Exception; no method opens the port itself.
        if (port == null)
        {
            throw new ArgumentNullException(nameof(port));
        }

        if (!port.IsOpen)
        {
            throw new Exception("Not connected to device");
        }

        // The full bootloader command is written once, then each of its three characters ('b',
        // 'l', carriage return) is written again with a 500 ms pause after each, so the call
        // blocks about 1.5 s.
        port.Write(BootLoaderCommand);
        foreach (var ch in BootLoaderCommand)
        {
            port.Write($"{ch}");
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// The SendDeviceSpecificControlledItemInformationCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
    /// <param name="controlleditemid">The controlleditemid<see cref="int"/></param>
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

        // For controlleditemid 5 this writes "di 5" followed by a carriage return; the reply goes
        // to ProcessControlledItemInformationResponse.
        port.Write(string.Format(ControlledItemInformationCommand, controlleditemid));
    }

    /// <summary>
    /// The SendDeviceSpecificControlledItemUpdateCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
    /// <param name="controlleditemid">The controlleditemid<see cref="int"/></param>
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

        // For controlleditemid 5 this writes "bl 5" plus a carriage return. An id of 0 produces
        // exactly the bytes of the NCC update command.
        port.Write(string.Format(ControlledItemUpdateCommand, controlleditemid));
    }

    /// <summary>
    /// The SendDeviceSpecificIdCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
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

        // Writes the identification command; its reply lines are parsed by ProcessIdResponse and
        // judged complete by HaveFullIdResponse.
        port.Write(IdentificationCommand);
    }

    /// <summary>
    /// The SendDeviceSpecificNccIdCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
    protected override void SendDeviceSpecificNccIdCommand(SerialPort port) => throw new NotSupportedException("NCC identification command not supported by device");

    /// <summary>
    /// The SendDeviceSpecificNccUpdateCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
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

        // Reuses the controlled item update format with id 0, so this sends the same bytes as
        // SendDeviceSpecificControlledItemUpdateCommand with id 0, and ProcessNccUpdateResponse
        // skips the echo of this text.
        port.Write(string.Format(ControlledItemUpdateCommand, 0));
    }

    /// <summary>
    /// The SendDeviceSpecificRestartCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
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

        // Only writes the restart command; no reply is read or parsed here.
        port.Write(RestartCommand);
    }

    /// <summary>
    /// The SendDeviceSpecificStatusCommand
    /// </summary>
    /// <param name="port">The port<see cref="SerialPort"/></param>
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

        // Writes the unit status command; the reply goes through ProcessDeviceStatusResponse and
        // is complete once HaveFullDeviceStatusResponse finds all 25 keys.
        port.Write(UnitStatusCommand);
    }

    #endregion
}
