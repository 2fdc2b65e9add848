/*
 * Parses one space-separated measurement log line into typed fields and a scaled value. Only the
 * text before 'OID=' is used: word 2 is a slash path ending in device and channel, and words 3 to
 * 6 are the raw data, a power-of-ten exponent, a unit code and a key=value unit detail. The unit
 * code becomes a two-digit uppercase hex key. That key falls back to 'FE' when empty or unknown,
 * and it selects the helper entry that converts and formats the value.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using System;

namespace IxneNor.CBus.Models
{
    public class MeasurementLogData
    {
        public MeasurementLogData(string errorLog)
        {
            // Empty entries are dropped, so repeated spaces do not shift the word positions.
            var splittedResult = errorLog.Split("OID=", StringSplitOptions.None)[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string netParams = splittedResult[2].Trim();
            string data = splittedResult[3].Trim();
            string muliplier = splittedResult[4].Trim();
            string unit = splittedResult[5].Trim();
            var unitDetail = splittedResult[6].Trim();

            var splittedNetParams = netParams.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string projectName = splittedNetParams[0].Trim();
            string networkAddress = splittedNetParams[1].Trim();
            string applicationAddress = splittedNetParams.Length >= 3 ? splittedNetParams[2].Trim() : string.Empty;
            // Channel and device come from the last two segments, e.g. 'Site/254/56/12/3' gives
            // application 56, device 12 and channel 3.
            string channelId = splittedNetParams[splittedNetParams.Length - 1].Trim();
            string deviceId = splittedNetParams[splittedNetParams.Length - 2].Trim();

            var splittedUnitdetail = unitDetail.Split('=', StringSplitOptions.None);
            // UnitId is the text after the last '=', or the whole detail when it has no '='.
            UnitId = splittedUnitdetail[splittedUnitdetail.Length - 1];

            ProjectName = projectName;
            DeviceID = Convert.ToInt32(deviceId);
            // Convert.ToInt32 throws on an empty string, so a path without a third segment fails
            // here.
            ApplicationAddress = Convert.ToInt32(applicationAddress);
            Networkaddress = Convert.ToInt32(networkAddress);
            ChannelID = Convert.ToInt32(channelId);
            Multiplier = muliplier;
            // The decimal unit code is written as uppercase hex, e.g. '33' becomes '21' and '5'
            // becomes '05'.
            Unit = !string.IsNullOrEmpty(unit) ? Convert.ToString(Convert.ToInt32(unit), 16).PadLeft(2, '0').ToUpperInvariant() : "FE";
            Unit = MeasurementLogDataHelper.MeasuremeUnitsWithDecimalValue.ContainsKey(Unit) ? Unit : "FE";

            var multiplier = DataHelper.StringToNullableInt(Multiplier).GetValueOrDefault();
            var dataint = DataHelper.StringToNullableInt(data).GetValueOrDefault();

            // Data that cannot be parsed, or a multiplier that cannot be parsed, counts as 0. For
            // example, data 123 with multiplier -2 gives 123 × 0.01 = 1.23.
            var power = (decimal)Math.Pow(10, multiplier);
            var realValue = dataint * power;

            Data = MeasurementLogDataHelper.MeasuremeUnitsWithDecimalValue[Unit].GetDecimalValue(realValue);
            CurrentValue = MeasurementLogDataHelper.MeasuremeUnitsWithDecimalValue[Unit].FormatValue(realValue);
        }

        public string ProjectName { get; set; }

        public int ApplicationAddress { get; set; }

        public int Networkaddress { get; set; }

        public int DeviceID { get; set; }

        public int ChannelID { get; set; }

        public string CurrentValue { get; set; }

        public string Data { get; set; }

        public string Multiplier { get; set; }

        public string Unit { get; set; }

        public string UnitId { get; set; }
    }
}
