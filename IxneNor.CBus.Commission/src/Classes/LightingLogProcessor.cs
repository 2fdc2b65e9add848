/*
 * Converts a lighting log line into an ApplicationLogData with group, device and event filled in.
 * The group is the last '/' segment of token 2. A ramp event reads its rate, level and device from
 * tokens 3 to 5 and formats the rate through GetRampRateInfo. On, off and terminate-ramp events
 * read only a device from token 3 and use fixed messages. Any other type returns null.
 */
using System;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The lighting log processor.
    /// </summary>
    public class LightingLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Process log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ApplicationLogData ProcessLogData(string response)
        {
            string eventInfo = string.Empty;
            // Unlike the other processors, this split removes empty entries, so runs of spaces do
            // not shift field positions. At least three tokens are still required for the reads
            // below.
            string[] tempResponse = response.Split("OID=", StringSplitOptions.None)[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string eventType = tempResponse[1].Trim();
            string source = tempResponse[2].Trim();
            string[] arraySource = source.Split('/', StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries drops leading and doubled slashes, so "//a/b/c" gives group "c".
            // A token without '/' is used whole.
            string groupSource = arraySource[arraySource.Length - 1];
            switch (eventType.ToLower())
            {
                case "ramp":
                    {
                        // Ramp lines need six tokens: rate at 3, level at 4 and device at 5. The
                        // level is passed through unchanged.
                        string groupRampRate = tempResponse[3].Trim();
                        string groupLightLevel = tempResponse[4].Trim();
                        string eventDevice = tempResponse[5].Trim();
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string device = arrayDevice[arrayDevice.Length - 1];
                        eventInfo = string.Format(ApplicationLogMessages.Lighting_Ramp, GetRampRateInfo(groupRampRate), groupLightLevel);
                        return new ApplicationLogData()
                        {
                            Group = groupSource,
                            Device = device,
                            Event = eventInfo
                        };
                    }
                case "on":
                case "off":
                case "terminateramp":
                    {
                        // These three types carry only a device token at index 3. Their messages
                        // are fixed resource strings with no arguments.
                        string eventDevice = tempResponse[3].Trim();
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string device = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "on")
                        {
                            eventInfo = ApplicationLogMessages.Lighting_Ramp_On;
                        }
                        if (eventType.ToLower() == "off")
                        {
                            eventInfo = ApplicationLogMessages.Lighting_Ramp_Off;
                        }
                        if (eventType.ToLower() == "terminateramp")
                        {
                            eventInfo = ApplicationLogMessages.Lighting_Terminate_Ramp;
                        }
                        return new ApplicationLogData()
                        {
                            Group = groupSource,
                            Device = device,
                            Event = eventInfo
                        };
                    }
                default:
                    // Unrecognised lighting event types return null.
                    return null;
            }
        }

        /// <summary>
        /// Get ramp rate info
        /// </summary>
        /// <param name="rampRate"></param>
        /// <returns></returns>
        private string GetRampRateInfo(string rampRate)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // for values outside the int range.
            int tmpRampRate = Convert.ToInt32(rampRate);
            // The division is integer division and happens before the decimal conversion, so the
            // fraction is already truncated and rounding to one place changes nothing. For
            // example, 127 gives 129*100/255 = 50, 253 gives 100, and 0 gives 0.
            var persent = Decimal.Round(((tmpRampRate + 2) * 100) / 255, 1);
            // The raw text is zero-padded to three characters and followed by a trailing space, so
            // "5" with percentage 2 becomes "005 (2%) ".
            return rampRate.PadLeft(3, '0') + " (" + persent.ToString() + "%) ";
        }
    }
}
