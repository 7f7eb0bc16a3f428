/*
 * Shows a searchable, selectable list as an overlay inside a parent layout, with an optional
 * slide-down panel for sort order and filter entries driven by toolbar items on a page. The
 * constructor adds the view to the parent and hides it. Initialize stores the items and callbacks
 * in the view model, and Show copies the full item list into the displayed list and builds the
 * toolbar and filter UI. Selection, deselection and cancel are passed to the view model's
 * callbacks, and the overlay hides itself when AutoHide is set. Search runs through the
 * ICustomSearchBar callbacks, and confirming the filter panel clears the list before calling the
 * view model's FilterItems.
 */
using Realms;
using quaveTix.Core;
using static quaveTix.Core.PlaceManager;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.Views.CustomViews.Lists;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RPlace = quaveTix.Core.RPlace;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListSelectionOverlayContentView : ContentView, ICustomSearchBar
    {
        /// <summary>
        /// Holds all list, title, callback and filter state, and serves as the BindingContext for
        /// the XAML.
        /// </summary>
        readonly ListSelectionOverlayViewModel viewModel;
        /// <summary>
        /// The layout that hosts this overlay. Its InputTransparent is switched together with this
        /// view's visibility, so touches reach the content below while the overlay is hidden.
        /// </summary>
        readonly Layout<View> parent;
        /// <summary>
        /// Captured from the XAML in the constructor so that ResetItemTemplate and
        /// ResetGroupHeaderTemplate can undo SetItemTemplate and SetGroupHeaderTemplate.
        /// </summary>
        readonly DataTemplate defaultItemTemplate;
        readonly DataTemplate defaultGroupHeaderTemplate;
        /// <summary>
        /// The XAML frame and search bar styling, captured once so that ShowBorders(true) can
        /// restore it after ShowBorders(false) has cleared it.
        /// </summary>
        readonly Thickness defaultContentFrameMargin;
        readonly Thickness defaultContentFramePadding;
        readonly Thickness defaultListFrameMargin;
        readonly Color defaultContentFrameBorderColor;
        readonly Color defaultListFrameBorderColor;
        readonly float defaultContentFrameCornerRadius;
        readonly float defaultSearchBarCornerRadius;
        readonly bool defaultContentFrameHasShadow;
        /// <summary>
        /// Set by Initialize from the type of the first item. It is false for a null or empty list.
        /// </summary>
        bool containsRealmObjects;
        /// <summary>
        /// The page whose ToolbarItems receive the order and filter buttons. It is set only by
        /// SetFilter, and while it is null no toolbar items or badges are created.
        /// </summary>
        Page page;
        ToolbarItem orderByToolbarItem;
        ToolbarItem filterToolbarItem;
        /// <summary>
        /// When true, Hide keeps the toolbar items and SetupToolbarItems builds them only once.
        /// </summary>
        bool alwaysShowFilterToolbarItems;
        bool isToolbarSetupDone;
        /// <summary>
        /// Created only when SetFilter receives a parentGrid. The filter and order handlers then
        /// use it instead of overlayGrid as the parent for entry overlays.
        /// </summary>
        Grid filterListGrid;
        /// <summary>
        /// Makes SetupOrderFilter run once per instance, so later Show calls keep the order item
        /// the user chose. Later SetFilter calls do not rebuild OrderFilterItems.
        /// </summary>
        bool wasOrderFilterSet;

        public ListSelectionOverlayContentView(Layout<View> parent)
        {
            InitializeComponent();

            // The view model gets DoCancel so that it can start the same cancel path as the close
            // image.
            viewModel = new ListSelectionOverlayViewModel(DoCancel);
            BindingContext = this.viewModel;
            this.parent = parent;

            // Read before any SetItemTemplate call, so these hold the XAML-defined templates.
            defaultItemTemplate = lvSelectionList.ItemTemplate;
            defaultGroupHeaderTemplate = lvSelectionList.GroupHeaderTemplate;

            this.viewModel.AutoHide = true;

            // The overlay adds itself to the parent, so callers only construct it and must not add
            // it again.
            this.parent.Children.Add(this);

            lvSelectionList.ItemSelected += OnItemSelected;

            SetupTapGestureRecognizers();
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.Show();

            // Read after InitializeComponent, so these are the XAML values that ShowBorders(true)
            // restores.
            this.defaultContentFrameMargin = frmContent.Margin;
            this.defaultContentFramePadding = frmContent.Padding;
            this.defaultContentFrameCornerRadius = frmContent.CornerRadius;
            this.defaultContentFrameHasShadow = frmContent.HasShadow;
            this.defaultContentFrameBorderColor = frmContent.BorderColor;
            this.defaultSearchBarCornerRadius = customSearchBar.GetCornerRadius();

            this.defaultListFrameBorderColor = frmList.BorderColor;
            this.defaultListFrameMargin = frmList.Margin;

            // Starts hidden. Hide also makes the parent input-transparent, so the new overlay does
            // not block taps.
            Hide();
        }

        void SetupTapGestureRecognizers()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnCancel;
            imgCancel.GestureRecognizers.Add(tapGestureRecognizer);
        }


        public void Show()
        {
            // Rebuilds the displayed list from the full Items, dropping any earlier search result.
            // Title is restored from LastTitle because Hide clears Title. Toolbar items and the
            // order filter are set up before the badges, because the badge check needs the toolbar
            // item references and OrderFilterItems.
            this.viewModel.ListItems = new ObservableCollection<object>(this.viewModel.Items);
            this.viewModel.Title = this.viewModel.LastTitle;
            SetupToolbarItems();
            SetupOrderFilter();
            UpdateToolbarBadges();
            SetupFilterEntries();
            IsVisible = true;
            InputTransparent = false;
            this.parent.InputTransparent = false;
            // Runs after the list and filter state are prepared, so the view model's filtering
            // starts from the full item list.
            this.viewModel.FilterItems();
        }

        public void Hide()
        {
            // Clearing the search text means the next Show starts without a filter. LastTitle is
            // kept so Show can restore the title.
            customSearchBar.ClearEntryText();
            customSearchBar.Unfocus();
            // With alwaysShowFilterToolbarItems the buttons stay on the page while the overlay is
            // hidden.
            if (!this.alwaysShowFilterToolbarItems)
            {
                RemoveToolbarItems();
            }
            this.viewModel.IsDeselectionButtonVisible = false;
            this.viewModel.ListItems = new ObservableCollection<object>();
            this.viewModel.Title = String.Empty;
            IsVisible = false;
            InputTransparent = true;
            this.parent.InputTransparent = true;
        }

        /// <summary>
        /// Stores the data and callbacks without showing anything, so Show or InitializeAndShow
        /// must follow. A null listItems gives empty lists. Items and ListItems get separate
        /// copies, so search results replace ListItems and never change Items.
        /// </summary>
        public void Initialize(string title, IEnumerable<object> listItems, EventHandler<SelectedItemChangedEventArgs> onItemSelected,
            bool isDeselectionButtonVisible = false, EventHandler onCancel = null, ListSelectionOverlayViewModel.OnSearch onSearch = null)
        {
            this.viewModel.Title = title;
            this.viewModel.LastTitle = title;
            this.viewModel.Items = listItems?.ToList() ?? new List<object>();
            this.viewModel.ListItems = new ObservableCollection<object>(listItems?.ToList() ?? new List<object>());
            this.viewModel.ItemSelectedEvent = onItemSelected;
            this.viewModel.IsDeselectionButtonVisible = isDeselectionButtonVisible;
            this.viewModel.onSearch = onSearch;
            this.viewModel.CancelEvent = onCancel;
            // Clears any leftover selection, so the same row can be picked again after reopening.
            lvSelectionList.SelectedItem = null;
            this.containsRealmObjects = listItems?.FirstOrDefault() is RealmObject;
        }

        public void InitializeAndShow(string title, IEnumerable<object> listItems, EventHandler<SelectedItemChangedEventArgs> onItemSelected,
            bool isDeselectionButtonVisible = false, EventHandler onCancel = null, ListSelectionOverlayViewModel.OnSearch onSearch = null)
        {
            Initialize(title, listItems, onItemSelected, isDeselectionButtonVisible, onCancel, onSearch);
            Show();
        }
        
        /// <summary>
        /// The template stays in place until ResetItemTemplate restores the captured XAML default.
        /// </summary>
        public void SetItemTemplate(ref DataTemplate itemTemplate)
        {
            lvSelectionList.ItemTemplate = itemTemplate;
        }

        /// <summary>
        /// A DataTemplateSelector derives from DataTemplate, so it can be assigned to ItemTemplate
        /// directly. ResetItemTemplate undoes this as well.
        /// </summary>
        public void SetItemTemplate(ref DataTemplateSelector itemTemplateSelector)
        {
            lvSelectionList.ItemTemplate = itemTemplateSelector;
        }

        public void ResetItemTemplate()
        {
            lvSelectionList.ItemTemplate = this.defaultItemTemplate;
        }
        
        public void SetGroupHeaderTemplate(ref DataTemplate groupHeaderTemplate)
        {
            lvSelectionList.GroupHeaderTemplate = groupHeaderTemplate;
        }

        public void ResetGroupHeaderTemplate()
        {
            lvSelectionList.GroupHeaderTemplate = this.defaultGroupHeaderTemplate;
        }

        /// <summary>
        /// ItemSelected is also raised when SelectedItem is set back to null, and the null check
        /// ignores that event. Hide runs before the callback, so a callback that reopens the
        /// overlay, for example through InitializeAndShow, is not hidden again afterwards.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem != null)
            {
                if (this.viewModel.AutoHide)
                {
                    Hide();
                }

                // A sender set through SetSender replaces the list view as the event source. This
                // lets one callback tell apart several callers that share the overlay.
                this.viewModel.ItemSelectedEvent?.Invoke(this.viewModel.Sender ?? sender, eventArgs);

                // Resetting the selection lets the user tap the same row again. The resulting null
                // selection event is ignored by the check above.
                lvSelectionList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Reports a deselection through the same ItemSelectedEvent, with a null item and index -1.
        /// Unlike selection, the callback runs here before Hide.
        /// </summary>
        void OnDeselect(object sender, EventArgs eventArgs)
        {
            this.viewModel.ItemSelectedEvent?.Invoke(this.viewModel.Sender ?? sender, new SelectedItemChangedEventArgs(null, -1));

            if (this.viewModel.AutoHide)
            {
                Hide();
            }
        }

        /// <summary>
        /// Gives the view model a parameterless way into OnCancel, with null sender and null event
        /// arguments.
        /// </summary>
        void DoCancel()
        {
            OnCancel(null,null);
        }

        void OnCancel(object sender, EventArgs eventArgs)
        {
            // EnableCloseButton(false) sets the opacity to 0, which turns off cancel from both the
            // image tap and DoCancel.
            if (imgCancel.Opacity > 0)
            {
                this.viewModel.CancelEvent?.Invoke(this.viewModel.Sender ?? sender, eventArgs);

                if (this.viewModel.AutoHide)
                {
                    Hide();
                }
            }
        }

        public void SetSender(object sender)
        {
            this.viewModel.Sender = sender;
        }

        public void SetLineBreakMode(LineBreakMode lineBreakMode)
        {
            this.viewModel.LineBreakMode = lineBreakMode;
        }

        /// <summary>
        /// With false, the frames lose their margin, padding, corners, shadow and borders. The list
        /// keeps a 5-unit margin, and the background view and search bar corners are removed. With
        /// true, the captured defaults are restored.
        /// </summary>
        public void ShowBorders(bool show = true)
        {
            if (show)
            {
                frmContent.Margin = this.defaultContentFrameMargin;
                frmContent.Padding = this.defaultContentFramePadding;
                frmContent.CornerRadius = this.defaultContentFrameCornerRadius;
                frmContent.HasShadow = this.defaultContentFrameHasShadow;
                frmContent.BorderColor = this.defaultContentFrameBorderColor;
                frmList.BorderColor = this.defaultListFrameBorderColor;
                frmList.Margin = this.defaultListFrameMargin;
                bvBackground.IsVisible = true;

                customSearchBar.SetCornerRadius(this.defaultSearchBarCornerRadius);
            }
            else
            {
                frmContent.Margin = 0;
                frmContent.Padding = 0;
                frmContent.CornerRadius = 0;
                frmContent.HasShadow = false;
                frmContent.BorderColor = Color.Transparent;
                frmList.BorderColor = Color.Transparent;
                frmList.Margin = new Thickness(5);
                bvBackground.IsVisible = false;

                customSearchBar.SetCornerRadius(0);
            }
        }

        /// <summary>
        /// Hides the toolbar row and its separator line, not the page toolbar items created by
        /// SetupToolbarItems.
        /// </summary>
        public void ShowToolbar(bool show = true)
        {
            slToolbar.IsVisible = show;
            bvHeaderSeparatingLine.IsVisible = show;
        }

        public void ShowSearchBar(bool show = true)
        {
            if(show)
            {
                customSearchBar.Show();
            }
            else
            {
                customSearchBar.HideSearchBar();
            }
        }

        public void EnableAutoHide(bool autoHide = true)
        {
            this.viewModel.AutoHide = autoHide;
        }

        /// <summary>
        /// Hides the close image through its opacity rather than IsVisible, so its layout space is
        /// kept. OnCancel ignores taps while the opacity is 0.
        /// </summary>
        public void EnableCloseButton(bool enable = true)
        {
            imgCancel.Opacity = enable ? 1 : 0;
        }

        public void DeselectListItem()
        {
            lvSelectionList.SelectedItem = null;
        }

        public void EnableGrouping(bool enable = true)
        {
            lvSelectionList.IsGroupingEnabled = enable;
        }

        public void SetListFrameMargin(Thickness margin)
        {
            frmList.Margin = margin;
        }

        public void SetBusy(bool isBusy = true)
        {
            this.viewModel.IsBusy = isBusy;
        }

        /// <summary>
        /// Has the same effect as SetBusy.
        /// </summary>
        public void EnableLoadingState(bool enable = true)
        {
            this.viewModel.IsBusy = enable;
        }

        /// <summary>
        /// Pull-to-refresh is turned on only when a command is given, and passing null turns it off
        /// again.
        /// </summary>
        public void SetRefreshCommand(System.Windows.Input.ICommand onRefresh)
        {
            lvSelectionList.IsPullToRefreshEnabled = onRefresh != null;
            lvSelectionList.RefreshCommand = onRefresh;
        }

        public void EnableRefreshState(bool isRefreshing = true)
        {
            lvSelectionList.IsRefreshing = isRefreshing;
        }

        public void SetSearchEntryHint(string hint)
        {
            customSearchBar.SetEntryHint(hint);
        }

        /// <summary>
        /// Called by the search bar when Enter is pressed, so the list is filtered on Enter and not
        /// on each keystroke. A custom onSearch takes the full Items and the text, and a null
        /// result keeps the current list. Without onSearch, matching is a case-insensitive
        /// substring match on ToString. For example, with Items "Berlin", "Bern" and "Oslo", typing
        /// "BER" becomes "ber" and leaves "Berlin" and "Bern". Empty or whitespace text restores
        /// all Items.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            if (this.viewModel.Items == null)
            {
                // Nothing can be searched before Initialize has stored Items, so the call just
                // reports completion.
                return Task.FromResult(true);
            }

            if (!string.IsNullOrWhiteSpace(typedText))
            {
                if (this.viewModel.onSearch != null)
                {
                    List<object> filteredList =
                        this.viewModel.onSearch.Invoke(this.viewModel.Items, typedText);
                    if (filteredList != null)
                    {
                        this.viewModel.ListItems = new ObservableCollection<object>(filteredList);
                    }
                }
                else
                {
                    typedText = typedText.ToLower();
                    // Any exception while matching is swallowed, and ListItems then keeps its
                    // previous contents.
                    try
                    {
                        if (this.containsRealmObjects)
                        {
                            this.viewModel.ListItems = new ObservableCollection<object>(
                                this.viewModel.Items.Where(realmObject =>
                                    realmObject.ToString().ToLower().Contains(typedText)));
                        }
                        else
                        {
                            this.viewModel.ListItems =
                                new ObservableCollection<object>(this.viewModel.Items.Where(i => i.ToString().ToLower().Contains(typedText)));
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            else
            {
                this.viewModel.ListItems = new ObservableCollection<object>(this.viewModel.Items);
            }

            // This flag is false when the search matched nothing, so the view can react to an
            // empty result.
            this.viewModel.AreEntriesAvailable = this.viewModel.ListItems != null && this.viewModel.ListItems.Any();

            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
            
        }

        /// <summary>
        /// Per-keystroke input is accepted without filtering, so only Enter changes the list.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Adds the view, then rebuilds the grid's row definitions as Auto-height rows so each row
        /// takes the height of its content.
        /// </summary>
        void AddAdditionalContent(Grid grid, View view)
        {
            grid.Children.Add(view);
            grid.RowDefinitions.Clear();
            for (int i = 0; i <= gridAdditionalBottomContent.Children.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)});
            }
        }

        /// <summary>
        /// Only removes the child. The row definitions stay until the next add.
        /// </summary>
        void RemoveAdditionalContent(Grid grid, View view)
        {
            grid.Children.Remove(view);
        }

        /// <summary>
        /// Only toggles the visibility of the given grid. Its children stay in place.
        /// </summary>
        void ShowAdditionalontent(Grid grid, bool show = true)
        {
            grid.IsVisible = show;
        }

        public void AddAdditionalBottomContent(View view)
        {
            AddAdditionalContent(gridAdditionalBottomContent, view);
        }

        public void RemoveAdditionalBottomContent(View view)
        {
            RemoveAdditionalContent(gridAdditionalBottomContent, view);
        }

        public void ShowAdditionalBottomContent(bool show = true)
        {
            ShowAdditionalontent(gridAdditionalBottomContent, show);
        }

        public void AddAdditionalTopContent(View view)
        {
            AddAdditionalContent(gridAdditionalTopContent, view);
        }

        public void RemoveAdditionalTopContent(View view)
        {
            RemoveAdditionalContent(gridAdditionalTopContent, view);
        }

        public void ShowAdditionalTopContent(bool show = true)
        {
            ShowAdditionalontent(gridAdditionalTopContent, show);
        }

        public void ShowAdditionalContent(bool show = true)
        {
            ShowAdditionalTopContent(show);
            ShowAdditionalBottomContent(show);
        }

        /// <summary>
        /// Both extra-content grids share one binding context, separate from the overlay's view
        /// model.
        /// </summary>
        public void SetAdditionalContentBindingContext(object context)
        {
            gridAdditionalTopContent.BindingContext = context;
            gridAdditionalBottomContent.BindingContext = context;
        }

        /// <summary>
        /// Lets outside code run the same path as a tap, including the null-item check, AutoHide
        /// and the selection reset.
        /// </summary>
        public void SendItemSelectedEvent(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            OnItemSelected(sender, eventArgs);
        }

        /// <summary>
        /// Stores the page, the filter items and the OnFilterItems delegate for the view model.
        /// With a parentGrid, the settings panel moves out of this view into cell 0,0 of that grid
        /// and spans rowSpan rows, so it can cover more than the overlay. Without
        /// alwaysShowFilterToolbarItems, the toolbar is built on the next Show. With it, the
        /// toolbar is built at once.
        /// </summary>
        public void SetFilter(Page page, List<ListFilterItem> filter, Func<List<ListFilterItem>, Task<List<object>>> onFilterItems, bool alwaysShowFilterToolbarItems = false, Grid parentGrid = null, int rowSpan = 1)
        {
            this.page = page;
            this.alwaysShowFilterToolbarItems = alwaysShowFilterToolbarItems;
            this.viewModel.Filter = filter;
            this.viewModel.OnFilterItems = onFilterItems;

            if (parentGrid != null)
            {
                // A view can have only one parent, so the panel must leave gridRoot before it is
                // added to parentGrid.
                if (gridRoot.Children.Contains(slFilterSettings))
                {
                    gridRoot.Children.Remove(slFilterSettings);
                }

                parentGrid.Children.Add(slFilterSettings, 0, 0);
                // Outside gridRoot the panel no longer inherits the view model as its binding
                // context, so the context is set explicitly.
                slFilterSettings.BindingContext = this.viewModel;
                slFilterSettings.SetValue(Grid.RowSpanProperty, rowSpan);

                // An input-transparent layer over the same cells. The order and filter handlers
                // use it as the parent for entry overlays, so those overlays can cover the moved
                // panel.
                filterListGrid = new Grid {InputTransparent = true};
                parentGrid.Children.Add(filterListGrid, 0, 0);
                filterListGrid.SetValue(Grid.RowSpanProperty, rowSpan);
            }

            if (this.alwaysShowFilterToolbarItems)
            {
                SetupToolbarItems();
                SetupOrderFilter();
                UpdateToolbarBadges();
                SetupFilterEntries();
            }
        }
        
        /// <summary>
        /// Returns early when there is no page. With alwaysShowFilterToolbarItems it also returns
        /// once setup is done (&amp;&amp; binds tighter than ||). Existing buttons are removed
        /// first, so repeated Show calls do not add duplicates. The sort button is added when any
        /// filter has Type "order", and the filter button when any filter has another Type. For
        /// example, filters of Type "order" and "place" produce both buttons.
        /// </summary>
        void SetupToolbarItems()
        {
            if (page?.ToolbarItems == null || this.alwaysShowFilterToolbarItems && this.isToolbarSetupDone)
            {
                return;
            }

            RemoveToolbarItems();

            if (this.viewModel.Filter != null && this.viewModel.Filter.Any(f => f.Type == "order"))
            {
                // Text is set to the icon name because RemoveToolbarItems finds the buttons by
                // Text.
                this.orderByToolbarItem = new ToolbarItem
                {
                    Text = "ic_sort_white", IconImageSource = "ic_sort_white", Command = new Command(OrderByTapped)
                };

                page.ToolbarItems.Add(this.orderByToolbarItem);
            }

            if (this.viewModel.Filter != null && this.viewModel.Filter.Any(f => f.Type != "order"))
            {
                this.filterToolbarItem = new ToolbarItem
                {
                    Text = "ic_filter_list_white", IconImageSource = "ic_filter_list_white", Command = new Command(FilterTapped)
                };

                page.ToolbarItems.Add(this.filterToolbarItem);
            }

            this.isToolbarSetupDone = true;
        }

        /// <summary>
        /// Finds the buttons by their Text and removes the first match for each name.
        /// </summary>
        void RemoveToolbarItems()
        {
            if (page?.ToolbarItems == null)
            {
                return;
            }

            ToolbarItem toolbarItemToRemove = page.ToolbarItems.FirstOrDefault(i => i.Text == "ic_sort_white");
            if (toolbarItemToRemove != null)
            {
                page.ToolbarItems.Remove(toolbarItemToRemove);
            }

            toolbarItemToRemove = page.ToolbarItems.FirstOrDefault(i => i.Text == "ic_filter_list_white");
            if (toolbarItemToRemove != null)
            {
                page.ToolbarItems.Remove(toolbarItemToRemove);
            }
        }

        /// <summary>
        /// Ignored while the view model is busy or while the panel's 250 ms animation runs, so
        /// quick taps cannot start a second animation. The overlay parent is set only when the
        /// panel is closed and about to open. If the filter section was already showing, the panel
        /// only switches content. Otherwise AnimateToolbarSelection toggles the panel, opening it
        /// when closed and closing it when order was already showing.
        /// </summary>
        void OrderByTapped()
        {
            if (this.viewModel.IsBusy || slFilterSettings.AnimationIsRunning("slFilterSettings"))
            {
                return;
            }

            if (!this.viewModel.AreSettingsVisible)
            {
                EntryContentView.SetOverlayParent(filterListGrid ?? overlayGrid);
            }

            Focus();

            // Closes any entry overlay that is still open, so it does not stay on screen while the
            // panel opens, switches or closes.
            EntryContentView.HideEntryOverlayViews();

            var isFilterSectionVisible = this.viewModel.IsFilterSelectionVisible;
            this.viewModel.IsOrderBySelectionVisible = true;
            this.viewModel.IsFilterSelectionVisible = false;

            if (!isFilterSectionVisible)
            {
                AnimateToolbarSelection();
            }
        }

        /// <summary>
        /// Mirrors OrderByTapped. A panel showing order switches to filter without animation, and a
        /// second tap on filter slides the panel closed.
        /// </summary>
        void FilterTapped()
        {
            if (this.viewModel.IsBusy || slFilterSettings.AnimationIsRunning("slFilterSettings"))
            {
                return;
            }

            if (!this.viewModel.AreSettingsVisible)
            {
                EntryContentView.SetOverlayParent(filterListGrid ?? overlayGrid);
            }

            Focus();

            EntryContentView.HideEntryOverlayViews();

            var isOrderByVisible = this.viewModel.IsOrderBySelectionVisible;
            this.viewModel.IsOrderBySelectionVisible = false;
            this.viewModel.IsFilterSelectionVisible = true;

            if (!isOrderByVisible)
            {
                AnimateToolbarSelection();
            }
        }

        /// <summary>
        /// The direction is chosen from AreSettingsVisible. Opening starts one panel height above
        /// its place at opacity 0, and closing starts at its place at opacity 1. The animation name
        /// matches the AnimationIsRunning check in the tap handlers.
        /// </summary>
        void AnimateToolbarSelection()
        {
            if (!this.viewModel.AreSettingsVisible)
            {
                slFilterSettings.TranslationY = -slFilterSettings.Height;
                slFilterSettings.Opacity = 0;

                slFilterSettings.Animate(
                    "slFilterSettings",
                    OnFadeInToolbarSelection,
                    length: 250,
                    easing: Easing.SinInOut,
                    finished: OnFadeInToolbarSelectionComplete);
            }
            else
            {
                slFilterSettings.TranslationY = 0;
                slFilterSettings.Opacity = 1;

                slFilterSettings.Animate(
                    "slFilterSettings",
                    OnFadeOutToolbarSelection,
                    length: 250,
                    easing: Easing.SinInOut,
                    finished: OnFadeOutToolbarSelectionComplete);
            }
        }

        /// <summary>
        /// The panel is marked visible on every tick, so it counts as open from the first frame on.
        /// At time 0.5 the opacity is 0.5 and TranslationY is half the panel height above its
        /// place.
        /// </summary>
        void OnFadeInToolbarSelection(double time)
        {
            this.viewModel.AreSettingsVisible = true;

            slFilterSettings.Opacity = time;
            slFilterSettings.TranslationY = -slFilterSettings.Height * (1 - time);
        }

        /// <summary>
        /// Sets the exact final values, so the panel does not stay at the last frame's fractional
        /// opacity and offset.
        /// </summary>
        void OnFadeInToolbarSelectionComplete(double d, bool b)
        {
            slFilterSettings.Opacity = 1;
            slFilterSettings.TranslationY = 0;
        }

        /// <summary>
        /// At time 0.25 the opacity is 0.75 and the panel sits a quarter of its height above its
        /// place.
        /// </summary>
        void OnFadeOutToolbarSelection(double time)
        {
            slFilterSettings.Opacity = 1 - time;
            slFilterSettings.TranslationY = -slFilterSettings.Height * time;
        }

        /// <summary>
        /// The section flags are cleared only at the end, so the content stays bound and visible
        /// while the panel slides out.
        /// </summary>
        void OnFadeOutToolbarSelectionComplete(double d, bool b)
        {
            this.viewModel.AreSettingsVisible = false;
            this.viewModel.IsOrderBySelectionVisible = false;
            this.viewModel.IsFilterSelectionVisible = false;

            slFilterSettings.Opacity = 0;
            slFilterSettings.TranslationY = -slFilterSettings.Height;
        }

        /// <summary>
        /// Collects the items of Type "order" and selects the first one as the default OrderFilter.
        /// With no order items, OrderFilter is not set here.
        /// </summary>
        void SetupOrderFilter()
        {
            if (this.viewModel.Filter == null || this.wasOrderFilterSet)
            {
                return;
            }

            this.viewModel.OrderFilterItems = new List<ListFilterItem>();

            foreach (var filter in this.viewModel.Filter)
            {
                if (filter.Type == "order")
                {
                    this.viewModel.OrderFilterItems.Add(filter);
                }
            }

            if (this.viewModel.OrderFilterItems.Any())
            {
                this.viewModel.OrderFilter = this.viewModel.OrderFilterItems.FirstOrDefault();
            }

            this.wasOrderFilterSet = true;
        }

        /// <summary>
        /// Runs on every Show. The old filter stack is removed, and a new one with new entry views
        /// and handlers is built for each filter that is not of Type "order". Filters with a blank
        /// EntryLabel get no entry. The stack's visibility follows IsFilterSelectionVisible.
        /// </summary>
        void SetupFilterEntries()
        {
            if (this.viewModel.Filter == null)
            {
                return;
            }

            gridFilter.Children.Remove(slFilter);

            slFilter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BindingContext = this.viewModel
            };

            slFilter.SetBinding(IsVisibleProperty, "IsFilterSelectionVisible");
            
            gridFilter.Children.Add(slFilter, 0, 0);

            foreach (var filter in this.viewModel.Filter)
            {
                if (filter.Type != "order" && !string.IsNullOrWhiteSpace(filter.EntryLabel))
                {
                    filter.EntryContentView = new EntryContentView
                    {
                        BindingContext = filter,
                        Label = filter.EntryLabel,
                        IsNumeric = filter.IsNumeric,
                        LabelImage = filter.EntryLabelIcon
                    };

                    // Opens a place selection overlay in overlayGrid, with IsFilterBusy set during
                    // the short delay and while the overlay is built. Picking a place writes its
                    // name into this entry and its id into the linked PlaceIdItem's entry. Any
                    // result that is not a place, such as a deselection, clears both entries.
                    if (filter.Type == "place")
                    {
                        filter.EntryContentView.Tapped += async (sender, eventArgs) =>
                        {
                            this.viewModel.IsFilterBusy = true;
                            await Task.Delay(100);
                            PlaceSelectionOverlayContentView overlay = new PlaceSelectionOverlayContentView(PlaceModule.measures, overlayGrid);
                            overlay.ShowMostSearchedListButton(true);
                            System.EventHandler<SelectedItemChangedEventArgs> onItemSelected = (s, e) =>
                            {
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
                            };

                            overlay.Show(onItemSelected);
                            
                            this.viewModel.IsFilterBusy = false;
                        };
                    }
                    else
                    {
                        // Filters other than place bind their entry to the filter's EntryValue
                        // through the filter binding context. The suggestion source is bound only
                        // when the filter provides one.
                        if (filter.OnClicked != null)
                        {
                            filter.EntryContentView.Tapped += (sender, args) =>
                            {
                                filter.OnClicked();
                            };
                        }

                        filter.EntryContentView.SetBinding(EntryContentView.EntryProperty, "EntryValue");
                        filter.EntryContentView.IsRequired = filter.IsRequired;

                        if (filter.EntryItemSource != null)
                        {
                            filter.EntryContentView.SetBinding(EntryContentView.EntryItemSourceProperty, "EntryItemSource");
                        }
                    }

                    // The change callback is added for place filters and for all other filters.
                    if (filter.OnChanged != null)
                    {
                        filter.EntryContentView.AddValueLabelPropertyChangedEvent(filter.OnChanged);
                    }

                    slFilter.Children.Add(filter.EntryContentView);
                }
            }
        }

        /// <summary>
        /// The handler of the section that is showing sees that section already visible, so it
        /// slides the panel closed without changing any value.
        /// </summary>
        void OnCancelSettings(object sender, EventArgs eventArgs)
        {
            if (this.viewModel.IsFilterSelectionVisible)
            {
                FilterTapped();
            } else if (this.viewModel.IsOrderBySelectionVisible)
            {
                OrderByTapped();
            }
        }

        /// <summary>
        /// Closes the panel through the tap handler of the active section, then applies the
        /// settings. The ListItems are emptied and the badges updated before FilterItems runs. A
        /// null sender marks a call from OnResetSettings, where the order direction is not written
        /// again, so the cleared values stay.
        /// </summary>
        void OnConfirmSettings(object sender, EventArgs eventArgs)
        {
            if (this.viewModel.IsOrderBySelectionVisible)
            {
                if (sender != null)
                {
                    this.viewModel.ClearOrderItemValues();
                    // Sets the chosen order item to "ASC" when the selected OrderType equals
                    // LabelAscending, and to "DESC" otherwise. The other order items are cleared
                    // first.
                    this.viewModel.OrderFilter.Value = this.viewModel.OrderType == this.viewModel.LabelAscending ? "ASC" : "DESC";
                }

                OrderByTapped();
            }
            else
            {
                FilterTapped();
            }

            // While the list is empty during filtering, the loading indicator is centered on a
            // transparent background and the loading label is hidden.
            slActivityIndicator.VerticalOptions = LayoutOptions.Center;
            slActivityIndicator.BackgroundColor = Color.Transparent;
            activityIndicator.Color = Colors.SAM_CDC;
            lblLoadingData.IsVisible = false;
            this.viewModel.ListItems = new ObservableCollection<object>();
            
            UpdateToolbarBadges();
            
            this.viewModel.FilterItems();
        }

        /// <summary>
        /// Clears only the section that is showing, then confirms with a null sender so the cleared
        /// values are applied as they are.
        /// </summary>
        void OnResetSettings(object sender, EventArgs eventArgs)
        {
            if (this.viewModel.IsOrderBySelectionVisible)
            {
                this.viewModel.ClearOrderItemValues();
            }
            else if (this.viewModel.IsFilterSelectionVisible)
            {
                this.viewModel.ClearFilterValues();
            }

            OnConfirmSettings(null, null);
        }

        /// <summary>
        /// The sort badge is shown when any order item has a non-blank Value, does not set
        /// IgnoreBadgeCheckmark, and has an EntryLabel that differs from IgnoreBadgeCheckmarkLabel
        /// when that label is set. For example, a Value of "ASC" with no ignore label shows the
        /// badge. The filter badge uses the same rule but compares EntryValue as a string.
        /// </summary>
        public void UpdateToolbarBadges()
        {
            if (this.viewModel.OrderFilterItems != null)
            {
                var show = this.viewModel.OrderFilterItems.Any(item => !item.IgnoreBadgeCheckmark && item.Type == "order" && !string.IsNullOrWhiteSpace(item.Value) &&
                                                                       (item.IgnoreBadgeCheckmarkLabel == null || (item.EntryLabel != item.IgnoreBadgeCheckmarkLabel)));

                ShowToolbarItemBadge(this.orderByToolbarItem, show);
            }

            if (this.viewModel.Filter != null)
            {
                var show = this.viewModel.Filter.Any(item => !item.IgnoreBadgeCheckmark && item.Type != "order" && !string.IsNullOrWhiteSpace(item.Value) &&
                                                             (item.IgnoreBadgeCheckmarkLabel == null || (item.EntryValue?.ToString() != item.IgnoreBadgeCheckmarkLabel)));

                ShowToolbarItemBadge(this.filterToolbarItem, show);
            }
        }

        /// <summary>
        /// A hidden badge is set as empty text. Nothing happens without a page or when the button
        /// was never created, for example the sort button when no filter is of Type "order".
        /// </summary>
        void ShowToolbarItemBadge(ToolbarItem toolbarItem, bool show = true)
        {
            if (page != null && toolbarItem != null)
            {
                string badgeText = show ? this.viewModel.UnicodeCheckmark : string.Empty;
                DependencyService.Get<IToolbarItemBadgeHelper>().SetBadgeText(page, toolbarItem, badgeText, Color.Red, Color.White);
            }
        }
        
        /// <summary>
        /// Scrolls the list so that the item is aligned at the top of the visible area.
        /// </summary>
        public void ScrollToItem(object item, bool animated = true)
        {
            lvSelectionList.ScrollTo(item, ScrollToPosition.Start, animated);
        }

        public void SetSearchText(string text)
        {
            customSearchBar.SetText(text);
        }
    }
}
