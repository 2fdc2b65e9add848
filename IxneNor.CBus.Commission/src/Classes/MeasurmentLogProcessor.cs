/*
 * Formats a measurement log line by letting MeasurementLogData parse the response, then building
 * the event message from its parsed fields.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The measurment log processor.
    /// </summary>
    public class MeasurmentLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Process log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ApplicationLogData ProcessLogData(string response)
        {
            // The full response is handed to the MeasurementLogData constructor without "OID="
            // trimming, so all parsing and its failure behaviour depend on that type.
            MeasurementLogData measurementLog = new MeasurementLogData(response);

            // The arguments are passed in the order DeviceID, UnitId, ChannelID, CurrentValue,
            // which the MeasurmentLogMessage placeholders must follow. The unit id is also reused
            // as the Device field.
            string eventInfo = string.Format(ApplicationLogMessages.MeasurmentLogMessage, measurementLog.DeviceID, measurementLog.UnitId, measurementLog.ChannelID, measurementLog.CurrentValue);

            return new ApplicationLogData()
            {
                Event = eventInfo,
                 Device = measurementLog.UnitId
            };
        }
    }
}
