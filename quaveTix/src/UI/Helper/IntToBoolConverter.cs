/*
 * Maps an int to true only when it is positive: 3 gives true, while 0, -1 or any non-int value
 * give false; converting back yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int nrValue)
            {
                return nrValue > 0;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
