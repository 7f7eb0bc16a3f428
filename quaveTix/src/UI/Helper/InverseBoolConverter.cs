/*
 * Negates a bool in both binding directions, so true becomes false and false becomes true; a value
 * that is not a bool yields false either way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool bValue)
            {
                return !bValue;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool bValue)
            {
                return !bValue;
            }

            return false;
        }
    }
}
