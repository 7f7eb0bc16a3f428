/*
 * Shows a list overlay that fills its parent layout and lets the user pick one item, with optional
 * sort and filter panels driven by a list of ListFilterItem entries. The constructor adds the view
 * to the parent and hides it. Show passes the batch size, filter and callbacks to the view model,
 * rebuilds the toolbar icons, sort choices, badges and filter entries, makes the overlay and
 * parent respond to touch, and starts the first load. More items are loaded when the last row
 * appears and the total is not yet reached. Confirming or resetting a panel empties the list and
 * reloads from zero, and picking an item hides the overlay and passes the event on.
 */
using quaveTix.Core;
using static quaveTix.Core.PlaceManager;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using quaveTix.UI.Views.CustomViews.Lists;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LazyLoadingListSelectionOverlayContentView : ContentView
    {
        #region Private members

        /// <summary>
        /// Serves as the BindingContext and holds the list, the load callbacks, the filter entries
        /// and the panel visibility flags that the handlers below read and change.
        /// </summary>
        private readonly LazyLoadingListSelectionOverlayViewModel viewModel;
        /// <summary>
        /// The layout this view adds itself to; its InputTransparent flag follows this view's
        /// visibility, so a hidden overlay does not take touches meant for the page.
        /// </summary>
        private readonly Layout<View> parent;
        /// <summary>
        /// The template defined in XAML, kept so that ResetItemTemplate can restore it after
        /// SetItemTemplate has replaced it.
        /// </summary>
        private readonly DataTemplate defaultItemTemplate;
        /// <summary>
        /// The page whose toolbar gets the sort and filter icons and their badges; if it is null,
        /// toolbar setup and badges are skipped.
        /// </summary>
        private readonly Page page;

        /// <summary>
        /// Stays null unless the current filter needs that icon, and ShowToolbarItemBadge ignores a
        /// null item.
        /// </summary>
        private ToolbarItem orderByToolbarItem;
        private ToolbarItem filterToolbarItem;

        #endregion

        #region Constructors

        public LazyLoadingListSelectionOverlayContentView(Page page, Layout<View> parent)
        {
            InitializeComponent();

            viewModel = new LazyLoadingListSelectionOverlayViewModel();
            BindingContext = viewModel;
            this.parent = parent;
            // Must come after InitializeComponent, because lvSelectionList and its XAML template
            // only exist once it has run.
            defaultItemTemplate = lvSelectionList.ItemTemplate;
            this.page = page;

            // Add this control to the layout
            this.parent.Children.Add(this);

            // Set event handlers
            lvSelectionList.ItemSelected += OnItemSelected;
            lvSelectionList.ItemAppearing += OnItemAppearing;

            // The overlay starts hidden and is only shown through Show.
            Hide();
        }

        #endregion

        #region Public methods

        public void Hide()
        {
            // Replacing ListItems drops the rows loaded by the last Show, so a later Show starts
            // from an empty list.
            IsVisible = false;
            InputTransparent = true;
            parent.InputTransparent = true;
            viewModel.ListItems = new ObservableCollection<object>();
        }

        /// <summary>
        /// onLoadItemCount receives the filter and returns the total count; onLoadItems receives
        /// two integers and the filter and returns one batch; onItemSelected is called after the
        /// overlay has hidden itself.
        /// </summary>
        public void Show(int itemCountPerLoading, List<ListFilterItem> filter, Func<List<ListFilterItem>, Task<int>> onLoadItemCount, Func<int, int, List<ListFilterItem>, Task<List<object>>> onLoadItems, EventHandler<SelectedItemChangedEventArgs> onItemSelected)
        {
            viewModel.ListItems = new ObservableCollection<object>();
            viewModel.ItemsLoadedCount = 0;
            viewModel.ItemCountPerLoading = itemCountPerLoading;
            // A null filter becomes an empty list, so the LINQ calls in the setup methods and in
            // UpdateToolbarBadges do not get a null source.
            viewModel.Filter = filter ?? new List<ListFilterItem>();
            viewModel.OnLoadItemCount = onLoadItemCount;
            viewModel.OnLoadItems = onLoadItems;
            viewModel.ItemSelectedEvent = onItemSelected;

            // Order matters: UpdateToolbarBadges reads the toolbar item fields set by
            // SetupToolbarItems and the OrderFilterItems list built by SetupOrderFilter.
            SetupToolbarItems();
            SetupOrderFilter();
            UpdateToolbarBadges();
            SetupFilterEntries();

            // Show this control
            IsVisible = true;
            InputTransparent = false;
            parent.InputTransparent = false;

            viewModel.LoadItems();
        }

        #endregion

        #region Toolbar Settings

        private void SetupToolbarItems()
        {
            // Cleared first, so an icon from an earlier Show is not kept when the new filter no
            // longer needs it.
            orderByToolbarItem = null;
            filterToolbarItem = null;

            if (page?.ToolbarItems == null || viewModel.Filter == null)
            {
                return;
            }

            // The Text property works as the icon's key: the first icon with each key is removed
            // before new ones are added, so repeated Show calls do not pile up icons.
            var item = page.ToolbarItems.FirstOrDefault(i => i.Text == "ic_sort_white");
            if (item != null)
            {
                page.ToolbarItems.Remove(item);
            }

            item = page.ToolbarItems.FirstOrDefault(i => i.Text == "ic_filter_list_white");
            if (item != null)
            {
                page.ToolbarItems.Remove(item);
            }

            // The sort icon is added only when at least one entry has Type "order".
            if (viewModel.Filter.Any(f => f.Type == "order"))
            {
                orderByToolbarItem = new ToolbarItem
                {
                    Text = "ic_sort_white",
                    IconImageSource = "ic_sort_white",
                    Command = new Command(OrderByTapped)
                };
                page.ToolbarItems.Add(orderByToolbarItem);
            }

            // The filter icon is added when any entry, whatever its Type, has a label that is not
            // blank.
            if (viewModel.Filter.Any(f => f.EntryLabel != null && f.EntryLabel.Trim() != string.Empty))
            {
                filterToolbarItem = new ToolbarItem
                {
                    Text = "ic_filter_list_white",
                    IconImageSource = "ic_filter_list_white",
                    Command = new Command(FilterTapped)
                };
                page.ToolbarItems.Add(filterToolbarItem);
            }
        }

        /// <summary>
        /// A first tap slides the sort panel in; tapping again while it is open slides it out,
        /// because AnimateToolbarSelection then sees AreSettingsVisible as true. Taps are ignored
        /// while the view model is busy or the panel animation named below is running.
        /// </summary>
        private void OrderByTapped()
        {
            if (viewModel.IsBusy || slToolbarSelection.AnimationIsRunning("slToolbarSelection"))
            {
                return;
            }
            if (!viewModel.AreSettingsVisible)
            {
                EntryContentView.SetOverlayParent(overlayGrid);
            }
            Focus();
            EntryContentView.HideEntryOverlayViews();
            // If the filter panel is open, only the content is swapped and the panel stays in
            // place without a new animation.
            var showing = viewModel.IsFilterSelectionVisible;
            viewModel.IsOrderBySelectionVisible = true;
            viewModel.IsFilterSelectionVisible = false;
            if (!showing)
            {
                AnimateToolbarSelection();
            }
        }

        /// <summary>
        /// Works like OrderByTapped but for the filter panel: it opens the panel, swaps to it from
        /// the sort panel, or closes it when it is already shown.
        /// </summary>
        private void FilterTapped()
        {
            if (viewModel.IsBusy || slToolbarSelection.AnimationIsRunning("slToolbarSelection"))
            {
                return;
            }
            Focus();
            EntryContentView.HideEntryOverlayViews();
            if (!viewModel.AreSettingsVisible)
            {
                EntryContentView.SetOverlayParent(overlayGrid);
            }
            var showing = viewModel.IsOrderBySelectionVisible;
            viewModel.IsOrderBySelectionVisible = false;
            viewModel.IsFilterSelectionVisible = true;
            if (!showing)
            {
                AnimateToolbarSelection();
            }
        }

        /// <summary>
        /// Runs for 250 ms with a 16 ms tick under the name that the tap handlers check, so a
        /// second tap cannot start an overlapping animation.
        /// </summary>
        private void AnimateToolbarSelection()
        {
            if (!viewModel.AreSettingsVisible)
            {
                slToolbarSelection.TranslationY = -slToolbarSelection.Height;
                slToolbarSelection.Opacity = 0;
                slToolbarSelection.Animate("slToolbarSelection", OnFadeInToolbarSelection, 16, 250, Easing.SinInOut, OnFadeInToolbarSelectionComplete);
            }
            else
            {
                slToolbarSelection.TranslationY = 0;
                slToolbarSelection.Opacity = 1;
                slToolbarSelection.Animate("slToolbarSelection", OnFadeOutToolbarSelection, 16, 250, Easing.SinInOut, OnFadeOutToolbarSelectionComplete);
            }
        }

        /// <summary>
        /// Example: with a height of 200 and time 0.5, opacity is 0.5 and TranslationY is -100, so
        /// the panel slides down from fully hidden to 0.
        /// </summary>
        private void OnFadeInToolbarSelection(double time)
        {
            // Set on every tick, so the panel's bound content is visible from the first frame.
            viewModel.AreSettingsVisible = true;
            slToolbarSelection.Opacity = time;
            slToolbarSelection.TranslationY = -slToolbarSelection.Height * (1 - time);
        }

        /// <summary>
        /// Snaps the panel to its final position and opacity, even if the last tick stopped short
        /// of 1.
        /// </summary>
        private void OnFadeInToolbarSelectionComplete(double d, bool b)
        {
            slToolbarSelection.Opacity = 1;
            slToolbarSelection.TranslationY = 0;
        }

        /// <summary>
        /// The reverse of fade-in: with a height of 200 and time 0.25, opacity is 0.75 and
        /// TranslationY is -50.
        /// </summary>
        private void OnFadeOutToolbarSelection(double time)
        {
            slToolbarSelection.Opacity = 1 - time;
            slToolbarSelection.TranslationY = -slToolbarSelection.Height * time;
        }

        /// <summary>
        /// The flags are cleared only here, so the panel's content stays visible while it slides
        /// out.
        /// </summary>
        private void OnFadeOutToolbarSelectionComplete(double d, bool b)
        {
            viewModel.AreSettingsVisible = false;
            viewModel.IsOrderBySelectionVisible = false;
            viewModel.IsFilterSelectionVisible = false;
            slToolbarSelection.Opacity = 0;
            slToolbarSelection.TranslationY = -slToolbarSelection.Height;
        }

        private void SetupOrderFilter()
        {
            if (viewModel.Filter == null)
            {
                return;
            }

            // Collects the entries with Type "order" in filter order; the first one becomes the
            // selected OrderFilter.
            viewModel.OrderFilterItems = new List<ListFilterItem>();
            foreach (var item in viewModel.Filter)
            {
                if (item.Type == "order")
                {
                    viewModel.OrderFilterItems.Add(item);
                }
            }

            if (viewModel.OrderFilterItems.Any())
            {
                viewModel.OrderFilter = viewModel.OrderFilterItems.FirstOrDefault();
            }
        }

        private void SetupFilterEntries()
        {
            if (viewModel.Filter == null)
            {
                return;
            }

            // The old layout and its entries are removed and a new one is built, so entries from
            // an earlier Show do not remain.
            gridFilter.Children.Remove(slFilter);

            slFilter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BindingContext = viewModel
            };
            // The layout is bound to the view model, so it is visible only while the filter panel
            // is selected.
            slFilter.SetBinding(IsVisibleProperty, "IsFilterSelectionVisible");
            gridFilter.Children.Add(slFilter, 0, 0);

            foreach (var filter in viewModel.Filter)
            {
                if (filter.Type == "order")
                {
                    continue;
                }
                // Only entries with a label that is not blank get an input field; sort entries
                // were skipped above.
                if (!string.IsNullOrWhiteSpace(filter.EntryLabel))
                {
                    filter.EntryContentView = new EntryContentView
                    {
                        BindingContext = filter,
                        Label = filter.EntryLabel,
                        IsNumeric = filter.IsNumeric,
                        LabelImage = filter.EntryLabelIcon
                    };

                    switch (filter.Type)
                    {
                        case "place":
                            // Place entries are not bound to EntryValue; tapping opens a place
                            // selection overlay over overlayGrid, and its handler writes the value
                            // straight into the entry view. IsFilterBusy stays true during the
                            // delay and while that overlay is being opened.
                            filter.EntryContentView.Tapped += async (sender, eventArgs) =>
                            {
                                viewModel.IsFilterBusy = true;
                                await Task.Delay(100);
                                var placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceModule.measures, overlayGrid);
                                placeSelectionOverlayContentView.ShowMostSearchedListButton(true);
                                placeSelectionOverlayContentView.Show(
                                    (s, e) =>
                                    {
                                        // A selected RPlace fills this entry with its name and the
                                        // linked PlaceIdItem entry with its id; any other
                                        // selection clears both.
                                        if (e.SelectedItem is RPlace place)
                                        {
                                            filter.EntryContentView.Entry = place.pName;
                                            if (filter.PlaceIdItem != null)
                                            {
                                                filter.PlaceIdItem.EntryContentView.Entry = place.pId;
                                            }
                                        }
                                        else
                                        {
                                            filter.EntryContentView.Entry = string.Empty;
                                            if (filter.PlaceIdItem != null)
                                            {
                                                filter.PlaceIdItem.EntryContentView.Entry = string.Empty;
                                            }
                                        }
                                    }, true, null, null, null);
                                viewModel.IsFilterBusy = false;
                            };
                            break;
                        default:
                            // Set bindings
                            filter.EntryContentView.SetBinding(EntryContentView.EntryProperty, "EntryValue");
                            filter.EntryContentView.IsRequired = filter.IsRequired;
                            // The item source binding is set only when the item has a source, so
                            // plain text entries get none.
                            if (filter.EntryItemSource != null)
                            {
                                filter.EntryContentView.SetBinding(EntryContentView.EntryItemSourceProperty, "EntryItemSource");
                            }
                            break;
                    }

                    slFilter.Children.Add(filter.EntryContentView);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the row template until ResetItemTemplate puts back the template captured in the
        /// constructor.
        /// </summary>
        public void SetItemTemplate(ref DataTemplate itemTemplate)
        {
            lvSelectionList.ItemTemplate = itemTemplate;
        }

        public void ResetItemTemplate()
        {
            lvSelectionList.ItemTemplate = defaultItemTemplate;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // A null SelectedItem is ignored, as are selections made while loading is in progress.
            if (!viewModel.IsBusy && eventArgs.SelectedItem != null)
            {
                // Hide this control
                Hide();

                viewModel.ItemSelectedEvent?.Invoke(sender, eventArgs);
            }
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs eventArgs)
        {
            // Loads the next batch when the last row appears and fewer items are loaded than the
            // total. Example: with a total of 45 and 20 rows, the row at index 19 starts a load;
            // once 45 are loaded, nothing more is requested.
            if (viewModel.ItemsLoadedCount < viewModel.TotalItemCount && eventArgs.ItemIndex == viewModel.ListItems.Count - 1)
            {
                // With rows already shown, the loading indicator becomes a coloured bar at the
                // bottom with its label; otherwise it is centred on a transparent background.
                if (viewModel.ListItems.Any())
                {
                    slActivityIndicator.VerticalOptions = LayoutOptions.End;
                    slActivityIndicator.BackgroundColor = Colors.SAM_CDC;
                    activityIndicator.Color = Color.White;
                    lblLoadingData.IsVisible = true;
                }
                else
                {
                    slActivityIndicator.VerticalOptions = LayoutOptions.Center;
                    slActivityIndicator.BackgroundColor = Color.Transparent;
                    activityIndicator.Color = Colors.SAM_CDC;
                    lblLoadingData.IsVisible = false;
                }
                viewModel.LoadItems();
            }
        }

        /// <summary>
        /// Calls the tap handler of the open panel, which closes that panel without applying
        /// anything.
        /// </summary>
        private void OnCancelSettings(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsFilterSelectionVisible)
            {
                FilterTapped();
            }
            else if (viewModel.IsOrderBySelectionVisible)
            {
                OrderByTapped();
            }
        }

        private void OnConfirmSettings(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsOrderBySelectionVisible)
            {
                // A null sender means the call came from OnResetSettings; then the sort values
                // just cleared are left empty instead of being set to ASC or DESC.
                if (sender != null)
                {
                    viewModel.ClearOrderItemValues();
                    // All sort values are cleared first, so only the selected OrderFilter carries
                    // a direction: ASC when OrderType equals Ascending, otherwise DESC.
                    viewModel.OrderFilter.Value = viewModel.OrderType == viewModel.Ascending ? "ASC" : "DESC";
                }
                OrderByTapped();
            }
            else
            {
                FilterTapped();
            }

            // Reset view
            slActivityIndicator.VerticalOptions = LayoutOptions.Center;
            slActivityIndicator.BackgroundColor = Color.Transparent;
            activityIndicator.Color = Colors.SAM_CDC;
            lblLoadingData.IsVisible = false;
            viewModel.ItemsLoadedCount = 0;
            viewModel.ListItems = new ObservableCollection<object>();
            UpdateToolbarBadges();
            viewModel.LoadItems();
        }

        /// <summary>
        /// Clears the values of the open panel, then confirms with a null sender so that the list
        /// reloads without the sort direction being set again.
        /// </summary>
        private void OnResetSettings(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsOrderBySelectionVisible)
            {
                viewModel.ClearOrderItemValues();
            }
            else if (viewModel.IsFilterSelectionVisible)
            {
                viewModel.ClearFilterValues();
            }
            OnConfirmSettings(null, null);
        }

        /// <summary>
        /// Setting the badge is handed to the platform service from DependencyService; an empty
        /// text is passed when the badge should not show.
        /// </summary>
        private void ShowToolbarItemBadge(ToolbarItem toolbarItem, bool show = true)
        {
            if (page == null || toolbarItem == null)
            {
                return;
            }
            var text = show ? viewModel.UnicodeCheckmark : string.Empty;
            DependencyService.Get<Interfaces.IToolbarItemBadgeHelper>().SetBadgeText(page, toolbarItem, text, Color.Red, Color.White);
        }

        /// <summary>
        /// Shows a checkmark on each icon when at least one entry of its kind has a value that is
        /// not blank. An entry does not count if it has IgnoreBadgeCheckmark set, or if its
        /// EntryLabel equals its IgnoreBadgeCheckmarkLabel when that label is set.
        /// </summary>
        public void UpdateToolbarBadges()
        {
            bool CheckOrderItems(ListFilterItem item) => !item.IgnoreBadgeCheckmark && item.Type == "order" && !string.IsNullOrWhiteSpace(item.Value) && (item.IgnoreBadgeCheckmarkLabel == null || item.EntryLabel != item.IgnoreBadgeCheckmarkLabel);
            bool CheckFilterItems(ListFilterItem item) => !item.IgnoreBadgeCheckmark && item.Type != "order" && !string.IsNullOrWhiteSpace(item.Value) && (item.IgnoreBadgeCheckmarkLabel == null || item.EntryLabel != item.IgnoreBadgeCheckmarkLabel);

            var show = viewModel.OrderFilterItems.Any(CheckOrderItems);
            ShowToolbarItemBadge(orderByToolbarItem, show);
            show = viewModel.Filter.Any(CheckFilterItems);
            ShowToolbarItemBadge(filterToolbarItem, show);
        }

        #endregion
    }
}
