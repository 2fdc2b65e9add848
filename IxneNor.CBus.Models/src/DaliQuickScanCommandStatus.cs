/*
 * Lists named status values as a plain int-backed enum with no explicit values after None, so each
 * member is one more than the one before it and the set runs from 0 to 46.
 */
namespace IxneNor.CBus.Models
{
    public enum DaliQuickScanCommandStatus
    {
        /// <summary>
        /// None is the default, so an unset status reads as None.
        /// </summary>
        None = default!,
        /// <summary>
        /// Started takes the value 1, right after None at 0.
        /// </summary>
        Started,

        /// <summary>
        /// Member order sets the numeric values, so inserting or reordering members shifts every
        /// later value.
        /// </summary>
        POLL_FINISH_DISCOVER_KNOWN_FULL_INFO,
        /// <summary>
        /// Enum.ToString and Enum.Parse work on member names as spelled here, so these upper-case
        /// names appear and parse exactly as written.
        /// </summary>
        MISSING,
        ADDRESS_UNKNOWN,
        COND_DISCOVER_KNOWN_TYPE_INFO,
        COND_DISCOVER_KNOWN_FULL_INFO,
        BROKEN,
        CONFLICTING,
        GET_KNOWN_TYPE_INFO_ECG,
        COND_GET_COMMON_READ_ONLY_PARAMS_ECG,
        GET_EMERGENCY_PARAMS_ECG,
        COND_BROKEN_GET_COMMON_READ_ONLY_PARAMS_ECG,
        COND_BROKEN_GET_EMERGENCY_STATUS_ECG,

        GET_COMMON_PARAMS_ECG,
        READ_GATEWAY_EXT_COND_QUICK,

        READ_GATEWAY_EXT_FULL,

        RESCAN,
        DISCOVER_STATUS_INFO_ECG,
        GET_COMMON_READ_ONLY_PARAMS_ECG,
        GET_EMERGENCY_STATUS_ECG,
        COND_UNREAD_GET_COMMON_READ_ONLY_PARAMS_ECG,
        COND_UNREAD_GET_EMERGENCY_PARAMS_ECG,
        COND_UNREAD_GET_LED_PARAMS_ECG,
        COND_UNREAD_DISCOVER_GTIN_SERIAL_ECG,
        COND_UNREAD_GET_GTIN_ECG,
        COND_UNREAD_GET_SERIAL_ECG,
        /// <summary>
        /// Completed takes the value 27, and Quick follows at 28.
        /// </summary>
        Completed,

        Quick,
        Search,
        SearchCompleted,
        SearchFailed,
        AllFaults,
        AllFaultsCompleted,
        AllFaultsFailed,
        BrokenParams,
        BrokenParamsCompleted,
        CdgParam,
        CdgParamCompleted,
        DecodeFaults,
        ExtendedParams,
        ReconcileReset,
        ReconcileResetCompleted,
        ReconcileSearch,
        ReconcileSearchCompleted,
        ReconcileWriteStart,
        /// <summary>
        /// As the last member, this takes 46.
        /// </summary>
        ReconcileWriteStartCompleted,
    }
}
