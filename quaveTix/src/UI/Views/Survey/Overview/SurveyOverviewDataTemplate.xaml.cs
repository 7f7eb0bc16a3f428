/*
 * Xamarin.Forms data template whose content comes from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey.Overview {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyOverviewDataTemplate : Xamarin.Forms.DataTemplate {
		public SurveyOverviewDataTemplate () {
			// Loads the XAML-declared content into this template.
			InitializeComponent ();
		}
	}
}
