/*
 * Converts a clock log line into an ApplicationLogData. ProcessLogData cuts the text at the first
 * "OID=", and GetApplicationLogData then picks fields by fixed token positions according to the
 * event type in token 1. Time and date events share one layout and differ only in their message.
 * For a date event, GetDayInfo turns token 4 into a weekday name. A refresh request yields a fixed
 * literal message, and any other type yields null.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using System;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The clock log processor.
    /// </summary>
    public class ClockLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Process log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ApplicationLogData ProcessLogData(string response)
        {
            return GetApplicationLogData(response.Split("OID=", StringSplitOptions.None)[0].Trim());
        }

        /// <summary>
        /// Get application log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private ApplicationLogData GetApplicationLogData(string response)
        {
            // Splitting keeps empty entries, so doubled spaces shift the field positions. None of
            // the indexes below is length-checked, so a short line throws
            // IndexOutOfRangeException.
            string[] data = response.Split(' ', StringSplitOptions.None);
            string eventType = data[1].Trim();
            string eventInfo = string.Empty;
            // Type matching is case-insensitive, and an unlisted type falls through to the default
            // case, which returns null.
            switch (eventType.ToLower())
            {
                case "time":
                case "date":
                    {
                        // Time and date lines need at least six tokens: token 3 and token 4 hold
                        // the two values and token 5 the device. Token 2 is not read.
                        string eventTime = data[3].Trim();
                        string eventDate = data[4].Trim();
                        string eventDevice = data[5].Trim();
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        // The last '='-separated part of the device token is used, so "u=12" gives
                        // "12". A token without '=' is kept whole.
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "time")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Clock_Time, eventTime, eventDate);
                        }
                        if (eventType.ToLower() == "date")
                        {
                            // For date events token 4 is decoded through GetDayInfo, so "0" shows
                            // as Monday and "6" as Sunday. Token 3 is passed unchanged as the
                            // second argument.
                            eventInfo = string.Format(ApplicationLogMessages.Clock_Date, GetDayInfo(eventDate), eventTime);
                        }
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                case "request_refresh":
                    {
                        // A refresh request needs only four tokens, with the device at token 3.
                        string eventDevice = data[3].Trim();
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];
                        // This message is a literal English string, not a resource from
                        // ApplicationLogMessages, so it is not localized.
                        eventInfo = "Refresh request called.";
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Get day info
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        private string GetDayInfo(string day)
        {
            // Codes "0" to "6" map to Monday through Sunday in order. Any other value, including
            // "7", returns an empty string, which leaves the day placeholder blank.
            switch (day)
            {
                case "0":
                    return ApplicationLogMessages.Monday;
                case "1":
                    return ApplicationLogMessages.Tuesday;
                case "2":
                    return ApplicationLogMessages.Wednesday;
                case "3":
                    return ApplicationLogMessages.Thursday;
                case "4":
                    return ApplicationLogMessages.Friday;
                case "5":
                    return ApplicationLogMessages.Saturday;
                case "6":
                    return ApplicationLogMessages.Sunday;
                default:
                    return string.Empty;
            }
        }
    }
}
