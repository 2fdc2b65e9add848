using System;
using System.Collections.Generic;

namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// String comparison that is sensitive to numeral sequences; "a3" is less than "a24", for example. 
    /// Letters are compared case insensitively.
    /// 
    /// It "chunks" through each value, rather than chopping up the values and performing numerous string-to-number conversions.
    /// </summary>
    public sealed class NaturalStringComparer : IComparer<string>
    {
        /// <summary>
        /// Both strings must be non-null, since their Length is read with no check. Results are
        /// signed differences, not only -1, 0 or 1.
        /// </summary>
        public int Compare(string valueAToCompare, string valueBToCompare)
        {
            int valueAIndex = 0, valueBIndex = 0;

            while (true)
            {
                // Compare end-of-string conditions first
                if (valueAIndex == valueAToCompare.Length)
                    return valueBIndex == valueBToCompare.Length ? 0 : -1;
                if (valueBIndex == valueBToCompare.Length)
                    return 1;

                char chA = valueAToCompare[valueAIndex], chB = valueBToCompare[valueBIndex];

                // A numeric run starts only when both sides are on a digit; a digit against a
                // letter is compared as characters.
                if (char.IsDigit(chA) && char.IsDigit(chB))
                {
                    // Start by stripping leading zeroes
                    while (valueAIndex < valueAToCompare.Length && valueAToCompare[valueAIndex] == '0')
                        valueAIndex++;
                    while (valueBIndex < valueBToCompare.Length && valueBToCompare[valueBIndex] == '0')
                        valueBIndex++;

                    // Then find the end of the numerical value
                    int firstDigitIndexA = valueAIndex, firstDigitIndexB = valueBIndex;
                    // After leading zeros are skipped, "a007" and "a7" both have a one-digit run
                    // and compare equal; an all-zero run has length 0.
                    while (firstDigitIndexA < valueAToCompare.Length && char.IsDigit(valueAToCompare[firstDigitIndexA]))
                        firstDigitIndexA++;
                    while (firstDigitIndexB < valueBToCompare.Length && char.IsDigit(valueBToCompare[firstDigitIndexB]))
                        firstDigitIndexB++;

                    // If one has more numerals than the other once we stripped the leading zeroes, it's greater. 
                    var lengthA = firstDigitIndexA - valueAIndex;
                    var lengthB = firstDigitIndexB - valueBIndex;
                    // Fewer significant digits means a smaller number: "a3" against "a24" gives 1
                    // - 2 = -1.
                    if (lengthA != lengthB) return lengthA - lengthB;

                    // Otherwise compare digit by digit as chars, and close the loop when we reach the end of numerals.
                    // For same-magnitude numerical sequences, this avoids any chance of integer overflow.
                    while (valueAIndex < firstDigitIndexA)
                    {
                        // The run lengths are equal here, so valueBIndex stays in range as long as
                        // valueAIndex does.
                        if (valueAToCompare[valueAIndex] != valueBToCompare[valueBIndex]) return valueAToCompare[valueAIndex] - valueBToCompare[valueBIndex];
                        valueAIndex++;
                        valueBIndex++;
                    }
                }
                else
                {
                    // Invariant upper-casing keeps the order the same under any current culture.
                    int tempCompare = char.ToUpperInvariant(chA).CompareTo(char.ToUpperInvariant(chB));
                    if (tempCompare != 0) return tempCompare;

                    valueAIndex++;
                    valueBIndex++;
                }
            }
        }
    }
}
