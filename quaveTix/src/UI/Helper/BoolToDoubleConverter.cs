using System;
using System.Globalization;

namespace quaveTix.UI.Helper
{
   	public class BoolToDoubleConverter : Xamarin.Forms.IValueConverter
	{
        /// <summary>
        /// Maps a bool to one of two numbers given in the converter parameter, e.g. '0;160' gives 0
        /// for false and 160 for true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            if (value != null && value is bool)
            {
                var flag = (bool)value;

                // The param should contain two double values seperated by ';'
                // e.g. '0;160' the first value defines the output for the case 'false' the second for 'true'

                try
                {
                    if (parameter is string p)
                    {
                        // Remove leading and trailing white spaces from the string
                        // Split the parameter string
                        var doubleStrings = p.Trim().Split(';');

                        // Try converting the output values to double
                        // Use the invariant culture to allow the usage of '.'as seperator in double values

                        if (doubleStrings.Length == 2

                            && double.TryParse(
                                   doubleStrings[0].Replace(",", "."),
                                   NumberStyles.AllowDecimalPoint,
                                   System.Globalization.CultureInfo.InvariantCulture,
                                   out var outputFalse)

                            && double.TryParse(
                                   doubleStrings[1].Replace(",", "."),
                                   NumberStyles.AllowDecimalPoint,
                                   System.Globalization.CultureInfo.InvariantCulture,
                                   out var outputTrue))
                            
                        {
                            // Use the right output value do return
                            return flag ? outputTrue : outputFalse;
                        }
                    }
                }
                catch (NotSupportedException)
                {
                    return 0;
                }
            }
            
            // Returned for a non-bool value, a missing or non-string parameter, a part count other
            // than two, or any part that fails to parse; note it is an int 0, not a double.
            return 0;
   	    }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            return null;
        }
	}
}
