/*
 * Outcome of a firmware upgrade. None is 0, so it is the default value. Successful,
 * SuccessfulManualRebootRequired and SuccessfulConfigUpdateRequired are the three members that
 * begin with Successful.
 */
namespace IxneNor.CBus.Models
{
    public enum UpgradeResult
    {
        None,
        Successful,
        SuccessfulManualRebootRequired,
        SuccessfulConfigUpdateRequired,
        Failed,
        DeviceConnection,
        FileNotFound,
        FileZeroBytes,
        IncompatibleFirmwarePackage,
        CorruptFirmwarePackage,
        SwitchModeFailed,
        ExternalProcessFailed,
        MemoryEraseFailed,
        WriteFileFailed,
        IdentifyDeviceFailed,
        IdentifyNccFailed,
        NccUpdateFailed,
        RestartFailed,
        ExpectedVersionMismatch,
        ExternalProcessSecurityFailure,
        SignatureVerificationFailed,
        IncompatibleDevice,
    }
}
