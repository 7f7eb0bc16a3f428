/*
 * Shows an overlay in which the user picks an inspection object from a grouped list, with a search
 * bar that jumps to the first match. The constructor adds the view to the given parent layout and
 * records the content frame's styling so ShowBorders can restore it. Show puts up a loading
 * overlay and fills the list through InitList, then stores the selection and cancel handlers on
 * the view model and lets the view and its parent take input; Hide reverses that. InitList queries
 * the managers and the Realm database only when called with true. Show passes the static
 * _loadFirstTime flag, which a successful load clears and Cleanup sets again, so later Show calls
 * reuse the static GroupedList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionObjectSelectionContentView : ContentView, ICustomSearchBar
    {
        /// <summary>
        /// Static, so the cached state is shared by every instance; true makes the next Show load
        /// from the managers instead of reusing GroupedList.
        /// </summary>
        private static bool _loadFirstTime = true;
        private readonly InspectionObjectSelectionViewModel viewModel;
        private readonly InfoOverlayView infoOverlayView;
        private readonly Layout<View> parent;
        /// <summary>
        /// These four defaults are read after InitializeComponent, so they hold the XAML values
        /// that ShowBorders(true) puts back after ShowBorders(false) has overwritten them.
        /// </summary>
        private readonly Thickness defaultContentFrameMargin;
        private readonly Color defaultContentFrameBorderColor;
        private readonly float defaultContentFrameCornerRadius;
        private readonly bool defaultContentFrameHasShadow;

        public InspectionObjectSelectionContentView(Layout<View> parent)
        {
            InitializeComponent();

            infoOverlayView = new InfoOverlayView();
            infoOverlayView.ViewModel.InfoText = InspectionObjectSelectionViewModel.LoadingMessage;
            // The view model receives Hide and InitList as callbacks, so it can close this view
            // and start a reload itself.
            viewModel = new InspectionObjectSelectionViewModel(Hide, InitList);
            BindingContext = viewModel;
            ListViewSelectionList.ItemsSource = InspectionObjectGroup.All;
            this.parent = parent;
            // The view stays in the parent's children for its whole life; Show and Hide only
            // toggle its visibility and input handling.
            this.parent.Children.Add(this);
            ListViewSelectionList.GestureRecognizers.Add(new TapGestureRecognizer());
            CustomSearchBar.SetCancelButtonVisibility(false);
            CustomSearchBar.SetListener(this);
            CustomSearchBar.Show();

            defaultContentFrameMargin = FrameContent.Margin;
            defaultContentFrameCornerRadius = FrameContent.CornerRadius;
            defaultContentFrameHasShadow = FrameContent.HasShadow;
            defaultContentFrameBorderColor = FrameContent.BorderColor;
        }

        public async Task Show(EventHandler<SelectedItemChangedEventArgs> onItemSelected, EventHandler cancel = null)
        {
            SetLoadingView(true);

            // The list is filled before the handlers are attached and the view becomes visible.
            await InitList(_loadFirstTime);

            viewModel.ItemSelectedEvent = onItemSelected;
            viewModel.CancelEvent = cancel;
            // Cleared so no earlier choice stays highlighted and picking the same item again
            // counts as a selection change.
            ListViewSelectionList.SelectedItem = null;

            IsVisible = true;
            InputTransparent = false;
            // The parent is made input-transparent again in Hide, so touches reach the views
            // beneath it while the overlay is hidden.
            parent.InputTransparent = false;

            SetLoadingView(false);
        }

        public void Hide()
        {
            // Clearing the entry here means the next Show starts with an empty search.
            CustomSearchBar.ClearEntryText();
            CustomSearchBar.Unfocus();

            IsVisible = false;
            InputTransparent = true;
            parent.InputTransparent = true;
            ListViewSelectionList.ScrollToTop();
        }

        public void EnableAutoHide(bool autoHide = true)
        {
            viewModel.AutoHide = autoHide;
        }

        public void EnableCloseButton(bool enabled = true)
        {
            viewModel.CloseButtonVisible = enabled;
        }

        public void ShowBorders(bool show = true)
        {
            if (show)
            {
                FrameContent.Margin = defaultContentFrameMargin;
                FrameContent.CornerRadius = defaultContentFrameCornerRadius;
                FrameContent.HasShadow = defaultContentFrameHasShadow;
                FrameContent.BorderColor = defaultContentFrameBorderColor;
                BoxViewBackground.IsVisible = true;
            }
            else
            {
                FrameContent.Margin = 0;
                FrameContent.CornerRadius = 0;
                FrameContent.HasShadow = false;
                FrameContent.BorderColor = Color.Transparent;
                BoxViewBackground.IsVisible = false;
            }
        }
        
        private async Task InitList(bool loadRemote)
        {
            // The parameter overwrites the shared flag, so a call with true forces a full reload
            // even after the first one.
            _loadFirstTime = loadRemote;

            if (!_loadFirstTime)
            {
                // A null GroupedList, as after Cleanup, falls back to an empty list.
                ListViewSelectionList.ItemsSource = InspectionObjectSelectionViewModel.GroupedList ?? new List<InspectionObjectGroup>();
                return;
            }
            
            await InspectionObjectManager.Instance.Load<RInspectionObject>(1, 0, _loadFirstTime);
            
            Realms.Realm database = DBManager.GetInstance();
            var tmpList = database.All<RInspectionObject>().ToList();

            if (tmpList != null)
            {
                // With no entries the method returns early, leaving _loadFirstTime true so the
                // next Show tries the remote load again.
                viewModel.AreEntriesAvailable = tmpList.Any();
                if (!viewModel.AreEntriesAvailable)
                {
                    return;
                }

                // LoadAll reports completion through its callback, so the method awaits both the
                // call and the callback's completion source before using categories.
                var tcs = new TaskCompletionSource<bool>();

                await InspectionObjectCategoryManager.Instance.LoadAll(() => { tcs.SetResult(true); }, _loadFirstTime, _loadFirstTime);
                await tcs.Task;

                viewModel.InspectionObjects = (List<RInspectionObject>) tmpList;

                // The grouped result is stored statically so later calls with false can reuse it
                // without hitting the database.
                InspectionObjectSelectionViewModel.GroupedList = InspectionObjectManager.Instance.InitInspectionGroupedList(viewModel.InspectionObjects);
                ListViewSelectionList.ItemsSource = InspectionObjectSelectionViewModel.GroupedList;

                _loadFirstTime = false;
            }

            // Reached after a completed load; the early return for an empty database leaves
            // IsRefreshing unchanged.
            viewModel.IsRefreshing = false;
        }

        private void SetLoadingView(bool show)
        {
            if (show)
            {
                // Both branches first check whether the overlay is already present, so repeated
                // show or hide calls do not add the overlay twice or toggle IsBusy again.
                if (GridLoadingContainer.Children.Contains(infoOverlayView))
                {
                    return;
                }

                viewModel.IsBusy = true;
                GridLoadingContainer.IsVisible = true;
                GridLoadingContainer.InputTransparent = false;
                GridLoadingContainer.Children.Add(infoOverlayView);
            }
            else
            {
                if (!GridLoadingContainer.Children.Contains(infoOverlayView))
                {
                    return;
                }

                viewModel.IsBusy = false;
                GridLoadingContainer.IsVisible = false;
                GridLoadingContainer.InputTransparent = true;
                GridLoadingContainer.Children.Remove(infoOverlayView);
            }
        }

        /// <summary>
        /// Enter runs a case-insensitive substring search on Desc, walking the groups in order and
        /// selecting only the first hit; it always completes with true.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            if (string.IsNullOrWhiteSpace(typedText))
            {
                return Task.FromResult(true);
            }
            
            // The search runs only when the list holds a List<InspectionObjectGroup>; any other
            // source ends the search without a toast.
            if (!(ListViewSelectionList.ItemsSource is List<InspectionObjectGroup> source))
            {
                return Task.FromResult(true);
            }

            bool found = false;
            foreach (var group in source)
            {
                var inspectionObject = group.FirstOrDefault(inspection => inspection.Desc.ToLower().Contains(typedText.ToLower()));
                if (inspectionObject != null)
                {
                    ListViewSelectionList.SelectedItem = inspectionObject;
                    // Scrolling without animation centers the match inside its group.
                    ListViewSelectionList.ScrollTo(ListViewSelectionList.SelectedItem, @group, ScrollToPosition.Center,
                        false);

                    if (ListViewSelectionList.SelectedItem is RInspectionObject cell)
                    {
                        // The blink steps opacity by 0.1 every 100 ms. From an opacity of 1, about
                        // ten ticks fade the cell out, one tick flips repeat, and about ten more
                        // fade it back in. The tick that finds opacity above 1 sets duration to 0.
                        // The duration counter also stops the timer after at most 100 ticks.
                        int repeat = 0;
                        int duration = 100;
                        // Elapsed fires on a thread-pool thread, so each tick is passed to the UI
                        // thread before ViewCellOpacity is changed; the timer is never disposed,
                        // only disabled.
                        var blinkTimer = new Timer();
                        blinkTimer.Elapsed += (sender, e) => Device.BeginInvokeOnMainThread(() =>
                        {
                            duration--;
                            if (repeat == 0)
                            {
                                if (cell.ViewCellOpacity > 0)
                                {
                                    cell.ViewCellOpacity -= 0.1;
                                }
                                else
                                {
                                    repeat++;
                                }
                            }
                            else
                            {
                                if (cell.ViewCellOpacity <= 1)
                                {
                                    cell.ViewCellOpacity += 0.1;
                                }
                                else
                                {
                                    duration = 0;
                                }
                            }

                            if (duration <= 0 && sender is Timer timer) timer.Enabled = false;
                        });
                        blinkTimer.Interval = 100;
                        blinkTimer.Enabled = true;
                    }

                    found = true;
                    break;
                }
            }

            // A toast replaces any selection change when no group contains a match.
            if (!found)
            {
                Xamarin.Forms.DependencyService.Get<IMessageHelper>()
                    .DisplayToast(InspectionObjectSelectionViewModel.SearchNotingFoundHint, true);
            }

            return Task.FromResult(true);
        }

        public Task<bool> OnKeyboardInput(string typedText)
        {
            // Typing does nothing; only Enter triggers a search.
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
            Logger.WriteLine("onSearchCanceled");
        }

        /// <summary>
        /// Because the cache and flag are static and outlive any instance, this reset is what
        /// forces the next Show to reload from the managers.
        /// </summary>
        public static void Cleanup()
        {
            InspectionObjectSelectionViewModel.GroupedList = null;
            _loadFirstTime = true;
        }
    }
}
