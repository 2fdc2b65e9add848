/*
 * Holds the program's shared C-Bus limits, unused-address markers, property key texts, default
 * values, history category texts and USB identifiers, plus a few static collections and helpers
 * that build default names and address limits from them. Const values are copied into each calling
 * assembly at build time, so a change here reaches other assemblies only after they are rebuilt.
 * The static collections are built once, in text order, when the class first initializes, and
 * APPLICATIONS_AND_RESTRICTED_NAMES is copied from APPLICATIONS_DEFAULT_WITH_NAME at that moment.
 * The helpers read only these values and the Networks strings and keep no state of their own.
 */
using IxneNor.CBus.Language;
using System.Collections.Generic;
using System.Linq;
using static System.FormattableString;

namespace IxneNor.CBus.Core
{
    /// <summary>
    /// Shared limits, "unused" markers, default names, custom property names and USB identifiers,
    /// plus helpers that build default names for applications, groups, levels, scenes and
    /// sequences.
    /// </summary>
    public static class CBusConstants
    {
        /// <summary>
        /// MAX_MULTIPLE_ADD_NAME_FIELD_CHARACTER_LENGTH below is computed from this value, so
        /// raising or lowering it moves that limit by the same amount.
        /// </summary>
        public const int MAX_NAME_FIELD_CHARACTER_LENGTH = 32;
        /// <summary>
        /// 0xFF (255) equals both UNUSED_GROUP_ADDRESS and UNUSED_APPLICATION_ADDRESS, so by number
        /// alone "nothing selected" cannot be told from an address marked unused.
        /// </summary>
        public const int NoSelectedGroupOrApplicationAddress = 0xFF;
        /// <summary>
        /// Holds the same value as HexaDecimalBase further down; both give base 16.
        /// </summary>
        public const int Hexa = 16;
        /// <summary>
        /// A single forward slash, unlike the backslashes inside PROJECT_DEFAULT_DIR, so paths
        /// joined with this separator and that folder text use different separators.
        /// </summary>
        public const char PATH_SEPARATOR = '/';
        /// <summary>
        /// Equals UNUSED_GROUP_ADDRESS (255), one above MAX_GROUP_ADDRESS (254).
        /// </summary>
        public const int GROUP_ADDRESS_UPPER_LIMIT = 0xff;
        /// <summary>
        /// The four profile levels run 0 to 3 in order, so profile n is level n − 1; for example,
        /// profile 3 is level 2.
        /// </summary>
        public const int KEY_UNIT_PROFILE1_LEVEL = 0;
        public const int KEY_UNIT_PROFILE2_LEVEL = 1;
        public const int KEY_UNIT_PROFILE3_LEVEL = 2;
        public const int KEY_UNIT_PROFILE4_LEVEL = 3;
        /// <summary>
        /// 254 lies well above the profile levels 0 to 3 and one below MAX_LEVEL_ADDRESS (255).
        /// </summary>
        public const int KEY_UNIT_DIM_DISABLE_TOGGLE_LEVEL = 254;
        /// <summary>
        /// These aliases take their values from application constants declared further down. Const
        /// references are resolved at compile time, so declaration order does not matter, and the
        /// two group constants follow any change to 202 or 203.
        /// </summary>
        public const int GROUP_TRIGGER_GROUP_APP_ADDRESS = APPLICATION_ADDRESS_TRIGGER_CONTROL;
        public const int GROUP_ENABLE_GROUP_APP_ADDRESS = APPLICATION_ADDRESS_ENABLE_CONTROL;
        /// <summary>
        /// This key and
        /// PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_CORRIDOR_LINKING_GROUPS hold
        /// the same text, so both names read and write the same stored property. The two indicator
        /// control group keys below pair the same way. The sensor alarm key has one name only.
        /// </summary>
        public const string PROPERTY_KEY_APPLICATION_SELECTOR_FOR_CORRIDOR_LINKING_GROUPS = "ControlGroupOptionsApplicationIndexForCorridorLinkingGroups";
        public const string PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_CORRIDOR_LINKING_GROUPS = "ControlGroupOptionsApplicationIndexForCorridorLinkingGroups";
        public const string PROPERTY_KEY_APPLICATION_SELECTOR_FOR_INDICATOR_CONTROL_GROUPS = "ControlGroupOptionsApplicationIndexForIndicatorControlGroups";
        public const string PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_INDICATOR_CONTROL_GROUPS = "ControlGroupOptionsApplicationIndexForIndicatorControlGroups";
        public const string PROPERTY_KEY_APPLICATION_SELECTOR_FOR_SENSOR_ALARM_GROUPS = "ControlGroupOptionsApplicationIndexForSensorAlarmGroups";
        /// <summary>
        /// The power thresholds form set and clear pairs for critical and warning levels. Only the
        /// key texts live here, not any threshold values.
        /// </summary>
        public const string PROPERTY_KEY_CBUS_POWER_CRITICAL_CLEAR_THRESHOLD = "CBusVoltCriticalClearThreshold";
        public const string PROPERTY_KEY_CBUS_POWER_CRITICAL_SET_THRESHOLD = "CBusVoltCriticalSetThreshold";
        public const string PROPERTY_KEY_CBUS_POWER_WARNING_CLEAR_THRESHOLD = "CBusVoltWarningClearThreshold";
        public const string PROPERTY_KEY_CBUS_POWER_WARNING_SET_THRESHOLD = "CBusVoltWarningSetThreshold";
        public const string PROPERTY_KEY_CORRIDOR_LINKING_CORRIDOR_GROUP = "CorridorLinkingCorridorGroup";
        public const string PROPERTY_KEY_CORRIDOR_LINKING_LINK_GROUP = "CorridorLinkingLinkGroup";
        public const string PROPERTY_KEY_CORRIDOR_LINKING_OFFICE_GROUP = "CorridorLinkingOfficeGroup";
        /// <summary>
        /// The text is only CorridorTimer, without the CorridorLinking prefix used by the three
        /// keys above, so a search on that prefix does not find it.
        /// </summary>
        public const string PROPERTY_KEY_CORRIDOR_LINKING_CORRIDOR_TIMER = "CorridorTimer";
        public const string PROPERTY_KEY_CUSTOM_KEY_FUNCTION = "CustomKeyFunction";
        public const string PROPERTY_KEY_DEVICE_ID = "DeviceID";
        public const string PROPERTY_KEY_DYNAMIC_INDICATOR_COLOUR_GROUP = "DynamicIndicatorColourControlGroup";
        public const string PROPERTY_KEY_ERROR_REPORTING_ACKNOWLEDGEALL_ACTIONSELECTOR = "ErrorReportingAcknowledgeAllActionSelector";
        public const string PROPERTY_KEY_ERROR_REPORTING_ENABLE_GROUP = "ErrorReportingEnableGroup";
        public const string PROPERTY_KEY_ERROR_REPORTING_ENABLE_LEVEL = "ErrorReportingEnableLevel";
        public const string PROPERTY_KEY_ERROR_REPORTING_NETWORK_PATH_ADDRESS = "NetworkPathForErrorReportsAndMeasurements";
        public const string PROPERTY_KEY_ERROR_REPORTING_REGULAR_REPORT_INTERVAL = "ErrorReportingRegularReportInterval";
        public const string PROPERTY_KEY_ERROR_REPORTING_RESEND_ACTIONSELECTOR = "ErrorReportingResendActionSelector";
        public const string PROPERTY_KEY_ERROR_REPORTING_TRIGGERGROUP = "ErrorReportingTriggerGroup";
        /// <summary>
        /// Each of the four alarms (high and low humidity, high and low temperature) has a feature
        /// flag here and five keys further down: clear threshold, enable group, enable restore
        /// level, alarm group and set threshold.
        /// </summary>
        public const string PROPERTY_KEY_FEATURES_ENABLE_HIGH_HUMIDITY_ALARM = "FeatureEnableHighHumidityAlarm";
        public const string PROPERTY_KEY_FEATURES_ENABLE_HIGH_TEMPERATURE_ALARM = "FeatureEnableHighTemperatureAlarm";
        public const string PROPERTY_KEY_FEATURES_ENABLE_IGNORE_FIRST_KEYPRESS = "FeatureEnableIgnoreFirstKeypress";
        public const string PROPERTY_KEY_FEATURES_ENABLE_LINKED_WIDGET = "FeatureEnableLinkedWidgets";
        public const string PROPERTY_KEY_FEATURES_ENABLE_LOW_HUMIDITY_ALARM = "FeatureEnableLowHumidityAlarm";
        public const string PROPERTY_KEY_FEATURES_ENABLE_LOW_TEMPERATURE_ALARM = "FeatureEnableLowTemperatureAlarm";
        public const string PROPERTY_KEY_FEATURES_ENABLE_NIGHTLIGHT = "FeatureEnableNightlight";
        /// <summary>
        /// Set and clear thresholds are kept under separate keys, so each one is read and written
        /// on its own.
        /// </summary>
        public const string PROPERTY_KEY_HIGH_HUMIDITY_ALARM_CLEAR_THRESHOLD = "HighHumidityAlarmClearThreshold";
        public const string PROPERTY_KEY_HIGH_HUMIDITY_ALARM_ENABLE_GROUP = "HighHumidityAlarmEnableGroup";
        public const string PROPERTY_KEY_HIGH_HUMIDITY_ALARM_ENABLE_RESTORE_LEVEL = "HighHumidityAlarmEnableGroupRestoreLevel";
        public const string PROPERTY_KEY_HIGH_HUMIDITY_ALARM_GROUP = "HighHumidityAlarmGroup";
        public const string PROPERTY_KEY_HIGH_HUMIDITY_ALARM_SET_THRESHOLD = "HighHumidityAlarmSetThreshold";
        /// <summary>
        /// The constant names shorten Temperature to TEMP, but the stored key text spells it out,
        /// so search stored data by the text, not by the constant name.
        /// </summary>
        public const string PROPERTY_KEY_HIGH_TEMP_ALARM_CLEAR_THRESHOLD = "HighTemperatureAlarmClearThreshold";
        public const string PROPERTY_KEY_HIGH_TEMP_ALARM_ENABLE_GROUP = "HighTemperatureAlarmEnableGroup";
        public const string PROPERTY_KEY_HIGH_TEMP_ALARM_ENABLE_RESTORE_LEVEL = "HighTemperatureAlarmEnableGroupRestoreLevel";
        public const string PROPERTY_KEY_HIGH_TEMP_ALARM_GROUP = "HighTemperatureAlarmGroup";
        public const string PROPERTY_KEY_HIGH_TEMP_ALARM_SET_THRESHOLD = "HighTemperatureAlarmSetThreshold";
        /// <summary>
        /// Humidity and temperature broadcasts each have an interval key and an on-change threshold
        /// key.
        /// </summary>
        public const string PROPERTY_KEY_HUMIDITY_BROADCAST_INTERVAL = "HumidityBroadcastInterval";
        public const string PROPERTY_KEY_HUMIDITY_BROADCAST_ONCHANGE_THRESHOLD = "HumidityBroadcastOnChangeThreshold";
        public const string PROPERTY_KEY_IDLE_TIMEOUT = "IdleTimeout";
        public const string PROPERTY_KEY_INDICATOR_ACTIVE_BRIGHTNESS = "IndicatorActiveBrightness";
        public const string PROPERTY_KEY_INDICATOR_ACTIVE_BRIGHTNESS_GROUP = "IndicatorActiveBrightnessControlGroup";
        public const string PROPERTY_KEY_INDICATOR_IDLE_BRIGHTNESS = "IndicatorIdleBrightness";
        public const string PROPERTY_KEY_INDICATOR_IDLE_BRIGHTNESS_GROUP = "IndicatorIdleBrightnessControlGroup";
        public const string PROPERTY_KEY_INDICATOR_OFF_COLOUR_ARRAY = "WidgetPropertiesIndicatorOffColour";
        public const string PROPERTY_KEY_INDICATOR_ON_COLOUR_ARRAY = "WidgetPropertiesIndicatorOnColour";
        public const string PROPERTY_KEY_LOW_HUMIDITY_ALARM_CLEAR_THRESHOLD = "LowHumidityAlarmClearThreshold";
        public const string PROPERTY_KEY_LOW_HUMIDITY_ALARM_ENABLE_GROUP = "LowHumidityAlarmEnableGroup";
        public const string PROPERTY_KEY_LOW_HUMIDITY_ALARM_ENABLE_RESTORE_LEVEL = "LowHumidityAlarmEnableGroupRestoreLevel";
        public const string PROPERTY_KEY_LOW_HUMIDITY_ALARM_GROUP = "LowHumidityAlarmGroup";
        public const string PROPERTY_KEY_LOW_HUMIDITY_ALARM_SET_THRESHOLD = "LowHumidityAlarmSetThreshold";
        public const string PROPERTY_KEY_LOW_TEMP_ALARM_CLEAR_THRESHOLD = "LowTemperatureAlarmClearThreshold";
        public const string PROPERTY_KEY_LOW_TEMP_ALARM_ENABLE_GROUP = "LowTemperatureAlarmEnableGroup";
        public const string PROPERTY_KEY_LOW_TEMP_ALARM_ENABLE_RESTORE_LEVEL = "LowTemperatureAlarmEnableGroupRestoreLevel";
        public const string PROPERTY_KEY_LOW_TEMP_ALARM_GROUP = "LowTemperatureAlarmGroup";
        public const string PROPERTY_KEY_LOW_TEMP_ALARM_SET_THRESHOLD = "LowTemperatureAlarmSetThreshold";
        public const string PROPERTY_KEY_MEASUREMENT_REQUEST_GROUP = "MeasurementRequestTriggerGroup";
        public const string PROPERTY_KEY_NIGHTLIGHT_COLOUR_GROUP = "NightlightColourControlGroup";
        public const string PROPERTY_KEY_NIGHTLINGT_COLOUR = "NightlightColour";
        public const string PROPERTY_KEY_NUMBER_OF_SCENES = "SceneCount";
        public const string PROPERTY_KEY_NUMBER_OF_SEQUENCES = "SequenceCount";
        /// <summary>
        /// Profile enable has a group key and a restore level key, the same pair that each alarm
        /// enable group uses.
        /// </summary>
        public const string PROPERTY_KEY_PROFILE_ENABLE_GROUP = "ProfileEnableGroup";
        public const string PROPERTY_KEY_PROFILE_ENABLE_GROUP_RESTORE_LEVEL = "ProfileEnableGroupRestoreLevel";
        /// <summary>
        /// Scenes and sequences each have a bucket key and an offsets key, alongside the SceneCount
        /// and SequenceCount keys.
        /// </summary>
        public const string PROPERTY_KEY_SCENE_BUCKET = "SceneBucket";
        public const string PROPERTY_KEY_SCENE_OFFSETS = "SceneOffsets";
        public const string PROPERTY_KEY_SEQUENCE_BUCKET = "SequenceBucket";
        public const string PROPERTY_KEY_SEQUENCE_OFFSETS = "SequenceOffsets";
        public const string PROPERTY_KEY_STATUS_REQUEST_INTERVAL = "StatusRequestInterval";
        public const string PROPERTY_KEY_TEMPERATURE_BROADCAST_INTERVAL = "TemperatureBroadcastInterval";
        public const string PROPERTY_KEY_TEMPERATURE_BROADCAST_ONCHANGE_THRESHOLD = "TemperatureBroadcastOnChangeThreshold";
        public const string PROPERTY_KEY_TEMPERATURE_OFFSET = "TemperatureOffset";
        public const string PROPERTY_KEY_TEMPERATURE_STABILISATION_DELAY = "TemperatureStabilisationDelay";
        /// <summary>
        /// The unit over-temperature keys follow the same set and clear threshold pattern as the
        /// alarm keys.
        /// </summary>
        public const string PROPERTY_KEY_UNIT_OVER_TEMPERATURE_THRESHOLD_CLEAR = "UnitOverTempClearThreshold";
        public const string PROPERTY_KEY_UNIT_OVER_TEMPERATURE_THRESHOLD_SET = "UnitOverTempSetThreshold";
        /// <summary>
        /// A user colour is kept under three keys: angle, saturation and sextant.
        /// </summary>
        public const string PROPERTY_KEY_USER_COLOUR_ANGLE = "UserColourAngle";
        public const string PROPERTY_KEY_USER_COLOUR_SATURATION = "UserColourSaturation";
        public const string PROPERTY_KEY_USER_COLOUR_SEXTANT = "UserColourSextant";
        public const string PROPERTY_KEY_WIDGET_RESTORE_LEVELS_ARRAY = "WidgetRestoreLevels";
        public const string PROPERTY_KEY_WIDGET_TYPE_ARRAY = "WidgetPropertiesWidgetType";
        /// <summary>
        /// These four keys contain a {0} placeholder and must be passed through string.Format with
        /// an index before use. Used as they are, the literal braces become part of the key. For
        /// example, formatting with 2 gives IndicatorAssignmentProfile2.
        /// </summary>
        public const string PROPERTY_KEY_INDICATOR_ASSIGNMENT_PROFILE = "IndicatorAssignmentProfile{0}";
        public const string PROPERTY_KEY_KEY_TO_WIDGET_ASSIGNMENT_BITMASK_ARRAY_PROFILE = "KeyToWidgetAssignmentBitmaskArrayProfile{0}";
        public const string PROPERTY_KEY_SEQUENCE_STRINGS_LABEL = "SequenceStringsLabel{0}";
        public const string PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET = "WidgetPropertiesSpecificPropertyStructBucket{0}";
        /// <summary>
        /// Raising this value lowers MAX_MULTIPLE_ADD_NAME_FIELD_CHARACTER_LENGTH one for one,
        /// because that limit is 32 minus this value; at 32 or more the limit would drop to zero or
        /// below.
        /// </summary>
        public const int MULTIPLEADD_BUFFER_NAME_FIELD_CHARACTER_LENGTH = 10;
        /// <summary>
        /// 32 − 10 = 22 characters, which leaves 10 of the 32-character name field free during
        /// multiple add.
        /// </summary>
        public const int MAX_MULTIPLE_ADD_NAME_FIELD_CHARACTER_LENGTH = MAX_NAME_FIELD_CHARACTER_LENGTH - MULTIPLEADD_BUFFER_NAME_FIELD_CHARACTER_LENGTH;

