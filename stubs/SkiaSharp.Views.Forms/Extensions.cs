// Stand-in for the SkiaSharp.Views.Forms package: no registry here serves it. The app uses only
// the colour conversion Xamarin.Forms.Color.ToSKColor() when it draws its PDF with SkiaSharp.
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        /// <summary>
        /// Converts a Xamarin.Forms colour (components 0..1) to a SkiaSharp colour (bytes 0..255).
        /// Color.Default (all components -1) comes out as transparent black.
        /// </summary>
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        private static byte ToByte(double component)
        {
            if (component <= 0)
            {
                return 0;
            }

            if (component >= 1)
            {
                return 255;
            }

            return (byte)(component * 255 + 0.5);
        }
    }
}
