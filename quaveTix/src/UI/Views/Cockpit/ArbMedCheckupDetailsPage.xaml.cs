/*
 * Shows one checkup's details by building a view model from the checkup id, binding the page to it
 * and taking the page title from it.
 */
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Cockpit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArbMedCheckupDetailsPage : ContentPage
    {
        private ArbMedCheckupDetailsViewModel viewModel;

        public ArbMedCheckupDetailsPage(int checkupId)
        {
            InitializeComponent();

            this.viewModel = new ArbMedCheckupDetailsViewModel(checkupId);
            this.BindingContext = this.viewModel;

            // Copies the title once, so later changes to the view model's Title do not reach the
            // page through this line.
            this.Title = this.viewModel.Title;
        }
    }
}