        /// <summary>
        /// Network addresses run from 0 to 254, which makes 255 networks; 255 marks an unused
        /// network.
        /// </summary>
        public const int MAX_NETWORK_PER_APPLICATION = 255;
        /// <summary>
        /// The highest address is one less than MAX_NETWORK_PER_APPLICATION, because n addresses
        /// counted from 0 end at n − 1.
        /// </summary>
        public const int MAX_NETWORK_ADDRESS = 254;
        /// <summary>
        /// This is the same 255 marker that units, groups, applications and devices use for unused.
        /// </summary>
        public const int UNUSED_NETWORK_ADDRESS = 255;

        /// <summary>
        /// Unit addresses run from 0 to 254. The value 255 marks an unused unit and appears as the
        /// text "0xff" in UNUSED_ADDRESS_HEX.
        /// </summary>
        public const int MAX_UNIT_ADDRESS = 254;
        /// <summary>
        /// 0 to 254 bounds a real unit address. MAX_UNIT_ADDRESS + 1 is also the count that
        /// GetNextAvailableLevelAddress passes to Enumerable.Range.
        /// </summary>
        public const int MIN_UNIT_ADDRESS = 0;
        public const int UNUSED_UNIT_ADDRESS = 255;
        /// <summary>
        /// This is text, not a number, written with a lowercase 0x prefix and lowercase digits, so
        /// an ordinal comparison with "0xFF" fails unless case is ignored.
        /// </summary>
        public const string UNUSED_ADDRESS_HEX = "0xff";

        // When the additional fields are null, retain the default CGM values.
        public const string DEFAULT_BRDIGECOUNT = "0x0";

        /// <summary>
        /// These two values give 1 and 50 as the lower and upper quantity bounds for adding
        /// addresses. Nothing in this class enforces them.
        /// </summary>
        public const int MIN_QUANTITY_ADD_ADDRESS = 1;
        public const int MAX_QUANTITY_ADD_ADDRESS = 50;

        /// <summary>
        /// The same "&lt;Unused&gt;" text serves as the unused name for applications, groups,
        /// levels, error devices and measurement devices, so the text alone does not tell which
        /// kind of object is unused.
        /// </summary>
        public const string UNUSED_APPLICATION_NAME = "<Unused>";
        /// <summary>
        /// Its numeric counterpart is ALL_APPLICATIONS_ADDRESS below.
        /// </summary>
        public const string ALL_APPLICATIONS = "All Applications";

        /// <summary>
        /// 0xff (255) is also UNUSED_APPLICATION_ADDRESS and APPLICATION_ADDRESS_UNITPARAMETER, so
        /// the number alone does not tell "all", "unused" and the unit parameter application apart.
        /// </summary>
        public const int ALL_APPLICATIONS_ADDRESS = 0xff;

        /// <summary>
        /// Application addresses run from 0 to 0xfe (254). The value 0xff is shared by "unused",
        /// "all" and the unit parameter application.
        /// </summary>
        public const int MAX_APPLICATION_ADDRESS = 0xfe;
        /// <summary>
        /// Every value from 0 to MAX_APPLICATION_ADDRESS (254) is a real application address, and
        /// this marker is one above that range.
        /// </summary>
        public const int UNUSED_APPLICATION_ADDRESS = 0xff;

        public const string UNUSED_GROUP_NAME = "<Unused>";
        /// <summary>
        /// One past MAX_GROUP_ADDRESS (254).
        /// </summary>
        public const int UNUSED_GROUP_ADDRESS = 0xff;

        /// <summary>
        /// Matches the four channel profiles (A to D) and the four custom lamp profiles.
        /// </summary>
        public const int LAMP_PROFILE_COUNT = 4;

        /// <summary>
        /// Its address counterpart, UNUSED_LEVEL_ADDRESS (256), does not fit in a byte, unlike the
        /// 255 markers used elsewhere.
        /// </summary>
        public const string UNUSED_LEVEL_NAME = "<Unused>";
        /// <summary>
        /// Levels use the whole 0 to 255 range (MAX_LEVEL_ADDRESS), so this unused marker must be
        /// 0x100 = 256, one past it. Groups, units and applications use 0xff instead.
        /// </summary>
        public const int UNUSED_LEVEL_ADDRESS = 0x100;

        public const string NOT_ASSIGNED = "<Not Assigned>";
        public const string LOCAL_NETWORK = "<Local Network>";

