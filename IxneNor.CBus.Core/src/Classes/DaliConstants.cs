/*
 * Gathers the string keys, numeric limits, enums and small converters that the DALI code uses to
 * address configuration data held as path-like keys and JSON. Most keys are const strings built by
 * interpolating a shared prefix constant, so renaming a prefix such as DbParams or CommonParams102
 * moves every key under it at compile time. Index helpers append "[n]" to list names. The integer
 * ranges lay out one numbering of 97 object-property slots: 64 short addresses, 16 groups, one
 * broadcast slot and 16 virtual groups. A JSON converter at the end writes the A to D channel
 * types with a hyphen and reads either spelling back.
 */
using System;
using System.Collections.Generic;

namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// Holds only constants, static helpers and nested enums, and as a static class it can host the
    /// extension method ToDaliDisplayDeviceType. Const values are copied into calling assemblies at
    /// compile time, so a change here reaches another assembly only once that assembly is rebuilt.
    /// </summary>
    public static class DaliConstants
    {
        #region sub property constants

        /// <summary>
        /// These are plain property names with no path prefix, unlike the slash-separated keys
        /// below.
        /// </summary>
        public const string ShortAddress = "shortAddress";
        public const string DaliOid = "daliOid";

        #endregion

        #region property keys

        /* /dbParams/
         */
        public const string PARAM_COMMON_NAME                 = "PARAM_COMMON_NAME";
        public const string PARAM_COMMON_DESCRIPTION          = "PARAM_COMMON_DESCRIPTION";
        public const string PARAM_COMMON_LOCATION             = "PARAM_COMMON_LOCATION";
        public const string PARAM_NAC_LIGHT_SOURCE_LIFE       = "PARAM_NAC_LIGHT_SOURCE_LIFE";

        /// <summary>
        /// Root segment shared by every dbParams key; the interpolated const strings join it with
        /// "/" at compile time, which works only because every operand is itself const.
        /// </summary>
        public const string DbParams                          = "dbParams";
        /// <summary>
        /// Expands to "dbParams/PARAM_COMMON_NAME/value". The PARAM_COMMON_* names are used both as
        /// the middle segment here and as a step name in the PATH_ALL_* queries, so renaming one
        /// changes both.
        /// </summary>
        public const string DaliCommonName                    = $"{DbParams}/{PARAM_COMMON_NAME}/value";
        public const string DaliCommonDescription             = $"{DbParams}/{PARAM_COMMON_DESCRIPTION}/value";
        public const string DaliCommonLocation                = $"{DbParams}/{PARAM_COMMON_LOCATION}/value";
        public const string DaliNacLightSourceLife            = $"{DbParams}/{PARAM_NAC_LIGHT_SOURCE_LIFE}/value";

        /// <summary>
        /// The reconciled flag sits directly under dbParams without the /value suffix the PARAM_*
        /// entries use, and so do the gateway, line and device keys below.
        /// </summary>
        public const string DaliDbReconciled                  = $"{DbParams}/reconciled";

        public const string KeyGatewayName                    = $"{DbParams}/gatewayName";

        public const string KeyLineName                       = $"{DbParams}/lineName";

        public const string KeyDaliDeviceName                 = $"{DbParams}/deviceName";
        public const string KeyDaliDeviceDescription          = $"{DbParams}/deviceDescription";
        public const string KeyDaliDeviceLocation             = $"{DbParams}/deviceLocation";

        /// <summary>
        /// These two are bare identifiers, not paths: they contain no slash and are not joined to
        /// DbParams.
        /// </summary>
        public const string KeyListAllDaliDeviceNames         = "KeyListAllDaliDeviceNames";
        public const string KeyListAllDaliChannelNames        = "KeyListAllDaliChannelNames";

        /// <summary>
        /// An XPath-style predicate that keeps only nodes whose value attribute has at least one
        /// character, then steps into their value child. It is appended without a leading slash so
        /// that it binds to the step before it.
        /// </summary>
        public const string FUNC_NON_NULL_STRING_VALUE     = "[string-length(@value) > 0]/value";

        public const string PATH_ALL_CHANNEL_NAMES         = "/catalog/line[*]/device[*]/channels[*]/" + DbParams + "/" + PARAM_COMMON_NAME + FUNC_NON_NULL_STRING_VALUE ;
        /// <summary>
        /// The same query one level up: dropping the channels[*] step selects the names stored on
        /// the devices themselves.
        /// </summary>
        public const string PATH_ALL_DEVICE_NAMES          = "/catalog/line[*]/device[*]/"             + DbParams + "/" + PARAM_COMMON_NAME + FUNC_NON_NULL_STRING_VALUE ;

        /* general DALI constants */
        public const string DaliSupportedCatalogChannelTypes  = "catalogChannelTypes";
        /// <summary>
        /// Prefix for per-channel fields; each key below reads as "commonParams102/&lt;field&gt;",
        /// e.g. DaliFailureLevel is "commonParams102/failureLevel".
        /// </summary>
        public const string CommonParams102                   = "commonParams102";

        public const string DaliFailureLevel                  = $"{CommonParams102}/failureLevel";
        public const string DaliMinimumLevel                  = $"{CommonParams102}/minimumLevel";
        public const string DaliRecoveryLevel                 = $"{CommonParams102}/recoveryLevel";
        public const string DaliMaximumLevel                  = $"{CommonParams102}/maximumLevel";
        /// <summary>
        /// The 16 in these field names matches the counts in DaliGroupObjectPropertiesCount and
        /// DaliSceneCount, which are both 16.
        /// </summary>
        public const string DaliGroupMembershipBitmask        = $"{CommonParams102}/groupMembershipBitmask16";
        public const string DaliSceneMembershipBitmask        = $"{CommonParams102}/sceneMembershipBitmask16";

        /* DALI cdg/catalog constants */
        public const string KeyDaliSceneLevelArray            = "daliSceneLevelArray";
        /// <summary>
        /// Sixteen JSON nulls, one per entry, so the array length equals DaliSceneCount; change
        /// both together.
        /// </summary>
        public const string DaliSceneLevelArrayInit           = "[null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null]";

        /* these init strings are construction from basic gateway/catalog init json which is reconciled against what comes from HW before it can be actually used */
        public const string DaliObjectPropertyJsonInit        = "{\"groupAddress\":255,\"warnBeforeOffLevel\":1,\"logicAssignmentBitmask16\":0,\"applicationIndex\":0,\"disableDaliToCbus\":false,\"minLogic\":true,\"warnBeforeOffTime\":0,\"colourZone\":15,\"colourType\":3,\"fadeInstantOff\":0,\"fadeInstantMax\":0,\"fadeInstantLvl\":3,\"secondaryGroupAddress\":255,\"tertiaryGroupAddress\":255}";
        /// <summary>
        /// Both this and DaliJsonHashSetEmptyInit write an empty collection as "[]", since JSON has
        /// no separate set notation.
        /// </summary>
        public const string DaliJsonArrayEmptyInit            = "[]";
        public const string DaliJsonHashSetEmptyInit          = "[]";
        /// <summary>
        /// This is the four-character JSON literal null, not an empty string.
        /// </summary>
        public const string DaliJsonStringNullInit            = "null";
        /// <summary>
        /// The default scene trigger map holds an empty actionSelector object plus a triggerGroup
        /// value. As in DaliObjectPropertyJsonInit, the quotes are backslash-escaped because the
        /// JSON sits in an ordinary string literal.
        /// </summary>
        public const string DaliSceneTriggerMapJsonInit       = "{\"actionSelector\":{},\"triggerGroup\":255}";

        /* these values are returned from HW */
        public const string DaliConfigVersion                 = "configVersion";

        /* dt1 - emergency common read only constants */
        public const string CommonReadOnlyParams102           = "commonReadOnlyParams102";
        /// <summary>
        /// This root is separate from commonParams102, so a read-only field and a writable field
        /// with the same name never share a key.
        /// </summary>
        public const string DaliDaliVersionSupported          = $"{CommonReadOnlyParams102}/daliVersionSupported";
        public const string DaliPhysicalMinimumLevel          = $"{CommonReadOnlyParams102}/physicalMinimumLevel";
        public const string DaliStatusBitmask8                = $"{CommonReadOnlyParams102}/statusBitmask8";
        /// <summary>
        /// These four have no prefix and are plain top-level names.
        /// </summary>
        public const string DaliEmergencySubType              = "emergencySubType";
        public const string DaliSupportedDeviceTypes          = "deviceTypes";
        public const string DaliUnmatchedDeviceTypes          = "unmatchedDeviceTypes";
        public const string DaliScenes                        = "scene";
        public const string DaliGtinSerial                    = "gtinSerial";
        /// <summary>
        /// These expand to "gtinSerial/gtin" and "gtinSerial/serial", two children of the
        /// DaliGtinSerial object.
        /// </summary>
        public const string DaliGtinSerialLongGtin            = $"{DaliGtinSerial}/gtin";
        public const string DaliGtinSerialLongSerial          = $"{DaliGtinSerial}/serial";

        /* dt1 - emergency params constants */
        public const string EmergencyParams202                = "emergencyParams202";
        /// <summary>
        /// Field names under emergencyParams202 use PascalCase (e.g. "emergencyParams202/Timeout"),
        /// unlike the camelCase fields elsewhere, and the casing is part of the key text.
        /// </summary>
        public const string DaliEmergencyLightFeatures        = $"{EmergencyParams202}/EmergencyFeatures";
        public const string DaliEmergencyLightTimeout         = $"{EmergencyParams202}/Timeout";
        public const string DaliEmergencyLightEmergencyLevel  = $"{EmergencyParams202}/EmergencyLevel";
        public const string DaliEmergencyLightMaintained      = $"{EmergencyParams202}/Maintained";
        public const string DaliEmergencyLightEmergencyMin    = $"{EmergencyParams202}/EmergencyMin";
        public const string DaliEmergencyLightProlongTime     = $"{EmergencyParams202}/EmergencyProlongTime";
        public const string DaliEmergencyLightSwitched        = $"{EmergencyParams202}/EmergencySwitched";
        public const string DaliEmergencyLightEmergencyMax    = $"{EmergencyParams202}/EmergencyEmergencyMax";

        /* dt1 - emergency status constants */
        public const string EmergencyStatus202                = "emergencyStatus202";
        /// <summary>
        /// The status fields follow the same PascalCase pattern under emergencyStatus202.
        /// </summary>
        public const string DaliEmergencyLightRatedDuration   = $"{EmergencyStatus202}/RatedDuration";
        public const string DaliEmergencyLightBatteryChargePercent  = $"{EmergencyStatus202}/BatteryChargePercent";
        public const string DaliEmergencyLightDurationTestResult  = $"{EmergencyStatus202}/DurationTestResult";
        public const string DaliEmergencyLightLampEmergencyTime  = $"{EmergencyStatus202}/LampEmergencyTime";
        public const string DaliEmergencyLightLampTotalTime   = $"{EmergencyStatus202}/LampTotalTime";
        public const string DaliEmergencyLightMode            = $"{EmergencyStatus202}/EmergencyMode";
        public const string DaliEmergencyLightStatus          = $"{EmergencyStatus202}/EmergencyStatus";
        public const string DaliEmergencyLightFailureStatus   = $"{EmergencyStatus202}/EmergencyFailureStatus";

        /* dt6 - led params constants */
        public const string LedParams207                      = "ledParams207";
        /// <summary>
        /// Two LED fields under ledParams207, e.g. "ledParams207/dimmingCurveType".
        /// </summary>
        public const string DaliLedDimmingCurveType           = $"{LedParams207}/dimmingCurveType";
        public const string DaliLedStatusByte                 = $"{LedParams207}/ledStatusByte";

        /* /cdg/extParams/ constants */
        private const string DaliNetExtParams                 = "cdg/extParams";
        /// <summary>
        /// The base is private, so only the composed keys leave the class. The result,
        /// "cdg/extParams/proxy", has no leading slash.
        /// </summary>
        public const string DaliNetProxy                      = $"{DaliNetExtParams}/proxy";

        /* /catalog/extParams/ constants */
        private const string DaliCatExtParams                 = "catalog/extParams";
        /// <summary>
        /// Built the same way for the catalog side, giving "catalog/extParams/proxy".
        /// </summary>
        public const string DaliCatProxy                      = $"{DaliCatExtParams}/proxy";
        
        /* gateway json prop names */
        public const string DaliGatewayDeviceId               = "deviceID";

        /// <summary>
        /// Gateway-level names are bare property names without a prefix.
        /// </summary>
        public const string DaliErrorReportingMode            = "errorReportingMode";
        public const string DaliNetworkPathErrorReportAndMeasurements = "networkPathErrorReportAndMeasurements";
        public const string DaliErrorReportingRegularReportInterval = "errorReportingRegularReportInterval";

        public const string DaliGatewayLightingApplications   = "lightingApplications";
        /// <summary>
        /// app1 to app4 give four keys, matching DaliLightingApplicationsCount = 4; adding an
        /// application needs both a new key here and a new count.
        /// </summary>
        public const string KeyDaliGatewayLightingApplication1 = $"{DaliGatewayLightingApplications}/app1";
        public const string KeyDaliGatewayLightingApplication2 = $"{DaliGatewayLightingApplications}/app2";
        public const string KeyDaliGatewayLightingApplication3 = $"{DaliGatewayLightingApplications}/app3";
        public const string KeyDaliGatewayLightingApplication4 = $"{DaliGatewayLightingApplications}/app4";

        public const string DaliFrontPanelUiControl           = "frontPanelUiControl";
        /// <summary>
        /// Each front-panel option comes as an A key and a B key under frontPanelUiControl, except
        /// factoryResetDisabled, which has a single key.
        /// </summary>
        public const string KeyDaliDisableFactoryReset        = $"{DaliFrontPanelUiControl}/factoryResetDisabled";
        public const string KeyDaliCBusPriorityDisabledA      = $"{DaliFrontPanelUiControl}/cbusPriorityDisabledA";
        public const string KeyDaliCBusPriorityDisabledB      = $"{DaliFrontPanelUiControl}/cbusPriorityDisabledB";
        public const string KeyDaliCommissioningDisabledA     = $"{DaliFrontPanelUiControl}/commissioningDisabledA";
        public const string KeyDaliCommissioningDisabledB     = $"{DaliFrontPanelUiControl}/commissioningDisabledB";
        public const string KeyDaliLocalToggleDisabledA       = $"{DaliFrontPanelUiControl}/localToggleDisabledA";
        public const string KeyDaliLocalToggleDisabledB       = $"{DaliFrontPanelUiControl}/localToggleDisabledB";

        public const string DaliEnableGroupLevelStoreOptions  = "enableGroupLevelStoreOptions";
        /// <summary>
        /// The two wboEnable keys and errorReportingEnable share the enableGroupLevelStoreOptions
        /// parent object.
        /// </summary>
        public const string KeyDaliWboRecoveryA               = $"{DaliEnableGroupLevelStoreOptions}/wboEnableA";
        public const string KeyDaliWboRecoveryB               = $"{DaliEnableGroupLevelStoreOptions}/wboEnableB";
        public const string KeyDaliWboErrorReportingRestoreMode = $"{DaliEnableGroupLevelStoreOptions}/errorReportingEnable";

        public const string DaliBrokenDeviceDefinitionMask    = "brokenDeviceDefinitionMask";
        /// <summary>
        /// One key per failure flag under brokenDeviceDefinitionMask. The key text need not equal
        /// the constant name: DaliThermalOverload, for example, maps to
        /// "thermalOverloadWithLightLevelReduction".
        /// </summary>
        public const string DaliControlGearFailure            = $"{DaliBrokenDeviceDefinitionMask}/controlGearFailure";
        public const string DaliLampFailure                   = $"{DaliBrokenDeviceDefinitionMask}/lampFailure";
        public const string DaliCircuitFailure                = $"{DaliBrokenDeviceDefinitionMask}/circuitFailure";
        public const string DaliBatteryDurationFailure        = $"{DaliBrokenDeviceDefinitionMask}/batteryDurationFailure";
        public const string DaliBatteryFailure                = $"{DaliBrokenDeviceDefinitionMask}/batteryFailure";
        public const string DaliEmergencyLampFailure          = $"{DaliBrokenDeviceDefinitionMask}/emergencyLampFailure";
        public const string DaliFunctionTestMaxDelayExceeded  = $"{DaliBrokenDeviceDefinitionMask}/functionTestMaxDelayExceeded";
        public const string DaliDurationTestMaxDelayExceeded  = $"{DaliBrokenDeviceDefinitionMask}/durationTestMaxDelayExceeded";
        public const string DaliFunctionTestFailed            = $"{DaliBrokenDeviceDefinitionMask}/functionTestFailed";
        public const string DaliDurationTestFailed            = $"{DaliBrokenDeviceDefinitionMask}/durationTestFailed";
        public const string DaliOpenCircuit                   = $"{DaliBrokenDeviceDefinitionMask}/openCircuit";
        public const string DaliShortCircuit                  = $"{DaliBrokenDeviceDefinitionMask}/shortCircuit";
        public const string DaliLoadDecrease                  = $"{DaliBrokenDeviceDefinitionMask}/loadDecrease";
        public const string DaliLoadIncrease                  = $"{DaliBrokenDeviceDefinitionMask}/loadIncrease";
        public const string DaliCurrentProtectorActive        = $"{DaliBrokenDeviceDefinitionMask}/currentProtectorActive";
        public const string DaliThermalShutdown               = $"{DaliBrokenDeviceDefinitionMask}/thermalShutdown";
        public const string DaliThermalOverload               = $"{DaliBrokenDeviceDefinitionMask}/thermalOverloadWithLightLevelReduction";
        public const string DaliReferenceMeasurementFailed    = $"{DaliBrokenDeviceDefinitionMask}/referenceMeasurementFailed";

        public const string DaliMeasurementRequestTriggerGroup= "measurementRequestTriggerGroup";
        public const string DaliMeasurementClearTriggerGroup  = "measurementClearTriggerGroup";

        public const string DaliErrorReportingEnableGroup     = "errorReportingEnableGroup";
        public const string DaliErrorReportingTriggerGroup    = "errorReportingTriggerGroup";
        public const string DaliErrorReportingAcknowledgeAllActionSelector = "errorReportingAcknowledgeAllActionSelector";
        public const string DaliErrorReportingResendActionSelector = "errorReportingResendActionSelector";
        /// <summary>
        /// "applicationIndex" and "groupAddress" also appear as keys inside
        /// DaliObjectPropertyJsonInit, and the logic-group helpers below use these constants as the
        /// last path segment.
        /// </summary>
        public const string ApplicationIndex                  = "applicationIndex";
        public const string RestoreToPreviousLevel            = "restoreToPreviousLevel";
        public const string GroupAddress                      = "groupAddress";


        /// <summary>
        /// List-valued property names; the indexed helpers below wrap several of them with "[n]".
        /// </summary>
        public const string DaliLogicGroups                   = "logicGroups";
        public const string DaliLogicGroupRestoreLevel        = "logicGroupRestoreLevel";
        public const string DaliObjectProperties              = "objectProperties";
        public const string DaliSceneTriggerMaps              = "sceneTriggerMaps";
        public const string DaliVirtualGroups                 = "virtualGroups";
        public const string DaliStatusUpdatingInterval        = "statusUpdatingInterval";
        public const string DaliMissingDeviceThreshold        = "missingDeviceThreshold";
        public const string DaliWboEnableGroup                = "wboEnableGroup";
        public const string DaliWboEnableGroupRestoreLevel    = "wboEnableGroupRestoreLevel";
        public const string DaliLampRunningTime               = "lampRunningTime";
        public const string DaliRemoteOn                      = "remoteOn";
        public const string DaliRemoteOff                     = "remoteOff";
        public const string DaliUsedDevices                   = "usedDevices";

        /// <summary>
        /// There is no range check and the index is formatted as given: 3 gives
        /// "logicGroups[3]/applicationIndex" and -1 gives "logicGroups[-1]/applicationIndex".
        /// </summary>
        public static string KeyDaliLogicGroupXApplicationIndex(int index) { return $"{DaliLogicGroups}[{index}]/{ApplicationIndex}"; }
        public static string KeyDaliLogicGroupXGroupAddress(int index) { return $"{DaliLogicGroups}[{index}]/{GroupAddress}"; }
        public static string KeyDaliLogicGroupXRestoreToPreviousLevel(int index) { return $"{DaliLogicGroups}[{index}]/{RestoreToPreviousLevel}"; }
        /// <summary>
        /// Restore levels live in their own list, not under logicGroups: index 2 gives
        /// "logicGroupRestoreLevel[2]/level".
        /// </summary>
        public static string KeyDaliLogicGroupXRestoreLevel(int index) { return $"{DaliLogicGroupRestoreLevel}[{index}]/level"; }
        /// <summary>
        /// Returns the list element itself with no field suffix, e.g. index 70 gives
        /// "objectProperties[70]".
        /// </summary>
        public static string KeyDaliObjectPropertiesX(int index) { return $"{DaliObjectProperties}[{index}]"; }
        public static string KeyDaliSceneTriggerMapsX(int index) { return $"{DaliSceneTriggerMaps}[{index}]"; }
        public static string KeyDaliVirtualGroupX(int index) { return $"{DaliVirtualGroups}[{index}]"; }

        #endregion

        #region integer constants

        /// <summary>
        /// This shares the value -1 with DaliLine.BOTH, while the two line indexes are 0 and 1 and
        /// LineCount is 2.
        /// </summary>
        public const int GatewayIndex = -1;
        public const int LineAIndex = 0;
        public const int LineBIndex = 1;
        public const int LineCount = 2;
        /// <summary>
        /// Indexing by line gives that line's letter: Lines[LineBIndex] is 'B', the same letter
        /// that ToLineChar returns as a string for 1.
        /// </summary>
        public const string Lines = "ABCD";

        public const int DaliLightingApplicationsCount = 4;

        /// <summary>
        /// DaliSceneCountPlusBroadcast is this count plus one (16 + 1 = 17).
        /// </summary>
        public const int DaliSceneCount = 16;
        public const int DaliSceneCountPlusBroadcast = 17;
        public const int DaliSceneTriggerMapBroadcastIndex = 17;

        public const int DaliScene_NotMember = 255; // on DALI 65535
        public const int DaliScene_Max = 254;       // on DALI 1023

        /// <summary>
        /// Levels run from DaliLevel_Off (0) through DaliLevel_Min (1) to DaliLevel_Max (254). The
        /// value 255 is kept apart as DaliLevel_LastKnown further down.
        /// </summary>
        public const int DaliLevel_Off = 0;
        public const int DaliLevel_Min = 1;
        public const int DaliLevel_Max = 254;       // on DALI 1000
        /// <summary>
        /// Lower and upper bounds for light source life; DEFAULT_NAC_LIGHT_SOURCE_LIFE (1825) lies
        /// between them.
        /// </summary>
        public const int DaliLightSourceLife_Min = 400;
        public const int DaliLightSourceLife_Max = 7300;

        /// <summary>
        /// The members have no explicit values, so they number from 0 in declaration order
        /// (READ_ONLY = 0, QUICK = 1, and so on). Inserting or reordering a member shifts the
        /// integer of every later one.
        /// </summary>
        public enum DaliExtractType { READ_ONLY, QUICK, EXT_ONLY, DALI_ONLY, COND_QUICK, FULL, COND_EXTENDED, RESCAN_FAULT, REFRESH_STATUS_INFO, RETRIEVE_RECONCILE, SmartSidecarObjectsOnly, SmartSidecarObjectsOnly_Linear };
        public enum DaliExecMode { AUTO, EXEC, POLL, STATUS, CANCEL };

        /// <summary>
        /// Explicit values pin LINEAR to 0 and LOGARITHMIC to 1, whatever order the members are
        /// listed in.
        /// </summary>
        public enum DaliDimmingCurveType { LINEAR = 0, LOGARITHMIC = 1 };


        /// <summary>
        /// Each MIN/MAX pair below gives the lower and upper limits for one setting, e.g. status
        /// update intervals run from 2 to 255.
        /// </summary>
        public const int MAX_MISSING_DEVICE_THRESHOLD = 255;
        public const int MIN_MISSING_DEVICE_THRESHOLD = 1;

        public const int MAX_STATUS_UPDATE_INTERVAL = 255;
        public const int MIN_STATUS_UPDATE_INTERVAL = 2;

        /// <summary>
        /// 0 to 63 spans 64 short addresses, the same count as
        /// DaliShortAddressObjectPropertiesCount; MIN_DALI_OID and MAX_DALI_OID use the same 0 to
        /// 63.
        /// </summary>
        public const int MAX_SHORT_ADDRESS = 63;
        public const int MIN_SHORT_ADDRESS = 0;
        /// <summary>
        /// Equals DaliBroadcastGroupObjectPropertiesStart, the single slot right after the 16
        /// groups (64 + 16 = 80).
        /// </summary>
        public const int BROADCAST_ADDRESS = 80;

        /// <summary>
        /// Shares the value 255 with DaliDeviceId_NotAssigned and
        /// DaliChannel_ShortAddress_NotAssignedAlt.
        /// </summary>
        public const int CLEARED_DEVICE_ADDRESS = 255;

        public const int MAX_DALI_OID = 63;
        public const int MIN_DALI_OID = 0;

        /// <summary>
        /// The same limit as DaliParamCommonNameMaxLength (255).
        /// </summary>
        public const int MAX_NAME_LENGTH = 255;

        public const int SWAP_TWO_DEVICES_COUNT = 2;


        #region Regex

        /// <summary>
        /// Anchored at both ends and using +, so the whole string must be one or more allowed
        /// characters: letters, digits, whitespace (\s also accepts tabs and line breaks) and the
        /// listed symbols. An empty string fails.
        /// </summary>
        public const string DaliAlphaNumericPatternPE = @"^[a-zA-Z0-9\s\!\@\-\$\%\^\&\*\(\)_\+\[\]\;\']+$";
        

        #endregion

        #region Low Level Defines

        public const int DaliParamCommonNameMaxLength = 255;

        #endregion

        #endregion

        #region integer constants: display names

        /// <summary>
        /// 255 sits one above DaliLevel_Max, outside the 0 to 254 level range.
        /// </summary>
        public const int DaliLevel_LastKnown = 255;
        public const int DaliDeviceId_NotAssigned = 255;
        /// <summary>
        /// Both -1 and 255 mark an unassigned channel short address, and both lie outside
        /// MIN_SHORT_ADDRESS to MAX_SHORT_ADDRESS.
        /// </summary>
        public const int DaliChannel_ShortAddress_NotAssigned = -1;
        public const int DaliChannel_ShortAddress_NotAssignedAlt = 255;   // possibly should never be seen

        /// <summary>
        /// The End values are exclusive. Short addresses take slots 0 to 63, and End = 0 + 64 = 64
        /// is the first slot of the group range.
        /// </summary>
        public const int DaliShortAddressObjectPropertiesStart =  0;
        public const int DaliShortAddressObjectPropertiesCount = 64;
        public const int DaliShortAddressObjectPropertiesEnd = DaliShortAddressObjectPropertiesStart + DaliShortAddressObjectPropertiesCount; // 64;

        /// <summary>
        /// Groups take slots 64 to 79, and End (80) is the broadcast slot.
        /// </summary>
        public const int DaliGroupObjectPropertiesStart = 64;
        public const int DaliGroupObjectPropertiesCount = 16;
        public const int DaliGroupObjectPropertiesEnd = DaliGroupObjectPropertiesStart + DaliGroupObjectPropertiesCount;   // 80;

        /// <summary>
        /// A single slot, 80; End (81) is where the virtual groups start.
        /// </summary>
        public const int DaliBroadcastGroupObjectPropertiesStart = 80;
        public const int DaliBroadcastGroupObjectPropertiesCount = 1;
        public const int DaliBroadcastGroupObjectPropertiesEnd = DaliBroadcastGroupObjectPropertiesStart + DaliBroadcastGroupObjectPropertiesCount;   // 81;

        /// <summary>
        /// Virtual groups take slots 81 to 96, so the four ranges together fill 0 to 96 with no
        /// gaps or overlaps.
        /// </summary>
        public const int DaliVirtualGroupObjectPropertiesStart = 81;
        public const int DaliVirtualGroupObjectPropertiesCount = 16;
        public const int DaliVirtualGroupObjectPropertiesEnd = DaliVirtualGroupObjectPropertiesStart + DaliVirtualGroupObjectPropertiesCount; // 97;

        // Group, broadcast and virtual-group indexes of a line's group table and scene trigger maps.
        public const int MaxGroupIndex = 16;
        /// <summary>
        /// Same value as MaxGroupIndex, so index 16 follows the group indexes 0 to 15. Adding it to
        /// DaliGroupOffsetIndexA gives 80, the broadcast slot.
        /// </summary>
        public const int BroadcastIndex = 16;
        /// <summary>
        /// Adding a group index g from 0 to 15 gives that group's object-property slot, e.g. g = 15
        /// gives 64 + 15 = 79.
        /// </summary>
        public const int DaliGroupOffsetIndexA = DaliGroupObjectPropertiesStart;             // 64
        /// <summary>
        /// The same holds for virtual groups: index 0 gives 81 and index 15 gives 96.
        /// </summary>
        public const int DaliVirtualGroupOffsetIndexA = DaliVirtualGroupObjectPropertiesStart; // 81
        public const int VirtGroupsToShow = 16;
        public const int MaxSceneTriggerMapIndex = 16;


        /// <summary>
        /// Unlike the *End constants above, these ends are inclusive. 64 to 79 covers 16 groups and
        /// 81 to 96 covers 16 virtual groups, matching the counts below.
        /// </summary>
        public const int DaliExtParamsGroupObjectPropertyStart = 64;
        public const int DaliExtParamsGroupObjectPropertyEnd = 79;
        public const int DaliExtParamsVirtualGroupObjectPropertyStart = 81;
        public const int DaliExtParamsVirtualGroupObjectPropertyEnd = 96;
        public const int DaliExtParamsVirtualGroupCount = 16;
        public const int DaliExtParamsLogicGroupCount = 16;
        public const int DaliExtParamsDaliGroupCount = 16;


        public const int DEFAULT_NAC_LIGHT_SOURCE_LIFE = 1825; // 5 years
        public const int DEFAULT_IDENTIFY_TIMEOUT_SECONDS = 30;
        public const string DaliIdentify_CdgStatus = "cdg_status";
        public const string DaliIdentify_LineStatus = "cdg_line_status";

        /// <summary>
        /// LINE_A and LINE_B take their values from LineAIndex and LineBIndex, so a line index
        /// casts straight to this enum. BOTH is -1, which matches neither line.
        /// </summary>
        public enum DaliLine { BOTH = -1, LINE_A = DaliConstants.LineAIndex, LINE_B = DaliConstants.LineBIndex };

        /* /cdg/extParams/proxy/phyParams102/regularReportInterval */
        public enum DaliRegularReportInterval { NO_REGULAR_REPORT = 0, MINUTES_15 = 1, MINUTES_30 = 2, MINUTES_60 = 4, HOURS_2 = 8, HOURS_4 = 16, HOURS_6 = 24, HOURS_12 = 48, HOURS_24 = 96, HOURS_48 = 192 };


        /* errorReporting constants */
        public enum DaliErrorReportingModeLevel { TRIGGERED_ONLY = 0, ALWAYS_ON_MOST_RECENT_ONLY = 1, ALWAYS_ON_MOST_RECENT_AND_MOST_SEVERE = 2 };


        /// <summary>
        /// FULL's value 3 equals EXT_ONLY | DALI_ONLY (1 | 2); the enum carries no [Flags]
        /// attribute.
        /// </summary>
        public enum DaliDeployType { EXT_ONLY = 1, DALI_ONLY = 2, FULL = 3 };

        /* device types - matched and unmatched */
        public const string DALI_ECG_GENERIC = "DALI_ECG_GENERIC";
        /// <summary>
        /// DALI_ECG_GENERIC is also a case label in GetDisplayUnitTitle and
        /// GetDisplayUnitDescription, so changing its text changes which unit name those two
        /// methods match.
        /// </summary>
        public const string DEVICE_TYPE_EMERGENCY = "EMERGENCY";

        #endregion

        /* raw device address constants for pre-programmed devices */
        public static readonly int[] HardcodedApplicationAddresses = new[] {0xEE, 0xCB, 0xCE, 0xE4, 0xCA };

        /// <summary>
        /// Helper method to convert a line number like "0" or "1" to a one-character string like "A" or "B"
        /// </summary>
        /// <param name="linenumber">0 or 1</param>
        /// <returns>A or B</returns>
        public static string ToLineChar(int linenumber)
        {
            // Only 0 and 1 are accepted; any other number, including -1 and 2, throws
            // ArgumentOutOfRangeException naming "linenumber".
            switch (linenumber)
            {
                case 0:
                    return "A";
                case 1:
                    return "B";
                default:
                    throw new ArgumentOutOfRangeException("linenumber");
            }
        }

        /// <summary>
        /// Helper method to convert a line number like "0" or "1" to a string from the DaliLine enum
        /// </summary>
        /// <param name="linenumber">0 or 1</param>
        /// <returns>&quot;LINE_A&quot; or &quot;LINE_B&quot;</returns>
        public static DaliConstants.DaliLine ToDaliLineEnum(int linenumber)
        {
            // Unlike ToLineChar, this never throws: every value other than 0 and 1, such as -1 or
            // 5, maps to BOTH.
            switch (linenumber)
            {
                case 0:
                    return DaliConstants.DaliLine.LINE_A;
                case 1:
                    return DaliConstants.DaliLine.LINE_B;
                default:
                    return DaliConstants.DaliLine.BOTH;
            }
        }        

        /// <summary>
        /// Helper method to convert a line number like "0" or "1" to its alternate the other side -> "1" or "0"
        /// </summary>
        /// <param name="linenumber">0 or 1</param>
        /// <returns>1 or 0</returns>
        public static int ToOtherDaliLine(int linenumber)
        {
            // Swaps the two lines (0 gives 1, 1 gives 0); any other value throws instead of
            // mapping to a line.
            switch(linenumber)
            {
                case 0:
                    return 1;
                case 1:
                    return 0;
                default: throw new ArgumentOutOfRangeException("linenumber");
            }
        }

        /// <summary>
        /// Extension method on DaliCatalogChannelType. Emergency types are rendered as the device
        /// type, a hyphen, then the emergency subtype, which is the same shape the second overload
        /// builds. The other types return the device type alone.
        /// </summary>
        public static string ToDaliDisplayDeviceType(this DaliCatalogChannelType catalogChannelType)
        {
            switch (catalogChannelType)
            {
                case DaliCatalogChannelType.P201_DT0:
                    return DaliDeviceType.LAMP.ToString();
                case DaliCatalogChannelType.P202_DT1:
                    // These five emergency cases are exactly the members of
                    // ValidEmergencyCatalogChannelTypes, so adding a DT1 variant needs both a case
                    // here and an entry in that set.
                    return $"{DaliDeviceType.EMERGENCY}-{IxneNor.CBus.Core.Classes.DaliEmergencySubType.GENERIC}";
                case DaliCatalogChannelType.P202_DT1_A:
                    return $"{DaliDeviceType.EMERGENCY}-{IxneNor.CBus.Core.Classes.DaliEmergencySubType.A}";
                case DaliCatalogChannelType.P202_DT1_B:
                    return $"{DaliDeviceType.EMERGENCY}-{IxneNor.CBus.Core.Classes.DaliEmergencySubType.B}";
                case DaliCatalogChannelType.P202_DT1_C:
                    return $"{DaliDeviceType.EMERGENCY}-{IxneNor.CBus.Core.Classes.DaliEmergencySubType.C}";
                case DaliCatalogChannelType.P202_DT1_D:
                    return $"{DaliDeviceType.EMERGENCY}-{IxneNor.CBus.Core.Classes.DaliEmergencySubType.D}";
                case DaliCatalogChannelType.P207_DT6:
                    return DaliDeviceType.LED.ToString();
                case DaliCatalogChannelType.P209_DT8:
                    return DaliDeviceType.COLOUR_CONTROL.ToString();
                default:
                    // Any member without a case throws ArgumentOutOfRangeException, including a
                    // member added to the enum later.
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(DaliCatalogChannelType)}: {catalogChannelType}");
            }
        }

        public static string ToDaliDisplayDeviceType(DaliDeviceType deviceType, DaliEmergencySubType? emergencySubType)
        {
            // The hyphen and subtype are added only for EMERGENCY with a non-null subtype.
            // (EMERGENCY, null) prints just the device type, and a subtype passed with any other
            // device type is ignored.
            return $"{deviceType}{(deviceType == DaliDeviceType.EMERGENCY && emergencySubType != null ? $"-{emergencySubType}" : string.Empty)}";
        }

        /// <summary>
        /// Exact, case-sensitive string match on the unit name.
        /// </summary>
        public static string GetDisplayUnitTitle(string unitName)
        {
            switch (unitName)
            {
                case "DALI_ECG_DT1-D": return "DALI ECG DT1 D";
                case "DALI_ECG_DT1-C": return "DALI ECG DT1 C";
                case "DALI_ECG_DT1-B": return "DALI ECG DT1 B";
                case "DALI_ECG_DT1-A": return "DALI ECG DT1 A";
                case "DALI_ECG_DT1-GENERIC": return "DALI ECG DT1 (Generic)";
                case DALI_ECG_GENERIC: return "DALI ECG";
                case "DALI_ECG_GENERIC_x2": return "DALI 2x ECG";
                case "DALI_ECG_GENERIC_x3": return "DALI 3x ECG";
                case "DALI_ECG_GENERIC_x4": return "DALI 4x ECG";
                case "DALI_ECG_DT6": return "DALI ECG DT6";
                case "DALI_ECG_DT6_x2": return "DALI 2x ECG DT6";
                case "DALI_ECG_DT6_x3": return "DALI 3x ECG DT6";
                case "DALI_ECG_DT6_x4": return "DALI 4x ECG DT6";
                case "DALI_ECG_DT8": return "DALI ECG DT8";
                // Names not listed above fall back to replacing every '_' and '-' with a space,
                // e.g. "DALI_ECG_DT8_x2" becomes "DALI ECG DT8 x2". A null name reaches this
                // branch, and calling Replace on it throws NullReferenceException.
                default: return unitName.Replace('_', ' ').Replace('-', ' ');
            }
        }

        /// <summary>
        /// Uses the same unit names as GetDisplayUnitTitle, but the two switches are separate, so a
        /// name added to one is not picked up by the other.
        /// </summary>
        public static string GetDisplayUnitDescription(string unitName)
        {
            switch (unitName)
            {
                case "DALI_ECG_DT1-D": return "Emergency or Exit Light (Non-Maintained)";
                case "DALI_ECG_DT1-C": return "Emergency or Exit Light (Maintained)";
                case "DALI_ECG_DT1-B": return "Emergency or Exit Light (Switched Maintained Non-Dimmable)";
                case "DALI_ECG_DT1-A": return "Emergency or Exit Light (Switched Maintained Dimmable)";
                case "DALI_ECG_DT1-GENERIC": return "Emergency or Exit Light (Generic)";
                case DALI_ECG_GENERIC: return "DALI ECG (Generic)";
                case "DALI_ECG_GENERIC_x2": return "DALI 2 Channel Device (Generic)";
                case "DALI_ECG_GENERIC_x3": return "DALI 3 Channel Device (Generic)";
                case "DALI_ECG_GENERIC_x4": return "DALI 4 Channel Device (Generic)";
                case "DALI_ECG_DT6": return "Single Channel LED Device";
                case "DALI_ECG_DT6_x2": return "DALI 2 Channel Device (DT6)";
                case "DALI_ECG_DT6_x3": return "DALI 3 Channel Device (DT6)";
                case "DALI_ECG_DT6_x4": return "DALI 4 Channel Device (DT6)";
                case "DALI_ECG_DT8": return "Single Channel Tunable White/Colour Controllable Device";
                // Unknown and null names give null rather than a fallback string.
                default: return null;
            }
        }

        /// <summary>
        /// Lists the five P202 channel types, the same ones that ToDaliDisplayDeviceType renders in
        /// the emergency form.
        /// </summary>
        public static readonly HashSet<DaliCatalogChannelType> ValidEmergencyCatalogChannelTypes = new HashSet<DaliCatalogChannelType>
        {
            DaliCatalogChannelType.P202_DT1,
            DaliCatalogChannelType.P202_DT1_A,
            DaliCatalogChannelType.P202_DT1_B,
            DaliCatalogChannelType.P202_DT1_C,
            DaliCatalogChannelType.P202_DT1_D,
        };
    }



    /// <summary>
    /// System.Text.Json converter that keeps the A to D channel types in hyphenated form in JSON
    /// while the enum members use underscores. Read and Write are inverses for every member that
    /// Write handles.
    /// </summary>
    public class DaliCatalogChannelTypeJsonConverter : System.Text.Json.Serialization.JsonConverter<DaliCatalogChannelType>
    {
        public override DaliCatalogChannelType Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            // For a JSON null token GetString returns null; TryParse returns false for it, and
            // str.Replace below then throws NullReferenceException.
            var str = reader.GetString();
            // The first attempt takes the text as an exact, case-sensitive member name such as
            // "P207_DT6". Enum.TryParse also accepts numeric strings.
            if (Enum.TryParse<DaliCatalogChannelType>(str, out DaliCatalogChannelType order))
            {
                return order;
            }
            else
            {
                //needed to find 'P202_DT1-D' etc
                str = str.Replace("-", "_");
                // The second attempt runs after every '-' has been turned into '_', so
                // "P202_DT1-D" becomes "P202_DT1_D" and matches. The exception below reports this
                // rewritten text, not the original.
                if (Enum.TryParse<DaliCatalogChannelType>(str, out DaliCatalogChannelType value))
                {
                    return value;
                }
                else throw new InvalidOperationException("unable to parse " + str + " as DaliCatalogChannelType");
            }
        }

        /// <summary>
        /// Writes plain names for the four base types and hyphenated names for A to D, the form
        /// that Read's fallback converts back.
        /// </summary>
        public override void Write(System.Text.Json.Utf8JsonWriter writer, DaliCatalogChannelType catalogChannelType, System.Text.Json.JsonSerializerOptions options)
        {
            switch (catalogChannelType)
            {
                case DaliCatalogChannelType.P201_DT0:
                case DaliCatalogChannelType.P202_DT1:
                case DaliCatalogChannelType.P207_DT6:
                case DaliCatalogChannelType.P209_DT8:
                    writer.WriteStringValue(catalogChannelType.ToString());
                    break;
                // For example, P202_DT1_A is written as "P202_DT1-A". On reading, the exact parse
                // fails and the hyphen swap restores P202_DT1_A.
                case DaliCatalogChannelType.P202_DT1_A: writer.WriteStringValue("P202_DT1-A"); break;
                case DaliCatalogChannelType.P202_DT1_B: writer.WriteStringValue("P202_DT1-B"); break;
                case DaliCatalogChannelType.P202_DT1_C: writer.WriteStringValue("P202_DT1-C"); break;
                case DaliCatalogChannelType.P202_DT1_D: writer.WriteStringValue("P202_DT1-D"); break;
                default:
                    // A member not listed above cannot be written and throws
                    // InvalidOperationException, so a new enum member needs its own case here.
                    throw new InvalidOperationException($"unable to serialise {catalogChannelType} as {nameof(DaliCatalogChannelType)}");
            }
        }
    }

}
