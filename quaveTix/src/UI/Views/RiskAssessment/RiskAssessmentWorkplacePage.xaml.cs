/*
 * Shows the risk assessment files (directives and safety data sheets) for one chosen place as
 * tappable group headers with rows of file entries beneath them. The constructor sets up the view
 * model and a place selection overlay. On first appearance the page either opens that overlay or
 * applies the preset place through OnPlaceSelected. Applying a place runs UpdateFileInfo, which
 * loads data through the view model and has SetupFileInfoList rebuild slList; SetupToolbar then
 * adds the toolbar buttons. The sort, filter and search bar handlers change view model state and
 * rebuild the same list, header taps run OnExpandHide, and file taps go to OnFileSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.iOS.UI.Models;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.ViewModel.RiskAssessment;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.RiskAssessment.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.RiskAssessment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentWorkplacePage : SEContentPage, ICustomSearchBar
    {
        /// <summary>
        /// Caps how many rows get the staggered slide-in; rows past the cap wait a fixed 6 × delay
        /// and then appear at their final position without animating.
        /// </summary>
        private const int NUM_MAX_ANIMATIONS = 5;
        /// <summary>
        /// Delays are in milliseconds and are multiplied by a row's index to stagger the
        /// animations; the times are the animation lengths in milliseconds.
        /// </summary>
        private const int GROUP_ANIMATION_DELAY = 100;
        private const int GROUP_ANIMATION_TIME = 100;
        private const int FILE_INFO_ANIMATION_DELAY = 100;
        private const int FILE_INFO_ANIMATION_TIME = 100;

        /// <summary>
        /// Holds the place, the order and filter state and the file info groups that every handler
        /// reads. It is also the page's BindingContext.
        /// </summary>
        private RiskAssessmentWorkplaceViewModel viewModel;
        /// <summary>
        /// Created once in the constructor and shown again each time ShowPlaceSelection runs.
        /// </summary>
        private PlaceSelectionOverlayContentView placeSelectionOverlayContentView;
        /// <summary>
        /// Makes the first-appearance setup run only once; later appearances only clear IsBusy.
        /// </summary>
        private bool pageAlreadyAppeared;
        /// <summary>
        /// Null until SetupToolbar creates it. It stays referenced even after ShowPlaceSelection
        /// clears ToolbarItems, which is why UpdateToolbarItemBadges also checks the item count.
        /// </summary>
        private ToolbarItem toolbarItemOrderBy;
        private ToolbarItem toolbarItemFilterBy;

        public RiskAssessmentWorkplacePage(string placeObjectId = null, bool isPlaceSelectionEnabled = true, bool shouldOverrideBackButton = false) : base(true, true)
        {
            InitializeComponent();
            EnableBackButtonOverride = shouldOverrideBackButton;
            HideConnectivityStatusToolbarItem();

            viewModel = new RiskAssessmentWorkplaceViewModel(placeObjectId, isPlaceSelectionEnabled);
            BindingContext = viewModel;
            // The page stays busy from construction until OnAppearing clears the flag.
            viewModel.IsBusy = true;

            placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.custom_gbu_workplace, viewModel.WorkplaceIds, true, gridList);
            // The close button is off until OnPlaceSelected turns it on after the first place has
            // been applied.
            placeSelectionOverlayContentView.EnableCloseButton(false);

            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.SetCornerRadius(0);
            // The search bar stays hidden until UpdateFileInfo finds at least one group.
            customSearchBar.HideSearchBar();
        }

        private void SetupToolbar()
        {
            // Items are built only when the toolbar is empty. ShowPlaceSelection empties it, so
            // choosing or cancelling a place rebuilds the toolbar without adding duplicates.
            if (ToolbarItems.Any() == false)
            {
                // Check if file info list is available
                if (viewModel.FileInfoGroups.Any())
                {
                    // Create toolbar items
                    toolbarItemOrderBy = new ToolbarItem
                    {
                        IconImageSource = "ic_sort_white",
                        Command = new Command(OnToolbarSortItemTapped)
                    };
                    // The sort item is added before the filter item, so both exist once
                    // ToolbarItems.Count reaches 2, which the badge guard relies on.
                    ToolbarItems.Add(toolbarItemOrderBy);

                    toolbarItemFilterBy = new ToolbarItem
                    {
                        IconImageSource = "ic_filter_list_white",
                        Command = new Command(OnToolbarFilterItemTapped)
                    };
                    ToolbarItems.Add(toolbarItemFilterBy);
                    // Called right after the items are created so that an order or filter already
                    // chosen before the toolbar was rebuilt shows its badge again.
                    UpdateToolbarItemBadges();
                }

                if (viewModel.IsPlaceSelectionEnabled)
                {
                    // Create place selection toolbar item
                    var toolbarItemSelectPlace = new ToolbarItem
                    {
                        IconImageSource = "ic_ort_white",
                        Command = new Command(OnToolbarPlaceItemTapped)
                    };
                    ToolbarItems.Add(toolbarItemSelectPlace);
                }
            }
        }

        private void OnToolbarSortItemTapped()
        {
            // Options are sorted by their label text, so their order on screen depends on the
            // label strings. The chosen label is passed back unchanged to OnOrderTypeSelected.
            var actions = new List<string>() { viewModel.LabelPlace, viewModel.LabelAssessment };
            actions = actions.OrderBy(o => o).ToList();

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelOrderBy, viewModel.LabelCancel, null, actions.ToArray(), OnOrderTypeSelected, null);
        }

        private void OnToolbarFilterItemTapped()
        {
            var actions = new List<string>() { viewModel.LabelDirectives, viewModel.LabelSafetyDataSheets };
            actions = actions.OrderBy(o => o).ToList();
            // All is added after sorting so it always stays the last option.
            actions.Add(viewModel.LabelAll);

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelFilterBy, viewModel.LabelCancel, null, actions.ToArray(), OnFilterSelected, null);
        }

        private void OnToolbarPlaceItemTapped()
        {
            ShowPlaceSelection();
        }

        private void OnFilterSelected(string selection)
        {
            // Picking Cancel or the filter that is already active returns early and causes no
            // reload.
            if (selection == viewModel.LabelCancel || selection == viewModel.FilterName)
            {
                return;
            }

            viewModel.FilterName = selection;

            // Maps the chosen label to the type code that OnFileSelected also tests; any other
            // label, such as All, clears the filter.
            if (selection == viewModel.LabelDirectives)
            {
                viewModel.FilterType = "directive";
            }
            else if (selection == viewModel.LabelSafetyDataSheets)
            {
                viewModel.FilterType = "sds";
            }
            else
            {
                viewModel.FilterType = null;
            }

            // Reloads without downloading (download false). The search text is cleared so the
            // search box does not show text that no longer matches the rebuilt list.
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;

                await Task.Delay(GROUP_ANIMATION_TIME);
                UpdateToolbarItemBadges();
                customSearchBar.ClearEntryText();
                await UpdateFileInfo(false);

                viewModel.IsBusy = false;
            });
        }

        private void OnOrderTypeSelected(string selection)
        {
            // Same early return as the filter handler: Cancel or the current order does nothing.
            if (selection == viewModel.LabelCancel || selection == viewModel.OrderType)
            {
                return;
            }

            viewModel.OrderType = selection;

            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;

                await Task.Delay(GROUP_ANIMATION_TIME);
                UpdateToolbarItemBadges();
                customSearchBar.ClearEntryText();
                await UpdateFileInfo(false);

                viewModel.IsBusy = false;
            });
        }

        private void UpdateToolbarItemBadges()
        {
            // Returns when either item is missing or the toolbar has been cleared. For example,
            // after ShowPlaceSelection the count is 0, so no badge is set on items that are not on
            // the page.
            if (ToolbarItems.Count < 2 || toolbarItemOrderBy == null || toolbarItemFilterBy == null)
            {
                return;
            }

            // A checkmark badge appears only when the order differs from the place order, or when
            // the filter differs from All.
            DependencyService.Get<IToolbarItemBadgeHelper>().SetBadgeText(this, toolbarItemOrderBy, viewModel.OrderType == viewModel.LabelPlace ? string.Empty : viewModel.UnicodeCheckmark, Color.Red, Color.White);
            DependencyService.Get<IToolbarItemBadgeHelper>().SetBadgeText(this, toolbarItemFilterBy, viewModel.FilterName == viewModel.LabelAll ? string.Empty : viewModel.UnicodeCheckmark, Color.Red, Color.White);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (pageAlreadyAppeared == false)
            {
                UpdateToolbarItemBadges();

                // With no place id the user must pick one first; otherwise the preset place goes
                // through the same path as a selection. OnPlaceSelected reads only SelectedItem,
                // so the index 0 passed here is not used.
                if (string.IsNullOrWhiteSpace(viewModel.Place.pId))
                {
                    ShowPlaceSelection();
                }
                else
                {
                    OnPlaceSelected(null, new SelectedItemChangedEventArgs(viewModel.Place, 0));
                }

                pageAlreadyAppeared = true;
            }

            // Set IsBusy to false
            viewModel.IsBusy = false;
        }

        private void ShowPlaceSelection()
        {
            // Removes the sort, filter and place buttons while the overlay is open; the select and
            // cancel callbacks put them back through SetupToolbar.
            ToolbarItems.Clear();

            placeSelectionOverlayContentView.Show(OnPlaceSelected, false, OnPlaceCanceled, null, null);
        }

        private void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var selectedItem = eventArgs.SelectedItem;

            // Selections that are not an RPlace are ignored.
            if (selectedItem is RPlace place)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;

                    await Task.Delay(GROUP_ANIMATION_TIME);
                    slList.Children.Clear();
                    await Task.Delay(GROUP_ANIMATION_DELAY);

                    viewModel.Place = place;
                    Title = place.pName;
                    customSearchBar.ClearEntryText();
                    placeSelectionOverlayContentView.EnableCloseButton(true);
                    // Loads with download enabled. SetupToolbar runs afterwards because whether
                    // sort and filter buttons appear depends on the groups just loaded.
                    await UpdateFileInfo();
                    SetupToolbar();

                    viewModel.IsBusy = false;
                });
            }
        }

        private void OnPlaceCanceled(object sender, EventArgs eventArgs)
        {
            SetupToolbar();
        }

        private async Task UpdateFileInfo(bool download = true)
        {
            // If pId is not a valid integer, TryParse leaves placeId at 0 and that value is passed
            // on.
            int.TryParse(viewModel.Place.pId, out var placeId);
            await viewModel.LoadFileInfo(placeId, download);

            await SetupFileInfoList();

            if (viewModel.FileInfoGroups.Any())
            {
                customSearchBar.Show();
            }
            else
            {
                customSearchBar.HideSearchBar();
            }
        }

        /// <summary>
        /// Rebuilds every header and row in slList from ListFileInfoGroups. When searched is false,
        /// headers start off-screen and transparent and then slide in one after another; when
        /// searched is true they appear in place at once. Rows start visible only for a search with
        /// text; otherwise they wait for OnExpandHide to reveal them.
        /// </summary>
        private async Task SetupFileInfoList(bool searched = false, bool isSearchTextEmpty = false)
        {
            // Add layout
            slList.Children.Clear();
            await Task.Delay(GROUP_ANIMATION_TIME);

            // Animation
            var currentIndex = 0;
            foreach (var group in viewModel.ListFileInfoGroups)
            {
                // Groups start expanded only for a non-empty search, which matches the rows being
                // placed visibly below.
                group.IsExpanded = searched && !isSearchTextEmpty;

                var headerFrame = new RiskAssessmentWorkplaceFileInfoHeaderFrame
                {
                    BindingContext = group,
                    TranslationX = searched ? 0 : Content.Width,
                    Opacity = searched ? 1 : 0
                };

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (sender, eventArgs) => { OnExpandHide(group); };
                headerFrame.GestureRecognizers.Add(tapGestureRecognizer);
                slList.Children.Add(headerFrame);
                group.View = headerFrame;

                if (searched == false)
                {
                    // Copies the index for each header so every queued lambda gets its own value.
                    // With GROUP_ANIMATION_DELAY 100, header 3 waits 300 ms and headers 0 to 5
                    // animate, while header 7 waits 600 ms and then snaps into place.
                    var tempIndex = currentIndex++;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Cap animated frame max count
                        if (tempIndex <= NUM_MAX_ANIMATIONS)
                        {
                            await Task.Delay(tempIndex * GROUP_ANIMATION_DELAY);
                            // Animations are named after the view's Id, so AbortAnimation can
                            // target that name later. A new frame is set every 16 ms.
                            headerFrame.Animate(headerFrame.Id.ToString(), time => OnFadeIn(headerFrame, time), 16, FILE_INFO_ANIMATION_TIME, Easing.SinInOut, (d, b) => OnFadeInComplete(headerFrame, d, b));
                        }
                        else
                        {
                            await Task.Delay(6 * GROUP_ANIMATION_DELAY);
                            OnFadeInComplete(headerFrame, 0, true);
                        }
                    });
                }

                // Row colors alternate within each group and restart at 0 for every group.
                var rowColor = 0;
                foreach (var fileInfo in group.FileInfo)
                {
                    // When ordered by place, the row text is the file info's ToString; otherwise
                    // it is the place name. The activity text is shown only when it is non-blank
                    // and not the same as the text already shown: InfoText when ordered by place,
                    // otherwise the group header.
                    fileInfo.InfoText = viewModel.OrderType == viewModel.LabelPlace ? fileInfo.ToString() : fileInfo.placeName;
                    fileInfo.IsActivityTextVisible = string.IsNullOrWhiteSpace(fileInfo.activityText) == false && (viewModel.OrderType == viewModel.LabelPlace ? fileInfo.InfoText != fileInfo.activityText : fileInfo.activityText != group.Header);

                    var fileInfoFrame = new RiskAssessmentWorkplaceFileInfoFrame
                    {
                        BindingContext = fileInfo,
                        BackgroundColor = rowColor++ % 2 == 0 ? Colors.CellColorStraight : Colors.CellColorOdd,
                        TranslationX = searched && !isSearchTextEmpty ? 0 : Content.Width,
                        Opacity = searched && !isSearchTextEmpty ? 1 : 0
                    };

                    tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (sender, eventArgs) => { OnFileSelected(fileInfo); };
                    fileInfoFrame.GestureRecognizers.Add(tapGestureRecognizer);
                    slList.Children.Add(fileInfoFrame);
                    fileInfo.View = fileInfoFrame;
                }
            }
        }

        /// <summary>
        /// time runs from 0 to 1. With a width of 400, time 0.25 gives opacity 0.25 and
        /// TranslationX 300, so the view slides in from the right as it fades in.
        /// </summary>
        private void OnFadeIn(View view, double time)
        {
            view.Opacity = time;
            view.TranslationX = Content.Width * (1 - time);
        }

        /// <summary>
        /// Sets the final visible state whatever the finished or cancelled flags say, so an
        /// interrupted animation still leaves the view fully shown.
        /// </summary>
        private void OnFadeInComplete(View view, double d, bool b)
        {
            view.Opacity = 1;
            view.TranslationX = 0;
        }

        /// <summary>
        /// Mirror of OnFadeIn: at time 0.25 and width 400, opacity is 0.75 and TranslationX is 100.
        /// </summary>
        private void OnFadeOut(View view, double time)
        {
            view.Opacity = 1 - time;
            view.TranslationX = Content.Width * time;
        }

        /// <summary>
        /// Puts the view back off-screen and transparent. Collapsing uses it, and so does the reset
        /// before each fade-in.
        /// </summary>
        private void OnFadeOutComplete(View view, double d, bool b)
        {
            view.Opacity = 0;
            view.TranslationX = Content.Width;
        }

        private void OnFileSelected(RRiskAssessmentWorkplaceFileInfo fileInfo)
        {
            // Only the codes "directive" and "sds" are acted on; a tap on any other type does
            // nothing. Only the safety data sheet path receives a completion callback.
            if (fileInfo.type == "directive")
            {
                RiskAssessmentDirectiveManager.Instance.DownloadAndShow(fileInfo, this, gridRoot);
            }
            else if (fileInfo.type == "sds")
            {
                RiskAssessmentSafetyDataSheetManager.Instance.DownloadAndShow(fileInfo, this, gridRoot, OnDownloadComplete);
            }
        }

        private void OnDownloadComplete()
        {
            // Walks every loaded group, not just the filtered list, so the bindings of every row
            // read IconSource again.
            foreach (var fileInfoGroup in viewModel.FileInfoGroups)
            {
                foreach (var fileInfo in fileInfoGroup.FileInfo)
                {
                    fileInfo.UpdateProperty(nameof(RRiskAssessmentWorkplaceFileInfo.IconSource));
                }
            }
        }

        /// <summary>
        /// Decides what to do from IsExpanded before it is flipped at the end. Expanding makes each
        /// row visible and slides rows 0 to 4 in at 0 to 400 ms delays; row 5 and later wait 600 ms
        /// and then snap in. Collapsing hides all rows at once.
        /// </summary>
        private void OnExpandHide(RiskAssessmentWorkplaceFileInfoGroup group)
        {
            var currentIndex = 0;

            AnimateBackgroundColor(group.View);

            foreach (var fileInfo in group.FileInfo)
            {
                if (group.IsExpanded == false)
                {
                    fileInfo.IsVisible = true;

                    var tempIndex = currentIndex++;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Stops any fade still running from an earlier toggle so it cannot
                        // override the reset to off-screen that comes next.
                        fileInfo.View.AbortAnimation(fileInfo.View.Id.ToString());
                        OnFadeOutComplete(fileInfo.View, 0, true);

                        // Cap animated frame max count
                        if (tempIndex + 1 <= NUM_MAX_ANIMATIONS)
                        {
                            await Task.Delay(tempIndex * FILE_INFO_ANIMATION_DELAY);
                            fileInfo.View.Animate(fileInfo.View.Id.ToString(), time => OnFadeIn(fileInfo.View, time), 16, FILE_INFO_ANIMATION_TIME, Easing.SinInOut, (d, b) => OnFadeInComplete(fileInfo.View, d, b));
                        }
                        else
                        {
                            await Task.Delay(6 * FILE_INFO_ANIMATION_DELAY);
                            OnFadeInComplete(fileInfo.View, 0, true);
                        }
                    });
                }
                else
                {
                    fileInfo.IsVisible = false;
                    OnFadeOutComplete(fileInfo.View, 0, true);
                }
            }

            group.IsExpanded = !group.IsExpanded;
        }

        /// <summary>
        /// Blends each color channel from CellGroupColor to SAM_CDC and then back, each half taking
        /// GROUP_ANIMATION_TIME. For example, if R goes from 0.2 to 0.6, then diffR is 0.4 and R is
        /// 0.4 at time 0.5.
        /// </summary>
        private void AnimateBackgroundColor(View view)
        {
            var startColor = Colors.CellGroupColor;
            var targetColor = Colors.SAM_CDC;
            var diffR = targetColor.R - startColor.R;
            var diffG = targetColor.G - startColor.G;
            var diffB = targetColor.B - startColor.B;
            var diffA = targetColor.A - startColor.A;

            view.Animate(view.Id.ToString(), time =>
            {
                view.BackgroundColor = new Color(startColor.R + diffR * time, startColor.G + diffG * time, startColor.B + diffB * time, startColor.A + diffA * time);
            }, 16, GROUP_ANIMATION_TIME, Easing.SinIn, (d, b) =>
            {
                // Started from the first animation's finished callback, so the fade back runs only
                // after the first fade ends and finishes on the start color.
                view.Animate(view.Id.ToString(), time =>
                {
                    view.BackgroundColor = new Color(targetColor.R - diffR * time, targetColor.G - diffG * time, targetColor.B - diffB * time, targetColor.A - diffA * time);
                }, 16, GROUP_ANIMATION_TIME, Easing.SinIn);
            });
        }

        #region ICustomSearchBar implementation

        /// <summary>
        /// Always returns true and does nothing when no groups are loaded. With search text, it
        /// builds new groups that hold only matching rows under the same header, drops groups with
        /// no matches, and rebuilds the list expanded. With blank text, it hides every row,
        /// restores the full group list and rebuilds it collapsed with the headers showing.
        /// </summary>
        public async Task<bool> OnKeyboardEnterClicked(string searchText)
        {
            if (viewModel.FileInfoGroups.Any() == false)
            {
                return true;
            }

            viewModel.IsBusy = true;
            await Task.Delay(GROUP_ANIMATION_TIME);

            // Search file info for search text
            if (string.IsNullOrWhiteSpace(searchText) == false)
            {
                searchText = searchText.ToLowerInvariant();

                var tempFileInfoGroups = new List<RiskAssessmentWorkplaceFileInfoGroup>();
                foreach (var group in viewModel.FileInfoGroups)
                {
                    var fileInfoGroup = group.FileInfo.Where(fileInfo =>
                    {
                        // A row matches when its title, InfoText or placeName contains the text,
                        // ignoring case. The Where lambda also sets IsVisible on each row as a
                        // side effect while the results are built.
                        var isVisible = fileInfo.title.Contains(searchText, StringComparison.InvariantCultureIgnoreCase) ||
                                        fileInfo.InfoText.Contains(searchText, StringComparison.InvariantCultureIgnoreCase) ||
                                        fileInfo.placeName.Contains(searchText, StringComparison.InvariantCultureIgnoreCase);
                        fileInfo.IsVisible = isVisible;
                        return isVisible;
                    }).ToList();
                    if (fileInfoGroup.Any())
                    {
                        var newGroup = new RiskAssessmentWorkplaceFileInfoGroup()
                        {
                            Header = group.Header
                        };
                        // Matching rows are added to the new group; they are the same row objects,
                        // not copies.
                        newGroup.AddRange(fileInfoGroup);
                        tempFileInfoGroups.Add(newGroup);
                    }
                }

                viewModel.ListFileInfoGroups = tempFileInfoGroups;

                await SetupFileInfoList(true);
            }
            else
            {
                foreach (var group in viewModel.FileInfoGroups)
                {
                    foreach (var fileInfo in group.FileInfo)
                    {
                        fileInfo.IsVisible = false;
                    }
                }

                // Restores the full set so the headers reappear with every row hidden.
                viewModel.ListFileInfoGroups = viewModel.FileInfoGroups.ToList();

                await SetupFileInfoList(true, true);
            }

            viewModel.IsBusy = false;
            return true;
        }

        public Task<bool> OnKeyboardInput(string typedText)
        {
            // Typing alone does not filter; the search runs only when Enter is pressed.
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }

        #endregion
    }
}
