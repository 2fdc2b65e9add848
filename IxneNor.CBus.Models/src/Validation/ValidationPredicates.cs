/*
 * Boolean checks usable as FluentValidation Must predicates: three delegate to CGateUtilities,
 * three classify host strings with Uri.CheckHostName, and one rejects lamp profile text containing
 * certain characters.
 */
using IxneNor.CBus.Core;
using System;
using System.Linq;

namespace IxneNor.CBus.Models.Validation
{
    public static class ValidationPredicates
    {
        public static bool BeValidForDBSETNoSlash(string value)
        {
            return CGateUtilities.IsValidForDBSETNoSlash(value);
        }

        public static bool BeValidForDBSET(string s)
        {
            return CGateUtilities.IsValidForDBSET(s);
        }

        public static bool BeValidCGateParameter(string value)
        {
            return CGateUtilities.IsValidCGateParameter(value);
        }

        public static bool BeValidHostName(string s)
        {
            var hosttype = Uri.CheckHostName(s);
            return hosttype == UriHostNameType.Dns;
        }

        public static bool BeValidIp4OrHostName(string s)
        {
            var hosttype = Uri.CheckHostName(s);
            return hosttype == UriHostNameType.Dns || BeValidIp4(s);
        }

        public static bool BeValidIp4(string s)
        {
            var hosttype = Uri.CheckHostName(s);
            return s != null && s.Count(c => c == '.') == 3 && hosttype == UriHostNameType.IPv4;
        }

        public static bool BeValidForLampProfileAttributes(string value)
        {
            // Null is treated as empty and therefore passes; any "/", "#" or double quote fails.
            if (value == null) { value = ""; }

            return !(new string[3] { "/", "#", "\"" }).Any(invalid => value.Contains(invalid));
        }
    }
}
