/*
 * A ViewCell whose content comes from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews.UserSelection.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserSelectionUserTemplate : ViewCell
	{
		public UserSelectionUserTemplate()
		{
			// Builds the cell's view from the XAML; without this call the cell shows nothing.
			InitializeComponent();
		}
	}
}
