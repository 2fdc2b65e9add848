/*
 * Maps an event-category keyword to a new log-processor instance that parses lines of that
 * category. Matching is case-insensitive, a fresh object is created on every call, and an unknown
 * keyword returns null.
 */
using System;
using IxneNor.CBus.Commission.Interfaces;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The log processor provider.
    /// </summary>
    public static class LogProcessorProvider
    {
        /// <summary>
        /// Include all new type of event in log here
        /// </summary>
        /// <param name="eventOnparam"></param>
        /// <returns></returns>
        public static IApplicationLogProcessor GetApplicationLogService(string eventOnparam)
        {
            // A null argument throws NullReferenceException at ToLower. A non-null but unlisted
            // value falls through to return null, so callers must handle both cases.
            switch (eventOnparam.ToLower())
            {

                case "ereport":
                    return new ErrorLogProcessor();
                case "aircon":
                    return new AirConditioningLogProcessor();
                case "audio":
                    return new AudioFeedLogProcessor();
                case "clock":
                    return new ClockLogProcessor();
                case "mediatransport":
                    return new MediaTransportLogProcessor();
                case "security":
                    return new SecurityLogProcessor();
                case "trigger":
                    return new TriggerEventLogProcessor();
                case "enable":
                    return new EnableControlLogProcessor();
                case "temperature":
                    return new TemperatureBroadcastLogProcessor();
                case "lighting":
                // "lighting" and "application" share LightingLogProcessor, so both keywords parse
                // lines with the lighting layout.
                case "application":
                    return new LightingLogProcessor();
                case "applog":
                    return new AppLogPauseResumeLogProcessor();
                case "measurement":
                    return new MeasurmentLogProcessor();
                case "telephony":
                    return new TelephonyLogProcessor();
                case "shortmessage":
                    return new ShortMessageLogProcessor();
                default:
                    break;
            }
            return null;
        }
    }
}
