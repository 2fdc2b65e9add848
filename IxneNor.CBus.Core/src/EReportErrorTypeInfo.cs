/*
 * Describes one error type a device can report, optionally tied to an address range, and tests
 * whether an address falls inside that range.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Core
{
    public class EReportErrorTypeInfo
    {
        public EReportErrorType ErrorType { get; set; }

        public Range? AddressRange { get; set; }

        public bool? IsSingleAddress => AddressRange is null ? null : AddressRange.Value.End.Value - AddressRange.Value.Start.Value == 0;

        /// <summary>
        /// Kept out of JSON, so the code list is neither written nor read there.
        /// </summary>
        [JsonIgnore]
        public List<EReportErrorCodeInfo> ErrorCodes { get; set; } = new List<EReportErrorCodeInfo>();

        /// <summary>
        /// A null range never matches. For the range 3..7, addresses 3 through 7 match, both ends
        /// included; for 5..5, only 5 matches.
        /// </summary>
        public bool IsWithRange(int address)
        {
            if (AddressRange is null)
            {
                return false;
            }

            if (IsSingleAddress == true)
            {
                return AddressRange.Value.End.Value == address;    
            }

            return AddressRange.Value.End.Value >= address
                && AddressRange.Value.Start.Value <= address;
        }
    }

    public class EReportErrorCodeInfo
    {
        public int ErrorCode { get; set; }

        public string? ErrorName { get; set; }

        public string? Severity { get; set; }

        public string? Notes { get; set; }
    }
}
