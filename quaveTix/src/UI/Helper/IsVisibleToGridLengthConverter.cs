/*
 * Turns a visibility flag into a grid row or column size: true yields the GridLength parsed from
 * the string parameter, while false or a non-bool value yields a zero absolute length.
 */
using System;
using System.Globalization;

namespace quaveTix.UI.Helper
{
	public class IsVisibleToGridLengthConverter : Xamarin.Forms.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo language)
		{
            if (value != null && value is bool)
            {
                bool flag = (bool)value;

                if (flag)
                {
                    // The param should contain a GridLength value

                    // Try converting the parameter to a GridLength
                    try
                    {
                        // The parameter is parsed in the invariant culture, so values such as
                        // "Auto", "*", "2*" or "120" work; only NotSupportedException is caught
                        // below, and other exceptions propagate.
                        return new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString(
                            parameter as string);
                    }
                    catch (NotSupportedException)
                    {
                        return new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Absolute);
                    }
                }
            }
                
            return new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Absolute);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
		{
			return null;
		}
	}
}
