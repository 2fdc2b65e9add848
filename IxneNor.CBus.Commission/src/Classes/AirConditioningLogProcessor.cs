/*
 * Turns one raw air-conditioning log line into an ApplicationLogData record that holds a network
 * or group, a device identifier and a localized event text. ProcessLogData drops everything from
 * the first "OID=" onward. GetApplicationLogData then picks one of four parsers from the second
 * space-separated token. Each parser reads its fields by fixed token position, takes the device
 * identifier from after the last '=' in its final token, and formats the event through
 * ApplicationLogMessages. Small lookup helpers map numeric codes to message strings and scale raw
 * readings. The class keeps no state, so each call stands alone.
 */
using System;
using System.Linq;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Models;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Classes;

public class AirConditioningLogProcessor : IApplicationLogProcessor
{
    public ApplicationLogData ProcessLogData(string response)
    {
        // Splitting on "OID=" keeps only the text before the first occurrence. If the marker is
        // absent, index 0 is the whole line, so the trimmed response is parsed as it is.
        return GetApplicationLogData(response.Split("OID=", StringSplitOptions.None)[0].Trim());
    }

    /// <summary>
    /// Returns null for any code not in the switch, so callers must handle a null record instead of
    /// an exception.
    /// </summary>
    private ApplicationLogData GetApplicationLogData(string response)
    {
        // Splitting on a single space means a run of spaces yields empty tokens, which shifts
        // every later position the parsers rely on.
        var logSplit = response.Split(' ');
        // A line with fewer than two tokens throws IndexOutOfRangeException here before any code
        // is matched.
        var code = logSplit[1].Trim();
        // The code is compared after ToLower, so "ZONE_TEMPERATURE" and "zone_temperature" take
        // the same branch.
        switch (code.ToLower())
        {
            case "zone_temperature":
            case "zone_humidity":
                return GetTemperatureAndHumidityLog(response);
            case "zone_hvac_plant_status":
            case "zone_humidity_plant_status":
                return GetHvacAndHumidityPlantStatus(response);
            case "hvac_schedule_entry":
            case "humidity_schedule_entry":
                return GetHvacAndHumidityScheduleEntry( response);
            case "set_ward_on":
            case "set_ward_off":
                return GetCommunicationGroupLog(response);
            default:
                return null;
        }
    }

    /// <summary>
    /// Zone
    /// Level
    /// Sensor Status
    /// Flags
    /// </summary>
    private ApplicationLogData GetTemperatureAndHumidityLog(string response)
    {
        // Token layout here is 1 code, 3 network, 4 zone group, 5 raw level, 6 sensor status and 7
        // the device token, while token 2 is not read. Fewer than eight tokens throws
        // IndexOutOfRangeException.
        var logSplit = response.Split(' ');
        var code = logSplit[1].Trim();
        var network = logSplit[3].Trim();
        var group = logSplit[4].Trim();
        var level = logSplit[5].Trim();
        var sensorStatus = logSplit[6].Trim();
        var value = logSplit[7].Trim();
        var certifiedData = value.Split('=');
        // Taking the last element of the '=' split means a token without '=' is used whole as the
        // device, and "a=b=c" gives "c".
        var deviceData = certifiedData[certifiedData.Length - 1];
        // Stays empty only if neither branch matches, which cannot happen through
        // GetApplicationLogData, because it routes only these two codes here.
        string eventInfo = string.Empty;
        if (code.ToLower() == "zone_temperature")
        {
            eventInfo = string.Format(ApplicationLogMessages.Aircon_Zone_Temperature, LevelChangedInfoForZoneTemprature(level), group, SensorInfo(sensorStatus));
        }
        else if (code.ToLower() == "zone_humidity")
        {
            // Humidity levels are scaled by 100 rather than 256, so "4567" appears as 45.7.
            eventInfo = string.Format(ApplicationLogMessages.Aircon_Zone_Humidity, LevelChangedInfoForZoneHumidity(level), group, SensorInfo(sensorStatus));
        }

        // The record's Group is the network token, while the zone group only appears inside the
        // event text.
        return new ApplicationLogData()
        {
            Group = network,
            Device = deviceData,
            Event = eventInfo
        };
    }

