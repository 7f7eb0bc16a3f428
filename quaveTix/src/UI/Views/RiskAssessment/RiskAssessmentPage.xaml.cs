/*
 * Drives a step-by-step risk assessment screen where the user picks a place, then an activity,
 * then a node type, and each step is shown in a frame slid in or out by StartSlideAnimation. On
 * first appearance a place overlay is built. One loaded place is chosen automatically, none leads
 * to an error dialog that closes the page, and a preset place id skips the choice. A chosen place
 * makes the view model load activities and call back SetupActivities. A chosen activity loads its
 * attachments and then reveals the node type selection or a no-entries message. The reset handlers
 * slide later frames out and reopen an earlier selection. Input is ignored while IsBusy reports
 * the view model busy or animations running.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using quaveTix.Core;
using quaveTix.UI.Models;
using quaveTix.Models.RiskAssessment;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.UI.ViewModel.RiskAssessment;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.RiskAssessment.Templates;
using quaveTix.UI.Views.RiskAssessment;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Helper;
using Xamarin.Essentials;

namespace quaveTix.UI.Views.RiskAssessment
{
    public partial class RiskAssessmentPage : SEContentPage, ICustomSearchBar
    {
        /// <summary>
        /// Left and right margin given to the scroll view in landscape on iPhone X class devices;
        /// portrait uses no margin.
        /// </summary>
        private static readonly double MARGIN_IPHONEX = 40;
        /// <summary>
        /// Horizontal mode turns on when the hazard view takes more than this percentage of the
        /// calculation grid width, e.g. 850 of 1000 gives 0.85 &gt; 0.80.
        /// </summary>
        private static readonly double HORIZONTAL_MODE_MIN_WIDTH_PERCENTAGE = 80;

        private static readonly string IMG_EXPAND_LESS = "ic_expand_less";
        private static readonly string IMG_EXPAND_MORE = "ic_expand_more";

        /// <summary>
        /// Also the page's BindingContext, so the XAML bindings and this code-behind share the same
        /// selection state.
        /// </summary>
        RiskAssessmentViewModel viewModel;

        /// <summary>
        /// Created only on the first OnAppearing, so it is null until the page has appeared once.
        /// </summary>
        PlaceSelectionOverlayContentView placeSelectionOverlayContentView;

        ListSelectionOverlayContentView listSelectionOverlayContentView;
        DataTemplate riskFactorSelectionTemplate;

        /// <summary>
        /// Guards the one-time setup in OnAppearing.
        /// </summary>
        bool pageAlreadyAppeared = false;
        /// <summary>
        /// One-shot flag that OnHazardListLayoutChanged consumes: the next layout change of the
        /// hazard list recomputes horizontal mode and clears it.
        /// </summary>
        bool refreshHazardList;
        /// <summary>
        /// Checked on the next OnAppearing to show the upload prompt once.
        /// </summary>
        bool wasAttachmentPagePushed = false;
        /// <summary>
        /// When true, the next OnAppearing reopens place selection, and OnPlacesLoaded neither
        /// auto-selects nor shows the no-places dialog.
        /// </summary>
        bool wasOfflineModeForced = false;

        Dictionary<HazardItem, bool> hazardItemVisibilityStates;
        /// <summary>
        /// Any value above zero makes IsBusy report true.
        /// </summary>
        int numRunningAnimations;

        /// <summary>
        /// The base class is asked for toolbar items and a connectivity status, but the
        /// connectivity toolbar item is hidden right after InitializeComponent.
        /// </summary>
        public RiskAssessmentPage(string placeObjectId = null, bool isPlaceSelectionEnabled = true, bool shouldOverrideBackButton = false) : base(initToolbarItems: true, showConnectivityStatus: true)
        {
            InitializeComponent();
            EnableBackButtonOverride = shouldOverrideBackButton;
            EnableQueueMessage(false);
            HideConnectivityStatusToolbarItem();

            viewModel = new RiskAssessmentViewModel(placeObjectId, isPlaceSelectionEnabled);
            BindingContext = viewModel;
            // Title is copied once here, not bound.
            Title = viewModel.Title;

            // Hosted in gridOverlay and reused for every activity list shown by
            // ShowActivitySelection.
            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridOverlay);
            // Handed to the list overlay before each activity list and reset after a selection or
            // cancel, so other lists use the overlay's default template.
            riskFactorSelectionTemplate = new DataTemplate(typeof(RiskAssessmentNodeSelectionTemplate));
            hazardItemVisibilityStates = new Dictionary<HazardItem, bool>();

            listSelectionOverlayContentView.SetLineBreakMode(LineBreakMode.WordWrap);
            searchBarHazards.SetCancelButtonVisibility(false);
            searchBarHazards.SetCornerRadius(0);
            searchBarHazards.SetListener(this);
            searchBarHazards.Show();

            SortAssessmentTypeButtons();
            slHazards.LayoutChanged += OnHazardListLayoutChanged;
            frmNoEntries.PropertyChanging += OnStatusFramesChanging;
            frmActivityIndicator.PropertyChanging += OnStatusFramesChanging;
            // Starts without temporary attachments; OnParentSet clears them again when the page is
            // removed.
            RemoveTempAttachments();
            // A static flag shared by every instance, so it is reset here; UpdateHorizontalMode
            // measures different columns depending on it.
            RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled = false;

            BadgeButtonActivityMeasure.SetTapCallback(OnActivityMeasuresTapped);
            BadgeButtonActivityAttachments.SetTapCallback(OnActivityAttachmentsTapped);
            BadgeButtonNodeSafetyDataSheets.SetTapCallback(OnNodeSafetyDataSheetsTapped);
            BadgeButtonNodeMeasures.SetTapCallback(OnNodeMeasuresTapped);
            BadgeButtonNodeAttachments.SetTapCallback(OnNodeAttachmentsTapped);
        }

        /// <summary>
        /// Tap and reset handlers check this so a new step cannot start while data is loading or a
        /// slide animation is still running.
        /// </summary>
        bool IsBusy()
        {
            return viewModel.IsBusy || numRunningAnimations > 0;
        }

        void OnHazardListLayoutChanged(object sender, EventArgs eventArgs)
        {
            if (refreshHazardList)
            {
                UpdateHorizontalMode();
                refreshHazardList = false;
            }
        }

        void UpdateHorizontalMode()
        {
            // In tree mode only the second calculation column counts; otherwise both columns are
            // added, e.g. 500 + 400 = 900.
            double hazardViewWidth = RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled ? cvHorizontalModeCalulation2.Width : (cvHorizontalModeCalulation1.Width + cvHorizontalModeCalulation2.Width);
            // With that 900 on a 1000-wide grid the ratio is 0.9 > 0.8, so horizontal mode is
            // enabled; the flag is static and read by each hazard content view.
            RiskAssessmentViewModel.Static.IsHorizontalModeEnabled = (hazardViewWidth / gridHorizontalModeCalculation.Width > (HORIZONTAL_MODE_MIN_WIDTH_PERCENTAGE / 100.0));

            // HazardItems is null until hazards are loaded, and items whose ContentView has not
            // been created are skipped.
            if (viewModel.HazardItems != null)
            {
                foreach (HazardItem hazardItem in viewModel.HazardItems)
                {
                    if (hazardItem.ContentView != null)
                    {
                        hazardItem.ContentView.UpdateHorizontalMode();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the no-entries and activity-indicator frames just below the lowest visible step
        /// frame whenever either frame's visibility is about to change.
        /// </summary>
        void OnStatusFramesChanging(object sender, PropertyChangingEventArgs eventArgs)
        {
            if (eventArgs.PropertyName == "IsVisible")
            {
                // Ignore changes of the activity indicator while the hazard list is visible
                if (sender is Frame frame && frame == frmActivityIndicator && viewModel.IsHazardListVisible)
                {
                    return;
                }

                // The checks run from top to bottom and later ones overwrite earlier ones, so the
                // node frame wins over node type selection, which wins over activity; with none
                // visible the base is 0.
                double translationY = 0.0;

                if (viewModel.IsActivityVisible)
                {
                    translationY = frmActivity.TranslationY;
                }
                if (viewModel.IsNodeTypeSelectionVisible)
                {
                    translationY = frmNodeTypeSelection.TranslationY;
                }
                if (viewModel.IsNodeVisible)
                {
                    translationY = frmNode.TranslationY;
                }

                // Lifts the status frames 20 units above the base position taken from the step
                // frame.
                translationY += -20;
                frmNoEntries.TranslationY = translationY;
                frmActivityIndicator.TranslationY = translationY;

                // PropertyChanging fires before the new value is set, so a frame still invisible
                // here is about to become visible and is slid in.
                if (!frmNoEntries.IsVisible)
                {
                    StartSlideAnimation(frmNoEntries, null, false);
                }
                if (!frmActivityIndicator.IsVisible)
                {
                    StartSlideAnimation(frmActivityIndicator, null, false);
                }
            }
        }

        void SetupBottomBar()
        {
            // Adds a check icon whose tap runs OnClose.
            BottomBar.AddAsyncItem("ic_check_white_24dp", OnClose);
        }

        void SortAssessmentTypeButtons()
        {
            // The sorted dictionary orders the three node type buttons alphabetically by their
            // text; two buttons with the same text would make the initializer throw.
            var sortedButtonList = new SortedDictionary<String, ButtonContentView>()
            {
                   {btnEquipment.Text, btnEquipment},
                   {btnHazard.Text, btnHazard},
                   {btnHazardousMaterial.Text, btnHazardousMaterial }
            };

            // The first button gets the larger top margin and the last the larger bottom margin,
            // so the stack keeps even outer spacing whatever the order.
            sortedButtonList.ElementAt(0).Value.ButtonMargin = new Thickness(10, 10, 10, 5);
            sortedButtonList.ElementAt(1).Value.ButtonMargin = new Thickness(10, 5, 10, 5);
            sortedButtonList.ElementAt(2).Value.ButtonMargin = new Thickness(10, 5, 10, 10);

            foreach (KeyValuePair<String, ButtonContentView> buttonList in sortedButtonList)
            {
                // Removing and re-adding moves each button to the end, which leaves the stack in
                // sorted order.
                slNodeTypeButtons.Children.Remove(buttonList.Value);
                slNodeTypeButtons.Children.Add(buttonList.Value);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The work runs asynchronously on the main thread, so OnAppearing returns before it
            // finishes; any exception is only logged with its message.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    viewModel.IsPageDisappearing = false;

                    if (!pageAlreadyAppeared)
                    {
                        pageAlreadyAppeared = true;

                        placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.gbu, placeOverlay);
                        placeSelectionOverlayContentView.EnableCloseButton(false);
                        placeSelectionOverlayContentView.EnableAutoHide(false);

                        // When download is not permitted the overlay lists only the places already
                        // selected.
                        bool isDownloadPermitted = await (new quaveTix.Core.Manager()).IsDownloadPermitted();
                        bool showSelectedPlacesOnly = !isDownloadPermitted;
                        placeSelectionOverlayContentView.ShowSelectedPlacesOnly(showSelectedPlacesOnly);

                        // With no preset place id the user picks a place; otherwise the preset
                        // place goes through OnPlaceSelected as if it had been picked.
                        if (string.IsNullOrWhiteSpace(viewModel.Place.pId))
                        {
                            ShowPlaceSelection();
                        }
                        else
                        {
                            OnPlaceSelected(null, new SelectedItemChangedEventArgs(viewModel.Place, 0));
                        }
                    }
                    else if (wasOfflineModeForced)
                    {
                        // Shows place selection in case the user went from offline to online mode via the connectivity status button
                        wasOfflineModeForced = false;
                        ShowPlaceSelection();
                    }
                    else
                    {
                        // Update the traffic light info after the user left the page and came back
                        UpdateHazardItem();
                    }

                    // Set when returning from the attachment page, so the upload prompt appears
                    // once.
                    if (wasAttachmentPagePushed)
                    {
                        wasAttachmentPagePushed = false;

                        ShowUploadAttachmentsPrompt();
                    }

                    // Badge counts are refreshed on every appearance, since attachments or
                    // measures may have changed on a pushed page.
                    UpdateMeasureCounts();
                    UpdateAttachmentCounts();
                }
                catch (Exception exception)
                {
                    quaveTix.UI.Helper.Logger.WriteLine(exception.Message);
                }
            });

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (DeviceInfoManager.IsIphoneX())
            {
                scrollView.Margin = width > height ? new Thickness(MARGIN_IPHONEX, 0, MARGIN_IPHONEX, 0) : new Thickness(0);
            }

            // Every size change recomputes horizontal mode, as the available width has changed.
            UpdateHorizontalMode();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent means the page has been removed from its parent.
            if (Parent == null)
            {
                // Removes all temporary attachments if risk assessment page is closed without saving attachments
                RemoveTempAttachments();
            }
        }

        /// <summary>
        /// Copies the current node's risk rating text and colors into the view model, using the
        /// defaults when no risk factor information is available. It then refreshes the traffic
        /// light and badges of CurrentHazardItem.
        /// </summary>
        void UpdateHazardItem()
        {
            // Update traffic light info
            if (viewModel.Node != null)
            {
                viewModel.RiskFactorColor = viewModel.Node.AreRiskFactorInformationAvailable ?
                    viewModel.Node.Color : viewModel.DefaultRiskFactorColor;
                viewModel.RiskFactorTextColor = viewModel.Node.AreRiskFactorInformationAvailable ?
                    viewModel.Node.TextColor : viewModel.DefaultRiskFactorTextColor;
                viewModel.RiskFactorText = viewModel.Node.AreRiskFactorInformationAvailable ?
                    viewModel.Node.riskRating.ratingText : viewModel.LabelNoRiskFactorAvailable;
            }

            if (viewModel.CurrentHazardItem != null)
            {
                // Update traffic light view
                bool traffic = viewModel.CurrentHazardItem.Hazard.AreRiskFactorInformationAvailable;
                viewModel.CurrentHazardItem.ContentView.LblRiskFactor.Text = traffic ?
                    viewModel.CurrentHazardItem.Hazard.riskRating.ratingText : viewModel.LabelNoRiskFactorAvailable;
                viewModel.CurrentHazardItem.ContentView.LblRiskFactor.TextColor = traffic ?
                    viewModel.CurrentHazardItem.Hazard.TextColor : viewModel.DefaultRiskFactorTextColor;
                viewModel.CurrentHazardItem.ContentView.FrmRiskFactor.BackgroundColor = traffic ?
                    viewModel.CurrentHazardItem.Hazard.Color : viewModel.DefaultRiskFactorColor;

                // Update badges
                int measureCount = viewModel.CurrentHazardItem.Hazard.measures.Count();
                int attachmentCount = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(
                    viewModel.CurrentHazardItem.Hazard.ObjectId).Count();

                viewModel.CurrentHazardItem.ContentView.UpdateBadges(measureCount, attachmentCount);
                // Cleared so that only the hazard item last opened is refreshed, and only once.
                viewModel.CurrentHazardItem = null;
            }
        }

        void ShowPlaceSelection()
        {
            viewModel.NoDataMessage = viewModel.MessageNoActivitiesAvailable;
            // OnPlacesLoaded runs once the overlay has loaded its places and decides between
            // auto-selection, an error and a manual choice.
            placeSelectionOverlayContentView.Show(OnPlaceSelected, false, null, OnPlacesLoaded);
        }

        void OnPlacesLoaded()
        {
            int num = placeSelectionOverlayContentView.GetPlaceCount();

            // Exactly one place is picked automatically; zero places show an error whose dismissal
            // closes the page; more places wait for the user.
            if (num == 1)
            {
                if (!wasOfflineModeForced)
                {
                    AutoSelectPlace();
                }       
            }
            else if (num < 1 && !wasOfflineModeForced)
            {
                // Subscribes before showing the dialog; the handler unsubscribes itself, so one
                // dialog leads to one close.
                DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += OnNoPlacesAvailable;
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError,
                    viewModel.MessageNoPlacesAvailable, viewModel.LabelOk, string.Empty, false);
            }
        }

        void AutoSelectPlace()
        {
            RPlace rPlace = placeSelectionOverlayContentView.GetFirstPlace();
            if(rPlace != null)
            {
                // Index -1 marks the automatic selection; the preset place in OnAppearing uses 0.
                OnPlaceSelected(null, new SelectedItemChangedEventArgs(rPlace, -1));
            }
        }

        void OnNoPlacesAvailable(object sender, bool confirmed)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnNoPlacesAvailable;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await OnClose();
            });
        }

        /// <summary>
        /// A null selection is ignored and leaves the overlay open. Any other item collapses the
        /// sections and hides the overlay, but only an RPlace starts loading activities.
        /// </summary>
        void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem == null)
            {
                return;
            }

            if (eventArgs.SelectedItem is RPlace place)
            {
                string placeId = place.pId;
                viewModel.Place = place;
                viewModel.IsPlaceVisible = true;

                // Delay sequence to allow animations to run smoothly
                StartSlideAnimation(frmPlace, async () =>
                {
                    // Busy stays set until SetupActivities or ShowActivitySelection clears it.
                    viewModel.IsBusy = true;
                    // Activities are loaded only after the place frame has finished sliding in;
                    // SetupActivities is called back when they are loaded.
                    await viewModel.LoadActivities(placeId, SetupActivities);
                }, false);
            }

            viewModel.IsPlaceExpanded = false;
            viewModel.IsActivityExpanded = false;
            viewModel.IsNodeExpanded = false;
            UpdateExpanderIcons();

            placeSelectionOverlayContentView.Hide();
        }

        /// <summary>
        /// Ignored while busy. Otherwise it replaces activity and node with empty nodes, slides all
        /// five step frames out, and reopens place selection after the place frame's animation
        /// ends.
        /// </summary>
        void OnResetPlace(object sender, EventArgs eventArgs)
        {
            if (!IsBusy())
            {
                viewModel.Activity = new RRiskAssessmentNode();
                viewModel.Node = new RRiskAssessmentNode();
                viewModel.AreNoEntriesAvailable = false;
                viewModel.IsNodeTypeVisible = false;

                StartSlideAnimation(frmPlace, ShowPlaceSelection, true);
                StartSlideAnimation(frmActivity, null, true);
                StartSlideAnimation(frmNodeTypeSelection, null, true);
                StartSlideAnimation(frmNode, null, true);
                StartSlideAnimation(frmHazardList, null, true);
            }
        }

        void HideTabs()
        {
            if (viewModel.IsActivityVisible)
            {
                StartSlideAnimation(frmActivity, null, true);
            }
        }

        void SetupActivities()
        {
            // With no activities, busy is cleared and the no-entries message shows; otherwise the
            // activity list opens, and it clears busy itself.
            viewModel.AreNoEntriesAvailable = viewModel.Activities.Any() ? false : true;
            if (viewModel.AreNoEntriesAvailable)
            {
                viewModel.IsBusy = false;
            }
            else
            {
                ShowActivitySelection();
            }
        }

        void ShowActivitySelection()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The list overlay opens only after WaitOfflineForAnimations completes.
                await WaitOfflineForAnimations();
                listSelectionOverlayContentView.SetItemTemplate(ref riskFactorSelectionTemplate);
                listSelectionOverlayContentView.EnableCloseButton(true);
                listSelectionOverlayContentView.InitializeAndShow(viewModel.LabelSelectActivity, viewModel.Activities,
                        OnActivitySelected, false, OnActivityCanceled);
                // Busy is cleared only after the overlay is shown.
                viewModel.IsBusy = false;
            });
        }

        /// <summary>
        /// Attachments for the chosen activity are loaded before the counts are updated, because
        /// UpdateAttachmentCounts reads them from AttachmentManager.
        /// </summary>
        void OnActivitySelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            object selectedItem = eventArgs.SelectedItem;
            if (selectedItem is RRiskAssessmentNode node)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await AttachmentManager.Instance.Load(node.ObjectId, node.id, "gbu_hazardreview_detail", false);

                    viewModel.Activity = node;
                    viewModel.IsActivityDirectiveVisible = (node.directive != null);
                    UpdateMeasureCounts();
                    UpdateAttachmentCounts();

                    // An activity with children next shows node type selection after its frame
                    // slides in; one without shows the no-assessments message instead.
                    if (node.hasChildren)
                    {
                        StartSlideAnimation(frmActivity, () => StartSlideAnimation(frmNodeTypeSelection, null, false), false);
                    }
                    else
                    {
                        viewModel.NoDataMessage = viewModel.MessageNoAssessmentsAvailable;
                        StartSlideAnimation(frmActivity, () => viewModel.AreNoEntriesAvailable = true, false);
                    }

                    viewModel.IsPlaceExpanded = false;
                    viewModel.IsActivityExpanded = true;
                    viewModel.IsNodeExpanded = false;
                    UpdateExpanderIcons();
                });
            }

            // Runs right away, before the async block above finishes, and also when the item is
            // not a node.
            listSelectionOverlayContentView.ResetItemTemplate();
        }

        void OnActivityCanceled(object sender, EventArgs eventArgs)
        {
            listSelectionOverlayContentView.ResetItemTemplate();
            // Cancelling the activity list resets back to place selection; this does nothing while
            // busy.
            OnResetPlace(null, null);
        }

        /// <summary>
        /// Counts are only written for valid objects; on an exception the message is logged and the
        /// previous text stays.
        /// </summary>
        void UpdateAttachmentCounts()
        {
            try
            {
                if (viewModel.Activity != null && viewModel.Activity.IsValid)
                {
                    // Update attachment count for activity
                    int activityAttachmentCount = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(
                        viewModel.Activity.ObjectId).Count();
                    viewModel.ActivityAttachmentCountText = activityAttachmentCount.ToString();
                }

                if (viewModel.Node != null && viewModel.Node.IsValid)
                {
                    // Update attachment count for risk factor
                    int riskFactorAttachmentCount = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(
                        viewModel.Node.ObjectId).Count();
                    viewModel.NodeAttachmentCountText = riskFactorAttachmentCount.ToString();
                }
            }
            catch (Exception exception)
            {
                quaveTix.UI.Helper.Logger.WriteLine(exception.Message);
            }
        }

        void UpdateMeasureCounts()
        {
            try
            {
                // The activity badge uses measureCountAll, while the node badge counts the node's
                // own measures list.
                if (viewModel.Activity != null && viewModel.Activity.IsValid)
                {
                    // Update measure count for activity
                    viewModel.ActivityMeasureCountText = viewModel.Activity.measureCountAll.ToString();
                }

                if (viewModel.Node != null && viewModel.Node.IsValid)
                {
                    // Update measure count for risk factor
                    viewModel.NodeMeasureCountText = viewModel.Node.measures.Count.ToString();
                }
            }
            catch (Exception exception)
            {
                quaveTix.UI.Helper.Logger.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Keeps the place, slides the activity frame and every frame after it out, and reopens the
        /// activity list once the activity frame's animation ends; ignored while busy.
        /// </summary>
        void OnResetActivity(object sender, EventArgs eventArgs)
        {
            if (!IsBusy())
            {
                viewModel.AreNoEntriesAvailable = false;
                viewModel.IsNodeTypeVisible = false;

                StartSlideAnimation(frmActivity, ShowActivitySelection, true);
                StartSlideAnimation(frmNodeTypeSelection, null, true);
                StartSlideAnimation(frmNode, null, true);
                StartSlideAnimation(frmHazardList, null, true);
            }
        }

        void OnActivityMeasuresTapped()
        {
            if (!IsBusy())
            {
                this.PushPage(typeof(RiskAssessmentMeasureOverviewPage),
                    new object[] { viewModel.Activity.id });
            }
        }

        void OnActivityDirectiveTapped(object sender, EventArgs eventArgs)
        {
            // Nothing happens when the activity has no directive.
            if (!IsBusy() && viewModel.Activity.directive != null)
            {
                RiskAssessmentDirectiveManager.Instance.DownloadAndShow(viewModel.Activity,
                    this, gridRoot, 1);
            }
        }

        void OnActivityAttachmentsTapped()
        {
            if (!IsBusy())
            {
                PushAttachmentPage(viewModel.Activity);
            }
        }

        void OnDownloadActivityAttachments(object sender, bool positiveDialogActionSelected)
        {
            // A one-shot handler: it unsubscribes first and opens the attachment page only on the
            // positive dialog answer.
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnDownloadActivityAttachments;
            if (positiveDialogActionSelected)
            {
                PushAttachmentPage(viewModel.Activity);
            }
        }

        void OnActivityDetailsTapped(object sender, EventArgs eventArgs)
        {
            if (!IsBusy())
            {
                this.PushPage(typeof(RiskAssessmentNodeDetailPage), new object[] { viewModel.Activity });
            }
        }
    }

}
