namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Globalization;

    /// <summary>
    /// ToInt unboxes to int, so it throws for enums whose underlying type is not int. ParseEnum
    /// accepts any number without checking it is defined, e.g. 99 becomes (T)99.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Casts an enum to an integer
        /// </summary>
        /// <typeparam name="T">Enum type</typeparam>
        /// <param name="value">Enum input value</param>
        /// <returns>An integer representing the enum</returns>
        public static int ToInt<T>(this T value)
            where T : Enum =>
                (int)(object)value;

        /// <summary>
        /// Parse a given integer into an enum of type T
        /// </summary>
        /// <typeparam name="T">Enum to be parsed</typeparam>
        /// <param name="index">Int value being parsed</param>
        /// <returns>The parsed enum</returns>
        public static T ParseEnum<T>(this int index) =>
            (T)Enum.Parse(typeof(T), index.ToString(CultureInfo.InvariantCulture));
    }
}
