/*
 * Settings page bound to a SettingsViewModel that hides the password section when password change
 * is disabled, keeps the dashboard item count between 1 and 50, clears the file cache, and lets
 * the user pick places for offline risk assessment through a multi-select overlay. At the root of
 * the navigation stack, leaving the page by the hardware back button takes two presses, counted in
 * a static field that is reset when the page disappears. The offline toggle is ignored until
 * OnAppearing has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quaveTix.Core;
using static quaveTix.Core.PlaceManager;
using quaveTix.Manager.data;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.Password;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
	using LocalizationPortableLib;

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        readonly SettingsViewModel viewModel;
        /// <summary>
        /// Static, so it is shared by every Settings instance: the first back press at the root
        /// shows a hint and sets it to 1, and the next press goes to the base handler.
        /// </summary>
        static   int               _androidHardwareBackClickCounter;
        bool                       ignorePushToggleEvent;

        PlaceSelectionOverlayContentView placeSelectionOverlayContentView;

        bool isPageInitialized;
		public Settings()
        {
            InitializeComponent();

            // The view model gets HideLoadingSpinner as a callback for ending its loading state.
            viewModel = new SettingsViewModel (HideLoadingSpinner);

            BindingContext = viewModel;
			Title = Localize.GetString("settings_page_headline");

            if (!viewModel.IsPasswordChangeEnabled)
            {
                tableView.Root.Remove (sectionPassword);
            }

            // Multi-selection makes the overlay report a List of places rather than a single item.
            placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView (PlaceModule.none, gridOverlay);
            placeSelectionOverlayContentView.EnableMultiSelection (true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            isPageInitialized = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _androidHardwareBackClickCounter = 0;
        }

        void Handle_ViewCell_Stack_Tapped(object sender, EventArgs e)
        {
        }

		protected override bool OnBackButtonPressed()
        {
            if (_androidHardwareBackClickCounter > 0)
            {
                return base.OnBackButtonPressed();
            }
            else if (Navigation?.NavigationStack != null)
            {
                // Only a root page shows the hint; with a deeper stack the press pops normally.
                if (Navigation.NavigationStack.Count == 1)
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("about_page_android_hw_back_button_press_hint"), true);
                    _androidHardwareBackClickCounter++;
                    return true;
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        void Handle_DashboardItemCountEntryChanged(object sender, TextChangedEventArgs eventArgs)
        {
            // Clamps to 1..50, so 75 becomes 50 and 0 or -3 becomes 1.
            if (viewModel.DashboardCount > 50)
            {
                viewModel.DashboardCount = 50;
            }
            else if (viewModel.DashboardCount <= 0)
            {
                viewModel.DashboardCount = 1;
            }
        }

        void Handle_DashboardItemCountEntryFocus(object sender, FocusEventArgs e)
		{
		}

        void Handle_DashboardItemCountEntryUnfocus(object sender, FocusEventArgs e)
		{
			Entry entry = sender as Entry;
			// An emptied entry falls back to the maximum of 50 when focus leaves it.
			if (entry != null && string.IsNullOrWhiteSpace (entry.Text))
			{
				viewModel.DashboardCount = 50;
			}
		}

		private async void OnClearCache(object sender, EventArgs eventArgs)
		{
			await FileCacheManager.Instance.ClearCache(gridRoot);
			// Refreshes the cache size label and button visibility after the clear.
			viewModel.RaisePropertyChanged("LabelCacheSize");
			viewModel.RaisePropertyChanged("IsClearCacheButtonVisible");
        }

        private async void OnChangePassword(object sender, EventArgs eventArgs)
		{
			var pwChangePage = new PasswordChangePage();
			await Navigation.PushAsync(pwChangePage);
        }

		void HideLoadingSpinner()
		{
			// Marshals to the main thread so the bound IsLoading change happens on the UI thread.
			Device.BeginInvokeOnMainThread(() => viewModel.IsLoading = false);
		}

		void OnOfflineRiskAssessmentToggled(object sender, ToggledEventArgs eventArgs)
		{
			// Reacts only when switched on; the info alert is shown before the place overlay.
			if (isPageInitialized && eventArgs.Value)
			{
				DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInfo, viewModel.MessageOfflinePlaces, viewModel.LabelOk, string.Empty);

				placeSelectionOverlayContentView.Show(OnOfflineRiskAssessmentPlacesSelected);
			}
		}

        void OnOfflineRiskAssessmentPlacesSelected(object sender, SelectedItemChangedEventArgs eventArgs)
		{
			// Any other selection type is ignored; a list replaces the stored place ids wholesale.
			var selectedItem = eventArgs.SelectedItem as List<RPlace>;
			if (selectedItem != null)
			{
				OfflineSettingsManager.Instance.RiskAssessmentPlaceIds = selectedItem.Select(p => p.pId).ToList();
			}
		}
	}
}
