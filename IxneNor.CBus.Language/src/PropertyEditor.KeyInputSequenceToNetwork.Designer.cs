namespace IxneNor.CBus.Language {
    public partial class PropertyEditor {
        
        public static string KeyInputUnit_SequenceManagerWindow_Move {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Move", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_PasteSequence {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.PasteSequence", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Percentage {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Percentage", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_RampRate {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.RampRate", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_RemoveSequenceItems {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.RemoveSequenceItems", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_SequenceItems {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.SequenceItems", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_SequenceLabel {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.SequenceLabel", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_SequenceNo {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.SequenceNo", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_SequencesStorageUsed {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.SequencesStorageUsed", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_SequencesUsed {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.SequencesUsed", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Time {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Time", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Title {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Title", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_TriggerGroup {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.TriggerGroup", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Value {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Value", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Variant {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Variant", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_TriggerGroup {
            get {
                return ResourceManager.GetString("KeyInputUnit.TriggerGroup", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Audio {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Audio", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Enable {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Enable", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_FanCycle {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.FanCycle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Lighting {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Lighting", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Scene {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Scene", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Sequence {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Sequence", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_ShutterRelay {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.ShutterRelay", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Timer {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Timer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetType_Unused {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetType.Unused", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_WidgetX {
            get {
                return ResourceManager.GetString("KeyInputUnit.WidgetX", resourceCulture);
            }
        }
        
        public static string KickstartBrightness {
            get {
                return ResourceManager.GetString("KickstartBrightness", resourceCulture);
            }
        }
        
        public static string KickstartBrightnessInfoText {
            get {
                return ResourceManager.GetString("KickstartBrightnessInfoText", resourceCulture);
            }
        }
        
        public static string KickstartDuration {
            get {
                return ResourceManager.GetString("KickstartDuration", resourceCulture);
            }
        }
        
        public static string KickstartDurationInfoText {
            get {
                return ResourceManager.GetString("KickstartDurationInfoText", resourceCulture);
            }
        }
        
        public static string KickstartDurationMaxValue {
            get {
                return ResourceManager.GetString("KickstartDurationMaxValue", resourceCulture);
            }
        }
        
        public static string KickstartDurationMinValue {
            get {
                return ResourceManager.GetString("KickstartDurationMinValue", resourceCulture);
            }
        }
        
        public static string KickstartRecovery {
            get {
                return ResourceManager.GetString("KickstartRecovery", resourceCulture);
            }
        }
        
        public static string KickstartRecoveryInfoText {
            get {
                return ResourceManager.GetString("KickstartRecoveryInfoText", resourceCulture);
            }
        }
        
        public static string KickstartRecoveryMaxValue {
            get {
                return ResourceManager.GetString("KickstartRecoveryMaxValue", resourceCulture);
            }
        }
        
        public static string KickstartRecoveryMinValue {
            get {
                return ResourceManager.GetString("KickstartRecoveryMinValue", resourceCulture);
            }
        }
        
        public static string KickstartTurnOn {
            get {
                return ResourceManager.GetString("KickstartTurnOn", resourceCulture);
            }
        }
        
        public static string KickstartTurnOnInfoText {
            get {
                return ResourceManager.GetString("KickstartTurnOnInfoText", resourceCulture);
            }
        }
        
        public static string KickstartTurnOnMaxValue {
            get {
                return ResourceManager.GetString("KickstartTurnOnMaxValue", resourceCulture);
            }
        }
        
        public static string KickstartTurnOnMinValue {
            get {
                return ResourceManager.GetString("KickstartTurnOnMinValue", resourceCulture);
            }
        }
        
        public static string LampBrand {
            get {
                return ResourceManager.GetString("LampBrand", resourceCulture);
            }
        }
        
        public static string LampBrand_Validation_AllowedCharacters {
            get {
                return ResourceManager.GetString("LampBrand.Validation.AllowedCharacters", resourceCulture);
            }
        }
        
        public static string LampBrand_Validation_MaxLength {
            get {
                return ResourceManager.GetString("LampBrand.Validation.MaxLength", resourceCulture);
            }
        }
        
        public static string LampHours {
            get {
                return ResourceManager.GetString("LampHours", resourceCulture);
            }
        }
        
        public static string LampProfileDescription {
            get {
                return ResourceManager.GetString("LampProfileDescription", resourceCulture);
            }
        }
        
        public static string LeadingEdge {
            get {
                return ResourceManager.GetString("LeadingEdge", resourceCulture);
            }
        }
        
        public static string LeadingEdgeAbreviated {
            get {
                return ResourceManager.GetString("LeadingEdgeAbreviated", resourceCulture);
            }
        }
        
        public static string LedLightingLE {
            get {
                return ResourceManager.GetString("LedLightingLE", resourceCulture);
            }
        }
        
        public static string LedLightingTE {
            get {
                return ResourceManager.GetString("LedLightingTE", resourceCulture);
            }
        }
        
        public static string LG1 {
            get {
                return ResourceManager.GetString("LG1", resourceCulture);
            }
        }
        
        public static string LG2 {
            get {
                return ResourceManager.GetString("LG2", resourceCulture);
            }
        }
        
        public static string LG3 {
            get {
                return ResourceManager.GetString("LG3", resourceCulture);
            }
        }
        
        public static string LG4 {
            get {
                return ResourceManager.GetString("LG4", resourceCulture);
            }
        }
        
        public static string LineA {
            get {
                return ResourceManager.GetString("LineA", resourceCulture);
            }
        }
        
        public static string LinearDimmingCurve {
            get {
                return ResourceManager.GetString("LinearDimmingCurve", resourceCulture);
            }
        }
        
        public static string LineB {
            get {
                return ResourceManager.GetString("LineB", resourceCulture);
            }
        }
        
        public static string Linked {
            get {
                return ResourceManager.GetString("Linked", resourceCulture);
            }
        }
        
        public static string LinkedWidgetRemovalWarning {
            get {
                return ResourceManager.GetString("LinkedWidgetRemovalWarning", resourceCulture);
            }
        }
        
        public static string LinkstoNetwork {
            get {
                return ResourceManager.GetString("LinkstoNetwork", resourceCulture);
            }
        }
        
        public static string LoadCustomFile {
            get {
                return ResourceManager.GetString("LoadCustomFile", resourceCulture);
            }
        }
        
        public static string LoadIncompatible {
            get {
                return ResourceManager.GetString("LoadIncompatible", resourceCulture);
            }
        }
        
        public static string LoadModel {
            get {
                return ResourceManager.GetString("LoadModel", resourceCulture);
            }
        }
        
        public static string LoadPower {
            get {
                return ResourceManager.GetString("LoadPower", resourceCulture);
            }
        }
        
        public static string LoadProfile {
            get {
                return ResourceManager.GetString("LoadProfile", resourceCulture);
            }
        }
        
        public static string LoadProfileTooltipMessage {
            get {
                return ResourceManager.GetString("LoadProfileTooltipMessage", resourceCulture);
            }
        }
        
        public static string LoadQuantity {
            get {
                return ResourceManager.GetString("LoadQuantity", resourceCulture);
            }
        }
        
        public static string LoadType {
            get {
                return ResourceManager.GetString("LoadType", resourceCulture);
            }
        }
        
        public static string Logic {
            get {
                return ResourceManager.GetString("Logic", resourceCulture);
            }
        }
        
        public static string Logic_LogicGroup {
            get {
                return ResourceManager.GetString("Logic.LogicGroup", resourceCulture);
            }
        }
        
        public static string Logic_LogicGroupDescription {
            get {
                return ResourceManager.GetString("Logic.LogicGroupDescription", resourceCulture);
            }
        }
        
        public static string LogicAssigment_Info {
            get {
                return ResourceManager.GetString("LogicAssigment.Info", resourceCulture);
            }
        }
        
        public static string LogicGroup_RestoreLevel {
            get {
                return ResourceManager.GetString("LogicGroup.RestoreLevel", resourceCulture);
            }
        }
        
        public static string LogicGroup_RestoreLevelDescription {
            get {
                return ResourceManager.GetString("LogicGroup.RestoreLevelDescription", resourceCulture);
            }
        }
        
        public static string LogicGroup_RestoreToPreviousLevel {
            get {
                return ResourceManager.GetString("LogicGroup.RestoreToPreviousLevel", resourceCulture);
            }
        }
        
        public static string LogicGroup_RestoreToPreviousLevelDescription {
            get {
                return ResourceManager.GetString("LogicGroup.RestoreToPreviousLevelDescription", resourceCulture);
            }
        }
        
        public static string LogicGroup_TypeDescription {
            get {
                return ResourceManager.GetString("LogicGroup.TypeDescription", resourceCulture);
            }
        }
        
        public static string LogicGroup1 {
            get {
                return ResourceManager.GetString("LogicGroup1", resourceCulture);
            }
        }
        
        public static string LogicGroup2 {
            get {
                return ResourceManager.GetString("LogicGroup2", resourceCulture);
            }
        }
        
        public static string LogicGroup3 {
            get {
                return ResourceManager.GetString("LogicGroup3", resourceCulture);
            }
        }
        
        public static string LogicGroup4 {
            get {
                return ResourceManager.GetString("LogicGroup4", resourceCulture);
            }
        }
        
        public static string LowestPriority {
            get {
                return ResourceManager.GetString("LowestPriority", resourceCulture);
            }
        }
        
        public static string MacAddress {
            get {
                return ResourceManager.GetString("MacAddress", resourceCulture);
            }
        }
        
        public static string MacAddressDescription {
            get {
                return ResourceManager.GetString("MacAddressDescription", resourceCulture);
            }
        }
        
        public static string Magenta {
            get {
                return ResourceManager.GetString("Magenta", resourceCulture);
            }
        }
        
        public static string MainsFrequency {
            get {
                return ResourceManager.GetString("MainsFrequency", resourceCulture);
            }
        }
        
        public static string MAX {
            get {
                return ResourceManager.GetString("MAX", resourceCulture);
            }
        }
        
        public static string MaxBrightnessInfoText {
            get {
                return ResourceManager.GetString("MaxBrightnessInfoText", resourceCulture);
            }
        }
        
        public static string MaxBrightnessMaxValue {
            get {
                return ResourceManager.GetString("MaxBrightnessMaxValue", resourceCulture);
            }
        }
        
        public static string MaxBrightnessMinValue {
            get {
                return ResourceManager.GetString("MaxBrightnessMinValue", resourceCulture);
            }
        }
        
        public static string MaxCharacterCountExceededForLabelName {
            get {
                return ResourceManager.GetString("MaxCharacterCountExceededForLabelName", resourceCulture);
            }
        }
        
        public static string MaxCustomUserColorHueValue {
            get {
                return ResourceManager.GetString("MaxCustomUserColorHueValue", resourceCulture);
            }
        }
        
        public static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        public static string MaximumBrightness {
            get {
                return ResourceManager.GetString("MaximumBrightness", resourceCulture);
            }
        }
        
        public static string MaxLevel {
            get {
                return ResourceManager.GetString("MaxLevel", resourceCulture);
            }
        }
        
        public static string Measurement_AlarmClearThreshold {
            get {
                return ResourceManager.GetString("Measurement.AlarmClearThreshold", resourceCulture);
            }
        }
        
        public static string Measurement_AlarmGroup {
            get {
                return ResourceManager.GetString("Measurement.AlarmGroup", resourceCulture);
            }
        }
        
        public static string Measurement_AlarmSetThreshold {
            get {
                return ResourceManager.GetString("Measurement.AlarmSetThreshold", resourceCulture);
            }
        }
        
        public static string Measurement_BroadcastInterval {
            get {
                return ResourceManager.GetString("Measurement.BroadcastInterval", resourceCulture);
            }
        }
        
        public static string Measurement_BroadcastOnChangeThreshold {
            get {
                return ResourceManager.GetString("Measurement.BroadcastOnChangeThreshold", resourceCulture);
            }
        }
        
        public static string Measurement_ClearTriggerGroup {
            get {
                return ResourceManager.GetString("Measurement.ClearTriggerGroup", resourceCulture);
            }
        }
        
        public static string Measurement_ClearTriggerGroupDesc {
            get {
                return ResourceManager.GetString("Measurement.ClearTriggerGroupDesc", resourceCulture);
            }
        }
        
        public static string Measurement_DestinationNetwork {
            get {
                return ResourceManager.GetString("Measurement.DestinationNetwork", resourceCulture);
            }
        }
        
        public static string Measurement_DestinationNetworkDesc {
            get {
                return ResourceManager.GetString("Measurement.DestinationNetworkDesc", resourceCulture);
            }
        }
        
        public static string Measurement_DeviceID {
            get {
                return ResourceManager.GetString("Measurement.DeviceID", resourceCulture);
            }
        }
        
        public static string Measurement_DeviceIDDesc {
            get {
                return ResourceManager.GetString("Measurement.DeviceIDDesc", resourceCulture);
            }
        }
        
        public static string Measurement_EnableGroup {
            get {
                return ResourceManager.GetString("Measurement.EnableGroup", resourceCulture);
            }
        }
        
        public static string Measurement_EnableGroupRestore {
            get {
                return ResourceManager.GetString("Measurement.EnableGroupRestore", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityAlarms {
            get {
                return ResourceManager.GetString("Measurement.HumidityAlarms", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityAlarms_EnableHighHumidityAlarm {
            get {
                return ResourceManager.GetString("Measurement.HumidityAlarms.EnableHighHumidityAlarm", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityAlarms_EnableLowHumidityAlarm {
            get {
                return ResourceManager.GetString("Measurement.HumidityAlarms.EnableLowHumidityAlarm", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityAlarmsNestedInMeasurement {
            get {
                return ResourceManager.GetString("Measurement.HumidityAlarmsNestedInMeasurement", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityBroadcast {
            get {
                return ResourceManager.GetString("Measurement.HumidityBroadcast", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityNestedInMeasurement {
            get {
                return ResourceManager.GetString("Measurement.HumidityNestedInMeasurement", resourceCulture);
            }
        }
        
        public static string Measurement_HumidityProfileDesc {
            get {
                return ResourceManager.GetString("Measurement.HumidityProfileDesc", resourceCulture);
            }
        }
        
        public static string Measurement_RequestTriggerGroup {
            get {
                return ResourceManager.GetString("Measurement.RequestTriggerGroup", resourceCulture);
            }
        }
        
        public static string Measurement_RequestTriggerGroupDesc {
            get {
                return ResourceManager.GetString("Measurement.RequestTriggerGroupDesc", resourceCulture);
            }
        }
        
        public static string Measurement_SendTriggerGroup {
            get {
                return ResourceManager.GetString("Measurement.SendTriggerGroup", resourceCulture);
            }
        }
        
        public static string Measurement_SendTriggerGroupDesc {
            get {
                return ResourceManager.GetString("Measurement.SendTriggerGroupDesc", resourceCulture);
            }
        }
        
        public static string Measurement_SensorStabilizationDelay {
            get {
                return ResourceManager.GetString("Measurement.SensorStabilizationDelay", resourceCulture);
            }
        }
        
        public static string Measurement_Temperature_Offset {
            get {
                return ResourceManager.GetString("Measurement.Temperature.Offset", resourceCulture);
            }
        }
        
        public static string Measurement_TemperatureAlarms {
            get {
                return ResourceManager.GetString("Measurement.TemperatureAlarms", resourceCulture);
            }
        }
        
        public static string Measurement_TemperatureAlarms_EnableHighTemperatureAlarm {
            get {
                return ResourceManager.GetString("Measurement.TemperatureAlarms.EnableHighTemperatureAlarm", resourceCulture);
            }
        }
        
        public static string Measurement_TemperatureAlarms_EnableLowTemperatureAlarm {
            get {
                return ResourceManager.GetString("Measurement.TemperatureAlarms.EnableLowTemperatureAlarm", resourceCulture);
            }
        }
        
        public static string Measurement_TemperatureAlarmsNestedInMeasurement {
            get {
                return ResourceManager.GetString("Measurement.TemperatureAlarmsNestedInMeasurement", resourceCulture);
            }
        }
        
        public static string Measurement_TemperatureBroadcast {
            get {
                return ResourceManager.GetString("Measurement.TemperatureBroadcast", resourceCulture);
            }
        }
        
        public static string Measurement_TemperatureNestedInMeasurement {
            get {
                return ResourceManager.GetString("Measurement.TemperatureNestedInMeasurement", resourceCulture);
            }
        }
        
        public static string MessageDestination {
            get {
                return ResourceManager.GetString("MessageDestination", resourceCulture);
            }
        }
        
        public static string MiliAmpere {
            get {
                return ResourceManager.GetString("MiliAmpere", resourceCulture);
            }
        }
        
        public static string MIN {
            get {
                return ResourceManager.GetString("MIN", resourceCulture);
            }
        }
        
        public static string MinBrightnessInfoText {
            get {
                return ResourceManager.GetString("MinBrightnessInfoText", resourceCulture);
            }
        }
        
        public static string MinBrightnessMaxValue {
            get {
                return ResourceManager.GetString("MinBrightnessMaxValue", resourceCulture);
            }
        }
        
        public static string MinBrightnessMinValue {
            get {
                return ResourceManager.GetString("MinBrightnessMinValue", resourceCulture);
            }
        }
        
        public static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        public static string MinimumBrightness {
            get {
                return ResourceManager.GetString("MinimumBrightness", resourceCulture);
            }
        }
        
        public static string MinLevel {
            get {
                return ResourceManager.GetString("MinLevel", resourceCulture);
            }
        }
        
        public static string mins {
            get {
                return ResourceManager.GetString("mins", resourceCulture);
            }
        }
        
        public static string Minute {
            get {
                return ResourceManager.GetString("Minute", resourceCulture);
            }
        }
        
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        public static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }
        
        public static string ModeDR {
            get {
                return ResourceManager.GetString("ModeDR", resourceCulture);
            }
        }
        
        public static string ModeErr {
            get {
                return ResourceManager.GetString("ModeErr", resourceCulture);
            }
        }
        
        public static string MultipleDeviceSelectionPEViewInfo1 {
            get {
                return ResourceManager.GetString("MultipleDeviceSelectionPEViewInfo1", resourceCulture);
            }
        }
        
        public static string MultipleDeviceSelectionPEViewInfo2 {
            get {
                return ResourceManager.GetString("MultipleDeviceSelectionPEViewInfo2", resourceCulture);
            }
        }
        
        public static string MultipleResponseRecievedForSameAddressCaption {
            get {
                return ResourceManager.GetString("MultipleResponseRecievedForSameAddressCaption", resourceCulture);
            }
        }
        
        public static string MultipleResponseRecievedForSameAddressErrorMessage {
            get {
                return ResourceManager.GetString("MultipleResponseRecievedForSameAddressErrorMessage", resourceCulture);
            }
        }
        
        public static string MultiToggle {
            get {
                return ResourceManager.GetString("MultiToggle", resourceCulture);
            }
        }
        
        public static string MultiToggle_EnableGroup {
            get {
                return ResourceManager.GetString("MultiToggle_EnableGroup", resourceCulture);
            }
        }
        
        public static string MultiToggle_Group {
            get {
                return ResourceManager.GetString("MultiToggle_Group", resourceCulture);
            }
        }
        
        public static string MuS {
            get {
                return ResourceManager.GetString("MuS", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NameConflict {
            get {
                return ResourceManager.GetString("NameConflict", resourceCulture);
            }
        }
        
        public static string NameConflictMessage {
            get {
                return ResourceManager.GetString("NameConflictMessage", resourceCulture);
            }
        }
        
        public static string NameConflictResolveInstructions {
            get {
                return ResourceManager.GetString("NameConflictResolveInstructions", resourceCulture);
            }
        }
        
        public static string NameDescription {
            get {
                return ResourceManager.GetString("NameDescription", resourceCulture);
            }
        }
        
        public static string NccKeyInput_Complementary_ErrorMessage {
            get {
                return ResourceManager.GetString("NccKeyInput.Complementary.ErrorMessage", resourceCulture);
            }
        }
        
        public static string NccKeyInput_Complementary_Setting {
            get {
                return ResourceManager.GetString("NccKeyInput.Complementary.Setting", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_ActionSelector {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.ActionSelector", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_Function {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.Function", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_Group {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.Group", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_Multiplexer {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.Multiplexer", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_TriggerGroup {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.TriggerGroup", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_WidgetType {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.WidgetType", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_ZoneAndSourceNo {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.ZoneAndSourceNo", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverview_ZoneNo {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverview.ZoneNo", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverviewDescription {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverviewDescription", resourceCulture);
            }
        }
        
        public static string NccKeyInputKeyAssignmentOverviewWindowTitle {
            get {
                return ResourceManager.GetString("NccKeyInputKeyAssignmentOverviewWindowTitle", resourceCulture);
            }
        }
        
        public static string NccKeyInputProfile {
            get {
                return ResourceManager.GetString("NccKeyInputProfile", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerActionSelector {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerActionSelector", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerAddGroup {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerAddGroup", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerApplication {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerApplication", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerAppSelectorLabel {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerAppSelectorLabel", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerAppUsed {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerAppUsed", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerCaptureLiveLevel {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerCaptureLiveLevel", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerClearScene {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerClearScene", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerCopyScene {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerCopyScene", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerDescription {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerDescription", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerEditGroup {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerEditGroup", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerGroup {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerGroup", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerGroupUsed {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerGroupUsed", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerLevel {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerLevel", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerPasteScene {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerPasteScene", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerPercentage {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerPercentage", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerRampRate {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerRampRate", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerRemoveScene {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerRemoveScene", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSceneLabel {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSceneLabel", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSceneLabelTitle {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSceneLabelTitle", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSceneNumber {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSceneNumber", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSceneStorageUsed {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSceneStorageUsed", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSceneUsed {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSceneUsed", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSendLevels {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSendLevels", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerSyncAllSliders {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerSyncAllSliders", resourceCulture);
            }
        }
        
        public static string NccKeyInputSceneManagerTriggerGroup {
            get {
                return ResourceManager.GetString("NccKeyInputSceneManagerTriggerGroup", resourceCulture);
            }
        }
        
        public static string NestedCategoryChannelStatus {
            get {
                return ResourceManager.GetString("NestedCategoryChannelStatus", resourceCulture);
            }
        }
        
        public static string NestedCategoryDeviceStatus {
            get {
                return ResourceManager.GetString("NestedCategoryDeviceStatus", resourceCulture);
            }
        }
        
        public static string Network {
            get {
                return ResourceManager.GetString("Network", resourceCulture);
            }
        }
        
        public static string NetworkAddressDescription {
            get {
                return ResourceManager.GetString("NetworkAddressDescription", resourceCulture);
            }
        }
        
        public static string NetworkHardwareBurden {
            get {
                return ResourceManager.GetString("NetworkHardwareBurden", resourceCulture);
            }
        }
    }
}
