/*
 * Data template whose layout comes from its paired, compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrainingOverviewTemplate : DataTemplate
	{
		public TrainingOverviewTemplate()
		{
			// Loads that markup; without it the template is empty.
			InitializeComponent();
		}
	}

}
