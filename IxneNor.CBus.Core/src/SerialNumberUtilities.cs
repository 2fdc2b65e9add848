/*
 * Converts serial numbers between a form split at a period and a 12-digit display form, and checks
 * display strings against the bit limits of each part. CGateToDisplay pads each side of the
 * period, DisplayToCGate puts the period back before the last four digits, and
 * IsValidDisplayFormat checks the numeric range of both parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Core
{
    public static class SerialNumberUtilities
    {
        public const int DISPLAY_FORMAT_LENGTH = 12;
        public const int MAX_SERIAL_PART = 4095;  //lower 12 bits
        public const int MAX_SHOPORDER_PART = 1048575; //upper 20 bits
        /// <summary>
        /// CGateToDisplay reduces both of these display values to all zeros.
        /// </summary>
        public static readonly IReadOnlyList<string> TREAT_AS_EMPTY = new List<string> { "000000000000","010485754095"}.AsReadOnly();

        /// <summary>
        /// Returns 12 digit user-friendly format, or empty string if null, or input
        /// </summary>
        public static string CGateToDisplay(string cgateserial)
        {
            if (String.IsNullOrEmpty(cgateserial))
            {
                return string.Empty;
            }
            string result = cgateserial;
            // With a count of 2, only the first period splits the text, and any later periods stay
            // in the second part.
            string[] split=cgateserial.Split(".", 2, StringSplitOptions.None);
            if (split.Length == 2)
            {
                // For example, "1234.56" becomes "00001234" + "0056" = "000012340056".
                result = split[0].PadLeft(8, '0') + split[1].PadLeft(4, '0');
            }
            else
            {
                result = result.PadLeft(DISPLAY_FORMAT_LENGTH, '0');
            }

            if(TREAT_AS_EMPTY.Contains(result))
            {
                return "000000000000";
            }

            //zero search string looks like "0001234.1234"
            if (result.Any(c => !char.IsDigit(c) && c != '.'))
            {
                return String.Empty;
            }
            return result;
        }

        public static string DisplayToCGate(string displayserial)
        {
            if (String.IsNullOrEmpty(displayserial))
            {
                return string.Empty;
            }
            if (displayserial.Length != DISPLAY_FORMAT_LENGTH)
            {
                throw new FormatException($"{nameof(displayserial)} must be 0 or {DISPLAY_FORMAT_LENGTH} chars in length");
            }
            // DISPLAY_FORMAT_LENGTH/3 is 4, so "000012340056" gives the prefix "00001234" and the
            // suffix "0056", and the result is "00001234.0056".
            string prefix = displayserial.Substring(0, displayserial.Length - (DISPLAY_FORMAT_LENGTH/3));
            string suffix = displayserial[^(DISPLAY_FORMAT_LENGTH / 3)..];
            return prefix + "." + suffix;
        }

        public static bool IsValidDisplayFormat(string displayserial)
        {
            if (displayserial.Length != DISPLAY_FORMAT_LENGTH)
            {
                return false;
            }

            string prefix = displayserial.Substring(0, displayserial.Length - 4);
            // An 8-digit prefix always fits in an int. Text that does not parse, or a value above
            // MAX_SHOPORDER_PART, fails validation.
            if (Int32.TryParse(prefix, out int shoporderpart))
            {
                if (shoporderpart > MAX_SHOPORDER_PART)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            string suffix = displayserial[^4..];
            // Four digits can reach 9999, so the MAX_SERIAL_PART check rejects any value above
            // 4095.
            if (Int32.TryParse(suffix, out int serialpart))
            {
                if (serialpart > MAX_SERIAL_PART)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
