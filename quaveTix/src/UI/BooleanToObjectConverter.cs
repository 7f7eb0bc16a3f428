/*
 * Binding converter that maps a bool to one of two configurable objects, and maps back by
 * comparing a string with TrueValue.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace quaveTix.UI
{
    public class BooleanToObjectConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool values give null, not FalseValue.
            if (!(value is bool))
                return null;

            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input, null included, converts back to false. A string gives true only
            // when TrueValue is an equal string.
            if (!(value is string))
                return false;

            return ((string)value).Equals(TrueValue);
        }
    }
}