        /// <summary>
        /// 255 groups cover addresses 0 to 254.
        /// </summary>
        public const int MAX_GROUPS_PER_APPLICATION = 255;
        /// <summary>
        /// Groups run from MIN_GROUP_ADDRESS (0) to this value, except emergency exit light (238),
        /// where GetMaxGroupAddressPerApplication returns 63 instead.
        /// </summary>
        public const int MAX_GROUP_ADDRESS = 254;
        public const int MIN_GROUP_ADDRESS = 0;
        /// <summary>
        /// Returns the lowest address from 0 to 254 that is not in excludedAddresses, or null when
        /// all 255 are taken. Duplicates in the exclusions do no harm, and a null sequence makes
        /// Except throw. Because Except is lazy, the exclusions are read once for Any and again for
        /// First. Example: excluding 0, 1 and 3 returns 2.
        /// </summary>
        public static int? GetNextAvailableLevelAddress(IEnumerable<int> excludedAddresses)
        {
            // MAX_UNIT_ADDRESS + 1 is the count, so Range(0, 255) yields 0 to 254 and 255 is never
            // offered.
            var addresses = Enumerable.Range(0, MAX_UNIT_ADDRESS + 1);

            // Except yields each range value that is not excluded, in the range's ascending order,
            // and drops duplicates. Exclusions outside 0 to 254, such as 255 or −1, match nothing
            // and leave the result unchanged; excluding only 255 and 300 still returns 0.
            var avaialble = addresses.Except(excludedAddresses);

            // Checking Any first means an empty result returns null instead of letting First throw
            // InvalidOperationException. Because the range is ascending, the value returned is
            // always the lowest free one. Excluding every address from 0 to 254 gives null.
            return avaialble.Any() ? avaialble.First() : null;
        }

        /// <summary>
        /// Default value for the inbuilt power supply setting.
        /// </summary>
        public const int INBUILT_POWERSUPPLY_DEFAULT = 0;

        /// <summary>
        /// The highest TCP/UDP port number.
        /// </summary>
        public const int MAX_NETWORK_PORT = 65535;

        /// <summary>
        /// A known address returns its fixed name, and any other address returns "Application" plus
        /// the number. For example, 56 gives "Lighting" and 57 gives "Application 57".
        /// </summary>
        public static string GetFormattedApplicationName(int applicationAddress)
        {
            // TryGetValue sets applicationName only on a hit. On a miss, the interpolation builds
            // the generic name with no range check, so -1 gives "Application -1" and 300 gives
            // "Application 300". 255 returns "Unit Parameter". The table field is public and not
            // readonly, so an entry added or replaced at run time changes what this returns.
            return APPLICATIONS_DEFAULT_WITH_NAME.TryGetValue(applicationAddress, out var applicationName)
                       ? applicationName
                       : $"{APPLICATIONS} {applicationAddress}";
        }

        /// <summary>
        /// Only trigger (202), enable (203) and emergency exit light (238) have their own format.
        /// Every other address, lighting or not, uses the lighting group format, with the group
        /// address as the single format argument.
        /// </summary>
        public static string GetFormattedGroupName(int applicationAddress, int groupAddress)
            => applicationAddress switch
            {
                APPLICATION_ADDRESS_TRIGGER_CONTROL => string.Format(Networks.Group_DefaultTriggerGroupName, groupAddress),
                APPLICATION_ADDRESS_ENABLE_CONTROL => string.Format(Networks.Group_DefaultEnableGroupName, groupAddress),
                APPLICATION_ADDRESS_EMERGENCY_EXIT => string.Format(Networks.Group_DefaultTestGroupName, groupAddress),
                _ => string.Format(Networks.Group_DefaultLightingGroupName, groupAddress)
            };

        /// <summary>
        /// Emergency exit light has no level format of its own and falls through to the lighting
        /// one.
        /// </summary>
        public static string GetFormattedLevelName(int applicationAddress, int levelAddress)
            => applicationAddress switch
            {
                APPLICATION_ADDRESS_TRIGGER_CONTROL => string.Format(Networks.Level_DefaultTriggerLevelName, levelAddress),
                APPLICATION_ADDRESS_ENABLE_CONTROL => string.Format(Networks.Level_DefaultEnableLevelName, levelAddress),
                _ => string.Format(Networks.Level_DefaultLightingLevelName, levelAddress)
            };

        /// <summary>
        /// Gives "Scene n". For 1 to 8 this equals the key input unit scene label defaults.
        /// </summary>
        public static string GetSceneDefaultName(int sceneNumber) => $"Scene {sceneNumber}";

        /// <summary>
        /// Gives "Sequence n". For 1 to 4 this equals the key input unit sequence label defaults.
        /// </summary>
        public static string GetSequenceDefaultName(int sequenceNumber) => $"Sequence {sequenceNumber}";

        /// <summary>
        /// Address 238 gets 63 and every other application gets 254. The count from
        /// GetMaxGroupsPerApplication is always this value plus one (64 or 255).
        /// </summary>
        public static int GetMaxGroupAddressPerApplication(int applicationAddress)
        {
            // The comparison is exact equality with 238, so any other value falls to 254,
            // including values outside 0 to 255. Example: 238 gives 63 and 56 gives 254.
            return (applicationAddress == APPLICATION_ADDRESS_EMERGENCY_EXIT) ? MAX_TESTGROUP_ADDRESS : MAX_GROUP_ADDRESS;
        }
        /// <summary>
        /// Returns a count rather than a highest address: 238 gives MAX_TESTGROUPS_EEL (64) and
        /// every other address gives MAX_GROUPS_PER_APPLICATION (255). Keeping each result one
        /// above GetMaxGroupAddressPerApplication needs any new special case added to both methods.
        /// </summary>
        public static int GetMaxGroupsPerApplication(int applicationAddress)
        {
            return (applicationAddress == APPLICATION_ADDRESS_EMERGENCY_EXIT) ? MAX_TESTGROUPS_EEL : MAX_GROUPS_PER_APPLICATION;
        }

        /// <summary>
        /// The count is the highest address plus one, which is 64. Referring to a const declared
        /// further down is fine, because const values do not depend on declaration order.
        /// </summary>
        public const int MAX_TESTGROUPS_EEL = MAX_TESTGROUP_ADDRESS + 1;
        /// <summary>
        /// Test groups run from 0 to 63, a narrower range than ordinary groups (0 to 254).
        /// </summary>
        public const int MIN_TESTGROUP_ADDRESS = 0;
        public const int MAX_TESTGROUP_ADDRESS = 63;
        /// <summary>
        /// DTT must stay within 90 to 1440, and the default of 240 lies inside that range.
        /// </summary>
        public const int MIN_TESTGROUP_DTT = 90;
        public const int DEFAULT_TESTGROUP_DTT = 240;
        public const int MAX_TESTGROUP_DTT = 1440;

        /// <summary>
        /// Two channels (0 and 1), each with 64 subchannels (0 to 63).
        /// </summary>
        public const int MAX_CHANNEL_EEL = 2;
        public const int MIN_CHANNEL_ADDRESS_EEL = 0;
        public const int MAX_CHANNEL_ADDRESS_EEL = 1;
        public const int MAX_SUBCHANNEL_EEL = 64;
        public const int MIN_SUBCHANNEL_ADDRESS_EEL = 0;
        /// <summary>
        /// The subchannel range 0 to 63 is the same numeric range as the test group range,
        /// MIN_TESTGROUP_ADDRESS to MAX_TESTGROUP_ADDRESS.
        /// </summary>
        public const int MAX_SUBCHANNEL_ADDRESS_EEL = 63;
        /// <summary>
        /// The default of 1825 lies within the 400 to 7300 bounds below.
        /// </summary>
        public const int EEL_DEFAULT_LIGHT_SOURCE_LIFE = 1825;
        public const int EEL_MIN_LIGHT_SOURCE_LIFE = 400;
        public const int EEL_MAX_LIGHT_SOURCE_LIFE = 7300;

        /// <summary>
        /// Audio zones are capped at 24, unlike the 255 and 256 counts used for most
        /// per-application maximums.
        /// </summary>
        public const int MAX_ZONES_AUDIO = 24;

        /// <summary>
        /// 256 levels cover addresses 0 to 255, which is why UNUSED_LEVEL_ADDRESS is 256.
        /// </summary>
        public const int MAX_LEVELS_PER_GROUP = 256;

        /// <summary>
        /// MIN_LEVEL_ADDRESS (0) up to this value gives 256 levels, matching MAX_LEVELS_PER_GROUP.
        /// The on levels from CbusLevel_Min to CbusLevel_Max cover the same span without 0.
        /// </summary>
        public const int MAX_LEVEL_ADDRESS = 255;

        /// <summary>
        /// Part names are capped at 8 characters, a quarter of the 32-character name field.
        /// </summary>
        public const int MAX_LENGTH_PARTNAME = 8;

        public const int MIN_LEVEL_ADDRESS = 0;



        /// <summary>
        /// 256 channels cover addresses 0 to 255.
        /// </summary>
        public const int MAX_CHANNEL_PER_APPLICATION = 256;

        /// <summary>
        /// 255 is the same count used for networks, groups, error devices and measurement devices,
        /// while channels per application are 256.
        /// </summary>
        public const int MAX_DEVICE_PER_APPLICATION = 255;

        // Error reporting devices and channels
        public const string UNUSED_ERROR_DEVICE_NAME = "<Unused>";
        /// <summary>
        /// Error devices use addresses 0 to 254, with 255 as unused. Error channels use the full 0
        /// to 255 range, 256 in all.
        /// </summary>
        public const int UNUSED_ERROR_DEVICE_ADDRESS = 255;
        /// <summary>
        /// Each error count is its highest address plus one: 255 = 254 + 1 for devices and 256 =
        /// 255 + 1 for channels.
        /// </summary>
        public const int MAX_ERROR_DEVICE_PER_APPLICATION = 255;
        public const int MAX_ERROR_DEVICE_ADDRESS = 254;
        public const int MAX_ERROR_CHANNEL_PER_APPLICATION = 256;
        public const int MAX_ERROR_CHANNEL_ADDRESS = 255;
        /// <summary>
        /// Repeats the 256 channel count under a second name.
        /// </summary>
        public const int MAX_ERROR_CHANNEL_PER_CHANNEL_ERROR = 256;

        // Measurement devices and channels
        public const string UNUSED_MEASUREMENT_DEVICE_NAME = "<Unused>";
        /// <summary>
        /// Measurement devices and channels both run from 0 to 254, 255 of each; 255 marks an
        /// unused device.
        /// </summary>
        public const int UNUSED_MEASUREMENT_DEVICE_ADDRESS = 255;
        /// <summary>
        /// Measurement device and channel counts are each 255, which is 254 + 1.
        /// </summary>
        public const int MAX_MEASUREMENT_DEVICE_PER_APPLICATION = 255;
        public const int MAX_MEASUREMENT_DEVICE_ADDRESS = 254;
        /// <summary>
        /// Unlike error channels (0 to 255), measurement channels stop at 254.
        /// </summary>
        public const int MAX_MEASUREMENT_CHANNEL_ADDRESS = 254;
        public const int MAX_MEASUREMENT_CHANNEL_PER_APPLICATION = 255;
        /// <summary>
        /// The timeout period runs from 0 to 2880. It is stored under the TimeoutPeriod custom
        /// property key named further down.
        /// </summary>
        public const int MIN_MEASUREMENT_TIMEOUT_PERIOD = 0;
        public const int MAX_MEASUREMENT_TIMEOUT_PERIOD = 2880;
        /// <summary>
        /// Kept as the text "FE", not a number, so comparisons with it are string comparisons and
        /// casing matters.
        /// </summary>
        public const string DEFAULT_MEASUREMENT_UNIT_CODE = "FE";

        // Custom property names
        public const string ErrorReportingErrorDeviceTypeCustomProperty = "ErrorDeviceType";
        /// <summary>
        /// These texts are the values collected into the custom property lists further down, such
        /// as MeasurementChannelCustomProperties, so changing a text here changes the entry in
        /// those lists too.
        /// </summary>
        public const string MeasurementChannelTimeoutPeriodCustomProperty = "TimeoutPeriod";
        public const string MeasurementChannelUnitCodeCustomProperty = "UnitCode";
        public const string EmergencyGroupDTTCustomProperty = "DTT";
        public const string EmergencySubChannelLightSourceLifeCustomProperty = "LightSourceLife";
        public const string EmergencySubChannelTestGroupCustomProperty = "TestGroupAddress";

