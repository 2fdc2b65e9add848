/*
 * Turns one security log response into an ApplicationLogData with a formatted Event and a Device
 * taken from the text after the last '=' of a sender token. ProcessLogData cuts the response at
 * the first "OID=" and takes the name between the first space and the first "//". It passes that
 * name and everything after it to GetApplicationLogData. That method groups names by where their
 * fields sit, reads values by position and words coded numbers through the Get...Info helpers.
 * Unknown names give null, and no state is kept between calls.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using System;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// Holds no fields, so calls are independent of each other.
    /// </summary>
    public class SecurityLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// The name is taken as running from just after the first space to two characters before
        /// "//", which assumes one separator character between them. For "A zone_name //x 3
        /// #d=Hall", the first space is at 1 and "//" at 12, so the length is 12-1-2 = 9 and
        /// Substring(2, 9) is "zone_name". Without "//", IndexOf returns -1, the length goes
        /// negative and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public ApplicationLogData ProcessLogData(string response)
        {
            string trimmedResponse = response.Split("OID=")[0].Trim();
            int firstSpaceIndex = trimmedResponse.IndexOf(' ');
            int firstSlashSlashindex = trimmedResponse.IndexOf("//");
            int appNameLength = firstSlashSlashindex - firstSpaceIndex - 2;
            string appName = trimmedResponse.Substring(firstSpaceIndex + 1, appNameLength).Trim();
            // IndexOf finds the first occurrence of the name, so if the same text appears earlier
            // in the response, the parameters start from that earlier spot. In the example,
            // eventParams becomes "//x 3 #d=Hall".
            var nameIndex = trimmedResponse.IndexOf(appName) + appName.Length; //name index ends
            string eventParams = trimmedResponse.Substring(nameIndex).Trim(); //get everything after the command name

            return GetApplicationLogData(appName, eventParams);
        }

        /// <summary>
        /// eventParams begins with the token that starts with "//", so index 0 of each split is
        /// that token and the fields start at index 1.
        /// </summary>
        private ApplicationLogData GetApplicationLogData(string appName, string eventParams) {
            var info = string.Empty;

            switch (appName)
            {
                // In valued events, index 1 is a general value and index 2 is the sender with any
                // leading '#' removed; the device is the sender's last '=' part. With the example
                // above, generalVal is "3" and the device is "Hall". This split keeps empty
                // entries, so repeated spaces shift the indices, unlike the RemoveEmptyEntries
                // splits in later groups.
                case "system_arm":
                case "alarm_off ":
                case "battery_charging":
                case "password_entry_status":
                case "zone_name":
                    var senderSplit = eventParams.Split(' ');
                    string generalVal = senderSplit[1];
                    var senderDevice1 = senderSplit[2].TrimStart('#').Trim();
                    var sender1 = senderDevice1.Split('=');
                    var device1 = sender1[sender1.Length - 1];
                    if (appName == "system_arm")
                    {
                        // GetSystemArmedInfo parses the value as an integer, so non-numeric text
                        // throws here.
                        info = string.Format(ApplicationLogMessages.Security_System_Armed, GetSystemArmedInfo(generalVal));
                    }
                    else if (appName == "alarm_off ")
                    {
                        // The alarm and zone messages receive the whole sender token, such as
                        // "d=Hall", not just the device part.
                        info = string.Format(ApplicationLogMessages.Security_Current_Alarm_Type, GetCurrentAlarmTypeInfo(generalVal), senderDevice1);
                    }
                    else if(appName == "battery_charging")
                    {
                        info = string.Format(ApplicationLogMessages.Security_Battery_Charging, generalVal);
                    }
                    else if(appName == "password_entry_status")
                    {
                        // Password status uses no template; the helper returns the finished text.
                        info = GetPasswordEntryStatusInfo(generalVal);
                    }
                    else if(appName == "zone_name")
                    {
                        info = string.Format(ApplicationLogMessages.Security_Zone_Name, generalVal, senderDevice1);
                    }

                        return new ApplicationLogData
                    {
                        Event = info,
                        Device = device1
                    };

                // Events in this group carry no value, so the sender sits at index 1.
                // RemoveEmptyEntries keeps the indices stable when spaces repeat, and each name
                // maps to one fixed message.
                case "system_disarmed":
                case "exit_delay_started":
                case "entry_delay_started":
                case "alarm_on":
                case "alarm_off":
                case "tamper_off":
                case "tamper_on":
                case "panic_cleared":
                case "panic_activated":
                case "low_battery_corrected":
                case "low_battery_detected":
                case "mains_failure":
                case "mains_restored":
                case "arm_ready":
                    var senderSplit1 = eventParams.Split(' ',StringSplitOptions.RemoveEmptyEntries);
                    var senderDevice = senderSplit1[1].TrimStart('#').Trim();
                    var sender = senderDevice.Split('=');
                    var device = sender[sender.Length - 1];

                    if (appName == "system_disarmed")
                    {
                        info = ApplicationLogMessages.Security_System_Disarmed;
                    }
                    else if (appName == "exit_delay_started")
                    {
                        info = ApplicationLogMessages.Security_Exit_Delay_Started;
                    }
                    else if(appName == "entry_delay_started")
                    {
                        info = ApplicationLogMessages.Security_Entry_Delay_Started;
                    }
                    else if(appName == "alarm_on")
                    {
                        info = ApplicationLogMessages.Security_Alarm_On;
                    }
                    else if(appName == "alarm_off")
                    {
                        info = ApplicationLogMessages.Security_Alarm_Off;
                    }
                    else if(appName == "tamper_off")
                    {
                        info = ApplicationLogMessages.Security_Tamper_Off;
                    }
                    else if (appName == "tamper_on")
                    {
                        info = ApplicationLogMessages.Security_Tamper_On;
                    }
                    else if (appName == "panic_cleared")
                    {
                        info = ApplicationLogMessages.Security_Panic_Cleared;
                    }
                    else if (appName == "panic_activated")
                    {
                        info = ApplicationLogMessages.Security_Panic_Activated;
                    }
                    else if(appName == "low_battery_corrected")
                    {
                        info = ApplicationLogMessages.Security_Low_Battery_Corrected;
                    }
                    else if (appName == "low_battery_detected")
                    {
                        info = ApplicationLogMessages.Security_Low_Battery_Detected;
                    }
                    else if(appName == "mains_failure")
                    {
                        info = ApplicationLogMessages.Security_mains_Failure;
                    }
                    else if(appName == "mains_restored")
                    {
                        info = ApplicationLogMessages.Security_Mains_Restored;
                    }
                    else if(appName == "arm_ready")
                    {
                        info = ApplicationLogMessages.Security_Arm_Ready;
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = device
                    };

                // Here index 1 is a state such as "fire_alarm_raised", and the message is chosen
                // from that state rather than from the name. A state outside the ten listed leaves
                // Event empty while Device is still set, and the sender is at index 2.
                case "line_cut_alarm":
                case "fire_alarm":
                case "arm_failed":
                case "gas_alarm":
                case "other_alarm":
                    var senderSplit2 = eventParams.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var zoneState = senderSplit2[1].Trim();
                    var zoneDevice = senderSplit2[2].TrimStart('#').Trim();
                    var senderZone = zoneDevice.Split('=');
                    var zoneDevice1 = senderZone[senderZone.Length - 1];
                    if (zoneState == "line_cut_alarm_raised")
                    {
                        info = ApplicationLogMessages.Security_Line_Cut_Alarm_Raised;
                    }
                    else if (zoneState == "line_cut_alarm_cleared")
                    {
                        info = ApplicationLogMessages.Security_Line_Cut_Alarm_Cleared;
                    }
                    else if (zoneState == "fire_alarm_raised")
                    {
                        info = ApplicationLogMessages.Security_Fire_Alarm_Raised;
                    }
                    else if (zoneState == "fire_alarm_cleared")
                    {
                        info = ApplicationLogMessages.Security_Fire_Alarm_Cleared;
                    }
                    else if (zoneState == "arm_failed_raised")
                    {
                        info = ApplicationLogMessages.Security_Arm_Failed_Raised;
                    }
                    else if (zoneState == "arm_failed_cleared")
                    {
                        info = ApplicationLogMessages.Security_Arm_Failed_Cleared;
                    }
                    else if (zoneState == "gas_alarm_raised")
                    {
                        info = ApplicationLogMessages.Security_Gas_Alarm_Raised;
                    }
                    else if (zoneState == "gas_alarm_cleared")
                    {
                        info = ApplicationLogMessages.Security_Gas_Alarm_Cleared;
                    }
                    else if (zoneState == "other_alarm_raised")
                    {
                        info = ApplicationLogMessages.Security_Other_Alarm_Raised;
                    }
                    else if (zoneState == "other_alarm_cleared")
                    {
                        info = ApplicationLogMessages.Security_Other_Alarm_Cleared;
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = zoneDevice1
                    };

                // Status reports have no fixed field positions: the device comes from the last
                // token, and the whole parameter text, including the leading "//" token, goes into
                // the message. This split keeps empty entries, so a trailing space would make the
                // last token empty and the device empty.
                case "status_report_1":
                case "status_report_2":
                    var senderSplit3 = eventParams.Split(' ');
                    var tabDevice = senderSplit3[senderSplit3.Length-1].TrimStart('#').Trim();
                    var senderTab = tabDevice.Split('=');
                    var tabDevice1 = senderTab[senderTab.Length - 1];

                    if(appName == "status_report_1")
                    {
                        info = string.Format(ApplicationLogMessages.Security_Status_Report_1, eventParams);
                    }
                    else
                    {
                        info = string.Format(ApplicationLogMessages.Security_Status_Report_2, eventParams);
                    }
                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = tabDevice1
                    };
                // Zone-state events carry only the sender at index 1, like the group without
                // values.
                case "zone_unsealed":
                case "zone_sealed":
                case "zone_open":
                case "zone_short":
                case "zone_isolated":
                case "arm_not_ready":
                    var senderSplit4 = eventParams.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var cmdSplit4 = senderSplit4[1].TrimStart('#').Trim();
                    var sender4 = cmdSplit4.Split('=');
                    var device4 = sender4[sender4.Length-1];

                    if(appName == "zone_unsealed")
                    {
                        info = ApplicationLogMessages.Security_Zone_Unsealed;
                    }
                    else if(appName == "zone_sealed")
                    {
                        info = ApplicationLogMessages.Security_Zone_Sealed;
                    }
                    else if(appName== "zone_open")
                    {
                        info = ApplicationLogMessages.Security_Zone_Open;
                    }
                    else if(appName == "zone_short")
                    {
                        info = ApplicationLogMessages.Security_Zone_Short;
                    }
                    else if(appName == "zone_isolated")
                    {
                        info = ApplicationLogMessages.Security_Zone_Isolated;
                    }
                    else if(appName == "arm_not_ready")
                    {
                        info = ApplicationLogMessages.Security_Arm_Not_Ready;
                    }
                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = device4
                    };
                // An unrecognised name gives no object at all.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Convert.ToInt32 throws FormatException for non-numeric text. Codes 0, 1 and 2 are named
        /// states, 3 to 127 give ManufacturerDependent and 128 to 255 give Reserved; negative or
        /// larger values give an empty string. For example, "40" gives ManufacturerDependent.
        /// </summary>
        private string GetSystemArmedInfo(string type)
        {
            
            var system_arm_state = Convert.ToInt32(type);
            if (system_arm_state == 0)
                return ApplicationLogMessages.Disarmed;
            else if (system_arm_state == 1)
                return ApplicationLogMessages.FullyArmed;
            else if (system_arm_state == 2)
                return ApplicationLogMessages.PartiallyArmed;
            else if (system_arm_state >= 3 && system_arm_state <= 127)
                return ApplicationLogMessages.ManufacturerDependent;
            else if (system_arm_state >= 128 && system_arm_state <= 255)
                return ApplicationLogMessages.Reserved;
            else
                return string.Empty;
        }

        /// <summary>
        /// Codes 0, 6 to 127 and 255 all map to Reserved, and 1 to 5 name alarm kinds. Codes 128 to
        /// 254 return a fixed English phrase not taken from ApplicationLogMessages. Values outside
        /// 0 to 255 give an empty string, and non-numeric text throws.
        /// </summary>
        private string GetCurrentAlarmTypeInfo(string type)
        {

            var alarm_type = Convert.ToInt32(type);
            if (alarm_type == 0)
                return ApplicationLogMessages.Reserved;
            else if (alarm_type == 1)
                return ApplicationLogMessages.Intruder;
            else if (alarm_type == 2)
                return ApplicationLogMessages.LineCut;
            else if (alarm_type == 3)
                return ApplicationLogMessages.ArmFailed;
            else if (alarm_type == 4)
                return ApplicationLogMessages.Fire;
            else if (alarm_type == 5)
                return ApplicationLogMessages.Gas;
            else if (alarm_type >= 6 && alarm_type <= 127)
                return ApplicationLogMessages.Reserved;
            else if (alarm_type >= 128 && alarm_type <= 254)
                return " used at alarm manufacturer descrition";
            else if (alarm_type == 255)
                return ApplicationLogMessages.Reserved;
            else
                return string.Empty;
        }

        private string GetZoneStateInfo(string zone, int i)
        {
            switch (zone)
            {
                case "0":
                    return ApplicationLogMessages.Zone + i.ToString() + ApplicationLogMessages.EqualsTo + ApplicationLogMessages.Sealed;
                case "1":
                    return ApplicationLogMessages.Zone + i.ToString() + ApplicationLogMessages.EqualsTo + ApplicationLogMessages.Unsealed;
                case "2":
                    return ApplicationLogMessages.Zone +i.ToString() + ApplicationLogMessages.EqualsTo + ApplicationLogMessages.Open;
                case "3":
                    return ApplicationLogMessages.Zone + i.ToString() + ApplicationLogMessages.EqualsTo + ApplicationLogMessages.Short;
                default:
                    return string.Empty;
            }
        }

        private string GetTamperStateInfo(string tamperState)
        {
            var tamper_state = Convert.ToInt32(tamperState);
            if (tamper_state == 0)
                return ApplicationLogMessages.NoTamperActive;
            else if (tamper_state >= 1 && tamper_state <= 254)
                return ApplicationLogMessages.Reserved;
            else if (tamper_state == 255)
                return ApplicationLogMessages.TamperCurrentlyActive;
            else
                return string.Empty;
        }

        private string GetPanicInfo(string panic)
        {
            var panic_state = Convert.ToInt32(panic);
            if (panic_state == 0)
                return ApplicationLogMessages.NoPanicActive;
            else if (panic_state >= 1 && panic_state <= 254)
                return ApplicationLogMessages.Reserved;
            else if (panic_state == 255)
                return ApplicationLogMessages.PanicCurrentlyActive;
            else
                return string.Empty;
        }

        /// <summary>
        /// Status 0 and codes 5 to 255 are shown as PasswordEntryStatus, EqualsTo and the number;
        /// for example, "7" gives the label followed by 7. Codes 1 to 4 use fixed messages, and
        /// negative or larger values give an empty string.
        /// </summary>
        private string GetPasswordEntryStatusInfo(string entryStatus)
        {
            var password_entry_status = Convert.ToInt32(entryStatus);
            if (password_entry_status == 0)
                return ApplicationLogMessages.PasswordEntryStatus + ApplicationLogMessages.EqualsTo + 0.ToString();
            else if (password_entry_status == 1)
                return ApplicationLogMessages.PasswordEntrySucceeded;
            else if (password_entry_status == 2)
                return ApplicationLogMessages.PasswordEntryFailed;
            else if (password_entry_status == 3)
                return ApplicationLogMessages.PasswordEntryDisabled;
            else if (password_entry_status == 4)
                return ApplicationLogMessages.PasswordEntryReEnabled;
            else if (password_entry_status >= 5 && password_entry_status <= 255)
                return ApplicationLogMessages.PasswordEntryStatus + ApplicationLogMessages.EqualsTo + password_entry_status.ToString();
            else
                return string.Empty;
        }
    }
}
