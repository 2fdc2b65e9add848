using System;

namespace IxneNor.CBus.Core.Classes.Extensions
{
    /// <summary>
    /// Extension methods to be used on Array structures
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Extension method to rotate an Array leftwards by a specified amount
        /// <para>Note : rotateIndex can be between [0, arr.Length]</para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr">Array to rotate</param>
        /// <param name="rotateIndex">Indicator showing how far to left will the Array will be rotated</param>
        /// <returns>Rotated Array</returns>
        public static T[] Rotate<T>(this T[] arr, int rotateIndex)
        {
            if (arr == null) throw new ArgumentNullException(nameof(arr));

            // rotateIndex may equal arr.Length; both 0 and Length return an unchanged copy.
            if (rotateIndex < 0 || rotateIndex > arr.Length) throw new ArgumentOutOfRangeException(nameof(rotateIndex));

            // Create temporary array to store the rotated array
            var rotatedArray = new T[arr.Length];

            // Copy array from rotateIndex to the length of the array to the front of the temp array
            Array.Copy(arr, rotateIndex, rotatedArray, 0, arr.Length - rotateIndex);

            // Copy from 0 to rotateIndex previous to the end of the temp array
            Array.Copy(arr, 0, rotatedArray, arr.Length - rotateIndex, rotateIndex);

            // A new array is always returned, and the input array is left as it was.
            return rotatedArray;
        }
    }
}