        /// <summary>
        /// Each device and remote property name has a default constant with the same stem below,
        /// and NACUnitGroupCustomProperties pairs all ten of them.
        /// </summary>
        public const string DeviceIPAddressCustomPropertyName = "DeviceIPAddress";
        public const string DeviceCbusPortCustomPropertyName = "DeviceCbusPort";
        public const string DeviceUsbIPAddressCustomPropertyName = "DeviceUsbIPAddress";
        public const string DeviceMacAddresCustomPropertyName = "DeviceMacAddres";
        public const string DeviceHttpPortCustomPropertyName = "DeviceHttpPort";
        public const string DeviceHttpsPortCustomPropertyName = "DeviceHttpsPort";
        public const string RemoteIPAddressCustomPropertyName = "RemoteIPAddress";
        public const string RemoteCbusPortCustomPropertyName = "RemoteCbusPort";
        public const string RemoteHttpPortCustomPropertyName = "RemoteHttpPort";
        public const string RemoteHttpsPortCustomPropertyName = "RemoteHttpsPort";
        public const string DeviceIPAddressCustomPropertyDefaultValue = "";
        /// <summary>
        /// Ports are stored as text. 10001 is the C-Bus port default on both device and remote
        /// sides; the device HTTP and HTTPS defaults are 80 and 443; the remote HTTP and HTTPS
        /// ports default to empty text. Each must be parsed before numeric use.
        /// </summary>
        public const string DeviceCbusPortCustomPropertyDefaultValue = "10001";
        /// <summary>
        /// An IPv4 address kept as text; it is not parsed or checked here.
        /// </summary>
        public const string DeviceUsbIPAddressCustomPropertyDefaultValue = "192.168.254.10";
        public const string DeviceMacAddresCustomPropertyDefaultValue = "";
        public const string DeviceHttpPortCustomPropertyDefaultValue = "80";
        public const string DeviceHttpsPortCustomPropertyDefaultValue = "443";
        public const string RemoteIPAddressCustomPropertyDefaultValue = "";
        public const string RemoteCbusPortCustomPropertyDefaultValue = "10001";
        public const string RemoteHttpPortCustomPropertyDefaultValue = "";
        public const string RemoteHttpsPortCustomPropertyDefaultValue = "";

        /// <summary>
        /// Each name below has a default constant with the same stem. Both the index-aligned arrays
        /// and KeyInputUnitCustomProperties further down are built from these pairs.
        /// </summary>
        public const string KeyInputUnitUserColour1NameCustomPropertyName = "KeyInputUnitUserColour1Name";
        public const string KeyInputUnitUserColour2NameCustomPropertyName = "KeyInputUnitUserColour2Name";
        public const string KeyInputUnitUserColour1NameCustomPropertyDefaultValue = "User 1";
        public const string KeyInputUnitUserColour2NameCustomPropertyDefaultValue = "User 2";
        /// <summary>
        /// There are four profile defaults, matching KEY_UNIT_PROFILE1_LEVEL to
        /// KEY_UNIT_PROFILE4_LEVEL (0 to 3) at the top of the class.
        /// </summary>
        public const string KeyInputUnitProfile1NameDefaultValue = "Profile 1";
        public const string KeyInputUnitProfile2NameDefaultValue = "Profile 2";
        public const string KeyInputUnitProfile3NameDefaultValue = "Profile 3";
        public const string KeyInputUnitProfile4NameDefaultValue = "Profile 4";
        public const string KeyInputUnitScene1LabelCustomPropertyName = "KeyInputUnitScene1Label";
        public const string KeyInputUnitScene2LabelCustomPropertyName = "KeyInputUnitScene2Label";
        public const string KeyInputUnitScene3LabelCustomPropertyName = "KeyInputUnitScene3Label";
        public const string KeyInputUnitScene4LabelCustomPropertyName = "KeyInputUnitScene4Label";
        public const string KeyInputUnitScene5LabelCustomPropertyName = "KeyInputUnitScene5Label";
        public const string KeyInputUnitScene6LabelCustomPropertyName = "KeyInputUnitScene6Label";
        public const string KeyInputUnitScene7LabelCustomPropertyName = "KeyInputUnitScene7Label";
        public const string KeyInputUnitScene8LabelCustomPropertyName = "KeyInputUnitScene8Label";
        /// <summary>
        /// These texts are written out separately from the "Scene n" built by GetSceneDefaultName,
        /// so editing one side leaves the other unchanged; the same holds for the sequence defaults
        /// and GetSequenceDefaultName.
        /// </summary>
        public const string KeyInputUnitScene1LabelCustomPropertyDefaultValue = "Scene 1";
        public const string KeyInputUnitScene2LabelCustomPropertyDefaultValue = "Scene 2";
        public const string KeyInputUnitScene3LabelCustomPropertyDefaultValue = "Scene 3";
        public const string KeyInputUnitScene4LabelCustomPropertyDefaultValue = "Scene 4";
        public const string KeyInputUnitScene5LabelCustomPropertyDefaultValue = "Scene 5";
        public const string KeyInputUnitScene6LabelCustomPropertyDefaultValue = "Scene 6";
        public const string KeyInputUnitScene7LabelCustomPropertyDefaultValue = "Scene 7";
        public const string KeyInputUnitScene8LabelCustomPropertyDefaultValue = "Scene 8";
        /// <summary>
        /// There are four sequences against eight scenes, so the sequence arrays are half the
        /// length of the scene arrays.
        /// </summary>
        public const string KeyInputUnitSequence1LabelCustomPropertyName = "KeyInputUnitSequence1Label";
        public const string KeyInputUnitSequence2LabelCustomPropertyName = "KeyInputUnitSequence2Label";
        public const string KeyInputUnitSequence3LabelCustomPropertyName = "KeyInputUnitSequence3Label";
        public const string KeyInputUnitSequence4LabelCustomPropertyName = "KeyInputUnitSequence4Label";
        public const string KeyInputUnitSequence1LabelCustomPropertyDefaultValue = "Sequence 1";
        public const string KeyInputUnitSequence2LabelCustomPropertyDefaultValue = "Sequence 2";
        public const string KeyInputUnitSequence3LabelCustomPropertyDefaultValue = "Sequence 3";
        public const string KeyInputUnitSequence4LabelCustomPropertyDefaultValue = "Sequence 4";

        /// <summary>
        /// Channel profiles A to D map to key texts numbered 1 to 4, and LAMP_PROFILE_COUNT (4)
        /// matches that count.
        /// </summary>
        public const string ChannelProfileA = "DimChProfile1";
        public const string ChannelProfileB = "DimChProfile2";
        public const string ChannelProfileC = "DimChProfile3";
        public const string ChannelProfileD = "DimChProfile4";

        /// <summary>
        /// LoadQuantity defaults to the text "0" and MainsFrequency to "50"; the other load
        /// defaults are empty text. The two numeric ones still need parsing before arithmetic.
        /// </summary>
        public const string LoadBrandCustomPropertyName = "LoadBrand";
        public const string LoadModelCustomPropertyName = "LoadModel";
        public const string LoadQuantityCustomPropertyName = "LoadQuantity";
        public const string CustomNotesCustomPropertyName = "CustomNotes";
        public const string LoadTypeCustomPropertyName = "LoadType";
        public const string DimmingModeCustomPropertyName = "DimmingMode";
        public const string MainsFrequencyCustomPropertyName = "MainsFrequency";
        public const string LoadBrandCustomPropertyDefaultValue = "";
        public const string LoadModelCustomPropertyDefaultValue = "";
        public const string LoadQuantityCustomPropertyDefaultValue = "0";
        public const string CustomNotesCustomPropertyDefaultValue = "";
        public const string LoadTypeCustomPropertyDefaultValue = "";
        public const string DimmingModeCustomPropertyDefaultValue = "";
        /// <summary>
        /// "50" matches MainsFrequencyZeroRelevantHertz.
        /// </summary>
        public const string MainsFrequencyCustomPropertyDefaultValue = "50";

        /// <summary>
        /// Two elements: index 0 is user colour 1 and index 1 is user colour 2, matching
        /// CustomUserColorCount (2). The default array declared below keeps the same order.
        /// </summary>
        public static readonly string[] KeyInputUnitUserColourNameCustomPropertyKeys = { KeyInputUnitUserColour1NameCustomPropertyName, KeyInputUnitUserColour2NameCustomPropertyName };

        public static readonly string[] KeyInputUnitUserColourNameCustomPropertyDefaultValues = { KeyInputUnitUserColour1NameCustomPropertyDefaultValue, KeyInputUnitUserColour2NameCustomPropertyDefaultValue };

        /// <summary>
        /// Four entries in profile order, with index 0 holding "Profile 1".
        /// </summary>
        public static readonly string[] KeyInputUnitProfileNameDefaultValues = { KeyInputUnitProfile1NameDefaultValue, KeyInputUnitProfile2NameDefaultValue, KeyInputUnitProfile3NameDefaultValue, KeyInputUnitProfile4NameDefaultValue };

        /// <summary>
        /// Each key array and its default-value array are paired by index: element 0 is scene 1 in
        /// both. Reorder both or neither. static readonly fixes only the array reference, so an
        /// element written here changes the default for every caller.
        /// </summary>
        public static readonly string[] KeyInputUnitSceneLabelCustomPropertyKeys =
        {
            KeyInputUnitScene1LabelCustomPropertyName, KeyInputUnitScene2LabelCustomPropertyName, KeyInputUnitScene3LabelCustomPropertyName, KeyInputUnitScene4LabelCustomPropertyName,
            KeyInputUnitScene5LabelCustomPropertyName, KeyInputUnitScene6LabelCustomPropertyName, KeyInputUnitScene7LabelCustomPropertyName, KeyInputUnitScene8LabelCustomPropertyName
        };

        /// <summary>
        /// Lookups by index between this array and the keys array rely on both having eight
        /// elements. Adding a ninth scene needs a new name, a new default, an entry in each array
        /// and an entry in KeyInputUnitCustomProperties.
        /// </summary>
        public static readonly string[] KeyInputUnitSceneLabelCustomPropertyDefaultValues =
        {
            KeyInputUnitScene1LabelCustomPropertyDefaultValue, KeyInputUnitScene2LabelCustomPropertyDefaultValue, KeyInputUnitScene3LabelCustomPropertyDefaultValue, KeyInputUnitScene4LabelCustomPropertyDefaultValue,
            KeyInputUnitScene5LabelCustomPropertyDefaultValue, KeyInputUnitScene6LabelCustomPropertyDefaultValue, KeyInputUnitScene7LabelCustomPropertyDefaultValue, KeyInputUnitScene8LabelCustomPropertyDefaultValue
        };

        /// <summary>
        /// Four sequence keys at indices 0 to 3, for sequences 1 to 4.
        /// </summary>
        public static readonly string[] KeyInputUnitSequenceLabelCustomPropertyKeys =
        {
            KeyInputUnitSequence1LabelCustomPropertyName, KeyInputUnitSequence2LabelCustomPropertyName, KeyInputUnitSequence3LabelCustomPropertyName, KeyInputUnitSequence4LabelCustomPropertyName
        };

        public static readonly string[] KeyInputUnitSequenceLabelCustomPropertyDefaultValues =
        {
            KeyInputUnitSequence1LabelCustomPropertyDefaultValue, KeyInputUnitSequence2LabelCustomPropertyDefaultValue, KeyInputUnitSequence3LabelCustomPropertyDefaultValue, KeyInputUnitSequence4LabelCustomPropertyDefaultValue
        };

