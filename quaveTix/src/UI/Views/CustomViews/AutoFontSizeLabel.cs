/*
 * A Label subclass whose only addition is a public constant of 0.5.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class AutoFontSizeLabel: Label
    {
        public const float MINIMUM_SCALE_FACTOR = 0.5f;

        public AutoFontSizeLabel()
        {
        }
    }
}