    /// <summary>
    /// Zone
    /// Plant Type
    /// Status Flag
    /// Flags
    /// </summary>
    private ApplicationLogData GetHvacAndHumidityPlantStatus(string response)
    {
        // Positions match the temperature line up to token 4. After that, 5 is the plant type, 6
        // the plant status, 7 the error code and 8 the device token, so at least nine tokens are
        // needed.
        var logSplit = response.Split(' ');
        var code = logSplit[1].Trim();
        var network = logSplit[3].Trim();
        var group = logSplit[4].Trim();
        var plantType = logSplit[5].Trim();
        var plantStatus = logSplit[6].Trim();
        var error = logSplit[7].Trim();
        var value = logSplit[8].Trim();
        var certifiedData = value.Split('=');
        var deviceData = certifiedData[certifiedData.Length - 1];

        var eventInfo = string.Empty;
        // Both branches pass status, type, zone group and error in the same argument order, but
        // each uses its own HVAC or humidity tables because the same number means different things
        // in each.
        if (code.ToLower() == "zone_hvac_plant_status")
            eventInfo = string.Format(ApplicationLogMessages.Aircon_Zone_Hvac_Plant_Status, HvacPantStatusInfo(plantStatus), HvacPantTypeInfo(plantType), group, HvacPlantErrorInfo(error));
        else if (code.ToLower() == "zone_humidity_plant_status")
            eventInfo = string.Format(ApplicationLogMessages.Aircon_Zone_Humidity_Plant_Status, HumidityPantStatusInfo(plantStatus), HumidityPantTypeInfo(plantType), group, HumidityPlantErrorInfo(error));

        return new ApplicationLogData()
        {
            Group = network,
            Device = deviceData,
            Event = eventInfo
        };
    }

    /// <summary>
    /// Zone
    /// Format
    /// Mode
    /// AM Input
    /// AP Input
    /// ET Input
    /// Temperature
    /// Timings
    /// </summary>
    private ApplicationLogData GetHvacAndHumidityScheduleEntry(string response)
    {
        // Schedule lines need fifteen tokens: after code, network and group come the entry number,
        // format, mode, a raw flag, three input flags, trigger times, a setpoint and the device
        // token.
        var logSplit = response.Split(' ');
        var code = logSplit[1].Trim();
        var network = logSplit[3].Trim();
        var group = logSplit[4].Trim();
        var entry = logSplit[5].Trim();
        var format = logSplit[6].Trim();
        var mode = logSplit[7].Trim();
        // The raw flag decides how the setpoint in token 13 is scaled in TemreatureInfo or
        // HumidityInfo.
        var rawFlag = logSplit[8].Trim();
        var amInput = logSplit[9].Trim();
        var pmInput = logSplit[10].Trim();
        var etInput = logSplit[11].Trim();
        // Trigger times go into the message unchanged, with no parsing or validation.
        var tiggerTimes = logSplit[12].Trim();
        var temperature = logSplit[13].Trim();
        var value = logSplit[14].Trim();
        var certifiedData = value.Split('=');
        var deviceData = certifiedData[certifiedData.Length - 1];

        var eventInfo = string.Empty;
        // Both schedule codes share the Aircon_Schedule_Entry message, and only the setpoint
        // formatter and the mode table differ between them.
        if (code.ToLower() == "hvac_schedule_entry")
            eventInfo = string.Format(ApplicationLogMessages.Aircon_Schedule_Entry, TemreatureInfo(temperature, rawFlag), group, entry, FormatInfo(format), HvacScheduleModeInfo(mode), GetInputBoolInfo(pmInput), GetInputBoolInfo(amInput), GetInputBoolInfo(etInput), tiggerTimes);
        else if (code.ToLower() == "humidity_schedule_entry")
            eventInfo = string.Format(ApplicationLogMessages.Aircon_Schedule_Entry, HumidityInfo(temperature, rawFlag), group, entry, FormatInfo(format), HumidityScheduleModeInfo(mode), GetInputBoolInfo(pmInput), GetInputBoolInfo(amInput), GetInputBoolInfo(etInput), tiggerTimes);

        return new ApplicationLogData()
        {
            Group = network,
            Device = deviceData,
            Event = eventInfo
        };
    }

