using System;
using System.Globalization;
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    /// <summary>
    /// Negates a bool in both directions. Any value that is not a bool, null included, becomes
    /// false either way: true gives false, false gives true, and null gives false.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && !(bool)value;
        }
    }
}
