/*
 * Xamarin.Forms page that binds a license view model, sets a localized title, and loads the view
 * model's content on every appearance rather than once in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Core;
using LocalizationPortableLib;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : ContentPage
    {
        private LicenseViewModel viewModel;
        public LicensePage()
        {
            InitializeComponent();
            viewModel = new LicenseViewModel();
            // XAML bindings resolve against this view model.
            BindingContext = viewModel;
            Title = Localize.GetString("license_title");
        }

		protected override void OnAppearing()
		{
            base.OnAppearing();
            viewModel.InitContent();
		}

	}
}
