/*
 * Turns any bound value into display text, mapping null to an empty string and everything else to
 * its ToString result; converting back yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
	public class BindingPropertyToStringConverter : IValueConverter
	{

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
				if(value == null)
				{
					return string.Empty;
				}
				return value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
