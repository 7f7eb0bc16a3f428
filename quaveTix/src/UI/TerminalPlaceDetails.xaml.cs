/*
 * Shows a place's detail page for a place object id. The constructor looks the place up, makes it
 * the global current place, sets the title and adds an attachment button with a count badge to the
 * bottom bar. On first appearance it loads the place's attachments and updates the badge. Tapped
 * module rows are routed to other pages by matching their title against the view model's labels.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.TerminalMode;
using quaveTix.Manager;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.Attachments;
using quaveTix.Core;

namespace quaveTix.UI
{


	public partial class TerminalPlaceDetails : SEContentPage
	{
		/// <summary>
		/// Holds the attachment count and the module labels that tapped items are compared against.
		/// </summary>
		readonly TerminalPlaceDetailsViewModel viewModel;

		/// <summary>
		/// Stays null when the place is not found; it is parsed to an int only when the attachment
		/// list opens.
		/// </summary>
		readonly string currentPlaceId;
		readonly string placeObjectId;
		/// <summary>
		/// OnAppearing also runs when a pushed page is popped, so this flag limits the attachment
		/// load to the first appearance.
		/// </summary>
		bool pageAppeared;

		/// <summary>
		/// Index returned by the bottom bar, used later to address this item's badge.
		/// </summary>
		int attachmentMenuItemIndex;

		public TerminalPlaceDetails(string placeObjectId): base(showActivityIndicator: true, needToBeReloaded: true)
		{
			InitializeComponent();

			// Hands the attachment loader to the view model as a delegate.
			viewModel = new TerminalPlaceDetailsViewModel(LoadAttachmentsInfo);
			BindingContext = viewModel;

			this.placeObjectId = placeObjectId;
			RPlace place = DBManager.GetInstance().Find<RPlace>(this.placeObjectId);

			if(place != null)
			{
				GlobalSettings.Instance.SetPlace(place);
				Title = place.pName;

				currentPlaceId = place.pId;
			}

			SetupBottomBar();

		}

		void SetupBottomBar()
		{

			attachmentMenuItemIndex = BottomBar.AddAsyncItem("ic_attach_file_white", OnOpenAttachmentList);
			// The badge reads "0" until LoadAttachmentsInfo finishes.
			BottomBar.AddBadge(attachmentMenuItemIndex, "0");
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			if(pageAppeared)
				return;

			pageAppeared = true;

			await LoadAttachmentsInfo();
		}

		async Task LoadAttachmentsInfo()
		{

			// An empty id or a missing place returns early and leaves the badge at its previous
			// value.
			if(string.IsNullOrWhiteSpace(placeObjectId))
				return;

			var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
			if(place == null)
				return;
			await AttachmentManager.Instance.Load(place.objectId, place.pId, "place_attachment", true);

			// The count is read only after the awaited load, so it reflects the newly loaded
			// attachments.
			viewModel.AttachmentCount = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(placeObjectId).Count();
			BottomBar.SetBadge(attachmentMenuItemIndex, viewModel.AttachmentCount.ToString());
		}

		async Task OnOpenAttachmentList()
		{
			// If the id is null or not numeric, placeId stays 0; for example, "abc" gives 0.
			int.TryParse(currentPlaceId, out int placeId);
			var newPage = new AttachmentOverviewListPage(AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(placeObjectId).ToList(), typeof(RAttachment), placeId, "place_attachment", true, false);
			await Navigation.PushAsync(newPage);
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var listView = (ListView)sender;
			// Clearing the selection lets the same row be tapped again.
			listView.SelectedItem = null;
		}

		async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{

			viewModel.IsBusy = true;

			await System.Threading.Tasks.Task.Delay(100);

			try
			{

				// Routing compares titles with the labels, so a title that matches none of them
				// does nothing.
				if(e.Item is TerminalPlaceDetailsViewModel.TerminalModules module)
				{

					if(module.Title == viewModel.LabelEditRiskAssessment)
					{
						var riskAssessmentPage = new Views.RiskAssessment.RiskAssessmentPage(placeObjectId, false);
						await Navigation.PushAsync(riskAssessmentPage);
					}
					else if(module.Title == viewModel.LabelRiskAssmentWorkplace)
					{
						var riskAssessmentWorkplacePage = new Views.RiskAssessment.RiskAssessmentWorkplacePage(placeObjectId, false);
						await Navigation.PushAsync(riskAssessmentWorkplacePage);
					}
					else if(module.Title == viewModel.LabelInspectionOverview)
					{
						var inspectionOverviewPage = new Views.Inspection.Objects.InspectionOverviewPage(placeObjectId);
						await Navigation.PushAsync(inspectionOverviewPage);
					}
					else if(module.Title == viewModel.LabelInspectionObjects)
					{
						// If the place is missing, the null-conditional passes a null placeId.
						var objectsOverview = new Views.Inspection.Objects.InspectionObjectOverviewPage(placeId: DBManager.GetInstance().Find<RPlace>(placeObjectId)?.pId.ToString());
						await Navigation.PushAsync(objectsOverview);
					}
					else if(module.Title == viewModel.LabelNewSuggestion)
					{
						var suggestionVm = new TerminalSuggestionViewModel(placeObjectId);
						var terminalSuggestionPage = new TerminalSuggestionPage(suggestionVm);
						await Navigation.PushAsync(terminalSuggestionPage);

					}
					else if(module.Title == viewModel.LabelIncidentQuickEntry)
					{
						// Forces a fresh incident load before the quick
						// entry page opens.
						await IncidentManagementManager.Instance.Load(loadRemote: true);
						var quickEntryPage = new IncidentManagementQuickEntryPage();
						await Navigation.PushAsync(quickEntryPage);
					}

				}

			}
			catch(Exception ex)
			{
				Logger.WriteLine(ex.Message);
			}

			// Runs after the catch, so the busy flag is reset both on success and after a logged
			// exception.
			viewModel.IsBusy = false;
		}
	}
}
