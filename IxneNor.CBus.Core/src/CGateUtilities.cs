using System.Linq;

namespace IxneNor.CBus.Core
{
    public static class CGateUtilities
    {
        /// <summary>
        /// Only the exact lower-case "running" and "opening" are recognised. Anything else,
        /// including null, is treated as closed.
        /// </summary>
        public static NetworkInterfaceState ParseNetworkInterfaceState(string s)
        {
            return s switch
            {
                "running" => NetworkInterfaceState.OPEN,
                "opening" => NetworkInterfaceState.OPENING,
                _ => NetworkInterfaceState.CLOSED,
            };
        }

        /// <summary>
        /// Returns true if the string doesn't contain invalid character that can cause issue when sending to CGate as a parameter.
        /// </summary>
        /// <param name="value">string to check</param>
        /// <returns>true if all character in string are valid to be sent to CGate</returns>
        public static bool IsValidForDBSETNoSlash(string value)
        {
            // Null is treated as empty, so it counts as valid.
            value ??= "";
            var invalidcharacters = new char[] { '/', '#', '\n', '\r' };
            return !value.Any(c => invalidcharacters.Contains(c));
        }

        /// <summary>
        /// Returns true if the string doesn't contain invalid character that can cause issue when sending to CGate as a variable value string.
        /// </summary>
        /// <param name="s">string to check</param>
        /// <returns>true if all character in string are valid to be sent to CGate</returns>
        public static bool IsValidForDBSET(string s)
        {
            s ??= "";
            // Unlike IsValidForDBSETNoSlash, a single '/' is allowed here; only "//" is rejected.
            // A double quote is rejected as well.
            string[] invalids = new[] { "//", "#", "\n", "\r", "\"" };
            return !invalids.Any(invalid => s.Contains(invalid));
        }

        /// <summary>
        /// Returns true if the string doesn't contain invalid character that can cause issue when sending to CGate as a word.
        /// </summary>
        /// <param name="value">string to check</param>
        /// <returns>true if all character in string are valid to be sent to CGate</returns>
        public static bool IsValidCGateParameter(string value)
        {
            value ??= "";
            // A word must pass the no-slash check and also contain no double quote.
            return IsValidForDBSETNoSlash(value) && !value.Any(c => c.Equals('\"'));
        }
    }
}
