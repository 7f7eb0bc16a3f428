/*
 * Defines a DataTemplate compiled from its paired XAML markup, which supplies the template's
 * content.
 */
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.CollectionViews;
    using Color = Xamarin.Forms.Color;

namespace quaveTix.UI.Views.Cockpit
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SafetyPassInstructionTemplate : DataTemplate
	{
		public SafetyPassInstructionTemplate ()
		{
			// Loads the compiled XAML into this template; without it, the template has no
			// markup-defined content.
			InitializeComponent ();
		}
	}
}
