/*
 * Splits a display string at its first ')' found from index 1 onward. The parameter "group"
 * returns the part up to and including that bracket, and "main" returns the rest. Any other
 * parameter, a non-string input or a missing bracket gives an empty string, and converting back is
 * ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxneNor.CBus.Commission.Views
{
    public class DisplayValueSplitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resultStr = string.Empty;
            // The onlyone that converter supports is string
            if (parameter != null && value != null && value is string && parameter is string str)
            {
                string mainStr = value as string;

                // In case of null string
                if (string.IsNullOrEmpty(mainStr))
                {
                    return resultStr;
                }

                // Find (X) main
                var index = mainStr.IndexOf(')', 1);
                
                // Can't find
                if (index < 1)
                {
                    // IndexOf returns -1 or a value of at least 1 here, so this only triggers when
                    // no ')' follows the first character.
                    return resultStr;
                }
                
                // Example: "(3) Lights" finds ')' at 2, so "group" yields "(3)" and "main" yields
                // " Lights" with its leading space kept.
                switch (str)
                {
                    case "main":
                        resultStr = mainStr.Substring(index + 1);
                        break;

                    case "group":
                        resultStr = mainStr.Substring(0, index + 1);
                        break;
                }
            }
            
            return resultStr;
        }

        /// <summary>
        /// Binding.DoNothing leaves the source value unchanged, so this converter only works one
        /// way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
