/*
 * Validates a proposed device or channel name and returns false with a localized message for the
 * first rule it breaks. The rules are checked in order: empty, whitespace-only or already in use;
 * longer than 255 characters; containing a character outside the allowed set.
 */
using IxneNor.CBus.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.Core
{
    public static class DaliValidationHelper
    {
        /// <summary>
        /// \s also admits tabs and line breaks, not only spaces.
        /// </summary>
        private static readonly Regex _daliAlphaNumericRegexPE = new(@"^[a-zA-Z0-9\s\!\@\-\$\%\^\&\*\(\)_\+\[\]\;\']+$");

        public static bool ValidateUniqueName(string value, ISet<string> allNames, bool isChannel, out string errorMessage)
        {
            errorMessage = string.Empty;
            // A null allNames skips the uniqueness check. Matching uses the set's own comparer, so
            // case rules come from the caller.
            if (string.IsNullOrWhiteSpace(value) || allNames?.Contains(value) == true)
            {
                errorMessage = isChannel ? PropertyEditor.ErrorEmptyOrUniqueChannelName : PropertyEditor.ErrorEmptyOrUniqueDeviceName;
                return false;
            }
            if (value.Length > 255)
            {
                errorMessage = PropertyEditor.ErrorChrLengthExceeded + 255.ToString();
                return false;
            }

            if (!_daliAlphaNumericRegexPE.IsMatch(value))
            {
                errorMessage = PropertyEditor.ErrorInvalidTxtFormat;
                return false;
            }
            return true;
        }
    }
}
