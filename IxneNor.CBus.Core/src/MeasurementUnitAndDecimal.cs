/*
 * Turns a decimal reading into display text according to a location code. "FE" shows the raw value
 * plus the display unit, and "04" shows True or False with no unit. Any other location shows a
 * number, with zeros trimmed when it has a fraction, followed by the unit. FormatValue relies on
 * GetDecimalValue for the number text alone.
 */
using System;

namespace IxneNor.CBus.Core
{
    public class MeasurementUnitAndDecimal
    {
        public MeasurementUnitAndDecimal(string location, string unit, int maxdec, string displayunit)
        {
            Location = location;
            Unit = unit;
            MaxDecimalPlaces = maxdec;
            DisplayUnit = displayunit;
        }
        public string? Location { get; set; }
        public string? Unit { get; set; }
        public int MaxDecimalPlaces { get; set; }
        public string? DisplayUnit { get; set; }

        public string FormatValue(decimal value)
        {
            string formattedValue = GetDecimalValue(value);

            if (Location == "FE")
            {
                return formattedValue + $" {DisplayUnit}";
            }
            else if (Location == "04")
            {
                return formattedValue;
            }
            else if (value == Math.Floor(value))
            {
                return formattedValue + $" {DisplayUnit}";
            }
            else
            {
                return formattedValue + $" {DisplayUnit}";
            }
        }


        public string GetDecimalValue(decimal value)
        {
            if (Location == "FE")
            {
                return $"{value}";
            }
            else if (Location == "04")
            {
                // Zero gives "False"; any other value, including a negative one, gives "True".
                return value == decimal.Zero == true ? "False" : "True";
            }
            else if (value == Math.Floor(value))
            {
                // If the value is a whole number, format it with "F0"
                return value.ToString("F0");
            }
            else
            {
                // Otherwise, trim the trailing zeros and decimal point
                string fixedValue = value.ToString($"F{MaxDecimalPlaces}");
                // With MaxDecimalPlaces 2, the value 3.10 is formatted as "3.10" and trimmed to
                // "3.1". With zero places the string is kept as it is, because trimming zeros from
                // a rounded result such as "30" would give "3".
                return MaxDecimalPlaces > 0 ? fixedValue.TrimEnd('0').TrimEnd('.') : fixedValue;
            }
        }
    }
}
