/*
 * Converts a bound byte array into an ImageSource for display. A null value, a value that is not a
 * byte array, or any failure while building the source returns null.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace quaveTix.Helper
{
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imgSource = null;
            if (value != null)
            {
                try
                {
                    // A value that is not a byte[] throws InvalidCastException here; the exception
                    // is swallowed and imgSource stays null.
                    byte[] imageAsBytes = (byte[])value;
                    var ms = new MemoryStream(imageAsBytes);
                    if (ms != null)
                    {
                        // The stream factory creates a new MemoryStream over the bytes for each
                        // call.
                        imgSource = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                    }
                }
                catch (InvalidCastException)
                {
                }
                catch (Exception)
                {
                }
            }

            return imgSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