    /// <summary>
    /// Ward on/off lines are shorter: token 3 is the group and token 4 the device token, so five
    /// tokens suffice and no lookup tables are used.
    /// </summary>
    private ApplicationLogData GetCommunicationGroupLog(string response)
    {
        var logSplit = response.Split(' ');
        var code = logSplit[1].Trim();
        var group = logSplit[3].Trim();
        var data = logSplit[4].Trim();
        // Last() on the '=' split gives the same device value as the other parsers' last-element
        // indexing.
        var deviceId = data.Split('=').ToList().Last();
        // Any code other than set_ward_on yields the off message. Only the two ward codes are
        // routed here.
        var eventInfo = code.ToLower() == "set_ward_on" ? ApplicationLogMessages.AirCon_SetWard_On : ApplicationLogMessages.AirCon_SetWard_Off;

        return new ApplicationLogData()
        {
            Group = group,
            Device = deviceId,
            Event = eventInfo
        };
    }

    private decimal LevelChangedInfoForZoneTemprature(string level)
    {
        // Divides by 256 and rounds to one decimal with decimal.Round's default to-even rule, so
        // "5800" gives 22.65625 and then 22.7. decimal.Parse uses the current culture and throws
        // FormatException on non-numeric text.
        return decimal.Round(decimal.Parse(level) / 256, 1);
    }

    private decimal LevelChangedInfoForZoneHumidity(string level)
    {
        // Divides by 100 and rounds to one decimal, so "4567" becomes 45.7, and "4525" becomes
        // 45.2 because midpoints round to even.
        return decimal.Round(decimal.Parse(level) / 100, 1);
    }

