using System;
using System.Threading.Tasks;
using quaveTix.Helper;
using quaveTix.Models;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel;
using quaveTix.UI.ViewModel.TerminalMode;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Suggestions
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SuggestionOverviewPage : SEContentPage
	{
		private SuggestionOverviewViewModel viewModel;

		/// <summary>
		/// placeObjectId may be null and is passed through to the view model.
		/// </summary>
		public SuggestionOverviewPage(string placeObjectId = null) : base (true, true)
		{
			InitializeComponent();

			viewModel = new SuggestionOverviewViewModel(placeObjectId);
			BindingContext = viewModel;
			Title = viewModel.Title;
			// Starts busy so the list stays hidden until RefreshCommand in OnAppearing has loaded
			// data.
			viewModel.IsBusy = true;

            // using a tap gesture recognizer will catch taps on padding and margin as well -> has a larger touch area
            lvSuggestionOverview.GestureRecognizers.Add(new TapGestureRecognizer { });
			viewModel.SetSuggestionTappedEvent(OnSuggestionTapped);
			viewModel.SetEnableToolbarAction(EnableToolbar);
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

			// loading data is done in RefreshCommand - it is called here to make sure anything is loaded when coming back
			// e.g. when processing a suggestion (distribution calculated etc.)
			viewModel.RefreshCommand.Execute(viewModel);
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

			// clear suggestion overview on page close (otherwise the tapped suggestion would be shown again when coming back)
			viewModel.IsBusy = true;
        }

		private void OnSuggestionTapped(object sender, SuggestionItem suggestionItem)
		{
			// Taps during a pull-to-refresh are ignored, since the item may belong to a list about
			// to be replaced.
			if (viewModel.IsRefreshing)
            {
				return;
            }

			Device.BeginInvokeOnMainThread(async () => {
				// Toolbar is disabled for the duration of the navigation.
				EnableToolbar(false);

				viewModel.IsBusy = true;
				// Hides the list and shows the busy indicator, then waits briefly so that state
				// can render before the push; the push is not awaited by the tap handler.
				await Task.Delay(100);

				await Navigation.PushAsync(new TerminalSuggestionPage(new TerminalSuggestionViewModel(), suggestionObjectId: suggestionItem.ObjectId));
			});
		}
	}
}
