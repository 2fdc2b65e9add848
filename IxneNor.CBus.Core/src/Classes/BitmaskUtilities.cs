/*
 * Converts integer bitmasks to and from BitArray. On a little-endian host, BitArray index i holds
 * bit i of the value, because BitConverter gives the least significant byte first and BitArray
 * reads each byte least significant bit first. The Parse methods expand a value into bits. The
 * Convert methods check the exact length and pack the bits back. The hex-string method builds a
 * 64-bit mask through ConvertToBitmask64.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// Contains methods to perform bitmask parsing and conversions.
    /// </summary>
    public static class BitmaskUtilities
    {
        public const int BITMASK16_BITCOUNT = 16;

        public static BitArray ParseBitmask8(int bitmask)
        {
            // Convert.ToByte throws OverflowException outside 0–255, so 256 fails rather than
            // being truncated to 0.
            return new BitArray(new[] { Convert.ToByte(bitmask) });
        }

        public static BitArray ParseBitmask16(int bitmask)
        {
            // Convert.ToUInt16 throws OverflowException outside 0–65535, so negative masks are
            // rejected here, unlike in ParseBitmask32.
            return new BitArray(BitConverter.GetBytes(Convert.ToUInt16(bitmask)));
        }

        public static BitArray ParseBitmask32(int bitmask)
        {
            return new BitArray(BitConverter.GetBytes(bitmask));
        }

        public static BitArray ParseBitmask64(long bitmask)
        {
            return new BitArray(BitConverter.GetBytes(bitmask));
        }

        public static int ConvertToBitmask8(BitArray bitarray)
        {
            if (bitarray == null) throw new ArgumentNullException(nameof(bitarray));
            if (bitarray.Length != 8) throw new ArgumentOutOfRangeException(nameof(bitarray));

            var arr = new byte[1];
            bitarray.CopyTo(arr, 0);
            return arr[0];
        }

        public static int ConvertToBitmask16(BitArray bitarray)
        {
            if (bitarray == null) throw new ArgumentNullException(nameof(bitarray));
            if (bitarray.Length != 16) throw new ArgumentOutOfRangeException(nameof(bitarray));

            var arr = new byte[2];
            bitarray.CopyTo(arr, 0);
            // Reading as unsigned keeps the result in 0–65535, so bit 15 set gives 32768, not a
            // negative number.
            return BitConverter.ToUInt16(arr);
        }

        public static int ConvertToBitmask32(BitArray bitarray)
        {
            if (bitarray == null) throw new ArgumentNullException(nameof(bitarray));
            if (bitarray.Length != 32) throw new ArgumentOutOfRangeException(nameof(bitarray));

            var arr = new byte[4];
            bitarray.CopyTo(arr, 0);
            // Bit 31 set gives a negative int, matching what ParseBitmask32 accepts.
            return BitConverter.ToInt32(arr);
        }

        public static long ConvertToBitmask64(BitArray bitarray)
        {
            if (bitarray == null) throw new ArgumentNullException(nameof(bitarray));
            if (bitarray.Length != 64) throw new ArgumentOutOfRangeException(nameof(bitarray));

            var arr = new byte[8];
            bitarray.CopyTo(arr, 0);
            return BitConverter.ToInt64(arr);
        }

        public static string ConvertShortAddressToBitmask64HexStr16(IEnumerable<int> shortAddresses)
        {
            if (shortAddresses == null) throw new ArgumentNullException(nameof(shortAddresses));

            var bitarray = new BitArray(64);
            foreach (var sa in shortAddresses)
            {
                // An index outside 0–63 makes the BitArray indexer throw
                // ArgumentOutOfRangeException. A repeated address just sets the same bit again.
                bitarray[sa] = true;
            }

            var value = ConvertToBitmask64(bitarray);
            // The byte swap makes the hex read most significant byte first in network order. On a
            // little-endian host, address 0 gives value 1, which swaps to "0100000000000000", and
            // address 63 gives "0000000000000080".
            return IPAddress.HostToNetworkOrder(value).ToString("X16");
        }
    }
}
