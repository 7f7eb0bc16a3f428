/*
 * Shows a filterable list of checkups fed by the shared ArbMedCheckupManager: while visible, the
 * page subscribes to the manager's events, asks it to load, and passes the loaded ids to the view
 * model. A remote load runs on first appearance and through the refresh callback given to the view
 * model. After returning from the details page, only a local load runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using Xamarin.Forms;
using quaveTix.Models;
using quaveTix.UI.Views.Cockpit;

namespace quaveTix.UI
{
	public partial class ArbMedCheckupOverviewPage : SEContentPage
	{
		readonly ArbMedCheckupOverviewViewModel viewModel;
		/// <summary>
		/// Set once a tap opens the details page and never cleared, so every later OnAppearing
		/// skips the remote fetch.
		/// </summary>
		bool alreadyAppeared;

		public ArbMedCheckupOverviewPage() : base(withScanButton: true, withUserAndPlace: true)
		{
			InitializeComponent();

			viewModel = new ArbMedCheckupOverviewViewModel(OnRefresh);
			BindingContext = viewModel;

			var filterButton = new ToolbarItem
			{
				Priority = 0,
				IconImageSource = "ic_filter_list_white.png",
				Command = new Command(DisplayFilterActionSheet)
			};

			ListViewArbMedCheckupOverview.ItemTapped += async (sender, eventArgs) =>
			{
				// The overlay covers the list until the details page has been pushed.
				await EnableLoadingOverlay();

				var arbMedCheckupOverview = eventArgs.Item as RArbMedCheckupOverview;

				if (arbMedCheckupOverview != null)
				{
					await Navigation.PushAsync(new ArbMedCheckupDetailsPage(arbMedCheckupOverview.Id));
					alreadyAppeared = true;
				}

				await EnableLoadingOverlay(false);
			};

			ToolbarItems.Add(filterButton);
			Title = viewModel.LabelPageTitle;
		}

		async Task EnableLoadingOverlay(bool enable = true)
		{
			// The visibility change is posted to the main thread, and the 100 ms delay gives it
			// time to render before the awaited work continues.
			await Task.Run(async () =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					GridLoadingOverlay.IsVisible = enable;
				});
				await Task.Delay(100);
			});
		}

		async Task OnRefresh()
		{
			await Load(loadRemote: true);
		}

		void OnObjectIdsLoaded(object sender, List<string> objectIds)
		{
			viewModel.InitList(objectIds);
		}

		void OnErrorOccured(object sender, string errorMsg)
		{
			DependencyService.Get<IMessageHelper>().DisplayToast(errorMsg);
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// The manager is a singleton: only the page on screen listens, so an earlier overview
			// neither fills its list nor shows the toast again.
			ArbMedCheckupManager.Instance.ObjectIdsLoaded += OnObjectIdsLoaded;
			ArbMedCheckupManager.Instance.ErrorOccured += OnErrorOccured;

			// A remote load runs only on first appearance; a return from details reloads locally.
			await Load(loadRemote: !alreadyAppeared);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ArbMedCheckupManager.Instance.ObjectIdsLoaded -= OnObjectIdsLoaded;
			ArbMedCheckupManager.Instance.ErrorOccured -= OnErrorOccured;
		}

		async Task Load(bool loadRemote = false)
		{

			if (loadRemote)
			{
				await EnableLoadingOverlay();
			}

			// Results come back only through the ObjectIdsLoaded and ErrorOccured handlers
			// attached in OnAppearing.
			await ArbMedCheckupManager.Instance.LoadForUI(loadRemote: loadRemote);

			if (loadRemote)
			{
				await EnableLoadingOverlay(false);

			}
		}

		private void DisplayFilterActionSheet()
		{
			string[] actions = {
				viewModel.LabelFilterShowAll,
				viewModel.LabelLiability,
				viewModel.LabelEligibility,
				viewModel.LabelOffer
			};

			DependencyService.Get<IMessageHelper>().DisplayActionSheet(
				viewModel.LabelFilterHeadline,
				viewModel.LabelCancel,
				null,
				actions,
				(string result) =>
				{
					// Dismissing the sheet returns the cancel label, which must not be applied as
					// a filter.
					if (result != viewModel.LabelCancel)
						viewModel.FilterList(result);
				}
			);
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var myListView = sender as ListView;
			if (myListView != null)
			{
				// Clearing the selection keeps the row from staying highlighted; taps are handled
				// by ItemTapped.
				myListView.SelectedItem = null;
			}
		}
	}
}