        /// <summary>
        /// Each of these lists is declared as IEnumerable but holds a List, so through the declared
        /// type it can only be read, while a caller that casts to List&lt;string&gt; can add or
        /// remove entries for everyone.
        /// </summary>
        public static readonly IEnumerable<string> EmergencyGroupCustomProperties = new List<string> { EmergencyGroupDTTCustomProperty };

        public static readonly IEnumerable<string> ErrorReportingCustomProperties = new List<string> { ErrorReportingErrorDeviceTypeCustomProperty };

        /// <summary>
        /// Two names, in the order timeout period then unit code.
        /// </summary>
        public static readonly IEnumerable<string> MeasurementChannelCustomProperties = new List<string> { MeasurementChannelTimeoutPeriodCustomProperty, MeasurementChannelUnitCodeCustomProperty };

        /// <summary>
        /// Six entries are literal texts and only the last comes from a constant, so renaming
        /// EmergencySubChannelLightSourceLifeCustomProperty changes only that entry.
        /// </summary>
        public static readonly IEnumerable<string> EmergencyDeviceCustomProperties = new List<string> { "CDGName", "LineAB", "EELName", "ObjectID", "GroupNumber", "Mode", EmergencySubChannelLightSourceLifeCustomProperty };

        /// <summary>
        /// Each key in a dictionary initializer must be unique. A repeated key makes Add throw
        /// while the class initializes, and every later use of CBusConstants then fails with
        /// TypeInitializationException. The port defaults are text because this map is string to
        /// string.
        /// </summary>
        public static readonly Dictionary<string, string> NACUnitGroupCustomProperties = new Dictionary<string, string>
        {
              { DeviceIPAddressCustomPropertyName, DeviceIPAddressCustomPropertyDefaultValue }
            , { DeviceCbusPortCustomPropertyName, DeviceCbusPortCustomPropertyDefaultValue }
            , { DeviceUsbIPAddressCustomPropertyName, DeviceUsbIPAddressCustomPropertyDefaultValue }
            , { DeviceMacAddresCustomPropertyName, DeviceMacAddresCustomPropertyDefaultValue }
            , { DeviceHttpPortCustomPropertyName, DeviceHttpPortCustomPropertyDefaultValue }
            , { DeviceHttpsPortCustomPropertyName, DeviceHttpsPortCustomPropertyDefaultValue }
            , { RemoteIPAddressCustomPropertyName, RemoteIPAddressCustomPropertyDefaultValue }
            , { RemoteCbusPortCustomPropertyName, RemoteCbusPortCustomPropertyDefaultValue }
            , { RemoteHttpPortCustomPropertyName, RemoteHttpPortCustomPropertyDefaultValue }
            , { RemoteHttpsPortCustomPropertyName, RemoteHttpsPortCustomPropertyDefaultValue }
        };

        /// <summary>
        /// Holds the same name and default pairs as the index-aligned arrays above. Profile names
        /// have no property-name constant, so they appear only in
        /// KeyInputUnitProfileNameDefaultValues.
        /// </summary>
        public static readonly Dictionary<string, string> KeyInputUnitCustomProperties = new Dictionary<string, string>
        {
             { KeyInputUnitUserColour1NameCustomPropertyName, KeyInputUnitUserColour1NameCustomPropertyDefaultValue }
            ,{ KeyInputUnitUserColour2NameCustomPropertyName, KeyInputUnitUserColour2NameCustomPropertyDefaultValue }

            ,{ KeyInputUnitScene1LabelCustomPropertyName, KeyInputUnitScene1LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene2LabelCustomPropertyName, KeyInputUnitScene2LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene3LabelCustomPropertyName, KeyInputUnitScene3LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene4LabelCustomPropertyName, KeyInputUnitScene4LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene5LabelCustomPropertyName, KeyInputUnitScene5LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene6LabelCustomPropertyName, KeyInputUnitScene6LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene7LabelCustomPropertyName, KeyInputUnitScene7LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitScene8LabelCustomPropertyName, KeyInputUnitScene8LabelCustomPropertyDefaultValue }

            ,{ KeyInputUnitSequence1LabelCustomPropertyName, KeyInputUnitSequence1LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitSequence2LabelCustomPropertyName, KeyInputUnitSequence2LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitSequence3LabelCustomPropertyName, KeyInputUnitSequence3LabelCustomPropertyDefaultValue }
            ,{ KeyInputUnitSequence4LabelCustomPropertyName, KeyInputUnitSequence4LabelCustomPropertyDefaultValue }
        };

        /// <summary>
        /// 0 is off, and any on level is from 1 to 255.
        /// </summary>
        public const int CbusLevel_Off = 0;

        public const int CbusLevel_Min = 1;

        /// <summary>
        /// CbusLevel_Max equals MAX_LEVEL_ADDRESS (255), the same byte ceiling that level addresses
        /// use.
        /// </summary>
        public const int CbusLevel_Max = 255;

        // Permanent Application Address
        public const int APPLICATION_ADDRESS_AIRCONDITIONING = 172;
        /// <summary>
        /// GetFormattedGroupName and GetFormattedLevelName switch on these addresses, and a C#
        /// switch allows that only because they are constants.
        /// </summary>
        public const int APPLICATION_ADDRESS_CLOCK_TIMEKEEPING = 223;
        public const int APPLICATION_ADDRESS_EMERGENCY_EXIT = 238;
        public const int APPLICATION_ADDRESS_ENABLE_CONTROL = 203;
        public const int APPLICATION_ADDRESS_ERROR_REPORTING = 206;
        public const int APPLICATION_ADDRESS_HEATING_LEGACY = 136;
        public const int APPLICATION_ADDRESS_HVAC_ACTUATOR_CONTROL_1 = 115;
        public const int APPLICATION_ADDRESS_HVAC_ACTUATOR_CONTROL_2 = 116;
        public const int APPLICATION_ADDRESS_IRRIGATION = 113;
        /// <summary>
        /// Lighting applications span 48 to 127 inclusive. Address 56 is the one named "Lighting"
        /// in the default name table.
        /// </summary>
        public const int APPLICATION_ADDRESS_LIGHTING_START = 48;
        public const int APPLICATION_ADDRESS_LIGHTING = 56;
        /// <summary>
        /// Lighting addresses run from 48 to 127 and include 56. A range test that includes both
        /// ends covers 80 addresses.
        /// </summary>
        public const int APPLICATION_ADDRESS_LIGHTING_END = 127;
        public const int APPLICATION_ADDRESS_MEASUREMENT = 228;
        public const int APPLICATION_ADDRESS_MEDIA_TRANSPORT = 192;
        public const int APPLICATION_ADDRESS_MULTIROOM_AUDIO = 205;
        public const int APPLICATION_ADDRESS_POOL_SPA_POND_FOUNTAIN = 114;
        public const int APPLICATION_ADDRESS_SECURITY = 208;
        public const int APPLICATION_ADDRESS_TELEPHONY = 224;
        public const int APPLICATION_ADDRESS_TRIGGER_CONTROL = 202;
        /// <summary>
        /// Address 25 is the lowest permanent address here; it and ROOMCONTROL_LEGACY (38) both lie
        /// below APPLICATION_ADDRESS_LIGHTING_START (48).
        /// </summary>
        public const int APPLICATION_ADDRESS_TEMERATUREBROADCAST = 25;
        public const int APPLICATION_ADDRESS_ROOMCONTROL_LEGACY = 38;
        public const int APPLICATION_ADDRESS_SHORTMESSAGES = 173;
        /// <summary>
        /// 0xfa is 250, written in hex like the unit parameter address below it.
        /// </summary>
        public const int APPLICATION_ADDRESS_USERPARAMETER = 0xfa;

        /// <summary>
        /// Because it is 0xff (255), unit parameter lies above MAX_APPLICATION_ADDRESS (254) and
        /// shares its number with ALL_APPLICATIONS_ADDRESS and UNUSED_APPLICATION_ADDRESS.
        /// </summary>
        public const int APPLICATION_ADDRESS_UNITPARAMETER = 0xff;
        public const int MULTI_TOGGLE_GROUP = 8;
        public const int MULTI_TOGGLE_ENABLEAPP_INDEX = 5;

        // Conversion base
        public const int HexaDecimalBase = 16;

        /// <summary>
        /// Base 2 for binary conversions, beside HexaDecimalBase (16).
        /// </summary>
        public const int BinaryBase = 2;

        // Permanent Application Name
        public const string APPLICATIONS = "Application";
        /// <summary>
        /// Some names differ from their address constant's stem: ERROR_REPORTING maps to "Error"
        /// and MULTIROOM_AUDIO to "Audio". A lookup by displayed name needs these exact texts.
        /// </summary>
        public const string APPLICATION_NAME_LIGHTING = "Lighting";
        public const string APPLICATION_NAME_TRIGGER_CONTROL = "Trigger";
        public const string APPLICATION_NAME_ENABLE_CONTROL = "Enable";
        public const string APPLICATION_NAME_TEMERATUREBROADCAST = "Temperature Broadcast";
        public const string APPLICATION_NAME_ROOMCONTROL_LEGACY = "Room Control (Legacy)";
        public const string APPLICATION_NAME_HEATING_LEGACY = "Heating (Legacy)";
        public const string APPLICATION_NAME_AIRCONDITIONING = "Air Conditioning";
        public const string APPLICATION_NAME_CLOCK_TIMEKEEPING = "Clock and Timekeeping";
        public const string APPLICATION_NAME_EMERGENCY_EXIT = "Emergency Exit Light";
        public const string APPLICATION_NAME_ERROR_REPORTING = "Error";
        public const string APPLICATION_NAME_MEASUREMENT = "Measurement";
        public const string APPLICATION_NAME_MEDIA_TRANSPORT = "Media Transport";
        public const string APPLICATION_NAME_MULTIROOM_AUDIO = "Audio";
        public const string APPLICATION_NAME_SECURITY = "Security";
        public const string APPLICATION_NAME_TELEPHONY = "Telephony";
        public const string APPLICATION_NAME_SHORTMESSAGES = "Short Information Messages";
        public const string APPLICATION_NAME_USERPARAMETER = "User Parameter";
        /// <summary>
        /// Irrigation (113), pool, spa, pond and fountain (114) and the two HVAC actuator addresses
        /// (115, 116) have no name constant and no table entry, so GetFormattedApplicationName
        /// gives them names such as "Application 113".
        /// </summary>
        public const string APPLICATION_NAME_UNITPARAMETER = "Unit Parameter";

        /// <summary>
        /// Lighting must remain the first entry, because APPLICATIONS_AND_RESTRICTED_NAMES depends
        /// on it. Addresses missing here get the generic "Application n" name from
        /// GetFormattedApplicationName.
        /// </summary>
        public static IDictionary<int, string> APPLICATIONS_DEFAULT_WITH_NAME = new Dictionary<int, string>
        {
              { APPLICATION_ADDRESS_LIGHTING, APPLICATION_NAME_LIGHTING }
            , { APPLICATION_ADDRESS_TEMERATUREBROADCAST, APPLICATION_NAME_TEMERATUREBROADCAST }
            , { APPLICATION_ADDRESS_ROOMCONTROL_LEGACY, APPLICATION_NAME_ROOMCONTROL_LEGACY }
            , { APPLICATION_ADDRESS_HEATING_LEGACY, APPLICATION_NAME_HEATING_LEGACY }
            , { APPLICATION_ADDRESS_AIRCONDITIONING, APPLICATION_NAME_AIRCONDITIONING }
            , { APPLICATION_ADDRESS_MEDIA_TRANSPORT, APPLICATION_NAME_MEDIA_TRANSPORT }
            , { APPLICATION_ADDRESS_TRIGGER_CONTROL, APPLICATION_NAME_TRIGGER_CONTROL }
            , { APPLICATION_ADDRESS_ENABLE_CONTROL, APPLICATION_NAME_ENABLE_CONTROL }
            , { APPLICATION_ADDRESS_MULTIROOM_AUDIO, APPLICATION_NAME_MULTIROOM_AUDIO }
            , { APPLICATION_ADDRESS_ERROR_REPORTING, APPLICATION_NAME_ERROR_REPORTING }
            , { APPLICATION_ADDRESS_SECURITY, APPLICATION_NAME_SECURITY }
            , { APPLICATION_ADDRESS_CLOCK_TIMEKEEPING, APPLICATION_NAME_CLOCK_TIMEKEEPING }
            , { APPLICATION_ADDRESS_TELEPHONY, APPLICATION_NAME_TELEPHONY }
            , { APPLICATION_ADDRESS_MEASUREMENT, APPLICATION_NAME_MEASUREMENT }
            , { APPLICATION_ADDRESS_EMERGENCY_EXIT, APPLICATION_NAME_EMERGENCY_EXIT }
            , { APPLICATION_ADDRESS_USERPARAMETER, APPLICATION_NAME_USERPARAMETER }
            , { APPLICATION_ADDRESS_UNITPARAMETER, APPLICATION_NAME_UNITPARAMETER }
        };

