namespace IxneNor.CBus.Language {
    
    
    
    public partial class PropertyEditor {
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_EmControlGearFailure {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.EmControlGearFailure", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_EmControlGearFailureDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.EmControlGearFailureDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_EmergencyLampFailure {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.EmergencyLampFailure", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_EmergencyLampFailureDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.EmergencyLampFailureDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestFailed {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.FunctionTestFailed", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestFailedDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.FunctionTestFailedDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestMaxDelayExceeded {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.FunctionTestMaxDelayExceeded", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_FunctionTestMaxDelayExceededDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.FunctionTestMaxDelayExceededDescript" +
                        "ion", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_LampFailure {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.LampFailure", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_LampFailureDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.LampFailureDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_LoadDecrease {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.LoadDecrease", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_LoadDecreaseDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.LoadDecreaseDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_LoadIncrease {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.LoadIncrease", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_LoadIncreaseDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.LoadIncreaseDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_OpenCircuit {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.OpenCircuit", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_OpenCircuitDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.OpenCircuitDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ReferenceMeasurementFailed {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ReferenceMeasurementFailed", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ReferenceMeasurementFailedDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ReferenceMeasurementFailedDescript" +
                        "ion", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ShortCircuit {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ShortCircuit", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ShortCircuitDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ShortCircuitDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalOverload {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ThermalOverload", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalOverloadDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ThermalOverloadDescription", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalShutdown {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ThermalShutdown", resourceCulture);
            }
        }
        
        public static string Configuration_BrokenDeviceReportingNestedInConfiguration_ThermalShutdownDescription {
            get {
                return ResourceManager.GetString("Configuration.BrokenDeviceReportingNestedInConfiguration.ThermalShutdownDescription", resourceCulture);
            }
        }
        
        public static string ControllerSync {
            get {
                return ResourceManager.GetString("ControllerSync", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_CBusController {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.CBusController", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_ConnectedIpAddress {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.ConnectedIpAddress", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_Controller {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.Controller", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_DeviceTypeConflict {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.DeviceTypeConflict", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_NoteInfo {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.NoteInfo", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_NoteInfoPush {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.NoteInfoPush", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_ObjectProperty {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.ObjectProperty", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_Project {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.Project", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_ResolveConflicts {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.ResolveConflicts", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_ResolveConflictsDetails {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.ResolveConflictsDetails", resourceCulture);
            }
        }
        
        public static string ControllerSyncConflictResolveWindow_ResolveConflictsDetailsRetrieve {
            get {
                return ResourceManager.GetString("ControllerSyncConflictResolveWindow.ResolveConflictsDetailsRetrieve", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_CancelControllerSync {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.CancelControllerSync", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_CancelControllerSyncMsg {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.CancelControllerSyncMsg", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_DuplicateItems {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.DuplicateItems", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_DuplicateItemsDetails {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.DuplicateItemsDetails", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Header {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Header", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_NetworkAddressMismatch {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.NetworkAddressMismatch", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_NetworkAddressMismatchMessage {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.NetworkAddressMismatchMessage", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_RetrieveExceptionMessage {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.RetrieveExceptionMessage", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_CheckingController {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.CheckingController", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_ComparingData {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.ComparingData", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_CreatingNewContent {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.CreatingNewContent", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_CreatingNewContentComplete {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.CreatingNewContentComplete", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_CreatingNewObjects {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.CreatingNewObjects", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_CreatingObjectsComplete {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.CreatingObjectsComplete", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_DeletingObjectsComplete {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.DeletingObjectsComplete", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_DeletingObjectsContent {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.DeletingObjectsContent", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_RetrieveComplete {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.RetrieveComplete", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_RetrieveObjects {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.RetrieveObjects", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_RetrieveTagmap {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.RetrieveTagmap", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_TransferComplete {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.TransferComplete", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_TransferNetwork {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.TransferNetwork", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_TransferObjs {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.TransferObjs", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_TransferTagmap {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.TransferTagmap", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_UpdatingContent {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.UpdatingContent", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_UpdatingContentCompleted {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.UpdatingContentCompleted", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_UpdatingObjectsComplete {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.UpdatingObjectsComplete", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_UpdatingObjectsProperties {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.UpdatingObjectsProperties", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_UpdatingProject {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.UpdatingProject", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Status_UpdatingProjectDetails {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Status.UpdatingProjectDetails", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_Title {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.Title", resourceCulture);
            }
        }
        
        public static string ControllerSyncStatusUpdateWindow_TransferExceptionMessage {
            get {
                return ResourceManager.GetString("ControllerSyncStatusUpdateWindow.TransferExceptionMessage", resourceCulture);
            }
        }
        
        public static string ControlMapping_VirtualGroups_VirtualGroup {
            get {
                return ResourceManager.GetString("ControlMapping.VirtualGroups.VirtualGroup", resourceCulture);
            }
        }
        
        public static string ControlMapping_VirtualGroups_VirtualGroupDescription {
            get {
                return ResourceManager.GetString("ControlMapping.VirtualGroups.VirtualGroupDescription", resourceCulture);
            }
        }
        
        public static string ControlWidgetTimerExpiry {
            get {
                return ResourceManager.GetString("ControlWidgetTimerExpiry", resourceCulture);
            }
        }
        
        public static string ControlWidgetTurnsOff {
            get {
                return ResourceManager.GetString("ControlWidgetTurnsOff", resourceCulture);
            }
        }
        
        public static string ControlWidgetTurnsOn {
            get {
                return ResourceManager.GetString("ControlWidgetTurnsOn", resourceCulture);
            }
        }
        
        public static string CorridorLinking_Application {
            get {
                return ResourceManager.GetString("CorridorLinking.Application", resourceCulture);
            }
        }
        
        public static string CorridorLinking_CorridorGroup {
            get {
                return ResourceManager.GetString("CorridorLinking.CorridorGroup", resourceCulture);
            }
        }
        
        public static string CorridorLinking_CorridorGroupDesc {
            get {
                return ResourceManager.GetString("CorridorLinking.CorridorGroupDesc", resourceCulture);
            }
        }
        
        public static string CorridorLinking_CorridorTimer {
            get {
                return ResourceManager.GetString("CorridorLinking.CorridorTimer", resourceCulture);
            }
        }
        
        public static string CorridorLinking_LinkGroup {
            get {
                return ResourceManager.GetString("CorridorLinking.LinkGroup", resourceCulture);
            }
        }
        
        public static string CorridorLinking_LinkGroupDesc {
            get {
                return ResourceManager.GetString("CorridorLinking.LinkGroupDesc", resourceCulture);
            }
        }
        
        public static string CorridorLinking_OfficeGroup {
            get {
                return ResourceManager.GetString("CorridorLinking.OfficeGroup", resourceCulture);
            }
        }
        
        public static string CorridorLinking_OfficeGroupDesc {
            get {
                return ResourceManager.GetString("CorridorLinking.OfficeGroupDesc", resourceCulture);
            }
        }
        
        public static string CurveNotes {
            get {
                return ResourceManager.GetString("CurveNotes", resourceCulture);
            }
        }
        
        public static string CustomDimmingCurve {
            get {
                return ResourceManager.GetString("CustomDimmingCurve", resourceCulture);
            }
        }
        
        public static string CustomDimmingCurveReadFromFile {
            get {
                return ResourceManager.GetString("CustomDimmingCurveReadFromFile", resourceCulture);
            }
        }
        
        public static string CustomFunctionEvent_ShortPress {
            get {
                return ResourceManager.GetString("CustomFunctionEvent.ShortPress", resourceCulture);
            }
        }
        
        public static string CustomFunctionEvent_ShortRelease {
            get {
                return ResourceManager.GetString("CustomFunctionEvent.ShortRelease", resourceCulture);
            }
        }
        
        public static string CustomFunctionFileNotInProperFormat {
            get {
                return ResourceManager.GetString("CustomFunctionFileNotInProperFormat", resourceCulture);
            }
        }
        
        public static string CustomLoadProfile {
            get {
                return ResourceManager.GetString("CustomLoadProfile", resourceCulture);
            }
        }
        
        public static string CustomLoadProfileAndDimmingCurve {
            get {
                return ResourceManager.GetString("CustomLoadProfileAndDimmingCurve", resourceCulture);
            }
        }
        
        public static string CustomLoadProfileDescription {
            get {
                return ResourceManager.GetString("CustomLoadProfileDescription", resourceCulture);
            }
        }
        
        public static string CustomLoadProfileReadFromFile {
            get {
                return ResourceManager.GetString("CustomLoadProfileReadFromFile", resourceCulture);
            }
        }
        
        public static string CustomNotes {
            get {
                return ResourceManager.GetString("CustomNotes", resourceCulture);
            }
        }
        
        public static string CustomUserColorHueIncrement {
            get {
                return ResourceManager.GetString("CustomUserColorHueIncrement", resourceCulture);
            }
        }
        
        public static string CustomUserColorSaturationIncrement {
            get {
                return ResourceManager.GetString("CustomUserColorSaturationIncrement", resourceCulture);
            }
        }
        
        public static string Cyan {
            get {
                return ResourceManager.GetString("Cyan", resourceCulture);
            }
        }
        
        public static string Cycles {
            get {
                return ResourceManager.GetString("Cycles", resourceCulture);
            }
        }
        
        public static string Dali_AdjustableEmergencyLevel {
            get {
                return ResourceManager.GetString("Dali.AdjustableEmergencyLevel", resourceCulture);
            }
        }
        
        public static string Dali_AdjustableEmergencyLevelDescription {
            get {
                return ResourceManager.GetString("Dali.AdjustableEmergencyLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_ApplicationIndex {
            get {
                return ResourceManager.GetString("Dali.ApplicationIndex", resourceCulture);
            }
        }
        
        public static string Dali_ApplicationIndexDescription {
            get {
                return ResourceManager.GetString("Dali.ApplicationIndexDescription", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application1 {
            get {
                return ResourceManager.GetString("Dali.Applications.Application1", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application1Description {
            get {
                return ResourceManager.GetString("Dali.Applications.Application1Description", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application2 {
            get {
                return ResourceManager.GetString("Dali.Applications.Application2", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application2Description {
            get {
                return ResourceManager.GetString("Dali.Applications.Application2Description", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application3 {
            get {
                return ResourceManager.GetString("Dali.Applications.Application3", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application3Description {
            get {
                return ResourceManager.GetString("Dali.Applications.Application3Description", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application4 {
            get {
                return ResourceManager.GetString("Dali.Applications.Application4", resourceCulture);
            }
        }
        
        public static string Dali_Applications_Application4Description {
            get {
                return ResourceManager.GetString("Dali.Applications.Application4Description", resourceCulture);
            }
        }
        
        public static string Dali_AutoTestCapability {
            get {
                return ResourceManager.GetString("Dali.AutoTestCapability", resourceCulture);
            }
        }
        
        public static string Dali_AutoTestCapabilityDescription {
            get {
                return ResourceManager.GetString("Dali.AutoTestCapabilityDescription", resourceCulture);
            }
        }
        
        public static string Dali_BatteryChargePercent {
            get {
                return ResourceManager.GetString("Dali.BatteryChargePercent", resourceCulture);
            }
        }
        
        public static string Dali_BatteryChargePercentDescription {
            get {
                return ResourceManager.GetString("Dali.BatteryChargePercentDescription", resourceCulture);
            }
        }
        
        public static string Dali_BatteryDurationFailure {
            get {
                return ResourceManager.GetString("Dali.BatteryDurationFailure", resourceCulture);
            }
        }
        
        public static string Dali_BatteryDurationFailureDescription {
            get {
                return ResourceManager.GetString("Dali.BatteryDurationFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_BatteryFailure {
            get {
                return ResourceManager.GetString("Dali.BatteryFailure", resourceCulture);
            }
        }
        
        public static string Dali_BatteryFailureDescription {
            get {
                return ResourceManager.GetString("Dali.BatteryFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_BatteryFullyCharged {
            get {
                return ResourceManager.GetString("Dali.BatteryFullyCharged", resourceCulture);
            }
        }
        
        public static string Dali_BatteryFullyChargedDescription {
            get {
                return ResourceManager.GetString("Dali.BatteryFullyChargedDescription", resourceCulture);
            }
        }
        
        public static string Dali_ChannelAddressMapping {
            get {
                return ResourceManager.GetString("Dali.ChannelAddressMapping", resourceCulture);
            }
        }
        
        public static string Dali_ChannelAddressMappingDescription {
            get {
                return ResourceManager.GetString("Dali.ChannelAddressMappingDescription", resourceCulture);
            }
        }
        
        public static string Dali_CircuitFailure {
            get {
                return ResourceManager.GetString("Dali.CircuitFailure", resourceCulture);
            }
        }
        
        public static string Dali_CircuitFailureDescription {
            get {
                return ResourceManager.GetString("Dali.CircuitFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_ControlGearFailure {
            get {
                return ResourceManager.GetString("Dali.ControlGearFailure", resourceCulture);
            }
        }
        
        public static string Dali_ControlGearFailureDescription {
            get {
                return ResourceManager.GetString("Dali.ControlGearFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_CurrentProtectorActive {
            get {
                return ResourceManager.GetString("Dali.CurrentProtectorActive", resourceCulture);
            }
        }
        
        public static string Dali_CurrentProtectorActiveDescription {
            get {
                return ResourceManager.GetString("Dali.CurrentProtectorActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_DaliGroup_Membership {
            get {
                return ResourceManager.GetString("Dali.DaliGroup.Membership", resourceCulture);
            }
        }
        
        public static string Dali_DaliGroup_NamedMembership {
            get {
                return ResourceManager.GetString("Dali.DaliGroup.NamedMembership", resourceCulture);
            }
        }
        
        public static string Dali_DaliVersion {
            get {
                return ResourceManager.GetString("Dali.DaliVersion", resourceCulture);
            }
        }
        
        public static string Dali_DaliVersionDescription {
            get {
                return ResourceManager.GetString("Dali.DaliVersionDescription", resourceCulture);
            }
        }
        
        public static string Dali_DeviceId {
            get {
                return ResourceManager.GetString("Dali.DeviceId", resourceCulture);
            }
        }
        
        public static string Dali_DeviceIdDescription {
            get {
                return ResourceManager.GetString("Dali.DeviceIdDescription", resourceCulture);
            }
        }
        
        public static string Dali_DeviceIdentification_DaliVersionSupported {
            get {
                return ResourceManager.GetString("Dali.DeviceIdentification.DaliVersionSupported", resourceCulture);
            }
        }
        
        public static string Dali_DeviceIdentification_DaliVersionSupportedDescription {
            get {
                return ResourceManager.GetString("Dali.DeviceIdentification.DaliVersionSupportedDescription", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType {
            get {
                return ResourceManager.GetString("Dali.DeviceType", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType0 {
            get {
                return ResourceManager.GetString("Dali.DeviceType0", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType0Description {
            get {
                return ResourceManager.GetString("Dali.DeviceType0Description", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType1 {
            get {
                return ResourceManager.GetString("Dali.DeviceType1", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType1Description {
            get {
                return ResourceManager.GetString("Dali.DeviceType1Description", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType6 {
            get {
                return ResourceManager.GetString("Dali.DeviceType6", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType6Description {
            get {
                return ResourceManager.GetString("Dali.DeviceType6Description", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType8 {
            get {
                return ResourceManager.GetString("Dali.DeviceType8", resourceCulture);
            }
        }
        
        public static string Dali_DeviceType8Description {
            get {
                return ResourceManager.GetString("Dali.DeviceType8Description", resourceCulture);
            }
        }
        
        public static string Dali_DeviceTypeDescription {
            get {
                return ResourceManager.GetString("Dali.DeviceTypeDescription", resourceCulture);
            }
        }
        
        public static string Dali_DeviceUsed {
            get {
                return ResourceManager.GetString("Dali.DeviceUsed", resourceCulture);
            }
        }
        
        public static string Dali_DeviceUsedDescription {
            get {
                return ResourceManager.GetString("Dali.DeviceUsedDescription", resourceCulture);
            }
        }
        
        public static string Dali_DimmingCurveType {
            get {
                return ResourceManager.GetString("Dali.DimmingCurveType", resourceCulture);
            }
        }
        
        public static string Dali_DimmingCurveTypeDescription {
            get {
                return ResourceManager.GetString("Dali.DimmingCurveTypeDescription", resourceCulture);
            }
        }
        
        public static string Dali_DisableDaliToCbusMapping {
            get {
                return ResourceManager.GetString("Dali.DisableDaliToCbusMapping", resourceCulture);
            }
        }
        
        public static string Dali_DisableDaliToCbusMapping_Disabled {
            get {
                return ResourceManager.GetString("Dali.DisableDaliToCbusMapping.Disabled", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestDoneAndResultValid {
            get {
                return ResourceManager.GetString("Dali.DurationTestDoneAndResultValid", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestDoneAndResultValidDescription {
            get {
                return ResourceManager.GetString("Dali.DurationTestDoneAndResultValidDescription", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestFailed {
            get {
                return ResourceManager.GetString("Dali.DurationTestFailed", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestFailedDescription {
            get {
                return ResourceManager.GetString("Dali.DurationTestFailedDescription", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestInProgress {
            get {
                return ResourceManager.GetString("Dali.DurationTestInProgress", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestInProgressDescription {
            get {
                return ResourceManager.GetString("Dali.DurationTestInProgressDescription", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestMaxDelayExceeded {
            get {
                return ResourceManager.GetString("Dali.DurationTestMaxDelayExceeded", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestMaxDelayExceededDescription {
            get {
                return ResourceManager.GetString("Dali.DurationTestMaxDelayExceededDescription", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestRequestPending {
            get {
                return ResourceManager.GetString("Dali.DurationTestRequestPending", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestRequestPendingDescription {
            get {
                return ResourceManager.GetString("Dali.DurationTestRequestPendingDescription", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestResultMinutes {
            get {
                return ResourceManager.GetString("Dali.DurationTestResultMinutes", resourceCulture);
            }
        }
        
        public static string Dali_DurationTestResultMinutesDescription {
            get {
                return ResourceManager.GetString("Dali.DurationTestResultMinutesDescription", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyControlGearFailure {
            get {
                return ResourceManager.GetString("Dali.EmergencyControlGearFailure", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyControlGearFailureDescription {
            get {
                return ResourceManager.GetString("Dali.EmergencyControlGearFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyLampFailure {
            get {
                return ResourceManager.GetString("Dali.EmergencyLampFailure", resourceCulture);
            }
        }
    }
}
