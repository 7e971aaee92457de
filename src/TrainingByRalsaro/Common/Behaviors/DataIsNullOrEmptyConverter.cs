/*
 * Binding converter that gives true for null or an empty string and false for anything else,
 * including non-string objects and whitespace-only strings. ConvertBack throws, so only one-way
 * bindings can use it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    public class DataIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is null || (value is string && ((string)value).Length == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
