/*
 * Enumerations for paste node types, network creation types, dialog buttons, reasons and types,
 * and log extraction periods.
 */
namespace IxneNor.CBus.Services
{
    public enum CommissionPasteNodeType
    {
        UnSpecified,
        Project,
        Network,
        Application,
        Unit,
        Group,
        Level,
        Channel,
        Device
    }

    public enum CreateNetworkType
    {
        SERIAL,
        CNI,
        LORAX,
        WISER,
        BRIDGE,
        SecureLocal
    }

    public enum DialogButton
    {
        Ok,
        Cancel,
        Yes,
        No,
        Abort,
        Retry,
        Ignore,
        Replace,
        Save,
        Discard,
        Continue,
        Exit,
        /// <summary>
        /// The combined choices take their own sequential values; they are not flag combinations of
        /// Yes, No and Cancel.
        /// </summary>
        YesNo,
        YesNoCancel,
        OKCancel,
        DeleteCancel,
        Apply,
        // Other names callers use for the members above.
        OkCancel = OKCancel,
        /// <summary>
        /// Each alias has the same value as its target, so a switch cannot have case labels for
        /// both names, and ToString may return either name.
        /// </summary>
        NoAndFocus = No,
        Center = Ok
    }

    public enum DialogReason
    {
        /// <summary>
        /// None is the zero value, so a DialogReason that was never assigned reads as None.
        /// </summary>
        None,
        Ok,
        Cancel,
        Yes,
        No,
        Abort,
        Retry,
        Ignore,
        Replace,
        Save,
        Discard,
        Continue,
        Apply,
        Import
    }

    public enum DialogType
    {
        None,
        Information,
        Confirmation,
        Warning,
        Error,
        Success,
        Safety,
        // Another name callers use for Error.
        ErrorWarningDialog = Error
    }

    public enum ExtractLog
    {
        FiveDays,
        TenDays,
        FifteenDays,
        TwentyDays,
        TwentyFiveDays,
        ThirtyDays,
        Never
    }
}
