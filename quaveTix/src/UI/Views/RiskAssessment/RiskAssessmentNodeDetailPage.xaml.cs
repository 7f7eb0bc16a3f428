/*
 * Shows one risk assessment node, lets the user edit it, and saves it together with its pending
 * attachments. The constructor builds the view model and a bottom bar whose items lead to the
 * directive, safety data sheets, measures and attachments. The bar starts disabled. OnAppearing
 * does a full load on the first appearance and only refreshes on later ones. It then enables the
 * bar and resets the badges using item indices saved during setup. Navigation handlers set IsBusy
 * and disable the bar before pushing a page, so further taps are ignored until OnAppearing clears
 * IsBusy when the page shows again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.ViewModel.RiskAssessment;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.CustomViews;

namespace quaveTix.UI.Views.RiskAssessment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentNodeDetailPage : SEContentPage
    {
        /// <summary>
        /// Side margin for the scroll view, used by OnSizeAllocated only in landscape on an iPhone
        /// X.
        /// </summary>
        private static readonly double MARGIN_IPHONEX = 40;
        
        private RiskAssessmentNodeDetailViewModel viewModel;
        private ListSelectionOverlayContentView listSelectionOverlayContentView;
        private InfoOverlayView infoOverlayView;
        /// <summary>
        /// Stays false until the first OnAppearing pass completes without error, and decides
        /// between a full load and a light refresh.
        /// </summary>
        private bool pageAlreadyAppeared;
        /// <summary>
        /// The item indices are the values BottomBar.AddItem returned, and SetBadge uses them
        /// later. safetyDataSheetItemIndex is assigned only when the node has safety data sheets.
        /// </summary>
        private int measureItemIndex;
        private int attachmentItemIndex;
        private int safetyDataSheetItemIndex;
        
        public RiskAssessmentNodeDetailPage(RRiskAssessmentNode node) : base(true, true)
        {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();
            EnableQueueMessage(false);
            
            viewModel = new RiskAssessmentNodeDetailViewModel(node);
            BindingContext = viewModel;
            
            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridOverlay);
            infoOverlayView = new InfoOverlayView();
            SetupBottomBar();
            // Kept disabled until OnAppearing has loaded the data, so no handler runs against a
            // node that is not ready.
            BottomBar.Enable(false);

            // The risk factor section is hidden for activity nodes.
            gridRiskFactor.IsVisible = !viewModel.Node.IsActivity;
            // Text that the overlay shows while OnUpload saves.
            infoOverlayView.ViewModel.InfoText = viewModel.MessagePleaseWait;
        }

        /// <summary>
        /// Items are added in this order: directive and safety data sheets (each only if present),
        /// then measures, attachments and the async upload action. The indices of the later items
        /// therefore depend on which optional items exist.
        /// </summary>
        private void SetupBottomBar()
        {
            if (viewModel.Node.directive != null)
            {
                BottomBar.AddItem("ra_directive", OnDirectiveTapped);
            }

            if (viewModel.Node.safetyDataSheets.Any())
            {
                safetyDataSheetItemIndex = BottomBar.AddItem("ra_safety_data_sheets", OnSafetyDataSheetsTapped);
                BottomBar.AddBadge(safetyDataSheetItemIndex, viewModel.Node.safetyDataSheets.Count().ToString());
            }
            
            measureItemIndex = BottomBar.AddItem("actions", OnMeasuresTapped);
            BottomBar.AddBadge(measureItemIndex, viewModel.Node.measures.Count().ToString());

            attachmentItemIndex = BottomBar.AddItem("ic_attach_file_black", OnAttachmentsTapped);
            BottomBar.AddBadge(attachmentItemIndex, viewModel.Node.attachments.Count().ToString());
            BottomBar.AddAsyncItem("ic_check_white_24dp", OnUpload);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on the main thread so the awaited loading can touch UI elements afterwards.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Coming back from a pushed page only calls UpdateData(true). Node and
                    // attachments are not reloaded.
                    if (pageAlreadyAppeared)
                    {
                        viewModel.UpdateData(true);
                    }
                    else
                    {
                        await viewModel.LoadData();
                        // If LoadData leaves no node, an alert pops the page once dismissed. The
                        // return keeps the bar disabled and pageAlreadyAppeared false.
                        if (viewModel.Node == null)
                        {
                            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError,
                                viewModel.MessageDataError, viewModel.LabelOk, string.Empty, (selection) =>
                                {
                                    Navigation.PopAsync();
                                });
                            return;
                        }

                        string objectId = viewModel.Node.ObjectId;
                        string nodeId = viewModel.Node.id;
                        // Attachments for the node's object are loaded before
                        // UpdateAttachmentCount reads them below.
                        await AttachmentManager.Instance.Load(objectId, nodeId,
                            "gbu_hazardreview_detail");
                        
                        viewModel.UpdateData(false);
                    }

                    BottomBar.Enable(true);
                    UpdateSafetyDataSheetCount();
                    UpdateMeasureCount();
                    UpdateAttachmentCount();
                    Title = viewModel.Title;
                    // Annotations show only for hazard nodes whose annotation text is not blank.
                    entryAnnotations.IsVisible = viewModel.Node.IsHazard && !string.IsNullOrWhiteSpace(viewModel.Annotations);
                    pageAlreadyAppeared = true;

                    // Clears the busy flag that PushPage or OnAttachmentsTapped set before
                    // navigating away, so taps work again.
                    viewModel.IsBusy = false;
                }
                catch (Exception ex)
                {
                    // Errors are only logged. The bar state and IsBusy stay as they were when the
                    // exception was thrown.
                    Helper.Logger.WriteLine(ex.Message);
                }
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Example: on an iPhone X, 812 by 375 is wider than tall and gets 40-unit side
            // margins. Portrait gets none.
            if (DeviceInfoManager.IsIphoneX())
            {
                scrollView.Margin = width > height 
                    ? new Thickness(MARGIN_IPHONEX, 0, MARGIN_IPHONEX, 0)
                    : new Thickness(0);
            }
        }

        private void OnMeasuresTapped()
        {
            // The measures page opens only when risk factor information exists or creating
            // measures without a risk rating is enabled. Otherwise the user sees a note asking for
            // the risk to be evaluated first.
            if (viewModel.Node.AreRiskFactorInformationAvailable 
                || viewModel.IsCreateMeasureWithoutRiskRatingEnabled)
            {
                PushPage(typeof(RiskAssessmentMeasureOverviewPage), viewModel.Node.id);    
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelNote, 
                    viewModel.MessageEvaluateRiskFirst, viewModel.LabelOk, string.Empty);
            }
        }
        
        private void OnDirectiveTapped()
        {
            if (viewModel.Node.directive != null)
            {
                RiskAssessmentDirectiveManager.Instance.DownloadAndShow(viewModel.Node, this, gridOverlay);
            }
        }

        private void OnSafetyDataSheetsTapped()
        {
            listSelectionOverlayContentView.InitializeAndShow(viewModel.LabelSafetyDataSheets, viewModel.Node.safetyDataSheets,
                OnSafetyDataSheetSelected);
        }

        private void OnSafetyDataSheetSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Selections that are not safety data sheets are ignored.
            if (eventArgs.SelectedItem is RRiskAssessmentSafetyDataSheet selectedItem)
            {
                RiskAssessmentSafetyDataSheetManager.Instance.DownloadAndShow(selectedItem, this, gridOverlay);
            }
        }

        private void OnAttachmentsTapped()
        {
            // Taps while busy are dropped, which prevents pushing the attachments page twice.
            if (viewModel.IsBusy)
            {
                // ignored
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;
                    BottomBar.Enable(false);
                    await Task.Delay(100);

                    // If the node id is not numeric, nodeId stays 0.
                    int.TryParse(viewModel.Node.id, out int nodeId);

                    AttachmentOverviewListPage attachmentOverviewListPage =
                        new AttachmentOverviewListPage(AttachmentManager.Instance
                                .GetAttachmentsFromRelatedObjectId(viewModel.Node.ObjectId)
                                .ToList(),
                            typeof(RAttachment),
                            nodeId,
                            "gbu_hazardreview_detail",
                            typeof(RRiskAssessmentNode),
                            viewModel.Node.ObjectId);
                    await Navigation.PushAsync(attachmentOverviewListPage);
                });
            }
        }

        private void UpdateMeasureCount()
        {
            // Equipment nodes keep the measure badge set in SetupBottomBar.
            if (!viewModel.Node.IsEquipment)
            {
                BottomBar.SetBadge(measureItemIndex, viewModel.Node.measures.Count.ToString());
            }
        }
        
        private void UpdateAttachmentCount()
        {
            // Counts what AttachmentManager holds for the object, not node.attachments as
            // SetupBottomBar did, so the badge includes attachments loaded in OnAppearing.
            int attachmentCount =
                AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.Node.ObjectId).Count();
            BottomBar.SetBadge(attachmentItemIndex, attachmentCount.ToString());
        }

        private void UpdateSafetyDataSheetCount()
        {
            BottomBar.SetBadge(safetyDataSheetItemIndex, viewModel.Node.safetyDataSheets.Count().ToString());
        }

        private void OnSelectRiskFactor(object sender, EventArgs eventArgs)
        {
            PushPage(typeof(RiskAssessmentRiskFactorPage), viewModel.Node.id);
        }

        /// <summary>
        /// Stores the node locally, saves its description, uploads pending attachments when the
        /// save worked, then reports the result.
        /// </summary>
        private async Task OnUpload()
        {
            BottomBar.Enable(false);
            viewModel.StoreToDatabase();
                        
            // The overlay is added only if it is not already a child, so it is never added twice.
            if (!gridOverlay.Children.Contains(infoOverlayView))
            {
                gridOverlay.Children.Add(infoOverlayView);
                await Task.Delay(100);
            }

            string message;
            
            var saveRiskAssessmentNodeResponse =
                await RiskAssessmentNodeManager.Instance.SaveDescription(viewModel.Node.id, viewModel.Description);

            if (gridOverlay.Children.Contains(infoOverlayView))
            {
                gridOverlay.Children.Remove(infoOverlayView);
                await Task.Delay(100);
            }
            
            // Pending attachments are uploaded only after a successful save. First, every
            // attachment of this object gets its related type rewritten inside a Realm write
            // transaction, which Realm requires for changing managed objects.
            if (saveRiskAssessmentNodeResponse.Success && AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.Node.ObjectId))
            {
                Realms.Realm dbInstance = DBManager.GetInstance();
                var currentAttachments = dbInstance
                    .All<RAttachment>()
                    .Where(a => a.RelatedObjectId == viewModel.Node.ObjectId);
                
                dbInstance.Write(() =>
                {
                    foreach (var currentAttachment in currentAttachments)
                    {
                        currentAttachment.RelatedType = "gbu_hazardreview_detail";
                    }
                });
                
                await AttachmentManager.Instance.UploadAttachments(viewModel.Node.ObjectId, gridOverlay);
            }
            
            // A successful save shows the generic success text, except when the response says the
            // item was queued. That message is kept so the user knows the save is pending.
            message = saveRiskAssessmentNodeResponse.Message;
            if (saveRiskAssessmentNodeResponse.Success && message != viewModel.MessageItemAddedToQueue)
            {
                message = viewModel.MessageSuccessfullyUploaded;
            }

            // The alert title is Info on success and Error otherwise. Only a successful save pops
            // the page when the alert is dismissed.
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                saveRiskAssessmentNodeResponse.Success ? viewModel.LabelInfo : viewModel.LabelError, message,
                viewModel.LabelOk,
                null, async (confirmed) =>
                {
                    if (saveRiskAssessmentNodeResponse.Success)
                    {
                        await Navigation.PopAsync();
                    }
                });
            // The alert is not awaited, so the bar is enabled again as soon as the alert is shown.
            BottomBar.Enable(true);
        }

        /// <summary>
        /// Builds the page by reflection through the constructor that matches the parameters, for
        /// example the node id string for the measure and risk factor pages. Calls are ignored
        /// while busy, and OnAppearing clears the busy state later.
        /// </summary>
        private void PushPage(Type pageType, params object[] parameters)
        {
            if (viewModel.IsBusy)
            {
                // ignored
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    BottomBar.Enable(false);
                    viewModel.IsBusy = true;
                    await Task.Delay(100);
                    await Navigation.PushAsync((Page) Activator.CreateInstance(pageType, parameters));
                });
            }
        }

        private void OnAddSubstance(object sender, EventArgs eventArgs)
        {
        }

        private void OnEditSubstances(object sender, EventArgs eventArgs)
        {
        }
    }
}