    /// <summary>
    /// This lookup and all those below match exact strings, so a padded or leading-zero value such
    /// as "01" falls to the default and returns an empty string rather than throwing.
    /// </summary>
    private string SensorInfo(string sensor)
    {
        switch (sensor)
        {
            case "0":
                return ApplicationLogMessages.NoError;
            case "1":
                return ApplicationLogMessages.SensorOperatingInRelaxedAccuracy;
            case "2":
                return ApplicationLogMessages.SensorOutOfCallibration;
            case "3":
                return ApplicationLogMessages.SensorTotalFailure;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Codes 0 to 11 map to HVAC fault texts, and anything else gives an empty string. Codes 0, 3,
    /// 4, 7, 10 and 11 use the same message keys as the humidity error table.
    /// </summary>
    private string HvacPlantErrorInfo(string error)
    {
        switch (error)
        {
            case "0":
                return ApplicationLogMessages.None;
            case "1":
                return ApplicationLogMessages.HeaterFailure;
            case "2":
                return ApplicationLogMessages.CoolerFailure;
            case "3":
                return ApplicationLogMessages.FanFailure;
            case "4":
                return ApplicationLogMessages.SensorFailure;
            case "5":
                return ApplicationLogMessages.HeaterProblem;
            case "6":
                return ApplicationLogMessages.CoolerProblem;
            case "7":
                return ApplicationLogMessages.FanProblem;
            case "8":
                return ApplicationLogMessages.HeaterServiceRequired;
            case "9":
                return ApplicationLogMessages.CoolerServiceRequired;
            case "10":
                return ApplicationLogMessages.FanServiceRequired;
            case "11":
                return ApplicationLogMessages.FilterReplacementRequired;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Plant type 255 is the only non-sequential code, and values 11 to 254 return an empty string.
    /// </summary>
    private string HvacPantTypeInfo(string plantType)
    {
        switch (plantType)
        {
            case "0":
                return ApplicationLogMessages.None;
            case "1":
                return ApplicationLogMessages.Furnace;
            case "2":
                return ApplicationLogMessages.Evaporative;
            case "3":
                return ApplicationLogMessages.ReverseCycle;
            case "4":
                return ApplicationLogMessages.HeatPumpHeating;
            case "5":
                return ApplicationLogMessages.HeatPumpCooling;
            case "6":
                return ApplicationLogMessages.FurnaceEvap;
            case "7":
                return ApplicationLogMessages.FurnaceHeatPumpCooling;
            case "8":
                return ApplicationLogMessages.Hydronic;
            case "9":
                return ApplicationLogMessages.HydronicHeatPumpCooling;
            case "10":
                return ApplicationLogMessages.HydronicEvap;
            case "255":
                return ApplicationLogMessages.Any;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only single-bit values are matched, so a status with several bits set, such as 3, returns an
    /// empty string instead of combining texts.
    /// </summary>
    private string HvacPantStatusInfo(string plantStatus)
    {
        switch (plantStatus)
        {
            case "1":
                return ApplicationLogMessages.CoolerActive;
            case "2":
                return ApplicationLogMessages.HeaterActive;
            case "4":
                return ApplicationLogMessages.FanActive;
            case "8":
                return ApplicationLogMessages.DamperOpen;
            case "16":
                // Adding a char to a string concatenates, which wraps the unused text in
                // parentheses.
                return '(' + ApplicationLogMessages.Unused + ')';
            case "32":
                return ApplicationLogMessages.Busy;
            case "64":
                return ApplicationLogMessages.Error;
            case "128":
                return ApplicationLogMessages.Expansion;
            default:
                return string.Empty;
        }
    }

    private string HumidityPlantErrorInfo(string error)
    {
        switch (error)
        {
            case "0":
                return ApplicationLogMessages.None;
            case "1":
                return ApplicationLogMessages.HumidifierFailure;
            case "2":
                return ApplicationLogMessages.DehumidifierFailure;
            case "3":
                return ApplicationLogMessages.FanFailure;
            case "4":
                return ApplicationLogMessages.SensorFailure;
            case "5":
                return ApplicationLogMessages.HumidifierProblem;
            case "6":
                return ApplicationLogMessages.DehumidifierProblem;
            case "7":
                return ApplicationLogMessages.FanProblem;
            case "8":
                return ApplicationLogMessages.HumidifierServiceRequired;
            case "9":
                return ApplicationLogMessages.DehumidifierServiceRequired;
            case "10":
                return ApplicationLogMessages.FanServiceRequired;
            case "11":
                return ApplicationLogMessages.FilterReplacementRequired;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only codes 0 to 3 exist here, and the same number can name a different plant than in
    /// HvacPantTypeInfo: 1 is Evaporative here and Furnace there.
    /// </summary>
    private string HumidityPantTypeInfo(string plantType)
    {
        switch (plantType)
        {
            case "0":
                return ApplicationLogMessages.None;
            case "1":
                return ApplicationLogMessages.Evaporative;
            case "2":
                return ApplicationLogMessages.Refrigerative;
            case "3":
                return ApplicationLogMessages.Both;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Mirrors HvacPantStatusInfo bit for bit, except that bits 1 and 2 name the humidifier and
    /// dehumidifier. Combined bit values likewise return an empty string.
    /// </summary>
    private string HumidityPantStatusInfo(string plantStatus)
    {
        switch (plantStatus)
        {
            case "1":
                return ApplicationLogMessages.HumidifierActive;
            case "2":
                return ApplicationLogMessages.DehumidifierActive;
            case "4":
                return ApplicationLogMessages.FanActive;
            case "8":
                return ApplicationLogMessages.DamperOpen;
            case "16":
                return '(' + ApplicationLogMessages.Unused + ")";
            case "32":
                return ApplicationLogMessages.Busy;
            case "64":
                return ApplicationLogMessages.Error;
            case "128":
                return ApplicationLogMessages.Expansion;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Builds the text by concatenating resource strings: the format label and equals sign, then
    /// the four-period count for codes 1 to 3 or the six-period count for 4 to 6. Each is followed
    /// by the periods-per-day text, a comma, a space and a day pattern that cycles through
    /// all-days-same, week-or-weekend and each-day-different. Code 7 uses the lowercased No text
    /// and the fixed-number-of-periods text, and other codes give an empty string.
    /// </summary>
    private string FormatInfo(string formatVal)
    {
        var format = ApplicationLogMessages.Format;
        var space = ApplicationLogMessages.Space;
        var equalTo = ApplicationLogMessages.EqualsTo;
        var no = ApplicationLogMessages.No.ToLower();
        var periodsPerDay = ApplicationLogMessages.PeriodsPerDay;
        var comma = ApplicationLogMessages.Comma;
        var numericFour = ApplicationLogMessages.NumericFour;
        var numericSix = ApplicationLogMessages.NumericSix;

        switch (formatVal)
        {
            case "1":
                return format + equalTo + numericFour + space + periodsPerDay + comma + space + ApplicationLogMessages.AllDaySame;
            case "2":
                return format + equalTo + numericFour + space + periodsPerDay + comma + space + ApplicationLogMessages.WeekOrWeekend;
            case "3":
                return format + equalTo + numericFour + space + periodsPerDay + comma + space + ApplicationLogMessages.EachDayDifferent;
            case "4":
                return format + equalTo + numericSix + space + periodsPerDay + comma + space + ApplicationLogMessages.AllDaySame;
            case "5":
                return format + equalTo + numericSix + space + periodsPerDay + comma + space + ApplicationLogMessages.WeekOrWeekend;
            case "6":
                return format + equalTo + numericSix + space + periodsPerDay + comma + space + ApplicationLogMessages.EachDayDifferent;
            case "7":
                return format + equalTo + no + space + ApplicationLogMessages.FixedNumerOfPeriods;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// HVAC schedules know modes 0 to 4, and mode 4 has no counterpart in the humidity table, which
    /// stops at 3.
    /// </summary>
    private string HvacScheduleModeInfo(string mode)
    {
        switch (mode)
        {
            case "0":
                return ApplicationLogMessages.Off;
            case "1":
                return ApplicationLogMessages.HeatingOnly;
            case "2":
                return ApplicationLogMessages.CoolingOnly;
            case "3":
                return ApplicationLogMessages.HeatingAndCooling;
            case "4":
                return ApplicationLogMessages.FanOnly;
            default:
                return string.Empty;
        }
    }

    private string HumidityScheduleModeInfo(string mode)
    {
        switch (mode)
        {
            case "0":
                return ApplicationLogMessages.Off;
            case "1":
                return ApplicationLogMessages.HumidifyOnly;
            case "2":
                return ApplicationLogMessages.DehumidifyOnly;
            case "3":
                return ApplicationLogMessages.HumidityControl;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Input flags render as the lowercased True or False resource text, and any value other than
    /// "0" or "1" becomes empty.
    /// </summary>
    private string GetInputBoolInfo(string inputVal)
    {
        switch (inputVal)
        {
            case "0":
                return ApplicationLogMessages.False.ToLower();
            case "1":
                return ApplicationLogMessages.True.ToLower();
            default:
                return string.Empty;
        }
    }

    private string TemreatureInfo(string temperature, string rawFlag)
    {
        var tempInfo = decimal.Parse(temperature);
        // With rawFlag "0", the setpoint is a raw count over 256 with a degree-Celsius suffix, so
        // "5800" gives 22.7°C. Any other flag divides by 100 and appends a percent sign. Decimal's
        // default ToString makes the separator follow the current culture.
        return rawFlag == "0" ? decimal.Round(tempInfo / 256, 1) + "°C" : decimal.Round(tempInfo / 100, 1) + "%";
    }

    private string HumidityInfo(string percent, string rawFlag)
    {
        var percentInfo = decimal.Parse(percent);
        // Both branches divide by 100 and round to one decimal, the "0" branch through
        // LevelChangedInfoForZoneHumidity, so "4567" gives 45.7%. percentInfo is parsed first, so
        // non-numeric text throws before either branch runs.
        return rawFlag == "0" ? LevelChangedInfoForZoneHumidity(percent) + "%" : decimal.Round(percentInfo / 100, 1) + "%";
    }
}
