/*
 * A Label subclass that adds no members and behaves as a plain Label.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
        }
    }
}
