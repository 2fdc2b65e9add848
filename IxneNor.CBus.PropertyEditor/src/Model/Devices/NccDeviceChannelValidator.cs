/*
 * Checks a proposed channel name in order: it must be non-empty, at most 32 characters, unique
 * according to a caller-supplied predicate, and made only of allowed characters. The first failed
 * check sets a localized error message and returns false.
 */
using System;
using ApplicationResources = IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.Text.RegularExpressions;

    public class NccDeviceChannelValidator
    {
        /// <summary>
        /// Allows letters, digits, whitespace and the characters ! @ $ % ^ &amp; * ( ) _ + [ ] ;
        /// only.
        /// </summary>
        private static readonly Regex _alphaNumericRegexChannelNamePE
            = new Regex("^[a-zA-Z0-9\\s\\!\\@\\$\\%\\^\\&\\*\\(\\)_\\+\\[\\]\\;]+$");

        public Predicate<string> IsUniqueChannelNameFunc;

        public bool ValidateChannelName(string channelName, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrEmpty(channelName))
            {
                error = ApplicationResources.EmptyChannelName;
                return false;
            }

            if (channelName.Length > 32)
            {
                error = ApplicationResources.ChannelNameExceedingMaxChar;
                return false;
            }

            if (!IsUniqueChannelName(channelName))
            {
                error = ApplicationResources.ChannelNameMustbeUnique;
                return false;
            }

            if (!_alphaNumericRegexChannelNamePE.IsMatch(channelName))
            {
                error = ApplicationResources.ErrorInvalidTxtFormat;
                return false;
            }

            return true;
        }
        private bool IsUniqueChannelName(string s)
        {
            // If no predicate has been assigned, the name counts as not unique, so validation
            // fails.
            return IsUniqueChannelNameFunc?.Invoke(s) ?? false;
        }
    }
}
