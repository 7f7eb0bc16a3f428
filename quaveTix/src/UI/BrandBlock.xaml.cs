/*
 * Loads the brand view from XAML and binds it to a view model that is given this view's
 * Navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace quaveTix.UI
{
	public partial class BrandBlock : ContentView
	{
		public BrandBlock()
		{
			InitializeComponent();
			BindingContext = new BrandBlockViewModel(Navigation);
		}
	}
}
