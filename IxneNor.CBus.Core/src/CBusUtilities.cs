/*
 * Static helpers for C-Bus work: matching dynamic unit types, building unique names from an
 * address, checking whether an application address is supported, turning device type ids and
 * application addresses into localized label strings, and building fixed two-part path arrays. The
 * only shared state is the mapping dictionary, which CompareDynamicUnitType reads on every call.
 * The progress value is worked out by DataHelper.ConvertToPercentage against a maximum that
 * depends on the application.
 */
using System.Collections.Generic;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Core
{
    public static class CBusUtilities
    {
        /// <summary>
        /// Maps a dynamic unit type to the one it is treated as equal to. Lookups go one way only
        /// and use the default case-sensitive comparer. Because the dictionary is public and
        /// static, any entry added elsewhere changes what CompareDynamicUnitType returns.
        /// </summary>
        public static Dictionary<string, string> DynamicDeviceMapDictionary = new Dictionary<string, string>()
        {
            { "PCLOCAL4", "PCINT4" },
            { "PCLOCALU", "PCINTU" }
        };

        /// <summary>
        /// Returns true only when the first argument is a key and its mapped value equals the
        /// second argument exactly. So ("PCLOCAL4", "PCINT4") gives true, but ("PCINT4",
        /// "PCLOCAL4") gives false. A null or empty value on either side gives false.
        /// </summary>
        public static bool CompareDynamicUnitType(string dynamicunittype, string comparingunittype)
        {
            if(string.IsNullOrEmpty(dynamicunittype) || string.IsNullOrEmpty(comparingunittype))
                return false;
            else
                return DynamicDeviceMapDictionary.ContainsKey(dynamicunittype) && DynamicDeviceMapDictionary[dynamicunittype].Equals(comparingunittype);
        }
		
        /// <summary>
        /// Builds a new unique name using the given <paramref name="address"/> and <paramref name="givenname"/>
        /// </summary>
        /// <param name="address"></param>
        /// <param name="givenname"></param>
        /// <param name="existingnames"></param>
        /// <returns></returns>
        public static string GetOrCreateUniqueName(int address, string givenname, HashSet<string> existingnames)
        {
            // A null name or a null set returns an empty string instead of throwing. An empty or
            // whitespace-only name is not null, so it carries on below.
            if (givenname == null || existingnames == null)
            {
                return string.Empty;
            }
            else
            {
                // giving name may contain space at end, remove it first
                var basename = $"{givenname.Trim()} {address}";

                // if giving name not exist, default to build name using address only
                if (string.IsNullOrEmpty(givenname.Trim()))
                {
                    // For a whitespace-only name the base becomes just the address, for example
                    // "5" for address 5.
                    basename = $"{address}";
                }

                // The counter always starts at 1 and its suffix is always added to the base name,
                // not to the last attempt. If "Kitchen 12" is taken the result is "Kitchen 12
                // (1)", then "Kitchen 12 (2)" if that is taken too. The set is only read, so the
                // caller must add the returned name to it to keep later calls unique.
                int i = 1;
                string finalName = basename;

                // append counter at the end of the name if it already exist in the set
                while (existingnames.Contains(finalName))
                {
                    finalName = basename + $" ({i})";
                    i++;
                }

                return finalName;
            }
        }

        public static bool IsSupportedApplication(int applicationaddress)
        {
            // && binds tighter than ||, so the lighting range is checked first as one unit,
            // inclusive at both ends, and then five single addresses are tried.
            return applicationaddress >= CBusConstants.APPLICATION_ADDRESS_LIGHTING_START && applicationaddress <= CBusConstants.APPLICATION_ADDRESS_LIGHTING_END ||
                   applicationaddress == CBusConstants.APPLICATION_ADDRESS_TRIGGER_CONTROL ||
                   applicationaddress == CBusConstants.APPLICATION_ADDRESS_ENABLE_CONTROL ||
                   applicationaddress == CBusConstants.APPLICATION_ADDRESS_ERROR_REPORTING ||
                   applicationaddress == CBusConstants.APPLICATION_ADDRESS_MEASUREMENT ||
                   applicationaddress == CBusConstants.APPLICATION_ADDRESS_EMERGENCY_EXIT;
        }

        /// <summary>
        /// Turns a numeric device type id into its localized display string. Any id not listed,
        /// including ids near the listed values, gives DeviceType_NotDefined.
        /// </summary>
        public static string GetDeviceTypeString(int devicetypeid)
        {
            return devicetypeid switch
            {
                320 => Networks.EReportDeviceType_Key_unit,
                324 => Networks.EReportDeviceType_Telecommand_and_Remote_Entry,
                328 => Networks.EReportDeviceType_Temperature_Sensor,
                576 => Networks.EReportDeviceType_PSU,
                704 => Networks.EReportDeviceType_BMS_Reporting,
                832 => Networks.EReportDeviceType_LE_Dimmer,
                836 => Networks.EReportDeviceType_TE_Dimmer,
                844 => Networks.EReportDeviceType_Digital_Dimmer,
                848 => Networks.EReportDeviceType_Relay,
                856 => Networks.EReportDeviceType_PWM_Or_LED_Dimmer,
                860 => Networks.EReportDeviceType_Sinewave_Dimmer,
                872 => Networks.EReportDeviceType_DALI_Or_DSI,
                876 => Networks.EReportDeviceType_Modular_Dimmer,
                884 => Networks.EReportDeviceType_Universal_Dimmer,
                888 => Networks.EReportDeviceType_Device_Controller,
                960 => Networks.EReportDeviceType_AC_System,
                _ => Networks.DeviceType_NotDefined,
            };
        }

        public static string[] GetNetworkPathSegment()
        {
            // This method and the five path methods below each build a new array on every call, so
            // a caller can change the array it gets without affecting other callers.
            return new[]
            {
                "cac",
                "network"
            };
        }

        public static string[] GetCbusTagMapPathSegment()
        {
            return new[]
            {
                "cac",
                "cbustagmap"
            };
        }

        public static string[] GetCbusTagMapsPathSegment()
        {
            return new[]
            {
                "cac",
                "cbustagmaps"
            };
        }

        public static string[] GetObjsPathSegment()
        {
            return new[]
            {
                "cac",
                "objs"
            };
        }

        public static string[] GetObjPathSegment()
        {
            return new[]
            {
                "cac",
                "obj"
            };
        }

        public static string[] GetCbusSettingPathSegment()
        {
            return new[]
            {
                "cac",
                "cbussetting"
            };
        }

        public static float GetProgressBarValue(int applicationAddress, int groupCount)
        {
            // Gives the group count as a percentage of that application's maximum. Multiroom audio
            // and emergency exit each have their own maximum, and every other address uses the
            // per-application group maximum. For example, with a maximum of 200, a count of 50
            // gives 25. A count above the maximum gives a value above 100.
            return applicationAddress switch
            {
                CBusConstants.APPLICATION_ADDRESS_MULTIROOM_AUDIO => DataHelper.ConvertToPercentage(CBusConstants.MAX_ZONES_AUDIO, groupCount),
                CBusConstants.APPLICATION_ADDRESS_EMERGENCY_EXIT => DataHelper.ConvertToPercentage(CBusConstants.MAX_TESTGROUPS_EEL, groupCount),
                _ => DataHelper.ConvertToPercentage(CBusConstants.MAX_GROUPS_PER_APPLICATION, groupCount),
            };
        }

        public static string GetGroupsLabelTitle(int applicationAddress)
        {
            // Any address not listed gets the generic "Groups" title.
            return applicationAddress switch
            {
                CBusConstants.APPLICATION_ADDRESS_TRIGGER_CONTROL => Networks.Application_TriggerGroups,
                CBusConstants.APPLICATION_ADDRESS_MULTIROOM_AUDIO => Networks.Application_AudioZones,
                CBusConstants.APPLICATION_ADDRESS_ENABLE_CONTROL => Networks.Application_EnableGroups,
                CBusConstants.APPLICATION_ADDRESS_EMERGENCY_EXIT => Networks.Application_TestGroups,
                _ => Networks.Application_Groups,
            };
        }

        public static string GetLevelsLabelTitle(int applicationAddress)
        {
            // Only trigger control and enable control have their own titles; every other address,
            // audio included, uses "Levels".
            return applicationAddress switch
            {
                CBusConstants.APPLICATION_ADDRESS_TRIGGER_CONTROL => Networks.Application_ActionSelectors,
                CBusConstants.APPLICATION_ADDRESS_ENABLE_CONTROL => Networks.Application_Values,
                _ => Networks.Application_Levels,
            };
        }

    }
}
