/*
 * Holds shared, read-only colors for code to use.
 */
using Xamarin.Forms;

namespace quaveTix.UI
{
    public static class ExportedColors
    {
        public static readonly Color AccentColor = Color.FromHex("#61b23a");
        /// <summary>
        /// Opaque white, with each 0–255 channel at 255.
        /// </summary>
        public static readonly Color InverseTextColor = Color.FromRgba(255, 255, 255, 255);
    }
}
