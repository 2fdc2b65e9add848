/*
 * Maps a bound value and a grid name, passed as the converter parameter, to Visible or Collapsed,
 * so one converter can drive several grids. An Application value picks which device grid shows
 * from its address, and a null value shows only "GroupGrid".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views
{
    public class GridVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no value, only "GroupGrid" is shown; any other parameter falls through to
            // Collapsed.
            if (parameter != null && parameter is string && value == null && ((string)parameter).Equals("GroupGrid"))
            {
                return Visibility.Visible;
            }
            else if (parameter != null && parameter is string && value != null && value is IxneNor.CBus.Models.Application)
            {
                var app = value as IxneNor.CBus.Models.Application;
                // Example: an Application at the measurement address shows "DeviceGrid" but not
                // "EELDeviceGrid". "GroupGrid" shows for every Application through the last
                // branch.
                if ((app.Address == CBusConstants.APPLICATION_ADDRESS_ERROR_REPORTING || app.Address == CBusConstants.APPLICATION_ADDRESS_MEASUREMENT) && ((string)parameter).Equals("DeviceGrid"))
                {
                    return Visibility.Visible;
                }
                else if (app.Address == CBusConstants.APPLICATION_ADDRESS_EMERGENCY_EXIT && ((string)parameter).Equals("EELDeviceGrid"))
                {
                    return Visibility.Visible;
                }
                else if (((string)parameter).Equals("GroupGrid"))
                {
                    return Visibility.Visible;
                }
            }
            // Reached by a non-string parameter, a non-Application value, or an unmatched grid
            // name.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only: DoNothing tells the binding to leave the source value untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
