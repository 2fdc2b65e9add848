namespace IxneNor.CBus.Language {
    public partial class PropertyEditor {
        
        public static string KeyInputUnit_CustomFunction_BalanceLeft {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.BalanceLeft", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_BalanceRight {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.BalanceRight", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_BassCycle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.BassCycle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_BassDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.BassDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_BassUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.BassUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_BellPress {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.BellPress", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Custom0 {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Custom0", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Custom1 {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Custom1", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Custom2 {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Custom2", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Custom3 {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Custom3", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_DelayTimer {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.DelayTimer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_DimmerDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.DimmerDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_DimmerUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.DimmerUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Down {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Down", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Dynamic1 {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Dynamic1", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Dynamic2 {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Dynamic2", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_FanCycle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.FanCycle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_MemoryToggleDimmer {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.MemoryToggleDimmer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_MemoryToggleDimmerDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.MemoryToggleDimmerDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_MemoryToggleDimmerUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.MemoryToggleDimmerUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_NextSource {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.NextSource", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_NudgeDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.NudgeDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_NudgeUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.NudgeUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Off {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Off", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_On {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.On", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Preset {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Preset", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_PresetonLongPress {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.PresetonLongPress", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_PresetonShortPress {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.PresetonShortPress", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_PresetSource {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.PresetSource", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_PreviousSource {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.PreviousSource", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_PulseTimer {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.PulseTimer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_RetriggerTimer {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.RetriggerTimer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SceneOff {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SceneOff", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SceneOffDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SceneOffDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SceneOnUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SceneOnUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SceneSet {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SceneSet", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SceneToggle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SceneToggle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SequenceOff {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SequenceOff", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SequenceReverseOff {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SequenceReverseOff", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SequenceReverseToggle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SequenceReverseToggle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SequenceStart {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SequenceStart", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SequenceStop {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SequenceStop", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SequenceToggle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SequenceToggle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ShutterClose {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ShutterClose", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ShutterCloseStop {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ShutterCloseStop", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ShutterOpen {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ShutterOpen", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ShutterOpenStop {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ShutterOpenStop", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ShutterStop {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ShutterStop", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ShutterToggle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ShutterToggle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SoftDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SoftDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_SoftUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.SoftUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Toggle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Toggle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ToggleDimmer {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ToggleDimmer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ToggleDimmerDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ToggleDimmerDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ToggleDimmerUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ToggleDimmerUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_ToggleTimer {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.ToggleTimer", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_TrebleCycle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.TrebleCycle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_TrebleDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.TrebleDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_TrebleUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.TrebleUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Unused {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Unused", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_Up {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.Up", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_VolumeCycle {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.VolumeCycle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_VolumeDown {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.VolumeDown", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_CustomFunction_VolumeUp {
            get {
                return ResourceManager.GetString("KeyInputUnit.CustomFunction.VolumeUp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_DuplicateActionSelector_ErrorMessage {
            get {
                return ResourceManager.GetString("KeyInputUnit.DuplicateActionSelector.ErrorMessage", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_DisableAllKeys {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.DisableAllKeys", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Error_FailedLoad {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Error.FailedLoad", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Error_FailedUpdateSave {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Error.FailedUpdateSave", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_PowerRecovery {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.PowerRecovery", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile1 {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile1", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile1Name {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile1Name", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile2 {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile2", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile2Name {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile2Name", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile3 {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile3", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile3Name {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile3Name", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile4 {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile4", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Profile4Name {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Profile4Name", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_ProfileSelection {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.ProfileSelection", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EditProfilesWindow_Title {
            get {
                return ResourceManager.GetString("KeyInputUnit.EditProfilesWindow.Title", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EnableSceneRepair {
            get {
                return ResourceManager.GetString("KeyInputUnit.EnableSceneRepair", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_EnableSceneRepairInfo {
            get {
                return ResourceManager.GetString("KeyInputUnit.EnableSceneRepairInfo", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Function {
            get {
                return ResourceManager.GetString("KeyInputUnit.Function", resourceCulture);
            }
        }

        public static string KeyInputUnit_FunctionDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.FunctionDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Indicator {
            get {
                return ResourceManager.GetString("KeyInputUnit.Indicator", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorAssignment {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorAssignment", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorAssignmentDefault {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorAssignmentDefault", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorAssignmentDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorAssignmentDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorAssignmentInfo {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorAssignmentInfo", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorOffColour {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorOffColour", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorOffColourDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorOffColourDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorOnColour {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorOnColour", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_IndicatorOnColourDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.IndicatorOnColourDescription", resourceCulture);
            }
        }

        public static string KeyInputUnit_KeySectionDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.KeySectionDescription", resourceCulture);
            }
        }

        public static string KeyInputUnit_KeyX {
            get {
                return ResourceManager.GetString("KeyInputUnit.KeyX", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Measurement_AlarmEnableLevel_AllEnabled {
            get {
                return ResourceManager.GetString("KeyInputUnit.Measurement.AlarmEnableLevel.AllEnabled", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Measurement_AlarmEnableLevel_Disabled {
            get {
                return ResourceManager.GetString("KeyInputUnit.Measurement.AlarmEnableLevel.Disabled", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Measurement_AlarmEnableLevel_OnlyOffEnabled {
            get {
                return ResourceManager.GetString("KeyInputUnit.Measurement.AlarmEnableLevel.OnlyOffEnabled", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Measurement_AlarmEnableLevel_OnlyOnEnabled {
            get {
                return ResourceManager.GetString("KeyInputUnit.Measurement.AlarmEnableLevel.OnlyOnEnabled", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Dncycle {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Dncycle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_DnKey {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.DnKey", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_EndRamp {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.EndRamp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Idle {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Idle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_MemTog2 {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.MemTog2", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_OffKey {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.OffKey", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_OnKey {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.OnKey", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_RampOff {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.RampOff", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_RampRecall1 {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.RampRecall1", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Recall1 {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Recall1", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Recall2 {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Recall2", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Retrig {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Retrig", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Start {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Start", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Store1 {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Store1", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_Toggle {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.Toggle", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_MicrofunctionType_UpKey {
            get {
                return ResourceManager.GetString("KeyInputUnit.MicrofunctionType.UpKey", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_Profile {
            get {
                return ResourceManager.GetString("KeyInputUnit.Profile", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_ProfileDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.ProfileDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_ProfileEnableGroup {
            get {
                return ResourceManager.GetString("KeyInputUnit.ProfileEnableGroup", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_ProfileEnableGroupDescription {
            get {
                return ResourceManager.GetString("KeyInputUnit.ProfileEnableGroupDescription", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SceneLabel {
            get {
                return ResourceManager.GetString("KeyInputUnit.SceneLabel", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SceneManager_Error_FailedCapture {
            get {
                return ResourceManager.GetString("KeyInputUnit.SceneManager.Error.FailedCapture", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SceneManager_Error_FailedSend {
            get {
                return ResourceManager.GetString("KeyInputUnit.SceneManager.Error.FailedSend", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SceneManager_Error_InvalidSceneItem {
            get {
                return ResourceManager.GetString("KeyInputUnit.SceneManager.Error.InvalidSceneItem", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SceneUsedApp {
            get {
                return ResourceManager.GetString("KeyInputUnit.SceneUsedApp", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SceneUsedGroup {
            get {
                return ResourceManager.GetString("KeyInputUnit.SceneUsedGroup", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SecurityArmMode_AwayMode {
            get {
                return ResourceManager.GetString("KeyInputUnit.SecurityArmMode.AwayMode", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SecurityArmMode_DayMode {
            get {
                return ResourceManager.GetString("KeyInputUnit.SecurityArmMode.DayMode", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SecurityArmMode_HighestPossible {
            get {
                return ResourceManager.GetString("KeyInputUnit.SecurityArmMode.HighestPossible", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SecurityArmMode_NightHomeMode {
            get {
                return ResourceManager.GetString("KeyInputUnit.SecurityArmMode.NightHomeMode", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SecurityArmMode_VacationMode {
            get {
                return ResourceManager.GetString("KeyInputUnit.SecurityArmMode.VacationMode", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_Audio {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.Audio", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_ClimateControl {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.ClimateControl", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_Delay {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.Delay", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_Enable {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.Enable", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_Lighting {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.Lighting", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_LightingLabel {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.LightingLabel", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_MediaTransport {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.MediaTransport", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_SceneTriggerLabel {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.SceneTriggerLabel", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_Security {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.Security", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_ShortInformationMessage {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.ShortInformationMessage", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceItemType_Trigger {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceItemType.Trigger", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_ActionSelector {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.ActionSelector", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_ActionsUsed {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.ActionsUsed", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_ActionType {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.ActionType", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_ActionTypes {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.ActionTypes", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_ArmMode {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.ArmMode", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_ClearSequence {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.ClearSequence", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_CopySequence {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.CopySequence", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Description {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Description", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_DuplicateActionSelector_ErrorMessage {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.DuplicateActionSelector.ErrorMessage", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_DuplicateLabel_ErrorMessage {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.DuplicateLabel.ErrorMessage", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_EnableGroup {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.EnableGroup", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_FailedOperation {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.FailedOperation", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Group {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Group", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_InvalidSequenceItem {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.InvalidSequenceItem", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Label {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Label", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Language {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Language", resourceCulture);
            }
        }
        
        public static string KeyInputUnit_SequenceManagerWindow_Level {
            get {
                return ResourceManager.GetString("KeyInputUnit.SequenceManagerWindow.Level", resourceCulture);
            }
        }
        public static string TurnOn {
            get {
                return ResourceManager.GetString("TurnOn", resourceCulture);
            }
        }
        
        public static string TurnOff {
            get {
                return ResourceManager.GetString("TurnOff", resourceCulture);
            }
        }
        
        public static string Preset {
            get {
                return ResourceManager.GetString("Preset", resourceCulture);
            }
        }
        
        public static string TurnOnAndStartTimer {
            get {
                return ResourceManager.GetString("TurnOnAndStartTimer", resourceCulture);
            }
        }
        
        public static string TurnOffAndStartTimer {
            get {
                return ResourceManager.GetString("TurnOffAndStartTimer", resourceCulture);
            }
        }
        
        public static string StartTimer {
            get {
                return ResourceManager.GetString("StartTimer", resourceCulture);
            }
        }
        
        public static string TriggerEvent {
            get {
                return ResourceManager.GetString("TriggerEvent", resourceCulture);
            }
        }
    }
}
