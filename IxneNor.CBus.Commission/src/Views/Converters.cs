using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace IxneNor.CBus.Commission.Converters
{
    /// <summary>
    /// True when the value is null.
    /// </summary>
    public class NullToBoolConverter : IValueConverter
    {
        public static NullToBoolConverter Default { get; } = new();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Gives the [Description] text of a support category (the group name in the support information list).
    /// </summary>
    public class SupportCategoryDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Enum category)
            {
                return value;
            }

            var field = category.GetType().GetField(category.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? category.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
