/*
 * A routing effect resolved by the name passed to base, carrying a corner radius.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.Testpages
{
    public class TestEffect : RoutingEffect
    {
        public TestEffect() : base("quaveTix.EntryOutlineEffect") { }
        public float CornerRadius { get; set; }
    }
}
