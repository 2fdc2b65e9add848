/*
 * Static conversion helpers for property editing. They cover spacing of characters, parsing
 * numbers in a given base, hexadecimal and binary text, level and percentage scaling, version
 * checks, microseconds to hertz, and hue and saturation conversion. Multi-byte hexadecimal text is
 * a space-separated list of "0x" bytes with the least significant byte first:
 * ConvertToTwoByteHexaDecimalValue writes that layout, and the private ConvertHexadecimalToInt
 * reads it back for ConvertToInteger with base 16 and for ConvertHexaIntArrayToIntArray. None of
 * the methods keep any state; the two regex fields are shared, read-only in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NLog;


namespace IxneNor.CBus.Core
{
    public static class DataHelper
    {

        /// <summary>
        /// Puts a space after each character and trims the end, so "abc" becomes "a b c". The Trim
        /// also removes whitespace the input starts or ends with.
        /// </summary>
        public static string GetSpaceSeperatedString(IEnumerable<char> charArray)
        {
            StringBuilder varString = new StringBuilder();
            for (int i = 0; i < charArray.Count(); i++)
            {
                varString.Append(charArray.ElementAt(i));
                varString.Append(' ');
            }
            return varString.ToString().Trim();
        }

        /// <summary>
        /// Removes only the ' ' character; tabs and other whitespace are kept.
        /// </summary>
        public static string GetStringWithoutSpace(IEnumerable<char> charArray)
        {
            var varString = new StringBuilder();
            for (int i = 0; i < charArray.Count(); i++)
            {
                if (charArray.ElementAt(i).Equals(' '))
                    continue;
                else
                    varString.Append(charArray.ElementAt(i));
            }
            return varString.ToString();
        }

        #region Parse Value From String
        /// <summary>
        /// Convert value to Int32
        /// </summary>
        /// <param name="value">decimal or hexa decimal value</param>
        /// <param name="fromBase">indicate if the value is hexa decimal</param>
        /// <returns></returns>
        public static int ConvertToInteger(string value, int fromBase)
        {
            // Base 16 goes through the multi-byte reader, so "0x34 0x12" is accepted. Any other
            // base is passed to Convert.ToInt32, which accepts only 2, 8, 10 and 16 and throws for
            // any other base.
            switch (fromBase)
            {
                case 16:
                    return ConvertHexadecimalToInt(value);
                default:
                    return Convert.ToInt32(value, fromBase);
            }
        }

        /// <summary>
        /// Convert value to Sbyte
        /// </summary>
        /// <param name="value">decimal or hexa decimal value</param>
        /// <param name="fromBase">indicate if the value is hexa decimal</param>
        public static sbyte ConvertToSbyte(string value, int fromBase)
        {
            switch (fromBase)
            {
                case 16:
                    // Removes the "0x" prefix and reads one byte. Convert.ToSByte reads hex digits
                    // as two's complement, so "0xff" gives -1.
                    return Convert.ToSByte(value.Replace("0x", "").Trim(), 16);
                default:
                    return Convert.ToSByte(value, fromBase);
            }
        }
        #endregion

        #region Convert string to HexaDecimal or Binary

        /// <summary>
        /// Writes a value as two bytes, low byte first. For example, 0x1234 gives "0x34 0x12", and
        /// 0x105 gives "0x5 0x1" because leading zeros are trimmed from each byte. A value of at
        /// most two hex digits, such as 0x7f, gives "0x7f 0x0".
        /// </summary>
        public static string ConvertToTwoByteHexaDecimalValue(int attributeValue)
        {
            int len = 2;
            var hexvalue = Convert.ToString(attributeValue, 16);
            var hexlength = hexvalue.Length;
            if (hexlength > len)
            {
                // Padding to four digits makes a three-digit value such as "105" split into "01"
                // and "05", not "10" and "5".
                hexvalue = hexvalue.PadLeft(4, '0');
                var high = hexvalue.Substring(0, 2).TrimStart('0');
                var low = hexvalue.Substring(2, 2).TrimStart('0');

                // A byte that was all zeros trims to nothing and is written as "0".
                high = (high.Trim().Equals(string.Empty) ? "0" : high);
                low = (low.Trim().Equals(string.Empty) ? "0" : low);

                high = ("0x" + high).ToLowerInvariant();
                low = ("0x" + low).ToLowerInvariant();

                // Low byte first matches ConvertHexadecimalToInt, so "0x5 0x1" reads back as 5 +
                // (1 << 8) = 261 = 0x105.
                return low + " " + high;
            }
            return ("0x" + hexvalue + " 0x0").ToLowerInvariant(); ;
        }

        public static string ConvertToHexaDecimal(int valueInDecimal)
        {
            return ("0x" + Convert.ToString(valueInDecimal, 16)).ToLowerInvariant();
        }

        public static string ConvertSbyteToHexaDecimal(sbyte valueInDecimal)
        {
            // Going through byte keeps negative values to two digits: -1 gives "0xff", not
            // "0xffffffff".
            return ("0x" + Convert.ToString((byte)valueInDecimal, 16)).ToLowerInvariant();
        }

        public static string ConvertToBinary(int valueInDecimal)
        {
            return Convert.ToString(valueInDecimal, 2);
        }

        public static string ConvertToBinary(bool enabled)
        {
            // true gives "1" and false gives "0".
            return Convert.ToString(Convert.ToInt32(enabled), 2);
        }


        #endregion

        #region Bool array and Hexabool array conversion
        public static string ConvertToHexaBoolArray(bool[] arr)
        {
            // Each flag becomes "0x1" or "0x0", separated by single spaces, so [true, false] gives
            // "0x1 0x0".
            return String.Join($"{' '}", arr.Select(x => x ? "0x1" : "0x0"));
        }

        public static bool[] ConvertHexaBoolArrayToBoolArray(string hexaBoolArr)
        {
            // Only a token that is exactly "0x1" is true. Any other token, including the empty
            // tokens that a double space creates, becomes false.
            return hexaBoolArr.Split(' ').Select(x => x == "0x1").ToArray();
        }

        public static int[] ConvertHexaIntArrayToIntArray(string hexaIntArr)
        {
            // Each space-separated token is read on its own as one hex value, so "0x1 0xff" gives
            // [1, 255].
            return hexaIntArr.Split(' ').Select(ConvertHexadecimalToInt).ToArray();
        }

        public static string ConvertIntArrayToHexaIntArray(int[] intArr)
        {
            return String.Join($"{' '}", intArr.Select(ConvertToHexaDecimal));
        }
        #endregion

        #region Conversions between Percentage and level
        /// <summary>
        /// Level is in the range 0-255
        /// </summary>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static int PercentageToLevel(int percentage)
        {
            // Integer division truncates: 50 gives 12750 / 100 = 127, and 100 gives 255.
            return percentage * 255 / 100;
        }

        /// <summary>
        /// Level is in the range 0 - 255
        /// </summary>
        public static int LevelToPercentage(int level)
        {
            // Adding 2 offsets the truncation so that a level made by PercentageToLevel maps back
            // to its percentage. Level 127 gives 12900 / 255 = 50, where without the +2 it would
            // give 49. Level 255 gives 100 and level 0 gives 0.
            return 100 * (level + 2) / 255;
        }
        #endregion

        /// <summary>
        /// converts string value to bool
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ConvertToBoolean(string value)
        {
            // A whole-number string is true when it is not zero, so "2" is true and "0" is false.
            // Any other text is true only if it is "true" ignoring case.
            bool isInt = int.TryParse(value, out int intval);
            if (isInt) return Convert.ToBoolean(intval);
            else
                switch (value.ToLower())
                {
                    case "true":
                        return true;
                    default:
                        return false;
                }
        }

        /// <summary>
        /// get number of digits in an integer
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static int IntLength(int i)
        {
            // Zero and negative inputs are treated as 1, because Log10 needs a positive number, so
            // both give length 1. For example, 999 gives floor(2.99…) + 1 = 3, and 1000 gives 4.
            i = i <= 0 ? 1 : i;
            return (int)Math.Floor(Math.Log10(i)) + 1;
        }

        /// <summary>
        /// similar to IndexOf function which work with strings, but work with StringBuilder
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static int IndexOf(StringBuilder builder, char c)
        {
            // Scans from the start and returns the first matching index, or -1 if the character is
            // not there.
            for (int i = 0; i < builder.Length; i++)
            {
                if (builder[i] == c)
                {
                    return i;
                }
            }

            return -1;  // Not found
        }

        /// <summary>
        /// Regex for matching only numeric characters
        /// </summary>
        public static Regex HasNonNumericCharacters = new Regex(@"[^0-9]+");

        /// <summary>
        /// Anchored at both ends, with an optional leading minus, digits, and an optional dot
        /// followed by digits. Every part is optional, so "", "-", "." and "1." all match, as do
        /// full numbers such as "-12.5".
        /// </summary>
        public static Regex HasSignedFloatingNumber = new Regex(@"^-?[0-9]*(?:\.[0-9]*)?$");

        /// <summary>
        /// Extract row count or column count from a string for a Grid generated from propertygrid.
        /// </summary>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        public static int GetCountFromPropertyName(string propertyname, Logger log)
        {
            log.Trace("Entered");
            try
            {

                // Takes the text between the first "[" and the first "]", so "Rows[4]" gives 4.
                // Missing brackets or a non-numeric count throw. The exception is logged and
                // thrown again, wrapped, with the property name.
                var countStr = propertyname[(propertyname.IndexOf("[") + 1)..propertyname.IndexOf("]")];
                return Convert.ToInt32(countStr);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new Exception("Unable to extract count from propertyname '" + propertyname + "'", ex);
            }
            finally
            {
                log.Trace("Exited");
            }
        }

        /// <summary>
        /// compares the two versions. 
        /// used to compare the device version TO PP import. 
        /// Only major version will be compared.
        /// </summary>
        /// <param name="version1">version to compare to</param>
        /// <param name="version2">version to compare with</param>
        /// <returns>-1 if version matching failed</returns>
        public static int MajorVersionComparison(string version1, string version2)
        {
            try
            {
                // Gives 0 only when both parse and their major parts are equal, so "3.1" and "3.9"
                // give 0. A different major, an empty input or a parse failure all give -1.
                // System.Version needs at least major.minor, so "3" on its own fails and gives -1.
                if (string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
                    return -1;
                Version version1Base = new Version(version1);
                Version version2Base = new Version(version2);
                if (version2Base.Major == version1Base.Major)
                    return 0;
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// compares the two versions
        /// </summary>
        /// <param name="version1">version to compare to</param>
        /// <param name="version2">version to compare with</param>
        /// <returns>-1 if version matching failed</returns>
        public static int VersionComparison(string version1, string version2)
        {
            try
            {
                if (string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
                    return -1;
                Version version1Base = new Version(version1);
                Version version2Base = new Version(version2);
                // The order is version2 compared with version1. The result is positive when
                // version2 is newer, zero when they are equal and negative when it is older, so
                // ("1.0", "2.0") gives a positive value. An empty or unparsable input gives -1,
                // which looks the same as "older".
                return version2Base.CompareTo(version1Base);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static float ConvertToPercentage(int maxcount, int groupcount)
        {
            // Float division, so 64 of 256 gives 25. A maximum of 0 gives infinity, or NaN when
            // the count is also 0, instead of throwing.
            return (groupcount / Convert.ToSingle(maxcount)) * 100;
        }


        private static int ConvertHexadecimalToInt(string valueInHexaDecimal)
        {
            // Each token is read as hex with "0x" removed and shifted up by 8 bits more than the
            // one before, so "0x34 0x12" gives 0x34 + (0x12 << 8) = 4660.
            int j = 0; int result = 0;

            var hexa = valueInHexaDecimal.Split(' ');
            for (int i = 0; i < hexa.Length; i++)
            {
                var value = Convert.ToInt32(hexa[i].Replace("0x", "").Trim(), 16);
                var x = value << (8 * j++);
                result = result + x;
            }
            return result;
        }

        /// <summary>
        /// Tries to parse the dynamic item number from "[item]".
        /// </summary>
        /// <param name="item"></param>
        /// <param name="itemNum"></param>
        /// <returns></returns>
        public static bool TryParseDynamicItemNum(string item, out int itemNum)
        {

            if (item == null)
            {
                itemNum = -1;
                return false;
            }

            // Uses the last brackets in the string, so "Item[2][7]" gives 7.
            var startBracket = item.LastIndexOf("[");
            var endBracket = item.LastIndexOf("]");

            // When there is no "[" or no "]" after it, the result is -1. Empty brackets such as
            // "[]" pass this check, but TryParse fails on them and sets itemNum to 0.
            if (startBracket < 0 || endBracket <= startBracket)
            {
                itemNum = -1;
                return false;
            }

            // The length leaves out both brackets: for "A[12]" the start is 1, the end is 4 and
            // the length is 2, which gives "12".
            var len = endBracket - 1 - startBracket;
            var _itemNum = item.AsSpan(startBracket + 1, len);
            return int.TryParse(_itemNum, out itemNum);
        }

        /// <summary>
        /// converts the given string into a pascal cased value.
        /// eg: PASCAL CASE
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertToPascalCase(string value)
        {
            string pascalcased = string.Empty;
            if (string.IsNullOrEmpty(value))
                return pascalcased;

            // Lowercases everything, then uppercases the first letter of each word. Empty words
            // from repeated spaces are skipped and words are joined by single spaces, so "PASCAL
            // CASE" gives "Pascal Case".
            var valarr = value.ToLower().Split(' ');
            foreach (var val in valarr)
            {
                var word = val;
                if (string.IsNullOrEmpty(word))
                    continue;
                var capstr = word.ToCharArray()[0].ToString().ToUpper();
                word = word[1..];
                word = capstr + word;
                pascalcased = pascalcased + word + ' ';
            }
            return pascalcased.Trim();
        }


        public static int? StringToNullableInt(string value)
        {
            // Null, empty or non-numeric text gives null, not 0.
            return int.TryParse(value, out int finalvalue) ? finalvalue : null;
        }

        public static string NullableIntToString(int? value)
        {
            // Null gives an empty string.
            return (!value.HasValue) ? string.Empty : value.ToString();
        }


        /// <summary>
        /// Converts the Interrupt frequency microsecs value to actual interrupt freq Hz value rounded to 1 decimal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal ConvertMicroSecsToHz(string value)
        {
            // Text that is not a number, and zero, both give 0, which avoids dividing by zero.
            decimal valueInMicroSecs = StringToNullableDecimal(value) ?? decimal.Zero;
            if (valueInMicroSecs == decimal.Zero)
                return decimal.Zero;
            else
            {
                // Divides by twice the period, so 500 µs gives 1,000,000 / 1000 = 1000.0 Hz and 3
                // µs gives 166666.7. Math.Round on decimal rounds halves to even.
                decimal interruptFreqHz = 1000000m / (valueInMicroSecs * 2m); 
                return Math.Round(interruptFreqHz, 1);
            }
        }

        public static decimal? StringToNullableDecimal(string value)
        {
            return decimal.TryParse(value, out decimal decimalValue) ? decimalValue : null;
        }

        public static double ConvertToColorPickerHue(int sextant, int angle)
        {
            // Packs the sextant and angle bytes into one value from 0 to 1535, where 1536 units
            // make a full 360° turn, so each sextant is 60°. Sextant 2 with angle 128 gives 640 ×
            // 360 / 1536 = 150.
            return (((sextant & 0xFF) << 8) | (angle & 0xFF)) * 360d / 1536;
        }

        public static double ConvertToColorPickerSaturation(int saturation)
        {
            return saturation / 255d;
        }

        public static int ConvertToPPHueSaturation(double saturation)
        {
            // Convert.ToInt32 rounds halves to even, so saturation 0.5 gives 127.5, which becomes
            // 128.
            return Convert.ToInt32(saturation * 255);
        }

        public static int ConvertToPPHueSextant(double hue)
        {
            // The reverse of ConvertToColorPickerHue: hue 150 gives 640, and its high byte is
            // sextant 2. Hue 360 gives 1536, which is sextant 6.
            return Convert.ToInt32(hue * 1536 / 360) >> 8;
        }

        public static int ConvertToPPHueAngle(double hue)
        {
            // The low byte of the same scaled value: hue 150 gives 640 & 0xFF = 128.
            return Convert.ToInt32(hue * 1536 / 360) & 0xFF;
        }
    }
}
