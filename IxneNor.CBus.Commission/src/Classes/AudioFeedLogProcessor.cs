/*
 * Turns one space-separated audio log line into an ApplicationLogData holding a device and a
 * localized event message. ProcessLogData first drops everything from the first "OID=" onward.
 * GetApplicationLog then takes the event type from token 1 and the channel from token 3. Each
 * event group reads its remaining fields from fixed token positions and fills a resource template
 * from ApplicationLogMessages. OptionInfo, MuteModeInfo, OutputErrorCodeInfo and RampRateInfo turn
 * numeric codes into message text for that template. An event type that no case lists yields null.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using System;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The audio feed log processor.
    /// </summary>
    public class AudioFeedLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Process log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ApplicationLogData ProcessLogData(string response)
        {
            // Only the text before the first "OID=" is parsed. If the marker is absent, Split
            // returns the whole string as element 0, so the entire trimmed response is used.
            return GetApplicationLog(response.Split("OID=", StringSplitOptions.None)[0].Trim());
        }

        /// <summary>
        /// Get application log
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private ApplicationLogData GetApplicationLog(string response)
        {
            // The split is on single spaces and keeps empty entries. Two adjacent spaces therefore
            // produce an empty token and shift every later field by one, so the fixed indexes
            // below assume single-space separation. Tokens 0 and 2 are never read here.
            string[] data = response.Split(' ', StringSplitOptions.None);
            // This index has no length check. A response with no space at all throws
            // IndexOutOfRangeException instead of returning null.
            string eventType = data[1].Trim();
            // Every case reads the channel from token 3. This and all later optional fields fall
            // back to an empty string when the line is too short, so short lines give blank
            // placeholders rather than exceptions.
            string channelId = data.Length >= 4 ? data[3].Trim() : string.Empty;
            string eventInfo = string.Empty;
            // Lowercasing makes type matching case-insensitive, so "SET_FEED" and "set_feed" take
            // the same branch. The same lowercased comparison is repeated inside each case to pick
            // the message.
            switch (eventType.ToLower())
            {
                case "current_feed":
                case "set_feed":
                    {
                        // Feed events use target at token 4, media at 5, index at 6 and device at
                        // 7. For example, "a set_feed b c d e 1 u=7" gives channel "c", target
                        // "d", media "e", index "1" and device "7".
                        string eventTarget = data.Length >= 5 ? data[4].Trim() : string.Empty;
                        string eventMedia = data.Length >= 6 ? data[5].Trim() : string.Empty;
                        string eventIndex = data.Length >= 7 ? data[6].Trim() : string.Empty;
                        string eventDevice = data.Length >= 8 ? data[7].Trim() : string.Empty;
                        // The device is the last '='-separated part of its token, so "u=7" becomes
                        // "7". A token without '=' is kept whole, and an empty token yields an
                        // empty string, because splitting "" returns one empty element.
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "current_feed")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Current_Feed, eventTarget, channelId, eventMedia, eventIndex);
                        }
                        else if (eventType.ToLower() == "set_feed")
                        {
                            // set_feed differs from current_feed only in its last argument. The
                            // index passes through OptionInfo, which gives text for "0" or "1" and
                            // an empty string for anything else.
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Set_Feed, eventTarget, channelId, eventMedia, OptionInfo(eventIndex));
                        }

                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                // The dynamic events carry no media or index fields, so the device token moves
                // forward to index 5.
                case "dynamic_1":
                case "dynamic_2":
                    {
                        string eventTarget = data.Length >= 5 ? data[4].Trim() : string.Empty;
                        string eventDevice = data.Length >= 6 ? data[5].Trim() : string.Empty;
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "dynamic_1")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Dynamic_1, eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "dynamic_2")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Dynamic_2, eventTarget, channelId);
                        }
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                // These six types share one layout: target at token 4, value at 5 and device at 6.
                // Argument order differs per message, so each resource template's placeholders
                // must match the order used in its branch.
                case "high_priority":
                case "mute":
                case "off":
                case "on":
                case "output_error_code":
                case "terminateramp":
                    {
                        string eventTarget = data.Length >= 5 ? data[4].Trim() : string.Empty;
                        string eventIndex = data.Length >= 6 ? data[5].Trim() : string.Empty;
                        string eventDevice = data.Length >= 7 ? data[6].Trim() : string.Empty;
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "high_priority")
                        {
                            // high_priority and mute pass the channel before the target, the
                            // reverse of the on and off branches below.
                            eventInfo = string.Format(ApplicationLogMessages.Audio_High_Priority, channelId, eventTarget, eventIndex);
                        }
                        else if (eventType.ToLower() == "mute")
                        {
                            // The mute value is decoded by MuteModeInfo, which recognises only
                            // "0", "2", "5", "7" and "255". Any other value leaves that
                            // placeholder empty.
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Mute, channelId, eventTarget, MuteModeInfo(eventIndex));
                        }
                        else if (eventType.ToLower() == "off")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Off, eventTarget, channelId, eventIndex);
                        }
                        else if (eventType.ToLower() == "on")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_On, eventTarget, channelId, eventIndex);
                        }
                        else if (eventType.ToLower() == "output_error_code")
                        {
                            // Here the decoded error code comes first, followed by target and
                            // channel. Codes other than "0" and "1" format as an empty string.
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Output_Error_Code, OutputErrorCodeInfo(eventIndex), eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "terminateramp")
                        {
                            // terminateramp puts the value token before the channel.
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Terminate_Ramp, eventTarget, eventIndex, channelId);
                        }
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                // These request-style events have only a target (token 4) and a device (token 5).
                case "next_feed":
                case "next_language":
                case "previous_feed":
                case "request_current_feed":
                case "zone_descriptor_request":
                case "zone_feed_label_request":
                    {
                        string eventTarget = data.Length >= 5 ? data[4].Trim() : string.Empty;
                        string eventDevice = data.Length >= 6 ? data[5].Trim() : string.Empty;
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "next_feed")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Next_feed, eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "next_language")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Next_Language, eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "previous_feed")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Previous_Feed, eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "request_current_feed")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Request_Curren_Feed, eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "zone_descriptor_request")
                        {
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Zone_Description_Request, eventTarget, channelId);
                        }
                        else if (eventType.ToLower() == "zone_feed_label_request")
                        {
                            // This is the only branch in its group that passes the channel before
                            // the target.
                            eventInfo = string.Format(ApplicationLogMessages.Audio_Zone_Feed_Lable_request, channelId, eventTarget);
                        }
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                case "output_common_control":
                case "output_device_status_request":
                    {
                        // The device sits at token 4, directly after the channel. The two messages
                        // are used as-is with no format arguments, so no target or channel appears
                        // in the event text.
                        string eventDevice = data.Length >= 5 ? data[4].Trim() : string.Empty;
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        if (eventType.ToLower() == "output_common_control")
                        {
                            eventInfo = ApplicationLogMessages.Audio_Output_Common_Control;
                        }
                        else if (eventType.ToLower() == "output_device_status_request")
                        {
                            eventInfo = ApplicationLogMessages.Audio_Output_Device_Status_Request;
                        }
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                // Ramp uses the longest layout, nine tokens: target 4, media 5, index 6, rate 7,
                // device 8. For example, "a ramp b c d e 2 5 u=7" gives rate "5", which
                // RampRateInfo turns into the Audio_Ramp_Rate_Info_5 text.
                case "ramp":
                    {
                        string eventTarget = data.Length >= 5 ? data[4].Trim() : string.Empty;
                        string eventMedia = data.Length >= 6 ? data[5].Trim() : string.Empty;
                        string eventIndex = data.Length >= 7 ? data[6].Trim() : string.Empty;
                        string eventRate = data.Length >= 8 ? data[7].Trim() : string.Empty;
                        string eventDevice = data.Length >= 9 ? data[8].Trim() : string.Empty;
                        string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
                        string deviceInfo = arrayDevice[arrayDevice.Length - 1];

                        eventInfo = string.Format(ApplicationLogMessages.Audio_Ramp,
                            eventTarget, channelId, eventMedia, eventIndex, RampRateInfo(eventRate));
                        return new ApplicationLogData()
                        {
                            Device = deviceInfo,
                            Event = eventInfo
                        };
                    }
                default:
                    // Unrecognised event types return null rather than throwing, so callers must
                    // check for null before using the result.
                    return null;
            }
        }

        /// <summary>
        /// Get option info
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        private string OptionInfo(string option)
        {
            // Matching is exact string equality, so "01" or any unlisted value returns an empty
            // string. The caller has already trimmed the token.
            switch (option)
            {
                case "0":
                    return ApplicationLogMessages.Audio_Set_Feed_Option_0;
                case "1":
                    return ApplicationLogMessages.Audio_Set_Feed_Option_1;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get mute mode info
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        private string MuteModeInfo(string mode)
        {
            // Only these five mute codes are mapped. Every other input, including an empty token
            // from a short line, returns an empty string.
            switch (mode)
            {
                case "0":
                    return ApplicationLogMessages.Audio_Mute_Mode_Info_0;
                case "2":
                    return ApplicationLogMessages.Audio_Mute_Mode_Info_2;
                case "5":
                    return ApplicationLogMessages.Audio_Mute_Mode_Info_5;
                case "7":
                    return ApplicationLogMessages.Audio_Mute_Mode_Info_7;
                case "255":
                    return ApplicationLogMessages.Audio_Mute_Mode_Info_255;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get output error code
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        private string OutputErrorCodeInfo(string errorCode)
        {
            // Error codes "0" and "1" have messages; everything else maps to an empty string.
            switch (errorCode)
            {
                case "0":
                    return ApplicationLogMessages.Audio_Output_Error_Code_0;
                case "1":
                    return ApplicationLogMessages.Audio_Output_Error_Code_1;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get ramp rate info
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        private string RampRateInfo(string rate)
        {
            // Rates "0" through "15" each map to their own resource string. There is no numeric
            // parsing, so "015" or "16" return an empty string.
            switch (rate)
            {
                case "0":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_0;
                case "1":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_1;
                case "2":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_2;
                case "3":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_3;
                case "4":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_4;
                case "5":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_5;
                case "6":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_6;
                case "7":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_7;
                case "8":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_8;
                case "9":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_9;
                case "10":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_10;
                case "11":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_11;
                case "12":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_12;
                case "13":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_13;
                case "14":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_14;
                case "15":
                    return ApplicationLogMessages.Audio_Ramp_Rate_Info_15;
                default:
                    return string.Empty;
            }
        }
    }
}
