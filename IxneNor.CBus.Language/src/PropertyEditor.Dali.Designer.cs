namespace IxneNor.CBus.Language {
    public partial class PropertyEditor {
        
        public static string Dali_EmergencyLampFailureDescription {
            get {
                return ResourceManager.GetString("Dali.EmergencyLampFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyLevel {
            get {
                return ResourceManager.GetString("Dali.EmergencyLevel", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyLevelDescription {
            get {
                return ResourceManager.GetString("Dali.EmergencyLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyMaximumLevel {
            get {
                return ResourceManager.GetString("Dali.EmergencyMaximumLevel", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyMaximumLevelDescription {
            get {
                return ResourceManager.GetString("Dali.EmergencyMaximumLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyMinimumLevel {
            get {
                return ResourceManager.GetString("Dali.EmergencyMinimumLevel", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyMinimumLevelDescription {
            get {
                return ResourceManager.GetString("Dali.EmergencyMinimumLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyModeActive {
            get {
                return ResourceManager.GetString("Dali.EmergencyModeActive", resourceCulture);
            }
        }
        
        public static string Dali_EmergencyModeActiveDescription {
            get {
                return ResourceManager.GetString("Dali.EmergencyModeActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_ExtendedEmergencyModeActive {
            get {
                return ResourceManager.GetString("Dali.ExtendedEmergencyModeActive", resourceCulture);
            }
        }
        
        public static string Dali_ExtendedEmergencyModeActiveDescription {
            get {
                return ResourceManager.GetString("Dali.ExtendedEmergencyModeActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_FadeRunning {
            get {
                return ResourceManager.GetString("Dali.FadeRunning", resourceCulture);
            }
        }
        
        public static string Dali_FadeRunningDescription {
            get {
                return ResourceManager.GetString("Dali.FadeRunningDescription", resourceCulture);
            }
        }
        
        public static string Dali_FailureLevel {
            get {
                return ResourceManager.GetString("Dali.FailureLevel", resourceCulture);
            }
        }
        
        public static string Dali_FailureLevelDescription {
            get {
                return ResourceManager.GetString("Dali.FailureLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestDoneAndResultValid {
            get {
                return ResourceManager.GetString("Dali.FunctionTestDoneAndResultValid", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestDoneAndResultValidDescription {
            get {
                return ResourceManager.GetString("Dali.FunctionTestDoneAndResultValidDescription", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestFailed {
            get {
                return ResourceManager.GetString("Dali.FunctionTestFailed", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestFailedDescription {
            get {
                return ResourceManager.GetString("Dali.FunctionTestFailedDescription", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestInProgress {
            get {
                return ResourceManager.GetString("Dali.FunctionTestInProgress", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestInProgressDescription {
            get {
                return ResourceManager.GetString("Dali.FunctionTestInProgressDescription", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestMaxDelayExceeded {
            get {
                return ResourceManager.GetString("Dali.FunctionTestMaxDelayExceeded", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestMaxDelayExceededDescription {
            get {
                return ResourceManager.GetString("Dali.FunctionTestMaxDelayExceededDescription", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestRequestPending {
            get {
                return ResourceManager.GetString("Dali.FunctionTestRequestPending", resourceCulture);
            }
        }
        
        public static string Dali_FunctionTestRequestPendingDescription {
            get {
                return ResourceManager.GetString("Dali.FunctionTestRequestPendingDescription", resourceCulture);
            }
        }
        
        public static string Dali_GroupAddress {
            get {
                return ResourceManager.GetString("Dali.GroupAddress", resourceCulture);
            }
        }
        
        public static string Dali_GroupAddressDescription {
            get {
                return ResourceManager.GetString("Dali.GroupAddressDescription", resourceCulture);
            }
        }
        
        public static string Dali_GroupMapping {
            get {
                return ResourceManager.GetString("Dali.GroupMapping", resourceCulture);
            }
        }
        
        public static string Dali_GroupMappingDescription {
            get {
                return ResourceManager.GetString("Dali.GroupMappingDescription", resourceCulture);
            }
        }
        
        public static string Dali_GTIN {
            get {
                return ResourceManager.GetString("Dali.GTIN", resourceCulture);
            }
        }
        
        public static string Dali_GTINDescription {
            get {
                return ResourceManager.GetString("Dali.GTINDescription", resourceCulture);
            }
        }
        
        public static string Dali_HardwiredInhibitIsActive {
            get {
                return ResourceManager.GetString("Dali.HardwiredInhibitIsActive", resourceCulture);
            }
        }
        
        public static string Dali_HardwiredInhibitIsActiveDescription {
            get {
                return ResourceManager.GetString("Dali.HardwiredInhibitIsActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_HardwiredInhibitSupported {
            get {
                return ResourceManager.GetString("Dali.HardwiredInhibitSupported", resourceCulture);
            }
        }
        
        public static string Dali_HardwiredInhibitSupportedDescription {
            get {
                return ResourceManager.GetString("Dali.HardwiredInhibitSupportedDescription", resourceCulture);
            }
        }
        
        public static string Dali_HardwiredSwitchIsOn {
            get {
                return ResourceManager.GetString("Dali.HardwiredSwitchIsOn", resourceCulture);
            }
        }
        
        public static string Dali_HardwiredSwitchIsOnDescription {
            get {
                return ResourceManager.GetString("Dali.HardwiredSwitchIsOnDescription", resourceCulture);
            }
        }
        
        public static string Dali_IdentificationActive {
            get {
                return ResourceManager.GetString("Dali.IdentificationActive", resourceCulture);
            }
        }
        
        public static string Dali_IdentificationActiveDescription {
            get {
                return ResourceManager.GetString("Dali.IdentificationActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_IgnoreFailure {
            get {
                return ResourceManager.GetString("Dali.IgnoreFailure", resourceCulture);
            }
        }
        
        public static string Dali_InhibitMode {
            get {
                return ResourceManager.GetString("Dali.InhibitMode", resourceCulture);
            }
        }
        
        public static string Dali_InhibitModeDescription {
            get {
                return ResourceManager.GetString("Dali.InhibitModeDescription", resourceCulture);
            }
        }
        
        public static string Dali_IntegralEmergencyControlGear {
            get {
                return ResourceManager.GetString("Dali.IntegralEmergencyControlGear", resourceCulture);
            }
        }
        
        public static string Dali_IntegralEmergencyControlGearDescription {
            get {
                return ResourceManager.GetString("Dali.IntegralEmergencyControlGearDescription", resourceCulture);
            }
        }
        
        public static string Dali_LampEmergencyTime {
            get {
                return ResourceManager.GetString("Dali.LampEmergencyTime", resourceCulture);
            }
        }
        
        public static string Dali_LampEmergencyTimeDescription {
            get {
                return ResourceManager.GetString("Dali.LampEmergencyTimeDescription", resourceCulture);
            }
        }
        
        public static string Dali_LampFailure {
            get {
                return ResourceManager.GetString("Dali.LampFailure", resourceCulture);
            }
        }
        
        public static string Dali_LampFailureDescription {
            get {
                return ResourceManager.GetString("Dali.LampFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_LampOn {
            get {
                return ResourceManager.GetString("Dali.LampOn", resourceCulture);
            }
        }
        
        public static string Dali_LampOnDescription {
            get {
                return ResourceManager.GetString("Dali.LampOnDescription", resourceCulture);
            }
        }
        
        public static string Dali_LampTime {
            get {
                return ResourceManager.GetString("Dali.LampTime", resourceCulture);
            }
        }
        
        public static string Dali_LampTimeDescription {
            get {
                return ResourceManager.GetString("Dali.LampTimeDescription", resourceCulture);
            }
        }
        
        public static string Dali_LampTotalTime {
            get {
                return ResourceManager.GetString("Dali.LampTotalTime", resourceCulture);
            }
        }
        
        public static string Dali_LampTotalTimeDescription {
            get {
                return ResourceManager.GetString("Dali.LampTotalTimeDescription", resourceCulture);
            }
        }
        
        public static string Dali_LightSourceLife {
            get {
                return ResourceManager.GetString("Dali.LightSourceLife", resourceCulture);
            }
        }
        
        public static string Dali_LightSourceLifeDescription {
            get {
                return ResourceManager.GetString("Dali.LightSourceLifeDescription", resourceCulture);
            }
        }
        
        public static string Dali_LimitError {
            get {
                return ResourceManager.GetString("Dali.LimitError", resourceCulture);
            }
        }
        
        public static string Dali_LimitErrorDescription {
            get {
                return ResourceManager.GetString("Dali.LimitErrorDescription", resourceCulture);
            }
        }
        
        public static string Dali_LineNameA {
            get {
                return ResourceManager.GetString("Dali.LineNameA", resourceCulture);
            }
        }
        
        public static string Dali_LineNameB {
            get {
                return ResourceManager.GetString("Dali.LineNameB", resourceCulture);
            }
        }
        
        public static string Dali_LineNameDescription {
            get {
                return ResourceManager.GetString("Dali.LineNameDescription", resourceCulture);
            }
        }
        
        public static string Dali_LoadDecreasedDetected {
            get {
                return ResourceManager.GetString("Dali.LoadDecreasedDetected", resourceCulture);
            }
        }
        
        public static string Dali_LoadDecreasedDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.LoadDecreasedDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_LoadDecreaseDetected {
            get {
                return ResourceManager.GetString("Dali.LoadDecreaseDetected", resourceCulture);
            }
        }
        
        public static string Dali_LoadDecreaseDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.LoadDecreaseDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_LoadIncreasedDetected {
            get {
                return ResourceManager.GetString("Dali.LoadIncreasedDetected", resourceCulture);
            }
        }
        
        public static string Dali_LoadIncreasedDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.LoadIncreasedDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_LoadIncreaseDetected {
            get {
                return ResourceManager.GetString("Dali.LoadIncreaseDetected", resourceCulture);
            }
        }
        
        public static string Dali_LoadIncreaseDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.LoadIncreaseDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_LogicGroup_Assignment1 {
            get {
                return ResourceManager.GetString("Dali.LogicGroup.Assignment1", resourceCulture);
            }
        }
        
        public static string Dali_LogicGroup_Assignment2 {
            get {
                return ResourceManager.GetString("Dali.LogicGroup.Assignment2", resourceCulture);
            }
        }
        
        public static string Dali_MaintainedControlGear {
            get {
                return ResourceManager.GetString("Dali.MaintainedControlGear", resourceCulture);
            }
        }
        
        public static string Dali_MaintainedControlGearDescription {
            get {
                return ResourceManager.GetString("Dali.MaintainedControlGearDescription", resourceCulture);
            }
        }
        
        public static string Dali_MaximumLevel {
            get {
                return ResourceManager.GetString("Dali.MaximumLevel", resourceCulture);
            }
        }
        
        public static string Dali_MaximumLevelDescription {
            get {
                return ResourceManager.GetString("Dali.MaximumLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_MinimumLevel {
            get {
                return ResourceManager.GetString("Dali.MinimumLevel", resourceCulture);
            }
        }
        
        public static string Dali_MinimumLevelDescription {
            get {
                return ResourceManager.GetString("Dali.MinimumLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_MinMaxLogic {
            get {
                return ResourceManager.GetString("Dali.MinMaxLogic", resourceCulture);
            }
        }
        
        public static string Dali_MinMaxLogicDescription {
            get {
                return ResourceManager.GetString("Dali.MinMaxLogicDescription", resourceCulture);
            }
        }
        
        public static string Dali_MissingDeviceThreshold {
            get {
                return ResourceManager.GetString("Dali.MissingDeviceThreshold", resourceCulture);
            }
        }
        
        public static string Dali_MissingDeviceThresholdDescriptionA {
            get {
                return ResourceManager.GetString("Dali.MissingDeviceThresholdDescriptionA", resourceCulture);
            }
        }
        
        public static string Dali_MissingDeviceThresholdDescriptionB {
            get {
                return ResourceManager.GetString("Dali.MissingDeviceThresholdDescriptionB", resourceCulture);
            }
        }
        
        public static string Dali_NormalModeActive {
            get {
                return ResourceManager.GetString("Dali.NormalModeActive", resourceCulture);
            }
        }
        
        public static string Dali_NormalModeActiveDescription {
            get {
                return ResourceManager.GetString("Dali.NormalModeActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_ObjectID {
            get {
                return ResourceManager.GetString("Dali.ObjectID", resourceCulture);
            }
        }
        
        public static string Dali_ObjectIDDescription {
            get {
                return ResourceManager.GetString("Dali.ObjectIDDescription", resourceCulture);
            }
        }
        
        public static string Dali_Off {
            get {
                return ResourceManager.GetString("Dali.Off", resourceCulture);
            }
        }
        
        public static string Dali_OpenCircuitDetected {
            get {
                return ResourceManager.GetString("Dali.OpenCircuitDetected", resourceCulture);
            }
        }
        
        public static string Dali_OpenCircuitDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.OpenCircuitDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_PhysicallySelected {
            get {
                return ResourceManager.GetString("Dali.PhysicallySelected", resourceCulture);
            }
        }
        
        public static string Dali_PhysicallySelectedDescription {
            get {
                return ResourceManager.GetString("Dali.PhysicallySelectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_PhysicalMinimumLevel {
            get {
                return ResourceManager.GetString("Dali.PhysicalMinimumLevel", resourceCulture);
            }
        }
        
        public static string Dali_PhysicalMinimumLevelDescription {
            get {
                return ResourceManager.GetString("Dali.PhysicalMinimumLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_PhysicalSelectionSupported {
            get {
                return ResourceManager.GetString("Dali.PhysicalSelectionSupported", resourceCulture);
            }
        }
        
        public static string Dali_PhysicalSelectionSupportedDescription {
            get {
                return ResourceManager.GetString("Dali.PhysicalSelectionSupportedDescription", resourceCulture);
            }
        }
        
        public static string Dali_PowerCycleSeen {
            get {
                return ResourceManager.GetString("Dali.PowerCycleSeen", resourceCulture);
            }
        }
        
        public static string Dali_PowerCycleSeenDescription {
            get {
                return ResourceManager.GetString("Dali.PowerCycleSeenDescription", resourceCulture);
            }
        }
        
        public static string Dali_PrimaryControlFunction {
            get {
                return ResourceManager.GetString("Dali.PrimaryControlFunction", resourceCulture);
            }
        }
        
        public static string Dali_PrimaryControlFunction_Info {
            get {
                return ResourceManager.GetString("Dali.PrimaryControlFunction.Info", resourceCulture);
            }
        }
        
        public static string Dali_PrimaryControlFunction_SoftEndRamp {
            get {
                return ResourceManager.GetString("Dali.PrimaryControlFunction.SoftEndRamp", resourceCulture);
            }
        }
        
        public static string Dali_PrimaryControlFunction_SoftTurnOff {
            get {
                return ResourceManager.GetString("Dali.PrimaryControlFunction.SoftTurnOff", resourceCulture);
            }
        }
        
        public static string Dali_PrimaryControlFunction_SoftTurnOn {
            get {
                return ResourceManager.GetString("Dali.PrimaryControlFunction.SoftTurnOn", resourceCulture);
            }
        }
        
        public static string Dali_ProlongTime {
            get {
                return ResourceManager.GetString("Dali.ProlongTime", resourceCulture);
            }
        }
        
        public static string Dali_ProlongTimeDescription {
            get {
                return ResourceManager.GetString("Dali.ProlongTimeDescription", resourceCulture);
            }
        }
        
        public static string Dali_RatedDuration {
            get {
                return ResourceManager.GetString("Dali.RatedDuration", resourceCulture);
            }
        }
        
        public static string Dali_RatedDurationDescription {
            get {
                return ResourceManager.GetString("Dali.RatedDurationDescription", resourceCulture);
            }
        }
        
        public static string Dali_Reconciled {
            get {
                return ResourceManager.GetString("Dali.Reconciled", resourceCulture);
            }
        }
        
        public static string Dali_ReconciledDescription {
            get {
                return ResourceManager.GetString("Dali.ReconciledDescription", resourceCulture);
            }
        }
        
        public static string Dali_RecoveryLevel {
            get {
                return ResourceManager.GetString("Dali.RecoveryLevel", resourceCulture);
            }
        }
        
        public static string Dali_RecoveryLevelDescription {
            get {
                return ResourceManager.GetString("Dali.RecoveryLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_ReferenceMeasurementFailed {
            get {
                return ResourceManager.GetString("Dali.ReferenceMeasurementFailed", resourceCulture);
            }
        }
        
        public static string Dali_ReferenceMeasurementFailedDescription {
            get {
                return ResourceManager.GetString("Dali.ReferenceMeasurementFailedDescription", resourceCulture);
            }
        }
        
        public static string Dali_RelightInRestModeSupported {
            get {
                return ResourceManager.GetString("Dali.RelightInRestModeSupported", resourceCulture);
            }
        }
        
        public static string Dali_RelightInRestModeSupportedDescription {
            get {
                return ResourceManager.GetString("Dali.RelightInRestModeSupportedDescription", resourceCulture);
            }
        }
        
        public static string Dali_RemoteOff {
            get {
                return ResourceManager.GetString("Dali.RemoteOff", resourceCulture);
            }
        }
        
        public static string Dali_RemoteOffDescription {
            get {
                return ResourceManager.GetString("Dali.RemoteOffDescription", resourceCulture);
            }
        }
        
        public static string Dali_RemoteOn {
            get {
                return ResourceManager.GetString("Dali.RemoteOn", resourceCulture);
            }
        }
        
        public static string Dali_RemoteOnDescription {
            get {
                return ResourceManager.GetString("Dali.RemoteOnDescription", resourceCulture);
            }
        }
        
        public static string Dali_ResetState {
            get {
                return ResourceManager.GetString("Dali.ResetState", resourceCulture);
            }
        }
        
        public static string Dali_ResetStateDescription {
            get {
                return ResourceManager.GetString("Dali.ResetStateDescription", resourceCulture);
            }
        }
        
        public static string Dali_RestModeActive {
            get {
                return ResourceManager.GetString("Dali.RestModeActive", resourceCulture);
            }
        }
        
        public static string Dali_RestModeActiveDescription {
            get {
                return ResourceManager.GetString("Dali.RestModeActiveDescription", resourceCulture);
            }
        }
        
        public static string Dali_RestoreToPrevious {
            get {
                return ResourceManager.GetString("Dali.RestoreToPrevious", resourceCulture);
            }
        }
        
        public static string Dali_Serial {
            get {
                return ResourceManager.GetString("Dali.Serial", resourceCulture);
            }
        }
        
        public static string Dali_SerialDescription {
            get {
                return ResourceManager.GetString("Dali.SerialDescription", resourceCulture);
            }
        }
        
        public static string Dali_ShortAddress {
            get {
                return ResourceManager.GetString("Dali.ShortAddress", resourceCulture);
            }
        }
        
        public static string Dali_ShortAddressDescription {
            get {
                return ResourceManager.GetString("Dali.ShortAddressDescription", resourceCulture);
            }
        }
        
        public static string Dali_ShortAddressMissing {
            get {
                return ResourceManager.GetString("Dali.ShortAddressMissing", resourceCulture);
            }
        }
        
        public static string Dali_ShortAddressMissingDescription {
            get {
                return ResourceManager.GetString("Dali.ShortAddressMissingDescription", resourceCulture);
            }
        }
        
        public static string Dali_ShortCircuitDetected {
            get {
                return ResourceManager.GetString("Dali.ShortCircuitDetected", resourceCulture);
            }
        }
        
        public static string Dali_ShortCircuitDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.ShortCircuitDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_ControlGearFailure {
            get {
                return ResourceManager.GetString("Dali.Status.ControlGearFailure", resourceCulture);
            }
        }
        
        public static string Dali_Status_ControlGearFailureDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ControlGearFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_FadeRunning {
            get {
                return ResourceManager.GetString("Dali.Status.FadeRunning", resourceCulture);
            }
        }
        
        public static string Dali_Status_FadeRunningDescription {
            get {
                return ResourceManager.GetString("Dali.Status.FadeRunningDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_LampFailure {
            get {
                return ResourceManager.GetString("Dali.Status.LampFailure", resourceCulture);
            }
        }
        
        public static string Dali_Status_LampFailureDescription {
            get {
                return ResourceManager.GetString("Dali.Status.LampFailureDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_LampOn {
            get {
                return ResourceManager.GetString("Dali.Status.LampOn", resourceCulture);
            }
        }
        
        public static string Dali_Status_LampOnDescription {
            get {
                return ResourceManager.GetString("Dali.Status.LampOnDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_LimitError {
            get {
                return ResourceManager.GetString("Dali.Status.LimitError", resourceCulture);
            }
        }
        
        public static string Dali_Status_LimitErrorDescription {
            get {
                return ResourceManager.GetString("Dali.Status.LimitErrorDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_LoadDecreaseDetected {
            get {
                return ResourceManager.GetString("Dali.Status.LoadDecreaseDetected", resourceCulture);
            }
        }
        
        public static string Dali_Status_LoadDecreaseDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.Status.LoadDecreaseDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_LoadIncreaseDetected {
            get {
                return ResourceManager.GetString("Dali.Status.LoadIncreaseDetected", resourceCulture);
            }
        }
        
        public static string Dali_Status_LoadIncreaseDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.Status.LoadIncreaseDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_PowerCycleSeen {
            get {
                return ResourceManager.GetString("Dali.Status.PowerCycleSeen", resourceCulture);
            }
        }
        
        public static string Dali_Status_PowerCycleSeenDescription {
            get {
                return ResourceManager.GetString("Dali.Status.PowerCycleSeenDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_Reconciled {
            get {
                return ResourceManager.GetString("Dali.Status.Reconciled", resourceCulture);
            }
        }
        
        public static string Dali_Status_ReconciledDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ReconciledDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_ReferenceMeasurementFailed {
            get {
                return ResourceManager.GetString("Dali.Status.ReferenceMeasurementFailed", resourceCulture);
            }
        }
        
        public static string Dali_Status_ReferenceMeasurementFailedDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ReferenceMeasurementFailedDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_ResetState {
            get {
                return ResourceManager.GetString("Dali.Status.ResetState", resourceCulture);
            }
        }
        
        public static string Dali_Status_ResetStateDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ResetStateDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_ShortAddressMissing {
            get {
                return ResourceManager.GetString("Dali.Status.ShortAddressMissing", resourceCulture);
            }
        }
        
        public static string Dali_Status_ShortAddressMissingDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ShortAddressMissingDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_ThermalOverloadDetected {
            get {
                return ResourceManager.GetString("Dali.Status.ThermalOverloadDetected", resourceCulture);
            }
        }
        
        public static string Dali_Status_ThermalOverloadDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ThermalOverloadDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_Status_ThermalShutdownDetected {
            get {
                return ResourceManager.GetString("Dali.Status.ThermalShutdownDetected", resourceCulture);
            }
        }
        
        public static string Dali_Status_ThermalShutdownDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.Status.ThermalShutdownDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_StatusUpdateInterval {
            get {
                return ResourceManager.GetString("Dali.StatusUpdateInterval", resourceCulture);
            }
        }
        
        public static string Dali_StatusUpdateIntervalDescriptionA {
            get {
                return ResourceManager.GetString("Dali.StatusUpdateIntervalDescriptionA", resourceCulture);
            }
        }
        
        public static string Dali_StatusUpdateIntervalDescriptionB {
            get {
                return ResourceManager.GetString("Dali.StatusUpdateIntervalDescriptionB", resourceCulture);
            }
        }
        
        public static string Dali_SwitchedMaintainedControlGear {
            get {
                return ResourceManager.GetString("Dali.SwitchedMaintainedControlGear", resourceCulture);
            }
        }
        
        public static string Dali_SwitchedMaintainedControlGearDescription {
            get {
                return ResourceManager.GetString("Dali.SwitchedMaintainedControlGearDescription", resourceCulture);
            }
        }
        
        public static string Dali_SystemFailureLevel {
            get {
                return ResourceManager.GetString("Dali.SystemFailureLevel", resourceCulture);
            }
        }
        
        public static string Dali_SystemFailureLevelDescription {
            get {
                return ResourceManager.GetString("Dali.SystemFailureLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_TestTimeout {
            get {
                return ResourceManager.GetString("Dali.TestTimeout", resourceCulture);
            }
        }
        
        public static string Dali_TestTimeoutDescription {
            get {
                return ResourceManager.GetString("Dali.TestTimeoutDescription", resourceCulture);
            }
        }
        
        public static string Dali_ThermalOverloadDetected {
            get {
                return ResourceManager.GetString("Dali.ThermalOverloadDetected", resourceCulture);
            }
        }
        
        public static string Dali_ThermalOverloadDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.ThermalOverloadDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_ThermalShutdownDetected {
            get {
                return ResourceManager.GetString("Dali.ThermalShutdownDetected", resourceCulture);
            }
        }
        
        public static string Dali_ThermalShutdownDetectedDescription {
            get {
                return ResourceManager.GetString("Dali.ThermalShutdownDetectedDescription", resourceCulture);
            }
        }
        
        public static string Dali_VirtualGroup_Membership {
            get {
                return ResourceManager.GetString("Dali.VirtualGroup.Membership", resourceCulture);
            }
        }
        
        public static string Dali_VirtualGroup_NamedMembership {
            get {
                return ResourceManager.GetString("Dali.VirtualGroup.NamedMembership", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroup {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroup", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroup_Restore {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroup.Restore", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroup_RestoreDescription {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroup.RestoreDescription", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroup_RestoreLevel {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroup.RestoreLevel", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroup_RestoreLevelDescription {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroup.RestoreLevelDescription", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroupDescriptionA {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroupDescriptionA", resourceCulture);
            }
        }
        
        public static string Dali_WboEnableGroupDescriptionB {
            get {
                return ResourceManager.GetString("Dali.WboEnableGroupDescriptionB", resourceCulture);
            }
        }
        
        public static string Dali_WboRecovery {
            get {
                return ResourceManager.GetString("Dali.WboRecovery", resourceCulture);
            }
        }
        
        public static string Dali_WboRecoveryDescriptionA {
            get {
                return ResourceManager.GetString("Dali.WboRecoveryDescriptionA", resourceCulture);
            }
        }
        
        public static string Dali_WboRecoveryDescriptionB {
            get {
                return ResourceManager.GetString("Dali.WboRecoveryDescriptionB", resourceCulture);
            }
        }
        
        public static string Dali_WboRecoveryLevel {
            get {
                return ResourceManager.GetString("Dali.WboRecoveryLevel", resourceCulture);
            }
        }
        
        public static string Dali_WboRecoveryLevelDescriptionA {
            get {
                return ResourceManager.GetString("Dali.WboRecoveryLevelDescriptionA", resourceCulture);
            }
        }
        
        public static string Dali_WboRecoveryLevelDescriptionB {
            get {
                return ResourceManager.GetString("Dali.WboRecoveryLevelDescriptionB", resourceCulture);
            }
        }

        public static string DaliCommon_Description {
            get {
                return ResourceManager.GetString("DaliCommon.Description", resourceCulture);
            }
        }

        public static string DaliCommon_DescriptionDescription {
            get {
                return ResourceManager.GetString("DaliCommon.DescriptionDescription", resourceCulture);
            }
        }

        public static string DaliCommon_Location {
            get {
                return ResourceManager.GetString("DaliCommon.Location", resourceCulture);
            }
        }

        public static string DaliCommon_LocationDescription {
            get {
                return ResourceManager.GetString("DaliCommon.LocationDescription", resourceCulture);
            }
        }

        public static string DaliCommon_Name {
            get {
                return ResourceManager.GetString("DaliCommon.Name", resourceCulture);
            }
        }
        
        public static string DaliCommon_NameDescription {
            get {
                return ResourceManager.GetString("DaliCommon.NameDescription", resourceCulture);
            }
        }
    }
}
