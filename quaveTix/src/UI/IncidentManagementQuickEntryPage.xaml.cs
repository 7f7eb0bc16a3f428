/*
 * Runs an incident quick-entry form as a Xamarin.Forms page with a strip of tabs that the user
 * steps through like a wizard. The constructor builds the view model, links any attachments passed
 * in to the quick entry's object id, and creates overlay views that share gridOverlay. On the
 * first OnAppearing, the incident type is chosen: either the default type is loaded at once or a
 * list overlay lets the user pick one. After that, SetupConfiguration and CreateTabItems build the
 * tabs as a linked chain, and the bottom bar gets previous and next items. Body parts are picked
 * through the list overlay or through a modal graphic page. For the graphic page, a flag makes the
 * next OnAppearing call OnInjuryTypeSelectionOk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.IncidentManagement;
using quaveTix.UI.Views.IncidentManagement.BodyPartSelection;
using quaveTix.UI.Views.IncidentManagement.Templates;
using quaveTix.Models.IncidentManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI {
	public partial class IncidentManagementQuickEntryPage : SEContentPage {
		/// <summary>
		/// Serves as the page's BindingContext and holds the field values and tab state.
		/// </summary>
		readonly IncidentManagementQuickEntryViewModel viewModel;
		readonly PlaceSelectionOverlayContentView placeSelectionOverlayContentView;
		readonly IncidentManagementInitialBodyPartSelectionPage initialBodyPartSelectionPage;
		readonly UserSelectionContentView personSelectionContentView;
		readonly DeletionListOverlayContentView deletionListOverlayContentView;
		readonly IncidentManagementInjuryOverviewContentView injuryOverviewContentView;
		readonly InfoOverlayView infoOverlayView;
		/// <summary>
		/// One overlay instance serves the incident type, extended location and body part lists;
		/// the constructor injects the other-body-parts buttons as its additional top and bottom
		/// content.
		/// </summary>
		ListSelectionOverlayContentView listSelectionOverlay;
		DataTemplate potentialTemplate;
		/// <summary>
		/// Set just before the graphic body-part page is pushed; OnAppearing clears it when this
		/// page shows again and then calls OnInjuryTypeSelectionOk once.
		/// </summary>
		bool graphicBodyPartSelectionTapped;
		int attachmentsMenuItemIndex;
		int numAttachments;
		/// <summary>
		/// OnAppearing runs again each time a modal page closes, so this flag limits type selection
		/// and bottom bar setup to the first appearance.
		/// </summary>
		bool pageAlreadyAppeared;
		/// <summary>
		/// Indices returned by BottomBar.AddItem, used later to enable the item or change its icon.
		/// </summary>
		int previousTabBottomBarIndex;
		int nextTabBottomBarIndex;
		ButtonContentView buttonShowOtherInjuries;
		ButtonContentView buttonShowOtherInjuriesBack;
		IncidentManagementQuickEntryViewModel.TabItem lastActiveTabItem;
		IncidentManagementInjuryTypeSelectionContentView typeSelectionContentView;
		EntryContentView entryNewInjury;

		public IncidentManagementQuickEntryPage(List<RAttachment> attachments = null) : base(true, true) {
			InitializeComponent();
			EnableQueueMessage(false);
			HideConnectivityStatusToolbarItem();

			// The view model gets the page's ShowOtherBodyParts and ShowBodyParts as callbacks.
			viewModel = new IncidentManagementQuickEntryViewModel(ShowOtherBodyParts, ShowBodyParts);
			BindingContext = viewModel;
			// Stays true until a type is settled in OnEntryTypeSelectionTapped or OnTypeSelected.
			viewModel.IsBusy = true;
			AttachmentManager.Instance.AssignRelatedObjectIdToAttachments(attachments, viewModel.QuickEntry.ObjectId, typeof(RIncidentManagementQuickEntry), "acc_entry_details");
			Title = viewModel.Title;
			// init overlay views
			placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.accident_fastentry, gridOverlay);
			placeSelectionOverlayContentView.ShowMostSearchedListButton(true);
			initialBodyPartSelectionPage = new IncidentManagementInitialBodyPartSelectionPage();
			listSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);
			personSelectionContentView = new UserSelectionContentView(gridOverlay);
			deletionListOverlayContentView = new DeletionListOverlayContentView(gridOverlay);
			injuryOverviewContentView = new IncidentManagementInjuryOverviewContentView(gridOverlay);
			infoOverlayView = new InfoOverlayView();
			potentialTemplate = new DataTemplate(typeof(ListSelectionOverlayPotentialTemplate));
			// max date "fix"
			entryDate.SetMaxDate(DateTime.Today);
			entryBirthday.SetMaxDate(DateTime.Today);
			entryEmployedAsDate.SetMaxDate(DateTime.Today);
			entryStoppedWorkingDate.SetMaxDate(DateTime.Today);
			entryRestartedWorkingDate.SetMaxDate(DateTime.Today);
			SetupTapGestureRecognizers();
			SetupConfiguration();
			// These three views are removed from gridRoot first so that the overlay becomes their
			// only parent when they are added below.
			gridRoot.Children.Remove(buttonOtherBodyPartsTop);
			gridRoot.Children.Remove(buttonOtherBodyPartsBottom);
			gridRoot.Children.Remove(slOtherBodyPartsBottom);
			// Set before the buttons are injected so that their bindings resolve against the view
			// model.
			listSelectionOverlay.SetAdditionalContentBindingContext(viewModel);
			// inject additional content
			listSelectionOverlay.AddAdditionalTopContent(buttonOtherBodyPartsTop);
			listSelectionOverlay.AddAdditionalBottomContent(buttonOtherBodyPartsBottom);
			listSelectionOverlay.AddAdditionalBottomContent(slOtherBodyPartsBottom);
		}

		/// <summary>
		/// Called from the constructor and again once a type is known. Each call clears the
		/// injuries held by the manager singleton and creates a new typeSelectionContentView. It
		/// then moves each button grid out of gridEntries into the header grid of its entry view.
		/// </summary>
		void SetupConfiguration() {
			IncidentManagementInjuryManager.Instance.ClearInjuries();
			viewModel.SetupSystemConfiguration();
			typeSelectionContentView = new IncidentManagementInjuryTypeSelectionContentView(gridOverlay);
			// injury configuration
			gridEntries.Children.Remove(gridInjuryButtons);
			entryInjuries.TopEntryGrid.Children.Add(gridInjuryButtons);
			// attachment configuration
			gridEntries.Children.Remove(gridAttachmentButtons);
			entryAttachments.TopEntryGrid.Children.Add(gridAttachmentButtons);
			// first aid configuration
			gridEntries.Children.Remove(gridFirstAidButtons);
			entryFirstAid.TopEntryGrid.Children.Add(gridFirstAidButtons);
			// additional users configuration
			gridEntries.Children.Remove(gridAdditionalUsersButtons);
			entryAdditionalUsers.TopEntryGrid.Children.Add(gridAdditionalUsersButtons);
			// witnesses configuration
			gridEntries.Children.Remove(gridWitnessesButtons);
			entryWitnesses.TopEntryGrid.Children.Add(gridWitnessesButtons);
		}

		/// <summary>
		/// Hides the bottom extra content and shows the top content; OnShowOtherInjuriesBack does
		/// the reverse.
		/// </summary>
		void OnShowOtherInjuries() {
			listSelectionOverlay.ShowAdditionalBottomContent(false);
			listSelectionOverlay.ShowAdditionalTopContent(true);
		}

		void OnShowOtherInjuriesBack() {
			listSelectionOverlay.ShowAdditionalBottomContent(true);
			listSelectionOverlay.ShowAdditionalTopContent(false);
		}

		/// <summary>
		/// If attachments are not allowed, neither numAttachments nor the badge is touched.
		/// </summary>
		void UpdateAttachmentCount() {
			if(viewModel.AreAttachmentsAllowed) {
				numAttachments = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.QuickEntry.ObjectId).Count();
				btnAttachments.BadgeText = numAttachments.ToString();
			}
		}

		/// <summary>
		/// The count is refreshed on every appearance, so attachments added on pushed pages show up
		/// when the user returns.
		/// </summary>
		protected override void OnAppearing() {
			base.OnAppearing();
			if(pageAlreadyAppeared == false) {
				// The handler ignores its arguments, so null is passed for both.
				OnEntryTypeSelectionTapped(null, null);
				SetupBottomBar();
				pageAlreadyAppeared = true;
			}
			UpdateAttachmentCount();
			if(graphicBodyPartSelectionTapped == true) {
				graphicBodyPartSelectionTapped = false;
				OnInjuryTypeSelectionOk();
			}
		}

		void SetupTapGestureRecognizers() {
			TapGestureRecognizer tgr = new TapGestureRecognizer();
			tgr.Tapped += OnGridListBodyPartSelectionTapped;
			frmListBodyPartSelection.GestureRecognizers.Add(tgr);
			tgr = new TapGestureRecognizer();
			// Tapped expects a void handler, so the async body-part method is awaited inside an
			// async lambda.
			tgr.Tapped += async (sender, eventArgs) => {
				await OnGridGraphicBodyPartSelectionTapped(sender, eventArgs);
			};
			frmGraphicBodyPartSelection.GestureRecognizers.Add(tgr);
			tgr = new TapGestureRecognizer();
			tgr.Tapped += OnGridInjuryTypeSelectionOverlayTapped;
			gridBodyPartSelectionOverlay.GestureRecognizers.Add(tgr);
			tgr = new TapGestureRecognizer();
			tgr.Tapped += OnCancel;
			imgCancel.GestureRecognizers.Add(tgr);
		}

		/// <summary>
		/// Previous starts disabled because the Details tab is active first and has no previous
		/// tab.
		/// </summary>
		void SetupBottomBar() {
			previousTabBottomBarIndex = BottomBar.AddItem("round_navigate_before_24", OnPreviousTab);
			nextTabBottomBarIndex = BottomBar.AddItem("round_navigate_next_24", OnNextTab);
			BottomBar.SetImageDefault(previousTabBottomBarIndex, true);
			BottomBar.SetImageDefault(nextTabBottomBarIndex, true);
			BottomBar.EnableItem(previousTabBottomBarIndex, false);
		}

		/// <summary>
		/// Walks forward from the tab after the active one and stops at the first visible tab. If
		/// there is none, Next shows a check icon instead of an arrow. For example, with Misc
		/// active and Attachments hidden, Attachments gives allSkipped true, then tabItem becomes
		/// null, so the icon is the check. First() throws if no tab is active.
		/// </summary>
		void UpdateBottomBar() {
			IncidentManagementQuickEntryViewModel.TabItem tabItem = viewModel.TabItems.First(i => i.IsActive).NextTabItem;
			bool allSkipped = true;
			while(tabItem != null && allSkipped) {
				allSkipped = tabItem.IsVisible == false;
				tabItem = tabItem.NextTabItem;
			}
			BottomBar.SetIcon(nextTabBottomBarIndex, allSkipped == true ? "ic_check_white_24dp" : "round_navigate_next_24");
		}

		/// <summary>
		/// Builds the six tabs in the fixed order Details, Person, Injuries, Profile, Misc,
		/// Attachments. Each tab gets a frame in slTabs, and only Details starts active and
		/// visible.
		/// </summary>
		void CreateTabItems() {
			viewModel.TabItems = new ObservableCollection<IncidentManagementQuickEntryViewModel.TabItem>();
			// details
			viewModel.TabItemDetails = new IncidentManagementQuickEntryViewModel.TabItem() {
				ScrollView = svTabItemDetails,
				IsActive = true,
				IsVisible = true,
				Icon = "wizard_suitcase",
				OnUpdateBottomBar = UpdateBottomBar
			};
			Frame frame = CreateTabFrame(viewModel.TabItemDetails);
			slTabs.Children.Add(frame);
			viewModel.TabItems.Add(viewModel.TabItemDetails);
			// person
			viewModel.TabItemPerson = new IncidentManagementQuickEntryViewModel.TabItem() {
				ScrollView = svTabItemPerson,
				Icon = "wizard_user",
				OnUpdateBottomBar = UpdateBottomBar
			};
			frame = CreateTabFrame(viewModel.TabItemPerson);
			slTabs.Children.Add(frame);
			viewModel.TabItems.Add(viewModel.TabItemPerson);
			// injuries
			viewModel.TabItemInjuries = new IncidentManagementQuickEntryViewModel.TabItem() {
				ScrollView = svTabItemInjuries,
				OnUpdateBottomBar = UpdateBottomBar,
				Icon = "wizard_medical_suitcase"
			};
			frame = CreateTabFrame(viewModel.TabItemInjuries);
			slTabs.Children.Add(frame);
			viewModel.TabItems.Add(viewModel.TabItemInjuries);
			// profile
			viewModel.TabItemProfile = new IncidentManagementQuickEntryViewModel.TabItem() {
				ScrollView = svTabItemProfile,
				Icon = "wizard_clock",
				OnUpdateBottomBar = UpdateBottomBar
			};
			frame = CreateTabFrame(viewModel.TabItemProfile);
			slTabs.Children.Add(frame);
			viewModel.TabItems.Add(viewModel.TabItemProfile);
			// misc
			viewModel.TabItemMisc = new IncidentManagementQuickEntryViewModel.TabItem() {
				ScrollView = svTabItemMisc,
				Icon = "wizard_eye",
				OnUpdateBottomBar = UpdateBottomBar
			};
			frame = CreateTabFrame(viewModel.TabItemMisc);
			slTabs.Children.Add(frame);
			viewModel.TabItems.Add(viewModel.TabItemMisc);
			// attachments
			viewModel.TabItemAttachments = new IncidentManagementQuickEntryViewModel.TabItem() {
				ScrollView = svTabItemAttachments,
				Icon = "wizard_attachment",
				OnUpdateBottomBar = UpdateBottomBar
			};
			frame = CreateTabFrame(viewModel.TabItemAttachments);
			slTabs.Children.Add(frame);
			viewModel.TabItems.Add(viewModel.TabItemAttachments);
			// setup neighbors
			viewModel.TabItemDetails.NextTabItem = viewModel.TabItemPerson;
			viewModel.TabItemPerson.PreviousTabItem = viewModel.TabItemDetails;
			viewModel.TabItemPerson.NextTabItem = viewModel.TabItemInjuries;
			viewModel.TabItemInjuries.PreviousTabItem = viewModel.TabItemPerson;
			viewModel.TabItemInjuries.NextTabItem = viewModel.TabItemProfile;
			viewModel.TabItemProfile.PreviousTabItem = viewModel.TabItemInjuries;
			viewModel.TabItemProfile.NextTabItem = viewModel.TabItemMisc;
			viewModel.TabItemMisc.PreviousTabItem = viewModel.TabItemProfile;
			viewModel.TabItemMisc.NextTabItem = viewModel.TabItemAttachments;
			viewModel.TabItemAttachments.PreviousTabItem = viewModel.TabItemMisc;
			// update
			viewModel.UpdateTabItems();
		}

		/// <summary>
		/// The frame shows the tab's icon. Its background and visibility are bound to the tab's
		/// Color and IsVisible, so a hidden tab also disappears from the strip.
		/// </summary>
		Frame CreateTabFrame(IncidentManagementQuickEntryViewModel.TabItem tabItem) {
			Image img = new Image {
				Source = tabItem.Icon
			};
			Binding b = new Binding {
				Source = tabItem,
				Path = nameof(IncidentManagementQuickEntryViewModel.TabItem.IconColor)
			};
			Frame frame = new Frame {
				BindingContext = tabItem,
				Padding = 5,
				BorderColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = img,
				WidthRequest = 20,
				HeightRequest = 20
			};
			b = new Binding {
				Source = tabItem,
				Path = nameof(IncidentManagementQuickEntryViewModel.TabItem.Color)
			};
			frame.SetBinding(BackgroundColorProperty, b);
			b = new Binding {
				Source = tabItem,
				Path = nameof(IncidentManagementQuickEntryViewModel.TabItem.IsVisible)
			};
			frame.SetBinding(IsVisibleProperty, b);
			return frame;
		}

		/// <summary>
		/// Valid only when Date plus Time is not later than now. A DateTime value highlights
		/// entryTime and any other value highlights entryDate. For example, Date today with Time
		/// 23:00 checked at 10:00 is invalid, and the entry gets IsHighlighted "True".
		/// </summary>
		public bool OnValidateDateAndTime(object value) {
			bool valid = viewModel.Date + viewModel.Time <= DateTime.Now;
			if(value is DateTime) {
				entryTime.IsHighlighted = (valid == false).ToString();
			}
			else {
				entryDate.IsHighlighted = (valid == false).ToString();
			}
			return valid;
		}

		/// <summary>
		/// If no type is required, the tabs are built at once and IsBusy is cleared. Otherwise the
		/// type list is shown, and OnTypeSelected or OnCancelListSelection continues from there.
		/// </summary>
		void OnEntryTypeSelectionTapped(object sender, EventArgs eventArgs) {
			if(viewModel.IsTypeRequired == false) {
				viewModel.LoadDefaultType();
				viewModel.SetupFieldsConfiguration();
				SetupConfiguration();
				CreateTabItems();
				viewModel.IsBusy = false;
			}
			else {
				listSelectionOverlay.InitializeAndShow(
					viewModel.SelectIncidentType,
					viewModel.IncidentTypes,
					OnTypeSelected,
					false,
					OnCancelListSelection
				);
			}
		}

		/// <summary>
		/// A null selection skips configuration, but IsBusy is still cleared.
		/// </summary>
		void OnTypeSelected(object sender, SelectedItemChangedEventArgs eventArgs) {
			if(eventArgs.SelectedItem != null) {
				viewModel.Type = eventArgs.SelectedItem as RIncidentManagementIncidentType;
				viewModel.SetupFieldsConfiguration();
				SetupConfiguration();
				CreateTabItems();
			}
			viewModel.IsBusy = false;
		}

		/// <summary>
		/// Leaves the page only when no usable type exists (null, or its ToString is blank); once a
		/// type is set, cancelling keeps the page open.
		/// </summary>
		void OnCancelListSelection(object sender, EventArgs eventArgs) {
			if(viewModel.Type == null || string.IsNullOrWhiteSpace(viewModel.Type.ToString())) {
				Navigation.PopAsync();
			}
		}

		void OnEntryPlaceSelectionTapped(object sender, EventArgs eventArgs) {
			placeSelectionOverlayContentView.Show(OnPlaceSelected);
		}

		void OnButtonInjuriesSelectionTapped(object sender, EventArgs eventArgs) {
			// Opens the chooser overlay with the list and graphic options; each option's tap
			// handler hides it again.
			gridBodyPartSelectionOverlay.IsVisible = true;
		}

		void OnButtonEditInjuriesTapped(object sender, EventArgs eventArgs) {
			injuryOverviewContentView.Show(OnInjuryTypeSelectionOk);
		}

		void OnGridListBodyPartSelectionTapped(object sender, EventArgs eventArgs) {
			gridBodyPartSelectionOverlay.IsVisible = false;
			SwitchToBodyParts();
		}

		/// <summary>
		/// The cast yields null if the item is not an RIncidentManagementBodyPart. The chosen
		/// injury type comes back through OnInjuryTypeSelectionOk.
		/// </summary>
		void OnBodyPartSelected(object sender, SelectedItemChangedEventArgs eventArgs) {
			if(eventArgs.SelectedItem != null) {
				viewModel.AreOtherBodyPartsVisible = false;
				listSelectionOverlay.ShowAdditionalContent(false);
				typeSelectionContentView.Show(eventArgs.SelectedItem as RIncidentManagementBodyPart, OnInjuryTypeSelectionOk);
			}
		}

		void OnBodyPartCanceled(object sender, EventArgs eventArgs) {
			gridBodyPartSelectionOverlay.IsVisible = false;
			listSelectionOverlay.ShowAdditionalContent(false);
		}

		/// <summary>
		/// The flag is set before the push because closing the modal page triggers this page's
		/// OnAppearing. The same page instance is pushed on every tap.
		/// </summary>
		async Task OnGridGraphicBodyPartSelectionTapped(object sender, EventArgs eventArgs) {
			gridBodyPartSelectionOverlay.IsVisible = false;
			graphicBodyPartSelectionTapped = true;
			await Application.Current.MainPage.Navigation.PushModalAsync(initialBodyPartSelectionPage, true);
		}

		void OnGridInjuryTypeSelectionOverlayTapped(object sender, EventArgs eventArgs) {
		}

		/// <summary>
		/// A null selection resets Place to an empty RPlace. An item that is not an RPlace leaves
		/// the previous place unchanged.
		/// </summary>
		void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs) {
			if(eventArgs.SelectedItem == null) {
				viewModel.Place = new RPlace();
				return;
			}
			RPlace place = eventArgs.SelectedItem as RPlace;
			if(place != null) {
				viewModel.Place = place;
			}
		}

		void OnEntryExtendedLocationsSelectionTapped(object sender, EventArgs eventArgs) {
			// Unlike the type list, no cancel callback is given here, so cancelling does not
			// change ExtendedLocation.
			listSelectionOverlay.InitializeAndShow(
				viewModel.SelectExtendedLocation,
				viewModel.ExtendedLocations,
				OnExtendedLocationSelected,
				true
			);
		}

		/// <summary>
		/// A cleared selection becomes an empty RIncidentManagementPlaceExtension rather than null.
		/// </summary>
		void OnExtendedLocationSelected(object sender, SelectedItemChangedEventArgs eventArgs) {
			if(eventArgs.SelectedItem != null) {
				viewModel.ExtendedLocation = eventArgs.SelectedItem as RIncidentManagementPlaceExtension;
			}
			else {
				viewModel.ExtendedLocation = new RIncidentManagementPlaceExtension();
			}
		}
	}
}