        /// <summary>
        /// SkipWhile stops at the first entry that is not lighting. Lighting is left out only
        /// because it is the first entry added to APPLICATIONS_DEFAULT_WITH_NAME, and a dictionary
        /// filled only by adds enumerates in that order in practice. This initializer must also
        /// stay below that field: static initializers run in text order, and the source would
        /// otherwise still be null.
        /// </summary>
        public static IDictionary<int, string> APPLICATIONS_AND_RESTRICTED_NAMES = APPLICATIONS_DEFAULT_WITH_NAME
            .SkipWhile(x => x.Key == APPLICATION_ADDRESS_LIGHTING)
            .ToDictionary(x => x.Key, x => x.Value);

        /// <summary>
        /// Lighting (56), trigger (202), enable (203) and unit parameter (255).
        /// </summary>
        public static int[] APPLICATIONS_NONDELETABLES =
        {
            APPLICATION_ADDRESS_LIGHTING, APPLICATION_ADDRESS_TRIGGER_CONTROL, APPLICATION_ADDRESS_ENABLE_CONTROL, APPLICATION_ADDRESS_UNITPARAMETER
        };

        /// <summary>
        /// Error reporting (206), measurement (228) and emergency exit light (238) have default
        /// names but are not in this list.
        /// </summary>
        public static int[] APPLICATIONS_NONADDABLES =
        {
            APPLICATION_ADDRESS_LIGHTING, APPLICATION_ADDRESS_UNITPARAMETER, APPLICATION_ADDRESS_TEMERATUREBROADCAST, APPLICATION_ADDRESS_ROOMCONTROL_LEGACY,
            APPLICATION_ADDRESS_HEATING_LEGACY, APPLICATION_ADDRESS_AIRCONDITIONING, APPLICATION_ADDRESS_TRIGGER_CONTROL, APPLICATION_ADDRESS_ENABLE_CONTROL,
            APPLICATION_ADDRESS_MULTIROOM_AUDIO, APPLICATION_ADDRESS_MEDIA_TRANSPORT, APPLICATION_ADDRESS_SECURITY, APPLICATION_ADDRESS_CLOCK_TIMEKEEPING,
            APPLICATION_ADDRESS_TELEPHONY, APPLICATION_ADDRESS_USERPARAMETER
        };

        /// <summary>
        /// These three addresses are the ones whose device and channel limits appear earlier in
        /// this class, under the error, measurement and emergency exit light constants.
        /// </summary>
        public static int[] APPLICATIONS_DEVICE_CHANNEL_STRUCTURES =
        {
            APPLICATION_ADDRESS_ERROR_REPORTING, APPLICATION_ADDRESS_MEASUREMENT, APPLICATION_ADDRESS_EMERGENCY_EXIT
        };

        /// <summary>
        /// Emergency exit light is also in the device/channel list, so it carries device, channel
        /// and subchannel levels.
        /// </summary>
        public static int[] APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES = { APPLICATION_ADDRESS_EMERGENCY_EXIT };

        /// <summary>
        /// Neither audio (205) nor media transport (192) appears in the device and channel lists,
        /// so these groupings do not overlap.
        /// </summary>
        public static int[] APPLICATIONS_GP_SUBGP_LV_STRUCTURES = { APPLICATION_ADDRESS_MULTIROOM_AUDIO, APPLICATION_ADDRESS_MEDIA_TRANSPORT };

        // Application History
        public const string OID = "OID=";

        /// <summary>
        /// These lowercase tags match only when case also matches in an ordinal comparison. For
        /// example, APPLICATION_NAME_LIGHTING ("Lighting") does not equal LIGHTING_APP
        /// ("lighting").
        /// </summary>
        public const string GENERIC_APPLICATION = "application";
        public const string AIRCONDITIONING_APP = "aircon";
        public const string AUDIO_APP = "audio";
        public const string CLOCK_APP = "clock";
        public const string ENABLE_CONTROL_APP = "enable";

        public const string MEASUREMENT_APP = "measurement";
        public const string MEDIATRANSPORT_APP = "mediatransport";
        public const string SECURITY_APP = "security";
        public const string TEMPERATURE_APP = "temperature";
        public const string TRIGGER_APP = "trigger";
        public const string LIGHTING_APP = "lighting";
        public const string HETAING_APP = "heating";
        public const string TELEPHONY_APP = "telephony";
        public const string SHORT_MESSAGE_APP = "shortmessage";
        public const string NotApplicable = "N/A";

        // Error reporting
        public const string EREPORT = "ereport";

        // Category History

        //AIRCONDITION
        public const string AIRCON_ZONE_TEMPERATURE = "zone_temperature";

        public const string AIRCON_ZONE_HUMIDITY = "zone_humidity";
        public const string AIRCON_ZONE_HVAC_PLANT_STATUS = "zone_hvac_plant_status";
        public const string AIRCON_ZONE_HUMIDITY_PLANT_STATUS = "zone_humidity_plant_status";
        public const string AIRCON_HVAC_SCHEDULE_ENTRY = "hvac_schedule_entry";
        public const string AIRCON_HUMIDITY_SCHEDULE_ENTRY = "humidity_schedule_entry";
        public const string AIRCON_SET_WARD_ON = "set_ward_on";
        public const string AIRCON_SET_WARD_OFF = "set_ward_off";

        //AUDIO
        public const string AUDIO_CURRENT_FEED = "current_feed";

        public const string AUDIO_DYNAMIC_1 = "dynamic_1";
        public const string AUDIO_DYNAMIC_2 = "dynamic_2";
        public const string AUDIO_NEXT_LANGUAGE = "next_language";
        public const string AUDIO_HIGH_PRIORITY = "high_priority";
        public const string AUDIO_MUTE = "mute";
        public const string AUDIO_NEXT_FEED = "next_feed";
        /// <summary>
        /// Unlike the audio texts around them, OFF, ON, RAMP and TERMINATE_RAMP have no AUDIO_
        /// prefix in their constant names.
        /// </summary>
        public const string OFF = "off";
        public const string ON = "on";
        public const string AUDIO_OUTPUT_COMMON_CONTROL = "output_common_control";
        public const string AUDIO_OUTPUT_DEVICE_STATUS_REQUEST = "output_device_status_request";
        public const string AUDIO_OUTPUT_ERROR_CODE = "output_error_code";
        public const string AUDIO_PREVIOUS_FEED = "previous_feed";
        public const string RAMP = "ramp";
        public const string AUDIO_REQUEST_CURRENT_FEED = "request_current_feed";
        public const string AUDIO_SET_FEED = "set_feed";
        /// <summary>
        /// The text terminateramp has no underscore, unlike the snake_case texts around it, so
        /// building it by joining words with "_" does not reproduce it.
        /// </summary>
        public const string TERMINATE_RAMP = "terminateramp";
        public const string AUDIO_ZONE_DESCRIPTOR_REQUEST = "zone_descriptor_request";
        public const string AUDIO_ZONE_FEED_LABEL_REQUEST = "zone_feed_label_request";

        //CLOCK
        public const string CLOCK_TIME = "time";

        public const string CLOCK_DATE = "date";
        public const string CLOCK_REQUEST_REFRESH = "request_refresh";
        /// <summary>
        /// This text is in Pascal case, unlike the lowercase clock texts beside it, and it differs
        /// from SetPowerSupply further down.
        /// </summary>
        public const string CBusPowerSupplyControl = "CBusPowerSupplyControl";

        //MEDIATRANSPORT
        public const string MEDIATRANSPORT_CATEGORY_NAME = "category_name";

        public const string MEDIATRANSPORT_ENUMERATE = "enumerate";
        public const string MEDIATRANSPORT_ENUMERATE_SIZE = "enumeration_size";
        public const string MEDIATRANSPORT_FORWARD = "forward";
        public const string MEDIATRANSPORT_NEXT_CATEGORY = "next_category";
        public const string MEDIATRANSPORT_NEXT_SELECTION = "next_selection";
        public const string MEDIATRANSPORT_NEXT_TRACK = "next_track";
        public const string MEDIATRANSPORT_PAUSE = "pause";
        public const string MEDIATRANSPORT_PLAY = "play";
        public const string MEDIATRANSPORT_REPEAT = "repeat";
        public const string MEDIATRANSPORT_REWIND = "rewind";
        public const string MEDIATRANSPORT_SELECTION_NAME = "selection_name";
        /// <summary>
        /// The constant names say SET, but the texts read select_category and select_selection.
        /// Stored data matches the texts, not the names.
        /// </summary>
        public const string MEDIATRANSPORT_SET_CATEGORY = "select_category";
        public const string MEDIATRANSPORT_SET_SELECTION = "select_selection";
        public const string MEDIATRANSPORT_SET_TRACK = "set_track";
        public const string MEDIATRANSPORT_SHUFFLE = "shuffle";
        public const string MEDIATRANSPORT_SOURCE_POWER_CONTROL = "source_power";
        public const string MEDIATRANSPORT_STATUS_REQUEST = "status_request";
        public const string MEDIATRANSPORT_STOP = "stop";
        public const string MEDIATRANSPORT_TRACK_NAME = "track_name";

        // SECURITY
        public const string SECURITY_SYSTEM_ARMED = "system_arm";

