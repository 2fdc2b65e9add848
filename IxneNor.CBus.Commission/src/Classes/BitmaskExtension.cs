/*
 * Converts between an int bit mask and an array, one element per bit with the element's index as
 * the bit number.
 */
using System;
using System.Linq;

namespace IxneNor.CBus.Commission.Classes;

public static class BitmaskExtension
{
    /// <summary>
    /// Always yields 16 elements, so bits 16 and above are ignored.
    /// </summary>
    public static T[] FromBitmask<T>(this int bitmask, Func<bool, T> creator) where T : class =>
        Enumerable.Range(0, 16).Select(x => creator((bitmask & (1 << x)) != 0)).ToArray();

    /// <summary>
    /// Aggregate without a seed throws on an empty array.
    /// </summary>
    public static int ToBitmask<T>(this T[] data, Func<T, bool> selector) where T : class =>
        data.Select((x, i) => selector(x) ? (1 << i) : 0)
            .Aggregate((x, y) => x | y);
}
