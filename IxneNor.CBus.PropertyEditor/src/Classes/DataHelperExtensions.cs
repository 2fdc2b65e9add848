/*
 * Extension methods that let string, int, array, character sequence and BitArray values call the
 * DataHelper conversions as instance methods; each passes its receiver as the first argument and
 * returns the helper's result untouched, so any parsing, range or null behaviour is the helper's
 * own.
 */
using System.Collections.Generic;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.PropertyEditor
{
    /// <summary>
    /// The property models call the <see cref="DataHelper"/> conversions on the value itself
    /// (<c>text.ConvertToInteger(16)</c>); these forward to the static helpers.
    /// </summary>
    public static class DataHelperExtensions
    {
        /// <summary>
        /// fromBase is handed through unchanged; ConvertToSbyte forwards its base the same way.
        /// </summary>
        public static int ConvertToInteger(this string value, int fromBase) => DataHelper.ConvertToInteger(value, fromBase);

        public static string ConvertToHexaDecimal(this int valueInDecimal) => DataHelper.ConvertToHexaDecimal(valueInDecimal);

        public static string ConvertToTwoByteHexaDecimalValue(this int attributeValue) => DataHelper.ConvertToTwoByteHexaDecimalValue(attributeValue);

        public static string ConvertToBinary(this int valueInDecimal) => DataHelper.ConvertToBinary(valueInDecimal);

        public static bool ConvertToBoolean(this string value) => DataHelper.ConvertToBoolean(value);

        /// <summary>
        /// This and ConvertIntArrayToHexaIntArray forward the two directions of one array text
        /// format to the helper; the extension adds no checks of its own.
        /// </summary>
        public static int[] ConvertHexaIntArrayToIntArray(this string hexaIntArr) => DataHelper.ConvertHexaIntArrayToIntArray(hexaIntArr);

        public static string ConvertIntArrayToHexaIntArray(this int[] intArr) => DataHelper.ConvertIntArrayToHexaIntArray(intArr);

        public static int PercentageToLevel(this int percentage) => DataHelper.PercentageToLevel(percentage);

        public static int LevelToPercentage(this int level) => DataHelper.LevelToPercentage(level);

        public static string GetStringWithoutSpace(this IEnumerable<char> charArray) => DataHelper.GetStringWithoutSpace(charArray);

        public static string GetSpaceSeperatedString(this IEnumerable<char> charArray) => DataHelper.GetSpaceSeperatedString(charArray);

        public static sbyte ConvertToSbyte(this string value, int fromBase) => DataHelper.ConvertToSbyte(value, fromBase);

        public static string ConvertSbyteToHexaDecimal(this sbyte valueInDecimal) => DataHelper.ConvertSbyteToHexaDecimal(valueInDecimal);

        public static string ConvertToHexaBoolArray(this bool[] arr) => DataHelper.ConvertToHexaBoolArray(arr);

        public static bool[] ConvertHexaBoolArrayToBoolArray(this string hexaBoolArr) => DataHelper.ConvertHexaBoolArrayToBoolArray(hexaBoolArr);

        /// <summary>
        /// The only method here that forwards to BitmaskUtilities rather than DataHelper; BitArray
        /// is written fully qualified because only System.Collections.Generic is imported.
        /// </summary>
        public static int ConvertToBitmask16(this System.Collections.BitArray bitarray) => BitmaskUtilities.ConvertToBitmask16(bitarray);
    }
}