        /// <summary>
        /// SECURITY_SYSTEM_ARMED holds "system_arm" while this holds "system_disarmed"; the two do
        /// not share a suffix pattern, so match each by its exact text.
        /// </summary>
        public const string SECURITY_SYSTEM_DISARMED = "system_disarmed";
        public const string SECURITY_EXIT_DELAY_STARTED = "exit_delay_started";
        public const string SECURITY_ENTRY_DELAY_STARTED = "entry_delay_started";
        public const string SECURITY_ALARM_ON = "alarm_on";
        public const string SECURITY_ALARM_OFF = "alarm_off";
        public const string SECURITY_TAMPER_OFF = "tamper_off";
        public const string SECURITY_TAMPER_ON = "tamper_on";
        public const string SECURITY_CURRENT_ALARM_TYPE = "alarm_off ";
        public const string SECURITY_PANIC_CLEARED = "panic_cleared";
        public const string SECURITY_PANIC_ACTIVATED = "panic_activated";
        public const string SECURITY_LOW_BATTERY_CORRECTED = "low_battery_corrected";
        public const string SECURITY_LOW_BATTERY_DETECTED = "low_battery_detected";
        public const string SECURITY_BATTERY_CHARGING = "battery_charging";
        public const string SECURITY_STATUS_REPORT_1 = "status_report_1";
        public const string SECURITY_STATUS_REPORT_2 = "status_report_2";
        public const string SECURITY_PASSWORD_ENTRY_STATUS = "password_entry_status";
        public const string SECURITY_MAINS_FAILURE = "mains_failure";
        public const string SECURITY_MAINS_RESTORED = "mains_restored";
        public const string SECURITY_ARM_READY = "arm_ready";
        /// <summary>
        /// Line cut, fire, arm failed, gas and other alarms each come as three texts: a base form,
        /// a _raised form and a _cleared form.
        /// </summary>
        public const string SECURITY_LINE_CUT_ALARM = "line_cut_alarm";
        public const string SECURITY_LINE_CUT_ALARM_RAISED = "line_cut_alarm_raised";
        public const string SECURITY_LINE_CUT_ALARM_CLEARED = "line_cut_alarm_cleared";
        public const string SECURITY_FIRE_ALARM = "fire_alarm";
        public const string SECURITY_FIRE_ALARM_RAISED = "fire_alarm_raised";
        public const string SECURITY_FIRE_ALARM_CLEARED = "fire_alarm_cleared";
        public const string SECURITY_ARM_FAILED = "arm_failed";
        public const string SECURITY_ARM_FAILED_RAISED = "arm_failed_raised";
        public const string SECURITY_ARM_FAILED_CLEARED = "arm_failed_cleared";
        public const string SECURITY_GAS_ALARM = "gas_alarm";
        public const string SECURITY_GAS_ALARM_RAISED = "gas_alarm_raised";
        public const string SECURITY_GAS_ALARM_CLEARED = "gas_alarm_cleared";
        public const string SECURITY_OTHER_ALARM = "other_alarm";
        public const string SECURITY_OTHER_ALARM_RAISED = "other_alarm_raised";
        public const string SECURITY_OTHER_ALARM_CLEARED = "other_alarm_cleared";
        public const string SECURITY_ZONE_UNSEALED = "zone_unsealed";
        public const string SECURITY_ZONE_SEALED = "zone_sealed";
        public const string SECURITY_ZONE_OPEN = "zone_open";
        public const string SECURITY_ZONE_SHORT = "zone_short";
        public const string SECURITY_ZONE_ISOLATED = "zone_isolated";
        public const string SECURITY_ARM_NOT_READY = "arm_not_ready";
        public const string SECURITY_ZONE_NAME = "zone_name";

        public const string LOG_APP = "applog";
        public const string LOG_PAUSED = "paused";
        public const string LOG_RESUMED = "resumed";

        public const string TRIGGER_EVENT = "event";

        public const string TRIGGER_INDICATOR_KILL = "indicatorkill";

        public const string ENABLE_SET = "set";

        public const string TEMPREATURE_BROADCAST = "broadcast";

        /// <summary>
        /// Uppercase NEWUNIT, unlike the lowercase history texts above.
        /// </summary>
        public const string DEVICE_NEW_UNIT = "NEWUNIT";

        /// <summary>
        /// Both forms carry twelve zeros; the database form splits them 8 before the dot and 4
        /// after.
        /// </summary>
        public const string DEVICE_SERIALNUMBER = "000000000000";
        public const string DEVICE_SERIALNUMBER_DBValue = "00000000.0000";

        // Generic
        public const string ALL = "All";
        public const string UNKNOWN = "Unknown";
        public const string DISABLE_ALL_KEYS = "Disable All Keys";

        /// <summary>
        /// NameOfApplication holds the same text as APPLICATIONS. NameOfApplication1 has no space
        /// before the 1, unlike the "Application 1" that GetFormattedApplicationName builds for
        /// address 1.
        /// </summary>
        public const string NameOfApplication1 = "Application1";
        public const string NameOfApplication = "Application";

        // Load Type and Dimming Mode Info

        // LCDTA and LC4TA screen texts
        public const string DefaultLoadTypeTE = "LED Lighting (TE Dimmable)";

        /// <summary>
        /// These are full display strings with the mode in brackets, not codes, so any change of
        /// wording also changes what matches them.
        /// </summary>
        public const string DefaultLoadTypeLE = "Iron Core Transformer (LE)";
        public const string DimmingModeTE = "Trailing Edge (TE)";
        public const string DimmingModeLE = "Leading Edge (LE)";

        /// <summary>
        /// The indices follow the order TE then LE, matching DimmingModeTE and DimmingModeLE.
        /// </summary>
        public const int DimmingModeIndexTE = 0;
        public const int DimmingModeIndexLE = 1;

        // Dimming Curve
        public const string CustomDimmingCurveA = "Custom Curve A";

        /// <summary>
        /// Curves A to D and profiles A to D number four each, matching
        /// MaxDIMDDXCustomLoadProfileAndDimmingCurve (4).
        /// </summary>
        public const string CustomDimmingCurveB = "Custom Curve B";
        public const string CustomDimmingCurveC = "Custom Curve C";
        public const string CustomDimmingCurveD = "Custom Curve D";

        // Load Profile

        public const string CustomLampProfileA = "Custom Profile A";

        public const string CustomLampProfileB = "Custom Profile B";
        public const string CustomLampProfileC = "Custom Profile C";
        public const string CustomLampProfileD = "Custom Profile D";

        // DIM8DDX Custom Load Profiles
        public const int MaxDIMDDXCustomLoadProfileAndDimmingCurve = 4;

        public const string TEDimmableProfile = "TE Dimmable Profile";
        public const string LEDimmableProfile = "LE Dimmable Profile";
        public const string InbuiltCurve1 = "Linear 1:1 Curve";
        /// <summary>
        /// The trailing space lets text be appended straight after it: Custom + "1" gives "Custom
        /// 1".
        /// </summary>
        public const string Custom = "Custom ";

        // Selection
        public const int InbuiltSelection = 0;

        /// <summary>
        /// Values 2 and 3 are not defined here.
        /// </summary>
        public const int LEDimmableProfileSelection = 1;
        /// <summary>
        /// Custom1Selection to Custom4Selection run from 4 to 7, so custom n is selection n + 3;
        /// CustomSelection follows at 8.
        /// </summary>
        public const int Custom1Selection = 4;
        public const int Custom2Selection = 5;
        public const int Custom3Selection = 6;
        public const int Custom4Selection = 7;
        public const int CustomSelection = 8;

        // Attribute Name
        public const string CurveAxAttribute = "UserDimCurveAX";

        /// <summary>
        /// Curves A to D each have one X and one Y attribute name, eight names in all.
        /// </summary>
        public const string CurveAyAttribute = "UserDimCurveAY";
        public const string CurveBxAttribute = "UserDimCurveBX";
        public const string CurveByAttribute = "UserDimCurveBY";
        public const string CurveCxAttribute = "UserDimCurveCX";
        public const string CurveCyAttribute = "UserDimCurveCY";
        public const string CurveDxAttribute = "UserDimCurveDX";
        public const string CurveDyAttribute = "UserDimCurveDY";

        //LCDTA and LC4TA Lamp Profile Conduction Values
        public const decimal SoftTurnMinValueInSecs = 0.01M;

        /// <summary>
        /// Per the names these are seconds, and the default of 0.50 lies within 0.01 to 2.00.
        /// </summary>
        public const decimal SoftTurnMaxValueInSecs = 2.00M;

        public const decimal SoftTurnDefaultValue = 0.50M;

        // New Attributes for Tier 1
        public const string MinConductionUiDisplayName = "MinBrightness";

        public const string MaxConductionUiDisplayName = "MaxBrightness";
        /// <summary>
        /// FadeWhenOnStepSize and FadeToOffStepSize are shown as SoftTurnOn and SoftTurnOff, the
        /// same terms used by SoftTurnMinValueInSecs and the values near it.
        /// </summary>
        public const string FadeWhenOnStepSizeUiDisplayName = "SoftTurnOn";
        public const string FadeToOffStepSizeUiDisplayName = "SoftTurnOff";
        public const string StartupDurationUiDisplayName = "KickStartDuration";
        public const string StartupConductionUiDisplayName = "KickStartBrightness";
        public const string StartupFadeStepSizeUiDisplayName = "KickStartTurnOn";
        public const string StartupFadeToTargetStepSizeUiDisplayName = "KickStartRecovery";

        /// <summary>
        /// Kick start duration is 0.1 to 150 s with a default of 4.5. Turn on is 0.01 to 4.00 with
        /// a default of 0.02. Recovery is 0.1 to 120 with a default of 2.0. Each default lies
        /// inside its range.
        /// </summary>
        public const decimal KickStartDurationMinValueInSecs = 0.1M;

        public const decimal KickStartDurationMaxValueInSecs = 150M;

        public const decimal KickStartDurationDefaultValue = 4.5M;

        public const decimal KickStartTurnOnMinValueInSecs = 0.01M;

        public const decimal KickStartTurnOnMaxValueInSecs = 4.00M;

        public const decimal KickStartTurnOnDefaultValue = 0.02M;

        public const decimal KickStartRecoveryMinValueInSecs = 0.1M;

        public const decimal KickStartRecoveryMaxValueInSecs = 120M;

        public const decimal KickStartRecoveryDefaultValue = 2.0M;

        public const string SYS = "SYS";
        public const string PC = "PC";
        public const string NAC = "NAC";
        public const string DEVICE_TYPE = "Device Type";
        public const string NATIVE_ERROR = "Native Error";

        /// <summary>
        /// The remote network bridge count (7) is one more than the bridge network depth (6).
        /// </summary>
        public const int MAX_BRIDGE_NETWORK_DEPTH = 6;
        public const int MAX_BRIDGE_COUNT_REMOTENETWORK = 7;

        /// <summary>
        /// BRIDGE is a prefix of BRIDGE2F, BRIDGE1F, BRIDGE2N and BRIDGE1N, so a StartsWith test on
        /// BRIDGE also matches all four.
        /// </summary>
        public const string BRIDGE2F = "BRIDGE2F";
        public const string BRIDGE1F = "BRIDGE1F";
        public const string BRIDGE2N = "BRIDGE2N";
        public const string BRIDGE1N = "BRIDGE1N";
        public const string CATALOG_NUMBER_5500NB = "5500NB";
        public const string CATALOG_NUMBER_5100B = "5100B";
        /// <summary>
        /// SLC5500NB ends with 5500NB, so a Contains or EndsWith test on CATALOG_NUMBER_5500NB
        /// matches both catalogue numbers.
        /// </summary>
        public const string CATALOG_NUMBER_SLC5500NB = "SLC5500NB";
        public const string BRIDGE = "BRIDGE";
        public const string GATE = "GATE";

        // Mode flag data field bits
        public const string ReadOutputChannelStatus = "ReadOutputChannelStatus";

        public const string RequestedConduction = "RequestedConduction";
        public const string ActualConduction = "ActualConduction";
        public const string OverTempWindBackActive = "OverTempWindBackActive";
        public const string NoLoadDetected = "NoLoadDetected";
        public const string OverCurrentShutdown = "OverCurrentShutdown";
        public const string ModeError = "ModeError";
        public const string LoadIncompatible = "LoadIncompatible";
        public const string ChannelOffline = "ChannelOffline";
        public const string OverTemperatureShutdown = "OverTemperatureShutdown";

        public const string TestDimmerChannelConduction = "TestDimmerChannelConduction";
        public const string ModeOverriddenFlag = "ModeOverriddenFlag";
        public const string SetPowerSupply = "SetPowerSupply";

        /// <summary>
        /// These are full sentences with a final full stop, meant for display. Any match on them
        /// depends on the exact wording.
        /// </summary>
        public const string OperationFailedAsPowerSupplyIsAlreadyOn = "Power supply is already on.";
        public const string OperationFailedAsPowerSupplyIsAlreadyOff = "Power supply is already off.";

