/*
 * Lets a user pick a date range, load safety pass topics for a chosen user, select topics and
 * generate a safety ID card PDF that is then shown on a new page. The target user starts as the
 * signed-in user; if the user may create passes for others, a one-time dialog on first appearance
 * can switch to admin mode and load a user picker whose selection replaces userId. Loading topics
 * fills the topics list from SafetyPassManager after GetData succeeds, and each later load clears
 * the current selection. Selection state lives both on the Realm objects, changed inside DB
 * writes, and in selectedData with the view model counter, so both must be updated together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data.SafetyPass;
using quaveTix.Models.SafetyPass;
using quaveTix.Models.Users;
using quaveTix.UI.Helper.Pdf;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace quaveTix.UI.Views.Cockpit
{
	public partial class SafetyPassPage : ContentPage
	{
		private readonly SafetyPassPageViewModel viewModel;
		/// <summary>
		/// Rebuilt on every successful topic load, so the list view always gets a fresh collection.
		/// </summary>
		private ObservableCollection<Realms.RealmObject> safetyPassMetaData = new ObservableCollection<Realms.RealmObject>();
		/// <summary>
		/// Needs both the other-user permission and the "urAuswCreate" right; when false, the
		/// chooser dialog is never shown.
		/// </summary>
		private readonly bool userMayCreateAllUserSafetyPass;
		/// <summary>
		/// Holds the signed-in user's id until the user picker confirms another user; GetData and
		/// InitSafetyPassObject use it.
		/// </summary>
		private int userId;
		/// <summary>
		/// Keeps the chooser dialog to the first appearance, so returning from the PDF page does
		/// not ask again.
		/// </summary>
		private bool pageAlreadyAppeared;

		/// <summary>
		/// Mirrors which topics have IsSafetyPassSelected set; its size should match
		/// viewModel.SelectedTopicCount.
		/// </summary>
		private readonly IList<RSafetyPassListData> selectedData;
		public SafetyPassPage()
		{
			InitializeComponent();
			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
			Title = Localize.GetString("safety_pass_page_title");

			selectedData = new List<RSafetyPassListData>();

			userMayCreateAllUserSafetyPass = UserManager.MayCreateSafetyPassForOtherUser() && UserRightManager.HasRight("urAuswCreate", false);

			if (userMayCreateAllUserSafetyPass)
				SafetyPassManager.Instance.ResetAccessibleUsersListState();

			viewModel = new SafetyPassPageViewModel();
			BindingContext = viewModel;
			RUser user = new UserManager().GetUser();

			if (!(user is null))
			{
				userId = user.Id;
			}

			UserSelectionContentView.SetSingleSelectionOkCallback(selection =>
			{
				if (selection is RSafetyPassAccessibleUsers users)
					userId = users.Id;
			});
			UserSelectionContentView.SetCancelCallback(() => MainThread.InvokeOnMainThreadAsync(async () => await Navigation.PopAsync()));
			UserSelectionContentView.SetReloadCallback(LoadUsers);

			var safetyPassInstructionTemplate = new SafetyPassInstructionTemplate();
			TopicsCollectionViewContainer.SetDataTemplate(safetyPassInstructionTemplate);
			TopicsCollectionViewContainer.SetTapCallback(TopicSelectionTapped);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (userMayCreateAllUserSafetyPass && !pageAlreadyAppeared)
			{
				pageAlreadyAppeared = true;
				// On iOS the message text goes in the control argument with an empty msg,
				// elsewhere the reverse. A positive answer means "myself", so admin mode is turned
				// on only for the other choice, which also loads the user list.
				DependencyService.Get<IMessageHelper>().DisplayAlert(control: Device.RuntimePlatform == Device.iOS ? Localize.GetString("safety_pass_user_selection_dialog_msg") : string.Empty,
																	 msg: Device.RuntimePlatform == Device.iOS ? string.Empty : Localize.GetString("safety_pass_user_selection_dialog_msg"),
																	 possitiveButtonText: Localize.GetString("safety_pass_user_dialog_selection_myself"),
																	 negativeButtonText: Localize.GetString("safety_pass_user_dialog_selection_user"),
																	 possitiveCallback: async (t, self) =>
																	 {
																		 viewModel.IsAdminModeActive = !self;
																		 if (!self)
																			 await LoadUsers();
																	 },
																	 cancelable: false,
																	 useWriteAnimation: false);
			}
		}

		private void TopicSelectionTapped(string objectId)
		{
			Realms.RealmObject obj = TopicsCollectionViewContainer.GetItemSource()
															   .FirstOrDefault(i => ((RSafetyPassListData)i).ObjectId == objectId);

			if (obj is RSafetyPassListData safetyPassData)
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					// The item is a Realm object, so its properties may only be changed inside a
					// write transaction.
					DBManager.GetInstance()
							 .Write(() =>
							 {
								 safetyPassData.IsSafetyPassSelected = !safetyPassData.IsSafetyPassSelected;
								 safetyPassData.FrameBorderColor = safetyPassData.IsSafetyPassSelected ? Colors.SAM_CDC_HEX : Colors.SAM_COMPLEMENT_HEX;
							 });

					if (safetyPassData.IsSafetyPassSelected)
					{
						selectedData.Add(safetyPassData);
						viewModel.SelectedTopicCount++;
					}
					else
					{
						// Removal only happens if the item was tracked, so the counter cannot drop
						// below the number of selected items.
						if (selectedData.Contains(safetyPassData))
						{
							selectedData.Remove(safetyPassData);
							viewModel.SelectedTopicCount--;
						}
					}

					UpdateCreateButtonText();
				});
			}
		}

		private async Task LoadUsers()
		{
			UserSelectionContentView.SetLoadingView(true);
			// A short delay before the request, after the loading view has been turned on.
			await Task.Delay(100);
			SamResponse samResponse = await SafetyPassManager.Instance.GetAccessibleUsers();

			if (samResponse.Success)
			{
				// The list is read from the database only on success; on failure the picker keeps
				// its previous items.
				UserSelectionContentView.SetItemSource(new ObservableCollection<RSafetyPassAccessibleUsers>(SafetyPassManager.Instance.GetAccessibleUsersFromDb()));
			}

			UserSelectionContentView.SetLoadingView(false);
		}

		private async void ButtonShowTopics_OnTapped(object sender, EventArgs e)
		{
		    Device.BeginInvokeOnMainThread(() =>
		    {
		        ExpanderTimeSelection.IsExpanded = false;
		        ExpanderTopicSelection.IsVisible = true;
		        ExpanderTopicSelection.IsExpanded = true;
		        TopicsCollectionViewContainer.SetLoadingView(true);
		    });

			// Uses the current userId, which is either the signed-in user or the one last chosen
			// in the picker.
			SamResponse response = await SafetyPassManager.Instance.GetData(userId, viewModel.DateFromValue, viewModel.DateToValue);

			if (response.Success)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					viewModel.IsTopicListVisible = true;
					safetyPassMetaData = new ObservableCollection<Realms.RealmObject>();

					foreach (RSafetyPassListData data in SafetyPassManager.Instance.GetSafetyPasses())
					{
						safetyPassMetaData.Add(data);
					}

					TopicsCollectionViewContainer.SetItemSource(safetyPassMetaData);
					Device.BeginInvokeOnMainThread(() =>
					{
						TopicsCollectionViewContainer.SetLoadingView(false);
						// Select-all is enabled only if at least one topic was loaded.
						viewModel.IsSelectAllButtonEnabled = safetyPassMetaData.Any();
					});
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), response.Message, "Ok");
				});
			}

			// Runs after both success and failure, so an earlier selection never carries over to a
			// new date range or user.
			Device.BeginInvokeOnMainThread(() =>
			{
				selectedData.Clear();
				viewModel.SelectedTopicCount = 0;
				UpdateCreateButtonText();
				TopicsCollectionViewContainer.SetLoadingView(false);
			});
		}

		private void SelectAllButton_OnTapped(object sender, EventArgs args)
		{
			// The button's current text decides the action. If it shows the select label, every
			// item is selected, otherwise every item is cleared. For example, with three topics a
			// select sets the count to 3 and switches the text to the deselect label.
			bool select = viewModel.SelectAllButtonText == viewModel.SelectAllButtonLabel;
			selectedData.Clear();
			viewModel.SelectedTopicCount = 0;
			var dbManager = DBManager.GetInstance();

			foreach (object o in TopicsCollectionViewContainer.GetRootCollectionView.ItemsSource)
			{
				if (o is RSafetyPassListData listData)
				{
					dbManager.Write(() =>
					{
						listData.IsSafetyPassSelected = select;
						listData.FrameBorderColor = select ? Colors.SAM_CDC_HEX : Colors.SAM_COMPLEMENT_HEX;
					});

					if (select)
					{
						selectedData.Add(listData);
						viewModel.SelectedTopicCount++;
					}
				}
			}

			viewModel.SelectAllButtonText = select ? viewModel.DeselectAllButtonLabel : viewModel.SelectAllButtonLabel;
			UpdateCreateButtonText();
		}

		/// <summary>
		/// Zero selected gives just the base text, and two selected gives the base text followed by
		/// "(2)".
		/// </summary>
		private void UpdateCreateButtonText()
		{
			ButtonGeneratePdf.Text =
				viewModel.SelectedTopicCount > 0 ? $"{viewModel.GeneratePdfText} ({viewModel.SelectedTopicCount})" : viewModel.GeneratePdfText;
		}

		private async void ButtonGeneratePdf_OnTapped(object sender, EventArgs args)
		{
			Realms.Realm realm;
			// Builds the card record from the target user and the selected topics, and returns its
			// object id for the PDF generator.
			string safetyIdCardObjectId = SafetyPassManager.Instance
														.InitSafetyPassObject(userId,
																			  selectedData);

			PdfGenerator pdfGenerator = new PdfGenerator();
			(bool generated, RSafetyIdCard pdfMetaData) = await pdfGenerator.GenerateSafetyIdCard(safetyIdCardObjectId);

			if (generated)
			{
				realm = DBManager.GetInstance();
				realm.Write(() =>
				{
					// The second argument makes Add update an existing object with the same
					// primary key rather than failing.
					realm.Add(pdfMetaData, true);
				});

				// The PDF is expected in the app data directory under the file name stored in the
				// metadata. If generation fails, the page stays as it is.
				string FilePath = FileSystem.AppDataDirectory + "/";
				string FileName = pdfMetaData.FileName;

				await Navigation.PushAsync(new SafetyPassDisplayPage($"{FilePath}{FileName}", safetyIdCardObjectId));
			}
		}
	}
}
