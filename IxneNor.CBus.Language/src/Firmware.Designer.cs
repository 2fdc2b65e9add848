namespace IxneNor.CBus.Language {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Firmware {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Firmware() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxneNor.CBus.Language.Firmware", typeof(Firmware).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Caption_ConnectedDevice_CurrentFirmwareVersion {
            get {
                return ResourceManager.GetString("Caption.ConnectedDevice.CurrentFirmwareVersion", resourceCulture);
            }
        }
        
        public static string Caption_ConnectedDevice_CurrentNccVersion {
            get {
                return ResourceManager.GetString("Caption.ConnectedDevice.CurrentNccVersion", resourceCulture);
            }
        }
        
        public static string Caption_ConnectedDevice_FirmwareToUpload {
            get {
                return ResourceManager.GetString("Caption.ConnectedDevice.FirmwareToUpload", resourceCulture);
            }
        }
        
        public static string Caption_ConnectedDevice_Title {
            get {
                return ResourceManager.GetString("Caption.ConnectedDevice.Title", resourceCulture);
            }
        }
        
        public static string Caption_ConnectedDevice_Unknown {
            get {
                return ResourceManager.GetString("Caption.ConnectedDevice.Unknown", resourceCulture);
            }
        }
        
        public static string Caption_DeviceCount_Multiple {
            get {
                return ResourceManager.GetString("Caption.DeviceCount.Multiple", resourceCulture);
            }
        }
        
        public static string Caption_DeviceCount_Single {
            get {
                return ResourceManager.GetString("Caption.DeviceCount.Single", resourceCulture);
            }
        }
        
        public static string Caption_FirmwarePackage_Select {
            get {
                return ResourceManager.GetString("Caption.FirmwarePackage.Select", resourceCulture);
            }
        }
        
        public static string Caption_FirmwarePackage_SelectWithDevice {
            get {
                return ResourceManager.GetString("Caption.FirmwarePackage.SelectWithDevice", resourceCulture);
            }
        }
        
        public static string Caption_ForceOption_Edlt {
            get {
                return ResourceManager.GetString("Caption.ForceOption.Edlt", resourceCulture);
            }
        }
        
        public static string Caption_ForceOption_Generic {
            get {
                return ResourceManager.GetString("Caption.ForceOption.Generic", resourceCulture);
            }
        }
        
        public static string Caption_ResetManually {
            get {
                return ResourceManager.GetString("Caption.ResetManually", resourceCulture);
            }
        }
        
        public static string Error_Common_CorruptPackage {
            get {
                return ResourceManager.GetString("Error.Common.CorruptPackage", resourceCulture);
            }
        }
        
        public static string Error_Common_DetermineSerialPort {
            get {
                return ResourceManager.GetString("Error.Common.DetermineSerialPort", resourceCulture);
            }
        }
        
        public static string Error_Common_DeviceConnection {
            get {
                return ResourceManager.GetString("Error.Common.DeviceConnection", resourceCulture);
            }
        }
        
        public static string Error_Common_EnterBootloaderMode {
            get {
                return ResourceManager.GetString("Error.Common.EnterBootloaderMode", resourceCulture);
            }
        }
        
        public static string Error_Common_EnterNormalMode {
            get {
                return ResourceManager.GetString("Error.Common.EnterNormalMode", resourceCulture);
            }
        }
        
        public static string Error_Common_ExternalProcess {
            get {
                return ResourceManager.GetString("Error.Common.ExternalProcess", resourceCulture);
            }
        }
        
        public static string Error_Common_IdentifyDevice {
            get {
                return ResourceManager.GetString("Error.Common.IdentifyDevice", resourceCulture);
            }
        }
        
        public static string Error_Common_IdentifyNccDevice {
            get {
                return ResourceManager.GetString("Error.Common.IdentifyNccDevice", resourceCulture);
            }
        }
        
        public static string Error_Common_IncompatibleDevice {
            get {
                return ResourceManager.GetString("Error.Common.IncompatibleDevice", resourceCulture);
            }
        }
        
        public static string Error_Common_IncompatiblePackage {
            get {
                return ResourceManager.GetString("Error.Common.IncompatiblePackage", resourceCulture);
            }
        }
        
        public static string Error_Common_MemoryErase {
            get {
                return ResourceManager.GetString("Error.Common.MemoryErase", resourceCulture);
            }
        }
        
        public static string Error_Common_RestartDevice {
            get {
                return ResourceManager.GetString("Error.Common.RestartDevice", resourceCulture);
            }
        }
        
        public static string Error_Common_SecurityVerificationFailure {
            get {
                return ResourceManager.GetString("Error.Common.SecurityVerificationFailure", resourceCulture);
            }
        }
        
        public static string Error_Common_SignatureVerificationFailure {
            get {
                return ResourceManager.GetString("Error.Common.SignatureVerificationFailure", resourceCulture);
            }
        }
        
        public static string Error_Common_UpdateNccDevice {
            get {
                return ResourceManager.GetString("Error.Common.UpdateNccDevice", resourceCulture);
            }
        }
        
        public static string Error_Common_VerifyVersionMismatch {
            get {
                return ResourceManager.GetString("Error.Common.VerifyVersionMismatch", resourceCulture);
            }
        }
        
        public static string Error_Common_WriteFirmware {
            get {
                return ResourceManager.GetString("Error.Common.WriteFirmware", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_EnterFlashloaderMode {
            get {
                return ResourceManager.GetString("Error.DaliGateway.EnterFlashloaderMode", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_LoadFlashloader {
            get {
                return ResourceManager.GetString("Error.DaliGateway.LoadFlashloader", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_MemoryConfiguration {
            get {
                return ResourceManager.GetString("Error.DaliGateway.MemoryConfiguration", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_MemoryErase {
            get {
                return ResourceManager.GetString("Error.DaliGateway.MemoryErase", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_MemoryFill {
            get {
                return ResourceManager.GetString("Error.DaliGateway.MemoryFill", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_ReconfigureLookupTables {
            get {
                return ResourceManager.GetString("Error.DaliGateway.ReconfigureLookupTables", resourceCulture);
            }
        }
        
        public static string Error_DaliGateway_RunFlashloader {
            get {
                return ResourceManager.GetString("Error.DaliGateway.RunFlashloader", resourceCulture);
            }
        }
        
        public static string Error_Edlt_EnterDfuMode {
            get {
                return ResourceManager.GetString("Error.Edlt.EnterDfuMode", resourceCulture);
            }
        }
        
        public static string Error_Edlt_FontClearMemory {
            get {
                return ResourceManager.GetString("Error.Edlt.FontClearMemory", resourceCulture);
            }
        }
        
        public static string Error_Edlt_IncompatiblePackage {
            get {
                return ResourceManager.GetString("Error.Edlt.IncompatiblePackage", resourceCulture);
            }
        }
        
        public static string Error_Edlt_WriteFontData {
            get {
                return ResourceManager.GetString("Error.Edlt.WriteFontData", resourceCulture);
            }
        }
        
        public static string Error_FirmwarePackage_Select {
            get {
                return ResourceManager.GetString("Error.FirmwarePackage.Select", resourceCulture);
            }
        }
        
        public static string Info_BootLoader {
            get {
                return ResourceManager.GetString("Info.BootLoader", resourceCulture);
            }
        }
        
        public static string Info_Instructions {
            get {
                return ResourceManager.GetString("Info.Instructions", resourceCulture);
            }
        }
        
        public static string Info_Instructions_DoNotClose {
            get {
                return ResourceManager.GetString("Info.Instructions.DoNotClose", resourceCulture);
            }
        }
        
        public static string Info_Instructions_InfoChannelBank {
            get {
                return ResourceManager.GetString("Info.Instructions.InfoChannelBank", resourceCulture);
            }
        }
        
        public static string Info_Instructions_NonNormalMode {
            get {
                return ResourceManager.GetString("Info.Instructions.NonNormalMode", resourceCulture);
            }
        }
        
        public static string Info_Instructions_SelectDevice {
            get {
                return ResourceManager.GetString("Info.Instructions.SelectDevice", resourceCulture);
            }
        }
        
        public static string Progress_Common_CheckingDevice {
            get {
                return ResourceManager.GetString("Progress.Common.CheckingDevice", resourceCulture);
            }
        }
        
        public static string Progress_Common_ConfigUpdate {
            get {
                return ResourceManager.GetString("Progress.Common.ConfigUpdate", resourceCulture);
            }
        }
        
        public static string Progress_Common_GatheringInfo {
            get {
                return ResourceManager.GetString("Progress.Common.GatheringInfo", resourceCulture);
            }
        }
        
        public static string Progress_Common_PowerCycle {
            get {
                return ResourceManager.GetString("Progress.Common.PowerCycle", resourceCulture);
            }
        }
        
        public static string Progress_Common_PreparingDevice {
            get {
                return ResourceManager.GetString("Progress.Common.PreparingDevice", resourceCulture);
            }
        }
        
        public static string Progress_Common_PreparingUpdate {
            get {
                return ResourceManager.GetString("Progress.Common.PreparingUpdate", resourceCulture);
            }
        }
        
        public static string Progress_Common_RestartingDevice {
            get {
                return ResourceManager.GetString("Progress.Common.RestartingDevice", resourceCulture);
            }
        }
        
        public static string Progress_Common_SuccessfullyCompleted {
            get {
                return ResourceManager.GetString("Progress.Common.SuccessfullyCompleted", resourceCulture);
            }
        }
        
        public static string Progress_Common_TidyingUp {
            get {
                return ResourceManager.GetString("Progress.Common.TidyingUp", resourceCulture);
            }
        }
        
        public static string Progress_Common_UpdateFailed {
            get {
                return ResourceManager.GetString("Progress.Common.UpdateFailed", resourceCulture);
            }
        }
        
        public static string Progress_Common_VerifyingParameters {
            get {
                return ResourceManager.GetString("Progress.Common.VerifyingParameters", resourceCulture);
            }
        }
        
        public static string Progress_Common_VerifyingUpdate {
            get {
                return ResourceManager.GetString("Progress.Common.VerifyingUpdate", resourceCulture);
            }
        }
        
        public static string Progress_Common_WritingFirmware {
            get {
                return ResourceManager.GetString("Progress.Common.WritingFirmware", resourceCulture);
            }
        }
        
        public static string Progress_Common_WritingUpdater {
            get {
                return ResourceManager.GetString("Progress.Common.WritingUpdater", resourceCulture);
            }
        }
        
        public static string Progress_DaliGateway_ClearingMemory {
            get {
                return ResourceManager.GetString("Progress.DaliGateway.ClearingMemory", resourceCulture);
            }
        }
        
        public static string Progress_DaliGateway_ConfiguringDevice {
            get {
                return ResourceManager.GetString("Progress.DaliGateway.ConfiguringDevice", resourceCulture);
            }
        }
        
        public static string Progress_DaliGateway_ManualRestart {
            get {
                return ResourceManager.GetString("Progress.DaliGateway.ManualRestart", resourceCulture);
            }
        }
        
        public static string Progress_Dimmer_UpdateChannel {
            get {
                return ResourceManager.GetString("Progress.Dimmer.UpdateChannel", resourceCulture);
            }
        }
        
        public static string Progress_Dimmer_UpdateChannels {
            get {
                return ResourceManager.GetString("Progress.Dimmer.UpdateChannels", resourceCulture);
            }
        }
        
        public static string Progress_Edlt_FinalisingUpdate {
            get {
                return ResourceManager.GetString("Progress.Edlt.FinalisingUpdate", resourceCulture);
            }
        }
        
        public static string Progress_Edlt_UpdatingFontData {
            get {
                return ResourceManager.GetString("Progress.Edlt.UpdatingFontData", resourceCulture);
            }
        }
        
        public static string Progress_NCC_Check {
            get {
                return ResourceManager.GetString("Progress.NCC.Check", resourceCulture);
            }
        }
        
        public static string Progress_NCC_Update {
            get {
                return ResourceManager.GetString("Progress.NCC.Update", resourceCulture);
            }
        }
        
        public static string Result_Failed {
            get {
                return ResourceManager.GetString("Result.Failed", resourceCulture);
            }
        }
        
        public static string Result_Failed_DeviceConnection {
            get {
                return ResourceManager.GetString("Result.Failed.DeviceConnection", resourceCulture);
            }
        }
        
        public static string Result_Failed_ExternalProcess {
            get {
                return ResourceManager.GetString("Result.Failed.ExternalProcess", resourceCulture);
            }
        }
        
        public static string Result_Failed_FirmwarePackage {
            get {
                return ResourceManager.GetString("Result.Failed.FirmwarePackage", resourceCulture);
            }
        }
        
        public static string Result_Failed_FirmwareSignatureValidation {
            get {
                return ResourceManager.GetString("Result.Failed.FirmwareSignatureValidation", resourceCulture);
            }
        }
        
        public static string Result_Failed_IncompatibleDevice {
            get {
                return ResourceManager.GetString("Result.Failed.IncompatibleDevice", resourceCulture);
            }
        }
        
        public static string Result_Failed_MemoryErase {
            get {
                return ResourceManager.GetString("Result.Failed.MemoryErase", resourceCulture);
            }
        }
        
        public static string Result_Failed_NoCommandResponse {
            get {
                return ResourceManager.GetString("Result.Failed.NoCommandResponse", resourceCulture);
            }
        }
        
        public static string Result_Failed_ProcessSecurityValidation {
            get {
                return ResourceManager.GetString("Result.Failed.ProcessSecurityValidation", resourceCulture);
            }
        }
        
        public static string Result_Failed_SwitchMode {
            get {
                return ResourceManager.GetString("Result.Failed.SwitchMode", resourceCulture);
            }
        }
        
        public static string Result_Failed_Unexpected {
            get {
                return ResourceManager.GetString("Result.Failed.Unexpected", resourceCulture);
            }
        }
        
        public static string Result_Failed_VersionMismatch {
            get {
                return ResourceManager.GetString("Result.Failed.VersionMismatch", resourceCulture);
            }
        }
        
        public static string Result_Failed_WriteFileToDevice {
            get {
                return ResourceManager.GetString("Result.Failed.WriteFileToDevice", resourceCulture);
            }
        }
        
        public static string Result_Successful {
            get {
                return ResourceManager.GetString("Result.Successful", resourceCulture);
            }
        }
        
        public static string Result_Successful_ConfigUpdateRequired {
            get {
                return ResourceManager.GetString("Result.Successful.ConfigUpdateRequired", resourceCulture);
            }
        }
        
        public static string Result_Successful_PowerCycleRequired {
            get {
                return ResourceManager.GetString("Result.Successful.PowerCycleRequired", resourceCulture);
            }
        }
        
        public static string Title_BootLoader {
            get {
                return ResourceManager.GetString("Title.BootLoader", resourceCulture);
            }
        }
        
        public static string Title_Dali2Gateway_BootLoader {
            get {
                return ResourceManager.GetString("Title.Dali2Gateway.BootLoader", resourceCulture);
            }
        }
        
        public static string Title_Dali2Gateway_FlashLoader {
            get {
                return ResourceManager.GetString("Title.Dali2Gateway.FlashLoader", resourceCulture);
            }
        }
        
        public static string Title_Dali2Gateway_Normal {
            get {
                return ResourceManager.GetString("Title.Dali2Gateway.Normal", resourceCulture);
            }
        }
        
        public static string Title_Dali2Gateway_Unknown {
            get {
                return ResourceManager.GetString("Title.Dali2Gateway.Unknown", resourceCulture);
            }
        }
        
        public static string Title_DigitalDimmer_BootLoader {
            get {
                return ResourceManager.GetString("Title.DigitalDimmer.BootLoader", resourceCulture);
            }
        }
        
        public static string Title_DigitalDimmer_Normal {
            get {
                return ResourceManager.GetString("Title.DigitalDimmer.Normal", resourceCulture);
            }
        }
        
        public static string Title_DigitalDimmer_Unknown {
            get {
                return ResourceManager.GetString("Title.DigitalDimmer.Unknown", resourceCulture);
            }
        }
        
        public static string Title_DigitalDimmer_Updater {
            get {
                return ResourceManager.GetString("Title.DigitalDimmer.Updater", resourceCulture);
            }
        }
        
        public static string Title_Edlt_Normal {
            get {
                return ResourceManager.GetString("Title.Edlt.Normal", resourceCulture);
            }
        }
        
        public static string Title_KeyInput_BootLoader {
            get {
                return ResourceManager.GetString("Title.KeyInput.BootLoader", resourceCulture);
            }
        }
        
        public static string Title_KeyInput_Normal {
            get {
                return ResourceManager.GetString("Title.KeyInput.Normal", resourceCulture);
            }
        }
        
        public static string Title_KeyInput_Unknown {
            get {
                return ResourceManager.GetString("Title.KeyInput.Unknown", resourceCulture);
            }
        }
        
        public static string Title_Relay_BootLoader {
            get {
                return ResourceManager.GetString("Title.Relay.BootLoader", resourceCulture);
            }
        }
        
        public static string Title_Relay_Normal {
            get {
                return ResourceManager.GetString("Title.Relay.Normal", resourceCulture);
            }
        }
        
        public static string Title_Relay_Unknown {
            get {
                return ResourceManager.GetString("Title.Relay.Unknown", resourceCulture);
            }
        }
        
        public static string Title_Relay_Updater {
            get {
                return ResourceManager.GetString("Title.Relay.Updater", resourceCulture);
            }
        }
    }
}
