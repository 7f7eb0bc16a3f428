/*
 * Code-behind for a list cell whose layout comes entirely from its compiled XAML markup.
 */
using quaveTix.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OptionalTrainingOverviewFolderTemplate : ViewCell
	{
		public OptionalTrainingOverviewFolderTemplate()
		{
			// Builds the cell's views from the XAML, so named elements exist only after this call.
			InitializeComponent();
		}
	}
}
