/*
 * Code-behind for a DataTemplate whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionalTrainingOverviewDataTemplate : DataTemplate
    {
        public OptionalTrainingOverviewDataTemplate()
        {
            // Loads the template's XAML content; without it the template stays empty.
            InitializeComponent();
        }
    }
}
