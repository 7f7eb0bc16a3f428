/*
 * Drives the node stage of a risk assessment page: the user picks a node type (equipment, hazard
 * or hazardous material), the view model loads the matching data, and the page either shows a node
 * panel with its action buttons or builds a hazard list. Loading is asynchronous and ends in the
 * callbacks SetupNodes or SetupHazards, which clear IsBusy once the UI is built. Hazard rows are
 * RiskAssessmentHazardContentView instances stored on each HazardItem, and every expand, collapse
 * and tree/flat toggle works on those stored views. Navigation goes through PushPage, guarded by
 * viewModel.IsPageDisappearing. Temporary attachments are either retagged and uploaded, or
 * deleted, after the attachment page returns.
 */
using Realms;
using quaveTix.Core;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.RiskAssessment;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.RiskAssessment.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace quaveTix.UI.Views.RiskAssessment
{
    public partial class RiskAssessmentPage : SEContentPage, ICustomSearchBar
    {
        /// <summary>
        /// The sender tells which of the three type buttons was tapped. IsBusy is set here and
        /// cleared later by SetupNodes, ShowNodeSelection or SetupHazards, not by this handler.
        /// Place and activity ids are read before any await, so later view model changes do not
        /// affect this load.
        /// </summary>
        private void OnNodeTypeSelected(object sender, EventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var placeId = viewModel.Place.pId;
                var activityId = viewModel.Activity.id;

                viewModel.IsBusy = true;
                viewModel.IsNodeTypeSelectionVisible = false;
                viewModel.IsNodeTypeVisible = true;
                viewModel.IsPlaceExpanded = false;
                viewModel.IsActivityExpanded = false;
                viewModel.IsNodeExpanded = false;

                // Brings the expander images in line with the collapsed flags set just above.
                UpdateExpanderIcons();

                if (sender == btnEquipment)
                {
                    viewModel.NodeType = viewModel.LabelEquipment;
                    viewModel.NoDataMessage = viewModel.MessageNoEquipmentAvailable;
                    // SetupNodes is passed as the callback, so node handling continues there
                    // rather than after this await.
                    await viewModel.LoadEquipment(placeId, activityId, SetupNodes);
                }
                else if (sender == btnHazard)
                {
                    viewModel.NodeType = viewModel.LabelHazard;
                    viewModel.NoDataMessage = viewModel.MessageNoHazardsAvailable;
                    // Hazards are loaded for the activity id, and the list is built by
                    // SetupHazards instead of SetupNodes.
                    await LoadHazards(activityId);
                }
                else if (sender == btnHazardousMaterial)
                {
                    viewModel.NodeType = viewModel.LabelHazardousMaterial;
                    viewModel.NoDataMessage = viewModel.MessageNoHazardousMaterialsAvailable;
                    await viewModel.LoadHazardousMaterials(placeId, activityId, SetupNodes);
                }
            });
        }

        /// <summary>
        /// Returns the page to the node type choice: the node panel and hazard list are hidden, the
        /// activity is expanded again and the selection frame slides in. OnResetNode runs this
        /// after its reverse animation of frmNode ends.
        /// </summary>
        private void OnResetNodeType(object sender, EventArgs eventArgs)
        {
            viewModel.AreNoEntriesAvailable = false;
            viewModel.IsActivityExpanded = true;
            viewModel.IsNodeTypeSelectionVisible = true;
            viewModel.IsNodeTypeVisible = false;
            viewModel.IsNodeVisible = false;
            viewModel.IsHazardListVisible = false;
            StartSlideAnimation(view: frmNodeTypeSelection, reverse: false);
        }

        /// <summary>
        /// Handles three cases on CurrentNodes. If it is empty, the no-entries message shows and
        /// busy is cleared. A single node is selected directly without the overlay, using index -1
        /// because no list row exists. With two or more nodes the overlay opens, and
        /// ShowNodeSelection clears busy. For example, one equipment node goes straight to
        /// OnNodeSelected.
        /// </summary>
        private void SetupNodes()
        {
            viewModel.AreNoEntriesAvailable = !viewModel.CurrentNodes.Any();

            if (!viewModel.AreNoEntriesAvailable)
            {
                if (viewModel.CurrentNodes.Count() == 1)
                {
                    // OnNodeSelected also resets the overlay template and close button, even
                    // though the overlay was not opened on this path.
                    OnNodeSelected(sender: null, new SelectedItemChangedEventArgs(selectedItem: viewModel.CurrentNodes.FirstOrDefault(), selectedItemIndex: -1));
                    viewModel.IsBusy = false;
                }
                else
                {
                    ShowNodeSelection();
                }
            }
            else
            {
                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Awaits WaitOfflineForAnimations before opening the overlay. The template passed by ref
        /// is reset again in OnNodeSelected or OnNodeCanceled, so each opening ends with one of
        /// those two calls.
        /// </summary>
        private void ShowNodeSelection()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await WaitOfflineForAnimations();

                listSelectionOverlayContentView.SetItemTemplate(ref riskFactorSelectionTemplate);
                listSelectionOverlayContentView.EnableCloseButton(true);
                listSelectionOverlayContentView.InitializeAndShow(
                    title: viewModel.NodeType,
                    listItems: viewModel.CurrentNodes,
                    onItemSelected: OnNodeSelected,
                    isDeselectionButtonVisible: false,
                    onCancel: OnNodeCanceled);

                viewModel.IsBusy = false;
            });
        }

        /// <summary>
        /// Anything that is not an RRiskAssessmentNode, such as a null selection, skips the node
        /// setup and only resets the overlay. SelectNode is queued on the main thread, so it runs
        /// after the two overlay reset calls at the end of this method.
        /// </summary>
        private void OnNodeSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var node = eventArgs.SelectedItem as RRiskAssessmentNode;
            if (node != null)
            {
                Device.BeginInvokeOnMainThread(SelectNode);
                void SelectNode()
                {
                    viewModel.Node = node;
                    string nodeAcronym;

                    // Equipment and hazardous material use the node's own text. The hazard branch
                    // instead builds a path from CurrentHazardItem, which PushHazardDetailPage and
                    // PushRiskFactorPage assign when a hazard row is tapped.
                    if (viewModel.IsNodeEquipment || viewModel.IsNodeHazardousMaterial)
                    {
                        viewModel.NodeText = viewModel.Node.text;
                        nodeAcronym = viewModel.IsNodeEquipment ?
                            viewModel.LabelEquipmentAcronym :
                            viewModel.LabelHazardousMaterialAcronym;
                    }
                    else
                    {
                        viewModel.NodeText = viewModel.CurrentHazardItem.Hazard.text;

                        // Walks up the parents and prepends each one's text. For a hazard "C"
                        // whose parent is "B", whose parent is "A", the text becomes "A > B > C".
                        var iterator = viewModel.CurrentHazardItem;
                        while (iterator.HasParentItem)
                        {
                            iterator = iterator.ParentItem;
                            viewModel.NodeText = iterator.Hazard.text + " > " + viewModel.NodeText;
                        }

                        nodeAcronym = viewModel.LabelHazardAcronym;
                    }

                    // Newlines in the text are replaced with spaces so the info line stays on one
                    // line, for example modeNo "12" gives "12, A > B > C".
                    viewModel.NodeInfoText = viewModel.Node.modeNo + ", " + viewModel.NodeText.Replace("\n", " ");
                    // Appends the acronym in parentheses to the type label. OnNodeTypeSelected
                    // sets NodeType fresh each time, so on that path the suffix does not pile up.
                    viewModel.NodeType += " (" + nodeAcronym + ")";

                    SetupNodeButtons();

                    viewModel.IsNodeTypeSelectionVisible = false;
                    viewModel.IsNodeVisible = true;

                    StartSlideAnimation(frmNode);
                }
            }

            listSelectionOverlayContentView.ResetItemTemplate();
            listSelectionOverlayContentView.EnableCloseButton(false);
        }

        /// <summary>
        /// The measures button is always shown. The directive button shows only when the node has a
        /// directive, and the safety data sheet button only when the node has at least one sheet.
        /// </summary>
        private void SetupNodeButtons()
        {
            viewModel.IsNodeMeasuresVisible = true;
            viewModel.IsNodeDirectiveVisible = viewModel.Node.directive != null;
            viewModel.IsNodeSafetyDataSheetsVisible = viewModel.Node.safetyDataSheets.Any();
        }

        /// <summary>
        /// Sets busy and hands the place id and the given id to the view model, with SetupHazards
        /// as the callback that builds the list.
        /// </summary>
        private async Task LoadHazards(string nodeId)
        {
            var placeId = viewModel.Place.pId;

            viewModel.IsBusy = true;
            await viewModel.LoadHazards(placeId, nodeId, callback: SetupHazards);
        }

        /// <summary>
        /// Builds one content view per HazardItem and stores it in hazardItem.ContentView, which
        /// the expand, collapse and list update methods later read. Only root items start visible.
        /// Search mode is turned off before the build, and the frame is positioned and slid in once
        /// the list is filled.
        /// </summary>
        private void SetupHazards()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await WaitOfflineForAnimations();

                viewModel.IsSearchModeNotActive = true;
                UpdateHorizontalMode();

                // Removes the views of any earlier build. UpdateHazardList adds the new views back
                // in the order of the current mode.
                slHazards.Children.Clear();

                foreach (var hazardItem in viewModel.HazardItems)
                {
                    var hazardContentView = new RiskAssessmentHazardContentView
                    {
                        BindingContext = hazardItem,
                        IsVisible = hazardItem.IsRoot,
                    };
                    hazardItem.ContentView = hazardContentView;

                    // ImgExpand
                    if (hazardItem.Hazard.hasChildren)
                    {
                        // The expand image's IsVisible is bound by the path name
                        // IsSearchModeNotActive, and only hazards that have children get a tap
                        // handler for expanding.
                        hazardContentView.ImgExpand.SetBinding(IsVisibleProperty, new Binding { Path = nameof(viewModel.IsSearchModeNotActive) });
                        var tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped += (sender, eventArgs) => OnExpandHideHazard(hazardItem);
                        hazardContentView.SlExpand.GestureRecognizers.Add(tapGestureRecognizer);
                    }

                    // SlHazardText
                    var slHazardTextTapGestureRecognizer = new TapGestureRecognizer();
                    // Every row's text opens the detail page. Read-only hazards are filtered out
                    // inside PushHazardDetailPage, not here.
                    slHazardTextTapGestureRecognizer.Tapped += (sender, eventArgs) => PushHazardDetailPage(hazardItem);
                    hazardContentView.SlHazardText.GestureRecognizers.Add(slHazardTextTapGestureRecognizer);

                    // LblHazardText
                    hazardContentView.LblHazardText.TextColor = hazardItem.Hazard.readOnly ? Color.LightSlateGray : Color.Black;
                    hazardContentView.LblHazardText.FontAttributes = hazardItem.Hazard.readOnly ? FontAttributes.Italic : FontAttributes.None;

                    // FrmRiskFactor
                    if (!hazardItem.Hazard.readOnly)
                    {
                        hazardContentView.FrmRiskFactor.BackgroundColor = hazardItem.Hazard.AreRiskFactorInformationAvailable ? hazardItem.Hazard.Color : viewModel.DefaultRiskFactorColor;
                        hazardContentView.LblRiskFactor.Text = hazardItem.Hazard.AreRiskFactorInformationAvailable ? hazardItem.Hazard.riskRating.ratingText : viewModel.LabelNoRiskFactorAvailable;
                        hazardContentView.LblRiskFactor.TextColor = hazardItem.Hazard.AreRiskFactorInformationAvailable ? hazardItem.Hazard.TextColor : viewModel.DefaultRiskFactorTextColor;
                        var frmRiskFactorGestureRecognizer = new TapGestureRecognizer();
                        frmRiskFactorGestureRecognizer.Tapped += (sender, eventArgs) => PushRiskFactorPage(hazardItem);
                        hazardContentView.FrmRiskFactor.GestureRecognizers.Add(frmRiskFactorGestureRecognizer);
                    }
                }

                refreshHazardList = true;

                // Starts the list frame 20 units above the node frame if the node panel is
                // visible, otherwise above the activity frame. For example, a node frame at
                // TranslationY 300 puts the list at 280.
                frmHazardList.TranslationY = viewModel.IsNodeVisible ? frmNode.TranslationY : frmActivity.TranslationY;
                frmHazardList.TranslationY -= 20;

                await UpdateHazardList();

                // An empty hazard list shows the no-entries message instead and skips the slide
                // animation.
                viewModel.IsHazardListVisible = viewModel.HazardItems.Any();

                viewModel.AreNoEntriesAvailable = !viewModel.IsHazardListVisible;
                viewModel.IsBusy = false;

                if (viewModel.IsHazardListVisible)
                {
                    StartSlideAnimation(frmHazardList);
                }
            });
        }

        /// <summary>
        /// Read-only rows do nothing. The row is recorded as CurrentHazardItem before navigating,
        /// and OnNodeSelected uses it to build the hazard path.
        /// </summary>
        private void PushHazardDetailPage(HazardItem hazardItem)
        {
            if (!hazardItem.Hazard.readOnly)
            {
                viewModel.CurrentHazardItem = hazardItem;
                PushPage(typeof(RiskAssessmentNodeDetailPage), hazardItem.Hazard);
            }
        }

        /// <summary>
        /// Same guard as PushHazardDetailPage, but this opens the risk factor page with the hazard
        /// id.
        /// </summary>
        private void PushRiskFactorPage(HazardItem hazardItem)
        {
            if (!hazardItem.Hazard.readOnly)
            {
                viewModel.CurrentHazardItem = hazardItem;
                PushPage(typeof(RiskAssessmentRiskFactorPage), hazardItem.Hazard.id);
            }
        }

        /// <summary>
        /// The current icon decides the direction: any icon other than expand-less means expand.
        /// Expanding reveals only the direct children, and their icons are set to expand-more, so
        /// their own subtrees stay closed. Collapsing uses the stack to hide the whole subtree. For
        /// A &gt; B &gt; C with both open, collapsing A hides B, then C, and resets both icons.
        /// Each child lookup scans all HazardItems.
        /// </summary>
        private void OnExpandHideHazard(HazardItem hazardItem)
        {
            var show = hazardItem.ContentView.ImgExpand.Source != IMG_EXPAND_LESS;
            hazardItem.ContentView.ImgExpand.Source = show ? IMG_EXPAND_LESS : IMG_EXPAND_MORE;
            hazardItem.ContentView.ImgExpand.Foreground = show ? Color.Green : Color.Red;

            var hazardStack = new Stack<HazardItem>(viewModel.HazardItems.Where(i => i.ParentId == hazardItem.Hazard.id));

            while (hazardStack.Any())
            {
                var hazardStackItem = hazardStack.Pop();
                hazardStackItem.ContentView.IsVisible = show;

                if (!show)
                {
                    foreach (var hazardStackChild in viewModel.HazardItems.Where(i => i.ParentId == hazardStackItem.Hazard.id))
                    {
                        hazardStack.Push(hazardStackChild);
                    }
                }

                hazardStackItem.ContentView.ImgExpand.Source = IMG_EXPAND_MORE;
                hazardStackItem.ContentView.ImgExpand.Foreground = Color.Red;
            }
        }

        /// <summary>
        /// Sets the icon to expand-more before calling OnExpandHideHazard, so that call always
        /// takes the expand path. Every descendant is then pushed and expanded in the same way,
        /// which opens the whole subtree below hazardItem.
        /// </summary>
        private void OnExpandHideAllHazards(HazardItem hazardItem)
        {
            var hazardStack = new Stack<HazardItem>();
            hazardStack.Push(hazardItem);

            while (hazardStack.Any())
            {
                var hazardStackItem = hazardStack.Pop();
                hazardStackItem.ContentView.ImgExpand.Source = IMG_EXPAND_MORE;
                OnExpandHideHazard(hazardStackItem);

                foreach (var hazardStackChild in viewModel.HazardItems.Where(i => i.ParentId == hazardStackItem.Hazard.id))
                {
                    hazardStack.Push(hazardStackChild);
                }
            }
        }

        /// <summary>
        /// Runs only outside search mode. Hides every non-root row and resets all icons, so only
        /// the root level stays visible.
        /// </summary>
        private void OnHideAllHazards(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsSearchModeNotActive)
            {
                foreach (var hazardItem in viewModel.HazardItems)
                {
                    if (!hazardItem.IsRoot)
                    {
                        hazardItem.ContentView.IsVisible = false;
                    }

                    hazardItem.ContentView.ImgExpand.Source = IMG_EXPAND_MORE;
                    hazardItem.ContentView.ImgExpand.Foreground = Color.Red;
                }
            }
        }

        /// <summary>
        /// Runs only outside search mode. Makes every row visible and sets every icon to
        /// expand-less.
        /// </summary>
        private void OnExpandAllHazards(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsSearchModeNotActive)
            {
                foreach (var hazardItem in viewModel.HazardItems)
                {
                    hazardItem.ContentView.IsVisible = true;
                    hazardItem.ContentView.ImgExpand.Source = IMG_EXPAND_LESS;
                    hazardItem.ContentView.ImgExpand.Foreground = Color.Green;
                }
            }
        }

        /// <summary>
        /// Runs only outside search mode and when not busy. The icon is chosen from the mode before
        /// the flip, so leaving tree mode shows "ic_sort". OnStatusFramesChanging is detached while
        /// the busy and visibility flags change, and reattached at the end. The 100 ms delays
        /// separate each change.
        /// </summary>
        private void OnToggleHazardView(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsSearchModeNotActive && !IsBusy())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    imgHazardView.Source = RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled ? "ic_list" : "ic_sort";
                    refreshHazardList = true;

                    frmActivityIndicator.PropertyChanging -= OnStatusFramesChanging;

                    viewModel.IsBusy = true;
                    await Task.Delay(100);
                    viewModel.IsHazardListVisible = false;
                    await Task.Delay(100);

                    RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled = !RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled;
                    await Task.Delay(100);
                    await UpdateHazardList();
                    viewModel.IsBusy = false;
                    viewModel.IsHazardListVisible = true;
                    frmActivityIndicator.PropertyChanging += OnStatusFramesChanging;
                });
            }
        }

        /// <summary>
        /// In tree mode, this restores the saved row visibility, keeps the original order and
        /// alternates white and light gray backgrounds by ListIndex. For example, ListIndex 3 is
        /// odd and gets #f5f5f5. In flat mode it saves visibility, shows every non-read-only row on
        /// white and orders the rows by hazard text.
        /// </summary>
        private async Task UpdateHazardList()
        {
            // The indicator is hidden and given the list initialization text during the rebuild,
            // then set back to the loading message at the end.
            viewModel.IsActivityIndicatorVisible = false;
            await Task.Delay(100);
            viewModel.ActivityIndicatorText = viewModel.MessageInitializeHazardList;
            await Task.Delay(100);

            // The snapshot is cleared only when entering flat mode, so a restore uses the
            // visibility from the most recent switch to flat.
            if (!RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled)
            {
                hazardItemVisibilityStates.Clear();
            }

            foreach (var hazardItem in viewModel.HazardItems)
            {
                if (RiskAssessmentViewModel.Static.IsHazardTreeModeEnabled)
                {
                    // Restore visibility states
                    if (hazardItemVisibilityStates.Any() && hazardItemVisibilityStates.ContainsKey(hazardItem))
                    {
                        hazardItem.ContentView.IsVisible = hazardItemVisibilityStates[hazardItem];
                    }
                    hazardItem.ContentView.FrmBorder.BackgroundColor = hazardItem.ListIndex % 2 == 0 ? Color.White : Color.FromHex("#f5f5f5");
                }
                else
                {
                    // Save visibility states
                    hazardItemVisibilityStates[hazardItem] = hazardItem.ContentView.IsVisible;

                    hazardItem.ContentView.IsVisible = !hazardItem.Hazard.readOnly;
                    hazardItem.ContentView.FrmBorder.BackgroundColor = Color.White;
                }
            }

            slHazards.Children.Clear();

            // Tree mode keeps the HazardItems order, which holds the hierarchy; flat mode sorts a
            // copy alphabetically by hazard text.
            var hazardItemOrder = RiskAssessmentViewModel.Static.isHazardTreeModeEnabled ?
                viewModel.HazardItems : // No sort
                viewModel.HazardItems.OrderBy(f => f.Hazard.text).ToList();

            foreach (var hazardItem in hazardItemOrder)
            {
                slHazards.Children.Add(hazardItem.ContentView);
            }

            viewModel.IsActivityIndicatorVisible = true;
            viewModel.ActivityIndicatorText = viewModel.MessageLoadingData;
        }

        /// <summary>
        /// Cancelling the overlay undoes its template and close button, then resets as if the node
        /// reset button had been tapped.
        /// </summary>
        private void OnNodeCanceled(object sender, EventArgs eventArgs)
        {
            listSelectionOverlayContentView.ResetItemTemplate();
            listSelectionOverlayContentView.EnableCloseButton(false);
            OnResetNode(null, null);
        }

        /// <summary>
        /// Both frames slide out. Only frmNode's completion returns to the type choice.
        /// StartSlideAnimation calls onComplete at once when the frame is already hidden, so the
        /// reset still happens.
        /// </summary>
        private void OnResetNode(object sender, EventArgs eventArgs)
        {
            if (!IsBusy())
            {
                viewModel.AreNoEntriesAvailable = false;
                // Animations
                StartSlideAnimation(
                    view: frmNode,
                    onComplete: () => OnResetNodeType(null, null),
                    reverse: true);
                StartSlideAnimation(
                    view: frmHazardList,
                    onComplete: null,
                    reverse: true);
            }
        }
        
        /// <summary>
        /// The measures page opens only when the node has risk factor information or the option to
        /// create measures without a rating is on. Otherwise the user gets an alert with an empty
        /// negative button.
        /// </summary>
        private void OnNodeMeasuresTapped()
        {
            if (!IsBusy())
            {
                if (viewModel.Node.AreRiskFactorInformationAvailable || viewModel.IsCreateMeasureWithoutRiskRatingEnabled)
                {
                    PushPage(typeof(RiskAssessmentMeasureOverviewPage), viewModel.Node.id);
                }
                else
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(
                        title: viewModel.LabelNote,
                        message: viewModel.MessageEvaluateRiskFirst,
                        buttonPositive: viewModel.LabelOk,
                        buttonNegative: "");
                }
            }
        }

        /// <summary>
        /// Download and display of the directive are left to RiskAssessmentDirectiveManager, with
        /// gridRoot passed as the overlay.
        /// </summary>
        private void OnNodeDirectiveTapped(object sender, EventArgs eventArgs)
        {
            if (!IsBusy() && viewModel.Node.directive != null)
            {
                RiskAssessmentDirectiveManager.Instance.DownloadAndShow(
                    node: viewModel.Node,
                    page: this,
                    gridOverlay: gridRoot);
            }
        }

        /// <summary>
        /// The sheets are listed sorted by filename. The close button is turned off again by both
        /// the select handler and the cancel handler.
        /// </summary>
        private void OnNodeSafetyDataSheetsTapped()
        {
            if (!IsBusy())
            {
                listSelectionOverlayContentView.EnableCloseButton(true);
                listSelectionOverlayContentView.InitializeAndShow(
                    title: viewModel.LabelSafetyDataSheets,
                    listItems: viewModel.Node.safetyDataSheets.OrderBy(s => s.filename),
                    onItemSelected: OnNodeSafetyDataSheetSelected,
                    isDeselectionButtonVisible: false,
                    onCancel: OnNodeSafetyDataSheetCanceled);
            }
        }

        /// <summary>
        /// A selection that is not a safety data sheet only turns the close button off.
        /// </summary>
        private void OnNodeSafetyDataSheetSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var safetyDataSheet = eventArgs.SelectedItem as RRiskAssessmentSafetyDataSheet;
            if (safetyDataSheet != null)
            {
                RiskAssessmentSafetyDataSheetManager.Instance.DownloadAndShow(
                    safetyDataSheet: safetyDataSheet,
                    page: this,
                    gridOverlay: gridRoot);
            }

            listSelectionOverlayContentView.EnableCloseButton(false);
        }

        private void OnNodeSafetyDataSheetCanceled(object sender, EventArgs eventArgs)
        {
            listSelectionOverlayContentView.EnableCloseButton(false);
        }

        private void OnNodeAttachmentsTapped()
        {
            if (!IsBusy())
            {
                PushAttachmentPage(viewModel.Node);
            }
        }

        private void OnNodeDetailsTapped(object sender, EventArgs eventArgs)
        {
            if (!IsBusy())
            {
                PushPage(typeof(RiskAssessmentNodeDetailPage), viewModel.Node);
            }
        }

        /// <summary>
        /// Toggles the activity section and swaps its image to match.
        /// </summary>
        private void OnExpandActivity(object sender, EventArgs eventArgs)
        {
            viewModel.IsActivityExpanded = !viewModel.IsActivityExpanded;
            imgExpandActivity.Source = viewModel.IsActivityExpanded ? IMG_EXPAND_LESS : IMG_EXPAND_MORE;
        }

        /// <summary>
        /// Toggles the node section and swaps its image to match.
        /// </summary>
        private void OnExpandNode(object sender, EventArgs eventArgs)
        {
            viewModel.IsNodeExpanded = !viewModel.IsNodeExpanded;
            imgExpandNode.Source = viewModel.IsNodeExpanded ? IMG_EXPAND_LESS : IMG_EXPAND_MORE;
        }

        /// <summary>
        /// Sets both expander images from the current flags without changing the flags.
        /// </summary>
        private void UpdateExpanderIcons()
        {
            imgExpandActivity.Source = viewModel.IsActivityExpanded ? IMG_EXPAND_LESS : IMG_EXPAND_MORE;
            imgExpandNode.Source = viewModel.IsNodeExpanded ? IMG_EXPAND_LESS : IMG_EXPAND_MORE;
        }

        /// <summary>
        /// A node whose rating area is "emkg" gets an alert instead of the risk factor page. A node
        /// with no rating goes to the page.
        /// </summary>
        private void OnSelectRiskFactor(object sender, EventArgs eventArgs)
        {
            if (viewModel.Node.riskRating != null && viewModel.Node.riskRating.area == "emkg")
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(
                    title: viewModel.LabelNote,
                    message: viewModel.MessageSubstanceEvaluationNotSupported,
                    buttonPositive: viewModel.LabelOk,
                    buttonNegative: "");
            }
            else
            {
                PushPage(typeof(RiskAssessmentRiskFactorPage), viewModel.Node.id);
            }
        }

        /// <summary>
        /// Sets IsPageDisappearing, waits 100 ms and opens the attachment overview for the node's
        /// ObjectId. If node.id is not an integer, TryParse leaves returnId at 0. AttachmentNode
        /// and wasAttachmentPagePushed are set so the upload prompt can find this node's temporary
        /// attachments afterwards.
        /// </summary>
        private void PushAttachmentPage(RRiskAssessmentNode node)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsPageDisappearing = true;
                await Task.Delay(100);
                var id = node.ObjectId;
                int.TryParse(node.id, out int returnId);
                var page = new AttachmentOverviewListPage(
                    attachments: AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(id).ToList(),
                    type: typeof(RAttachment),
                    id: returnId,
                    relatedType: "gbu_hazardreview_detail",
                    typeof(RRiskAssessmentNode),
                    id);

                viewModel.AttachmentNode = node;
                wasAttachmentPagePushed = true;
                await Navigation.PushAsync(page);
            });
        }

        /// <summary>
        /// Deletes every attachment with the temporary related type, for all objects and not only
        /// the current node. The write runs only when there is at least one match; counts are
        /// refreshed either way.
        /// </summary>
        private void RemoveTempAttachments()
        {
            var realm = DBManager.GetInstance();
            var attachments = realm.All<RAttachment>().Where(a => a.RelatedType == "gbu_hazardreview_temp");

            if (attachments.Any())
            {
                realm.Write(() => realm.RemoveRange(attachments));
            }

            UpdateAttachmentCounts();
        }

        /// <summary>
        /// The prompt appears only if AttachmentNode has temporary attachments. The handler is
        /// subscribed before the dialog opens and unsubscribes itself, so it runs once per prompt.
        /// </summary>
        private void ShowUploadAttachmentsPrompt()
        {
            var tempAttachments = DBManager.GetInstance().All<RAttachment>().Where(a => a.RelatedObjectId == viewModel.AttachmentNode.ObjectId && a.RelatedType == "gbu_hazardreview_temp");
            if (tempAttachments.Any())
            {
                DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += OnUploadAttachments;
                DependencyService.Get<IMessageHelper>().DisplayAlert(
                    title: viewModel.LabelAttention,
                    message: viewModel.MessageUploadPrompt,
                    buttonPositive: viewModel.LabelYes,
                    buttonNegative: viewModel.LabelNo);
            }
        }

        /// <summary>
        /// Yes retags this node's temporary attachments as detail attachments in one Realm write,
        /// refreshes counts and starts the upload. No deletes all temporary attachments through
        /// RemoveTempAttachments.
        /// </summary>
        private void OnUploadAttachments(object sender, bool positiveDialogActionSelected)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnUploadAttachments;

            if (positiveDialogActionSelected)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var realm = DBManager.GetInstance();
                    var attachments = realm.All<RAttachment>().Where(a => a.RelatedObjectId == viewModel.AttachmentNode.ObjectId && a.RelatedType == "gbu_hazardreview_temp");

                    realm.Write(() =>
                    {
                        foreach (var attachment in attachments)
                        {
                            attachment.RelatedType = "gbu_hazardreview_detail";
                        }
                    });

                    UpdateAttachmentCounts();

                    await AttachmentManager.Instance.UploadAttachments(viewModel.AttachmentNode.ObjectId, gridP: gridOverlay);
                });
            }
            else // Cancel
            {
                RemoveTempAttachments();
            }
        }

        /// <summary>
        /// Does nothing while IsPageDisappearing is already set, so a second tap cannot push a
        /// second page. The page is built by reflection, so pageType needs a constructor matching
        /// the parameters. Any exception, including a missing constructor, is logged by its message
        /// only and no page is pushed.
        /// </summary>
        private void PushPage(Type pageType, params object[] parameters)
        {
            if (!viewModel.IsPageDisappearing)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsPageDisappearing = true;
                    await Task.Delay(100);

                    try
                    {
                        await Navigation.PushAsync((Page)Activator.CreateInstance(pageType, parameters));
                    }
                    catch (Exception exception)
                    {
                        Helper.Logger.WriteLine(exception.Message);
                    }
                });
            }
        }

        private async Task OnClose()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// A reverse animation on a hidden view skips animating and runs onComplete at once, so
        /// chained steps still run. Forward starts off-screen at the page width and transparent;
        /// reverse starts in place and opaque. For example, with a width of 400, forward starts at
        /// TranslationX 400. The animation lasts 250 ms, is named by the view's Id, and
        /// numRunningAnimations counts it as running.
        /// </summary>
        private void StartSlideAnimation(View view, Action onComplete = null, bool reverse = false)
        {
            if (reverse && !view.IsVisible)
            {
               onComplete?.Invoke();
               return;
            }

            view.TranslationX = reverse ? 0 : Width;
            view.Opacity = reverse ? 1 : 0;
            numRunningAnimations++;

            view.Animate(
                name: view.Id.ToString(),
                callback: (double time) => OnSlideAnimation(view, reverse, time),
                length: 250,
                easing: Easing.SinInOut,
                finished: (double d, bool b) => OnSlideAnimationFinished(view, reverse, d, b, onComplete));
        }
    }
}
