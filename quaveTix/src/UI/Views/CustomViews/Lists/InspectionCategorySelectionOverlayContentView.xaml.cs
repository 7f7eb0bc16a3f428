/*
 * Shows an overlay for picking inspection categories from a hierarchical list, with text search
 * and a switchable most-searched list. The constructor binds to a view model, adds the view to the
 * given parent layout, wires the search bar and the most-searched callback, and ends hidden. Show
 * queues category loading on the UI thread, stores the caller's handlers in the view model and
 * makes the overlay and its parent take input. Hide reverses this, clears the search and resets
 * the categories. The select, deselect, cancel and OK paths report through view-model events,
 * using the view model's Sender when set, and close the overlay when AutoHide is on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.ViewModel.Inspection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews.Lists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionCategorySelectionOverlayContentView : ContentView, ICustomSearchBar
    {
        private readonly InspectionCategorySelectionViewModel viewModel;
        private readonly Layout<View> parent;
        /// <summary>
        /// These default frame values are captured once after the XAML loads, so ShowBorders(true)
        /// can restore them after ShowBorders(false) has flattened the frame.
        /// </summary>
        private readonly Thickness defaultContentFrameMargin;
        private readonly float defaultContentFrameCornerRadius;
        private readonly bool defaultContentFrameHasShadow;
        private readonly Color defaultContentFrameBorderColor;

        /// <summary>
        /// InitializeComponent must run first because the later steps use named XAML elements. The
        /// view model gets Hide as its OnHide, and AutoHide starts enabled.
        /// </summary>
        private InspectionCategorySelectionOverlayContentView(InspectionCategorySelectionViewModel viewModel, Layout<View> parent)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            this.parent = parent;
            this.viewModel.OnHide = Hide;
            this.viewModel.AutoHide = true;

            // The view adds itself to the parent's children, so callers only construct it and
            // never add it themselves.
            this.parent.Children.Add(this);

            //So, InputTransparent="True" in parent overlay can be overriden on item tap
            LvSelectionList.GestureRecognizers.Add(new TapGestureRecognizer());

            SetupTapGestureRecognizers();

            CustomSearchBar.SetCancelButtonVisibility(false);
            CustomSearchBar.SetListener(this);
            CustomSearchBar.Show();

            defaultContentFrameMargin = FrmContent.Margin;
            defaultContentFrameCornerRadius = FrmContent.CornerRadius;
            defaultContentFrameHasShadow = FrmContent.HasShadow;
            defaultContentFrameBorderColor = FrmContent.BorderColor;

            // The search bar and the most-searched list take turns: when that list becomes visible
            // the search bar is hidden, and it is shown again when the list goes away.
            MostSearchedCategoriesView.VisibilityChanged += visible =>
            {
                MainThread.BeginInvokeOnMainThread(() => ShowSearchBar(!visible));
            };
            // The callback receives a place object id and looks it up in the database. An unknown
            // id is ignored. A found place is reported with index -1. With AutoHide on, the toggle
            // icon and tree list go back to their default state before the overlay closes through
            // OnHide.
            MostSearchedCategoriesView.SetSelectedCallback(placeObjectId =>
            {
                var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
                if (place != null)
                {
                    var eventArgs = new SelectedItemChangedEventArgs(place, -1);
                    viewModel.ItemSelectedEvent?.Invoke(viewModel.Sender ?? this, eventArgs);
                    if (viewModel.AutoHide)
                    {
                        viewModel.ButtonIconTreeViewMostSearched = "outline_history_white_24";
                        viewModel.IsTreeListVisible = true;
                        MostSearchedCategoriesView.Hide();
                        viewModel.OnHide?.Invoke();
                    }
                }
            });

            // Starting hidden leaves both this view and the parent input-transparent, so the
            // overlay does not block taps until Show is called.
            Hide();
        }

        public InspectionCategorySelectionOverlayContentView(Layout<View> parent) : this(
            new InspectionCategorySelectionViewModel(), parent)
        {
        }

        public InspectionCategorySelectionOverlayContentView(List<int> categoryIds, bool allowSubCategories,
            Layout<View> parent) : this(
            new InspectionCategorySelectionViewModel(categoryIds, allowSubCategories), parent)
        {
        }

        private void SetupTapGestureRecognizers()
        {
            var tapGestureRecognizerCancel = new TapGestureRecognizer();
            tapGestureRecognizerCancel.Tapped += OnCancel;
            ContentViewCancel.GestureRecognizers.Add(tapGestureRecognizerCancel);

            var tapGestureRecognizerOk = new TapGestureRecognizer();
            tapGestureRecognizerOk.Tapped += OnOk;
            ContentViewOk.GestureRecognizers.Add(tapGestureRecognizerOk);
        }

        /// <summary>
        /// Every close path ends here. It clears and unfocuses the search, makes this view and the
        /// parent input-transparent so taps reach what is underneath, and resets the categories.
        /// </summary>
        public void Hide()
        {
            CustomSearchBar.ClearEntryText();
            CustomSearchBar.Unfocus();

            IsVisible = false;
            InputTransparent = true;
            parent.InputTransparent = true;

            viewModel.IsDeselectionButtonVisible = false;
            viewModel.ResetCategories();

            // Running an empty search clears any active filter. The call is queued on the UI
            // thread and not awaited.
            MainThread.InvokeOnMainThreadAsync(async () => await OnKeyboardEnterClicked(string.Empty));

            LvSelectionList.ScrollToTop();
        }

        /// <summary>
        /// All work is queued onto the UI thread, so Show returns before the list is loaded. Each
        /// call replaces the stored handlers, so a null onCancel or onPlacesLoaded clears any
        /// handler set earlier.
        /// </summary>
        public void Show(EventHandler<SelectedItemChangedEventArgs> onItemSelected,
            bool isDeselectionButtonVisible = false,
            EventHandler onCancel = null, Action onPlacesLoaded = null, int defaultPlaceId = 0)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                viewModel.RestoreSelectionStates();

                // A positive defaultPlaceId opens the list inside that category. A value of 0 or
                // below loads the top level by passing null.
                if (defaultPlaceId > 0)
                {
                    viewModel.NavigateToCategory(defaultPlaceId);
                }
                else
                {
                    viewModel.LoadCategories(null);
                }

                viewModel.ItemSelectedEvent = onItemSelected;
                viewModel.IsDeselectionButtonVisible = isDeselectionButtonVisible;
                viewModel.CancelEvent = onCancel;
                viewModel.OnPlacesLoaded = onPlacesLoaded;

                // Unselect any selected item in the ListView
                LvSelectionList.SelectedItem = null;

                //Avoid empty popup when the user taps on the inspection element, before the list is completely loaded with data
                IsVisible = true;

                //So, events and gestures can work, instead of InputTransparent="True" in parent ContentView overriding them
                InputTransparent = false;
                parent.InputTransparent = false;
            });
        }

        /// <summary>
        /// Passing false removes the margin, rounding, shadow, border and background. Passing true
        /// puts back the values captured in the constructor.
        /// </summary>
        public void ShowBorders(bool show = true)
        {
            if (show)
            {
                FrmContent.Margin = defaultContentFrameMargin;
                FrmContent.CornerRadius = defaultContentFrameCornerRadius;
                FrmContent.HasShadow = defaultContentFrameHasShadow;
                FrmContent.BorderColor = defaultContentFrameBorderColor;
                BvBackground.IsVisible = true;
            }
            else
            {
                FrmContent.Margin = 0;
                FrmContent.CornerRadius = 0;
                FrmContent.HasShadow = false;
                FrmContent.BorderColor = Color.Transparent;
                BvBackground.IsVisible = false;
            }
        }

        public void EnableAutoHide(bool autoHide = true)
        {
            viewModel.AutoHide = autoHide;
        }

        /// <summary>
        /// The title follows the mode: the view model's multi-selection title when enabled, its
        /// single-selection title otherwise.
        /// </summary>
        public void EnableMultiSelection(bool enable = true)
        {
            viewModel.IsMultiSelectionEnabled = enable;
            viewModel.Title = enable ? viewModel.MultiSelectionTitle : viewModel.SingleSelectionTitle;
        }

        /// <summary>
        /// The button is hidden only by opacity. The tap area remains, so OnCancel checks the
        /// opacity to ignore taps on an invisible button.
        /// </summary>
        public void EnableCloseButton(bool enable = true)
        {
            ImageCancel.Opacity = enable ? 1 : 0;
        }

        public void ShowToolbar(bool show = true)
        {
            SlToolbar.IsVisible = show;
            BvHeaderSeparatingLine.IsVisible = show;
        }

        public void ShowSearchBar(bool show = true)
        {
            if (show)
            {
                CustomSearchBar.Show();
            }
            else
            {
                CustomSearchBar.HideSearchBar();
            }
        }

        public void ShowSelectedPlacesOnly(bool enable = true)
        {
            viewModel.ShowSelectedCategoriesOnly(enable);
        }

        /// <summary>
        /// Flattens the content frame, the list frame and the previous-category button: zero
        /// margins and corners, transparent borders, and padding of 5 on the content and 0 on the
        /// list.
        /// </summary>
        public void ShowFrame(bool show = true)
        {
            FrmContent.Margin = 0;
            FrmContent.Padding = 5;
            FrmContent.CornerRadius = 0;
            FrmContent.BorderColor = Color.Transparent;
            FrmList.Margin = 0;
            FrmList.Padding = 0;
            FrmList.CornerRadius = 0;
            FrmList.BorderColor = Color.Transparent;
            BtnPreviousCategory.CornerRadius = 0;
        }

        /// <summary>
        /// The view-model flag is inverted, so enable=true clears HidePreviousCategoriesButton.
        /// </summary>
        public void ShowPreviousPlaceButton(bool enable = true)
        {
            viewModel.HidePreviousCategoriesButton = !enable;
        }

        /// <summary>
        /// Unlike the other toggles, the default here is false, so calling it with no argument
        /// hides the button.
        /// </summary>
        public void ShowMostSearchedListButton(bool enable = false)
        {
            viewModel.ShowMostSearchedListButton = enable;
        }

        public void SetSubPlaceSelectedEvent(EventHandler<SelectedItemChangedEventArgs> onSubPlaceSelected)
        {
            viewModel.SubItemSelectedEvent = onSubPlaceSelected;
        }

        public int GetPlaceCount()
        {
            return viewModel.GetCategoryCount();
        }

        public RInspectionCategory GetFirstPlace()
        {
            return viewModel.GetFirstVisibleCategory();
        }

        public List<RInspectionCategory> GetCurrentPlaces()
        {
            return viewModel.GetCurrentCategories();
        }

        public bool IsHidden()
        {
            return !IsVisible;
        }

        /// <summary>
        /// A null selected item with index -1 tells the handler that the selection was cleared.
        /// </summary>
        private void OnDeselect(object sender, EventArgs eventArgs)
        {
            var eventArg = new SelectedItemChangedEventArgs(null, -1);

            viewModel.ItemSelectedEvent?.Invoke(viewModel.Sender ?? sender, eventArg);

            if (viewModel.AutoHide)
            {
                viewModel.ButtonIconTreeViewMostSearched = "outline_history_white_24";
                MostSearchedCategoriesView.Hide();
                Hide();
            }
        }

        private void OnDeselectAll(object sender, EventArgs eventArgs)
        {
            viewModel.DeselectAllCategories();
        }

        private void OnBack(object sender, EventArgs eventArgs)
        {
            viewModel.LoadPreviousCategories();
        }

        /// <summary>
        /// Steps one level up, as the back button does, and returns what LoadPreviousCategories
        /// returns.
        /// </summary>
        public RInspectionCategory NavigateBack()
        {
            return viewModel.LoadPreviousCategories();
        }

        public void NavigateToPlace(int id)
        {
            viewModel.NavigateToCategory(id);
        }

        public List<RInspectionCategory> GetPreviousPlaces()
        {
            return viewModel.GetPreviousCategories();
        }

        /// <summary>
        /// Taps are ignored while EnableCloseButton(false) has set the opacity to 0. In
        /// multi-selection mode the view model's selection states are reset before CancelEvent
        /// fires.
        /// </summary>
        private void OnCancel(object sender, EventArgs eventArgs)
        {
            if (ImageCancel.Opacity <= 0) return;

            if (viewModel.IsMultiSelectionEnabled)
            {
                viewModel.ResetSelectionStates();
            }

            viewModel.CancelEvent?.Invoke(viewModel.Sender ?? sender, eventArgs);

            if (viewModel.AutoHide)
            {
                viewModel.ButtonIconTreeViewMostSearched = "outline_history_white_24";
                MostSearchedCategoriesView.Hide();
                Hide();
            }
        }

        /// <summary>
        /// The handler receives the result of GetSelectedCategories as the selected item, with
        /// index -1. The overlay closes only when AutoHide is on.
        /// </summary>
        private void OnOk(object sender, EventArgs eventArgs)
        {
            var selectedItem = new SelectedItemChangedEventArgs(viewModel.GetSelectedCategories(), -1);
            viewModel.ItemSelectedEvent?.Invoke(viewModel.Sender ?? sender, selectedItem);

            if (viewModel.AutoHide)
            {
                Hide();
            }
        }

        public void SetSender(object sender)
        {
            viewModel.Sender = sender;
        }

        /// <summary>
        /// Runs the search when Enter is pressed. Hide also calls this with an empty string, and it
        /// returns an already completed true task.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            viewModel.FindCategory(typedText);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Kept empty to meet the ICustomSearchBar contract; cancelling the search bar triggers
        /// nothing here.
        /// </summary>
        public void OnSearchCanceled()
        {
        }

        /// <summary>
        /// Typing alone does not filter the list; filtering waits for Enter.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The icon name also stores which list is showing. If it is "outline_history_white_24", a
        /// tap switches it to "outline_language_white_24", so IsTreeListVisible becomes false and
        /// the most-searched list is shown. A second tap reverses both.
        /// </summary>
        private void ButtonSwitchTreeViewMostSearchedView_Tapped(object sender, EventArgs e)
        {
            viewModel.ButtonIconTreeViewMostSearched =
                viewModel.ButtonIconTreeViewMostSearched == "outline_history_white_24"
                    ? "outline_language_white_24"
                    : "outline_history_white_24";

            viewModel.IsTreeListVisible = viewModel.ButtonIconTreeViewMostSearched == "outline_history_white_24";

            if (viewModel.IsTreeListVisible)
            {
                MostSearchedCategoriesView.Hide();
            }
            else
            {
                MostSearchedCategoriesView.Show();
            }
        }
    }
}