        /// <summary>
        /// 0xff, the same unused marker that units and groups use.
        /// </summary>
        public const int UnusedDeviceId = 0xff;

        // Key Input Unit

        public const double MaxHueOptionRange = 1536;
        /// <summary>
        /// MaxHueOptionRange (1536) and MaxSaturationValue (255) are double, unlike this int limit
        /// of 360, so arithmetic that mixes them is done in floating point.
        /// </summary>
        public const int MaxHueValueLimitation = 360;
        public const double MaxSaturationValue = 255;
        /// <summary>
        /// CustomUserColorCount equals the two entries in the user colour name arrays and in the
        /// dictionary keys.
        /// </summary>
        public const int CustomUserColorCount = 2;
        public const int DynamicColorCount = 5;
        /// <summary>
        /// User colours take indices 9 and 10 (start 9, count 2). Dynamic colours start right after
        /// at 11 and, with count 5, end at 15, which is NccKeyInput_MaxPreDefinedColorOptionIndex.
        /// Changing a count shifts the later start index and the maximum with it.
        /// </summary>
        public const int NccKeyInput_PreDefinedUserColorStartIndex = 9;
        public const int NccKeyInput_PreDefinedDynamicColorStartIndex = 11;

        public const int NccKeyInput_MaxPreDefinedColorOptionIndex = 15;

        // Network supply icons
        public const string NetworkSupplyAlertIcon = "general_danger_wired";
        /// <summary>
        /// Icon names are plain text keys; the alert and warning icons differ only in their _wired
        /// and _full endings.
        /// </summary>
        public const string NetworkSupplyWarningIcon = "general_danger_full";

        #region  DEVICES VID and PID
        // eDLT USB Descriptors
        public const string EdltVid = "166A";

        /// <summary>
        /// VID and PID values are four hex digits in uppercase, so matching them against device IDs
        /// written in lowercase needs a case-insensitive comparison.
        /// </summary>
        public const string EdltPid = "0501";

        // DALI-2 Gateway USB Descriptors
        public const string Dali2GatewayNormalVid = "166A";

        /// <summary>
        /// The three DALI-2 gateway interfaces share VID 166A and PID 0306 and differ only in MI
        /// (00, 02, 04). VID and PID alone cannot tell them apart.
        /// </summary>
        public const string Dali2GatewayNormalPid = "0306";
        public const string Dali2GatewayNormalMi = "00";
        public const string Dali2GatewayLineANormalVid = "166A";
        public const string Dali2GatewayLineANormalPid = "0306";
        public const string Dali2GatewayLineANormalMi = "02";
        public const string Dali2GatewayLineBNormalVid = "166A";
        public const string Dali2GatewayLineBNormalPid = "0306";
        public const string Dali2GatewayLineBNormalMi = "04";
        /// <summary>
        /// The bootloader pair differs in both VID and PID from the gateway's normal pair.
        /// </summary>
        public const string Dali2GatewayBootLoaderVid = "1FC9";

        public const string Dali2GatewayBootLoaderPid = "0135";
        /// <summary>
        /// This is the same VID/PID pair as NccBootloaderVid and NccBootloaderPid (15A2/0073), so
        /// these values alone do not tell the two loaders apart.
        /// </summary>
        public const string Dali2GatewayFlashLoaderVid = "15A2";

        public const string Dali2GatewayFlashLoaderPid = "0073";

        //Dim Output / DALI Adapter
        public const string DinOutputControlVid = "166A";

        /// <summary>
        /// Every normal device here uses VID 166A, so only the PID tells them apart: 0501 eDLT,
        /// 0504 DDX firmware, 0502 key unit, 0503 occupancy sensor and 0402 DIN output. The DALI-2
        /// gateway at 0306 needs its MI as well.
        /// </summary>
        public const string DinOutputControlPid = "0402";

        //DDX Unit Firmware
        public const string EdltNxpVid = "166A";

        public const string EdltNxpPid = "0504";

        //Key Unit
        public const string KeyInputUnitVid = "166A";

        public const string KeyInputUnitPid = "0502";
        public const string NccBootloaderVid = "15A2";

        public const string NccBootloaderPid = "0073";

        //Occ unit
        public const string OccupancySensorVid = "166A";

        public const string OccupancySensorPid = "0503";
        /// <summary>
        /// Serial descriptions are compared as whole texts. NxpGenericSerialDescription is the
        /// plain "USB Serial Device" text, so on its own it does not single out any of the units
        /// named here.
        /// </summary>
        public const string EdltSerialDescription = "eDLT Diagnostic Interface";

        public const string Dali2GatewaySerialDescription = "C-Bus DALI-2 Gateway Diagnostic Interface";
        /// <summary>
        /// The Line A and Line B descriptions differ only in their final letter.
        /// </summary>
        public const string Dali2GatewayLineADescription = "C-Bus DALI-2 Gateway Line A";

        public const string Dali2GatewayLineBDescription = "C-Bus DALI-2 Gateway Line B";

        public const string DinOutputSerialDescription = "C-Bus DIN Output Unit Diagnostic Interface";

        public const string KeyInputSerialDescription = "C-Bus Key Unit Diagnostic Interface";

        public const string OccupancySensorSerialDescription = "C-Bus Occupancy Sensor Diagnostic Interface";

        public const string NxpGenericSerialDescription = "USB Serial Device";

        #endregion DEVICES VID and PID

        /// <summary>
        /// The default extension includes the leading dot, so it compares directly with the result
        /// of Path.GetExtension.
        /// </summary>
        public const string IMPORT_PROJECT_CBZ_DEFAULTEXT = ".cbz";
        /// <summary>
        /// File dialog filter format: a description, a pipe, then the pattern.
        /// </summary>
        public const string IMPORT_PROJECT_CBZ_FILTER = "CBZ Files  (*.cbz)|*.cbz";
        /// <summary>
        /// The C2Z, DB and ZIP extensions include the leading dot as well.
        /// </summary>
        public const string PROJECT_C2Z_DEFAULTEXT = ".c2z";
        public const string PROJECT_DB_EXTN = ".db";
        public const string PROJECT_ZIP = ".zip";
        /// <summary>
        /// Uses the same description, pipe and pattern layout as IMPORT_PROJECT_CBZ_FILTER, with
        /// two spaces before the bracket in both.
        /// </summary>
        public const string PROJECT_C2Z_FILTER = "C2Z Files  (*.c2z)|*.c2z";
        /// <summary>
        /// A relative path written as a verbatim string, so its backslashes are literal, with a
        /// trailing backslash. It must be combined with a base folder before use.
        /// </summary>
        public const string PROJECT_DEFAULT_DIR = @"C-Bus Commission\Projects\";

        // Breadcrumb
        public const string EXPORT = "Export";
        public const string DEVICENAME = "DeviceName";
        /// <summary>
        /// Its text equals the "GroupNumber" entry in EmergencyDeviceCustomProperties, so the two
        /// compare as equal strings.
        /// </summary>
        public const string GroupNumber = "GroupNumber";

        #region GROUP ADVANCE OPTIONS DEFAULT VALUES
        // Default values for the DIMDDX and DIM8DDX
        public const int MinConductionDefaultValueTE = 1800;

        /// <summary>
        /// At 50 Hz these defaults fall inside the ranges below: minimum conduction 1800 lies
        /// between MinBrightnessMinValue (500) and 4000, and maximum conduction 8000 lies between
        /// 600 and 9500.
        /// </summary>
        public const int MaxConductionDefaultValueTE = 8000;
        public const int FadeWhenOnStepSizeDefaultValue = 124;
        public const int FadeToOffStepSizeDefaultValue = 124;
        public const int StartupDurationDefaultValue = 0;
        public const int StartupConductionDefaultValue = 3000;
        public const int StartupFadeStepSizeDefaultValue = 100;
        public const int StartupFadeToTargetStepSizeDefaultValue = 200;

        // Default Values for the LDI8DDX

        public const int MinConductionDefaultValueLE = 3000;

        /// <summary>
        /// The LE defaults 3000 and 7800 lie inside both the 50 Hz ranges (500 to 4000 and 600 to
        /// 9500) and the 60 Hz ranges (500 to 3330 and 600 to 7830).
        /// </summary>
        public const int MaxConductionDefaultValueLE = 7800;
        #endregion GROUP ADVANCE OPTIONS DEFAULT VALUES

        #region Ranges

        // Conduction over Mains Frequency at 50Hz
        public const int MinBrightnessMinValue = 500;

        /// <summary>
        /// The 50 Hz upper bounds are higher than the 60 Hz ones: 4000 against 3330 for minimum
        /// brightness and 9500 against 7830 for maximum brightness. Both frequencies share the
        /// lower bounds of 500 and 600.
        /// </summary>
        public const int MinBrightnessFiftyHzMaxValue = 4000;

        // Conduction over Mains Frequency at 60Hz
        public const int MinBrightnessSixtyHzMaxValue = 3330;

        public const int MaxBrightnessMinValue = 600;

        public const int MaxBrightnessFiftyHzMaxValue = 9500;

        public const int MaxBrightnessSixtyHzMaxValue = 7830;

        public const int DefaultStepSizeForFiftyHz = 1000;

        /// <summary>
        /// 833 is 1000 × 50 / 60 with the fraction dropped.
        /// </summary>
        public const int DefaultStepSizeForSixtyHz = 833;

        // Dimming Curve Chart

        // Curve value on a scale of 1 to 65535.
        public const int MaxCurvePointValue = 65535;

        // X-axis percentage values.
        public const int XAxisMinPercentagePointValue = 1;

        /// <summary>
        /// X-axis points are percentages from 1 to 100, while curve values go up to 65535, the
        /// largest value an unsigned 16-bit number holds.
        /// </summary>
        public const int XAxisMaxPercentagePointValue = 100;

        // MaxCurvePoints for a dimming curve.
        public const int MaxCurvePoints = 8;

        // MaxDimmingCurveChartPoints shows 9 dimming points in graph (from 0 to 8) with maximum plot point
        public const int MaxDimmingCurveChartPoints = CBusConstants.MaxCurvePoints + 1;

        // LDI8DDX - MainsFrequency frequency 0Hz (50Hz) and 1Hz (60Hz)
        public const int MainsFrequencyZeroRelevantHertz = 50;

        /// <summary>
        /// Only settings 0 and 1 have a frequency here, so any other setting has no matching
        /// constant.
        /// </summary>
        public const int MainsFrequencyOneRelevantHertz = 60;

        #endregion Ranges

        #region OBJECTLIST Fields
        /// <summary>
        /// Each object list field text equals its constant's stem in Pascal case, except the EEL
        /// channel and subchannel entries, whose texts are DaliLine and DaliObjectId.
        /// </summary>
        public const string OBJECTLIST_PROPERTY_GROUPADDRESS = "GroupAddress";
        public const string OBJECTLIST_PROPERTY_NETWORKADDRESS = "NetworkAddress";
        public const string OBJECTLIST_PROPERTY_APPLICATIONADDRESS = "ApplicationAddress";
        public const string OBJECTLIST_PROPERTY_DEVICEADDRESS = "DeviceAddress";
        public const string OBJECTLIST_PROPERTY_CHANNELADDRESS = "ChannelAddress";
        public const string OBJECTLIST_PROPERTY_EEL_CHANNELADDRESS = "DaliLine";
        public const string OBJECTLIST_PROPERTY_EEL_SUBCHANNELADDRESS = "DaliObjectId";

        /// <summary>
        /// This OID text has no equals sign, unlike the history OID constant, which is "OID=".
        /// </summary>
        public const string OBJECTLIST_PROPERTY_OID = "OID";
        #endregion OBJECTLIST Fields
    }
}
