/*
 * A ContentPage subclass that adds no members beyond an empty constructor.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class LandscapeContentPage : ContentPage
    {
        public LandscapeContentPage()
        {

        }
    }
}
