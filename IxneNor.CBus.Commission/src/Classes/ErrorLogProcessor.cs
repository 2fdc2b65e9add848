/*
 * Turns an error-report line into an ApplicationLogData. Yes/No flags, the source and the event
 * name are formatted into ApplicationLogMessages.Error_Message. The application name comes from
 * the last '/' segment of token 2 with " Error" appended, and Group is always "N/A". The device
 * comes from whichever token starts with "#sourceunit=", wherever it appears in the line.
 */
using System;
using System.Linq;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The error log processor.
    /// </summary>
    public class ErrorLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Process log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ApplicationLogData ProcessLogData(string response)
        {
            const string sourceUnit = "#sourceunit=";
            string deviceInfo = string.Empty;
            // The whole response is split, with no "OID=" trimming and empty entries kept. At
            // least ten tokens are required, or the fixed indexes below throw
            // IndexOutOfRangeException.
            string[] tempResponse = response.Split(' ', StringSplitOptions.None);
            string groupInfo = tempResponse[2].Trim();
            string[] arrayGroup = groupInfo.Split('/', StringSplitOptions.None);
            // Only the final '/' segment of token 2 is kept, so "a/b/c" gives "c", which later
            // becomes "c Error".
            string application = arrayGroup[arrayGroup.Length - 1].Trim();
            string source = tempResponse[3].Trim();
            string eventName = tempResponse[4].Trim();
            string status = tempResponse[5].Trim();
            string healthy = tempResponse[6].Trim();
            string warning = tempResponse[7].Trim();
            string unhealthy = tempResponse[8].Trim();
            string security = tempResponse[9].Trim();
            // The source-unit token is found by prefix at any position, not by index. The prefix
            // match is case-sensitive, so "#SourceUnit=" would not match and the device would stay
            // empty.
            var targetUnit = tempResponse.FirstOrDefault(x => x.StartsWith(sourceUnit));
            if (!string.IsNullOrEmpty(targetUnit))
            {
                var parts = targetUnit.Split('=');
                // The value after the first '=' is used. For "#sourceunit=12" this gives "12".
                // Text after a second '=' would be cut off.
                if (parts.Length > 1) deviceInfo = parts[1];
            }

            // The status, healthy and warning flags are rendered as localized Yes/No. The security
            // token is inserted raw.
            string eventInfo = string.Format(ApplicationLogMessages.Error_Message,
                source,
                eventName,
                GetLatestInfo(status),
                GetLatestInfo(healthy),
                GetLatestInfo(warning),
                security
            );
            return new ApplicationLogData()
            {
                Application = $"{application} Error",
                Group = "N/A",
                Device = deviceInfo,
                Event = eventInfo
            };
        }

        /// <summary>
        /// Get latest info
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string GetLatestInfo(string input)
        {
            // "Y" in either case or "1" gives Yes; every other value, including an empty string,
            // gives No.
            return (input.ToUpper() == "Y" || input == "1") ? ApplicationLogMessages.Yes : ApplicationLogMessages.No;
        }



        /// <summary>
        /// Security level info
        /// </summary>
        /// <param name="securityLevel"></param>
        /// <returns></returns>
        private string SecurityLevelInfo(string securityLevel)
        {
            // Prefixes the raw level with a literal, non-localized label.
            return "Severity Level=" + securityLevel;
        }

        /// <summary>
        /// Get security level info
        /// </summary>
        /// <param name="securityLevel"></param>
        /// <returns></returns>
        private string SecurityLevelDetailInfo(string securityLevel)
        {
            // Maps levels "0" to "4" to fixed English descriptions. Any other value returns an
            // empty string.
            switch (securityLevel)
            {
                case "0":
                    return "ALL_OK";
                case "1":
                    return "OK";
                case "2":
                    return "minor failure";
                case "3":
                    return "general failure";
                case "4":
                    return "extreme failure";
                default:
                    return string.Empty;
            }
        }
    }
}
