using System.Collections.Generic;

namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// Helper class to store measurement unit information
    /// </summary>
    public class MeasurementLogDataHelper
    {
        /// <summary>
        /// Measurement units keyed by unit code, with their number of decimal places and symbol
        /// </summary>
        public static Dictionary<string, MeasurementUnitAndDecimal> MeasuremeUnitsWithDecimalValue = new Dictionary<string, MeasurementUnitAndDecimal>()
        {
            { "00", new MeasurementUnitAndDecimal("00", "°C", 1, "°C") },
            { "01", new MeasurementUnitAndDecimal("01", "Amps", 3, "A") },
            { "02", new MeasurementUnitAndDecimal("02", "Angle (degrees)", 1, "°") },
            { "03", new MeasurementUnitAndDecimal("03", "Coulomb", 3, "C") },
            { "04", new MeasurementUnitAndDecimal("04", "True/False", 0, "") },
            { "05", new MeasurementUnitAndDecimal("05", "Farads", 6, "F") },
            { "06", new MeasurementUnitAndDecimal("06", "Henrys", 6, "H") },
            { "07", new MeasurementUnitAndDecimal("07", "Hertz", 1, "Hz") },
            { "08", new MeasurementUnitAndDecimal("08", "Joules", 1, "J") },
            { "09", new MeasurementUnitAndDecimal("09", "Katal", 9, "kat") },
            { "0A", new MeasurementUnitAndDecimal("0A", "Kg/m³", 3, "kg/m³") },
            { "0B", new MeasurementUnitAndDecimal("0B", "Kilograms", 3, "kg") },
            { "0C", new MeasurementUnitAndDecimal("0C", "Litres", 3, "L") },
            { "0D", new MeasurementUnitAndDecimal("0D", "Litres per hour", 3, "L/hr") },
            { "0E", new MeasurementUnitAndDecimal("0E", "Litres per minute", 3, "L/min") },
            { "0F", new MeasurementUnitAndDecimal("0F", "Litres per second", 3, "L/s") },
            { "10", new MeasurementUnitAndDecimal("10", "Lux", 3, "lx") },
            { "11", new MeasurementUnitAndDecimal("11", "Metres", 3, "m") },
            { "12", new MeasurementUnitAndDecimal("12", "Metres per minute", 3, "m/min") },
            { "13", new MeasurementUnitAndDecimal("13", "Metres per second", 3, "m/s") },
            { "14", new MeasurementUnitAndDecimal("14", "Metres/s²", 3, "m/s²") },
            { "15", new MeasurementUnitAndDecimal("15", "Mole", 6, "mol") },
            { "16", new MeasurementUnitAndDecimal("16", "Newton metre", 3, "N m") },
            { "17", new MeasurementUnitAndDecimal("17", "Newtons", 3, "N") },
            { "18", new MeasurementUnitAndDecimal("18", "Ohms", 3, "Ω") },
            { "19", new MeasurementUnitAndDecimal("19", "Pascal", 3, "Pa") },
            { "1A", new MeasurementUnitAndDecimal("1A", "Percent", 2, "%") },
            { "1B", new MeasurementUnitAndDecimal("1B", "Decibels", 2, "dB") },
            { "1C", new MeasurementUnitAndDecimal("1C", "PPM", 1, "PPM") },
            { "1D", new MeasurementUnitAndDecimal("1D", "RPM", 1, "RPM") },
            { "1E", new MeasurementUnitAndDecimal("1E", "Second", 2, "s") },
            { "1F", new MeasurementUnitAndDecimal("1F", "Minutes", 2, "min") },
            { "20", new MeasurementUnitAndDecimal("20", "Hours", 2, "hr") },
            { "21", new MeasurementUnitAndDecimal("21", "Sieverts", 6, "Sv") },
            { "22", new MeasurementUnitAndDecimal("22", "Steradian", 6, "sr") },
            { "23", new MeasurementUnitAndDecimal("23", "Tesla", 6, "T") },
            { "24", new MeasurementUnitAndDecimal("24", "Volts", 3, "Volts") },
            { "25", new MeasurementUnitAndDecimal("25", "Watt hours", 3, "Wh") },
            { "26", new MeasurementUnitAndDecimal("26", "Watts", 3, "W") },
            { "27", new MeasurementUnitAndDecimal("27", "Webers", 6, "Wb") },
            { "FE", new MeasurementUnitAndDecimal("FE", "No units", 0, "N/A") }
        };
    }
}
