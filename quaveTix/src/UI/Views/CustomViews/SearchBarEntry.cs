/*
 * An Entry subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class SearchBarEntry : Entry
    {
        public SearchBarEntry() : base()
        {

        }
    }
}
