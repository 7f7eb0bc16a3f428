/*
 * Provides a place-picking overlay that adds itself to a given parent layout and starts hidden, so
 * callers construct it once and then call Show with their callbacks each time a pick is needed.
 * Show runs on the main thread, loads the view model's place list or navigates to a place, and
 * stores the selection, cancel and loaded callbacks on the view model. Taps on OK, cancel and
 * deselect, and picks from the most-searched view, report back through those callbacks. When the
 * view model's AutoHide flag is set, as the constructor does, these paths then hide the overlay,
 * clearing the search and making the overlay and its parent ignore input. The class is also the
 * search bar's listener, turning entered text into a place search.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.UI.ViewModel.Places;

namespace quaveTix.UI.Views.CustomViews.Lists
{
    public partial class PlaceSelectionOverlayContentView : ContentView, ICustomSearchBar
    {
        /// <summary>
        /// Set as BindingContext and holds the callbacks and selection state that Show stores and
        /// the tap handlers read.
        /// </summary>
        private readonly PlaceSelectionOverlayViewModel viewModel;

        /// <summary>
        /// Hosting layout whose InputTransparent is switched together with the overlay's, so
        /// touches reach the content behind while the overlay is hidden.
        /// </summary>
        private readonly Layout<View> parent;

        /// <summary>
        /// Frame settings read from the XAML at construction, so ShowBorders(true) can restore them
        /// after ShowBorders(false) has flattened the frame.
        /// </summary>
        private readonly Thickness defaultContentFrameMargin;
        private readonly float defaultContentFrameCornerRadius;
        private readonly bool defaultContentFrameHasShadow;
        private readonly Color defaultContentFrameBorderColor;

        /// <summary>
        /// InitializeComponent must run before any named element is touched, and the frame defaults
        /// are captured before any ShowBorders call can change them. The constructor ends with
        /// Hide, so a new overlay sits in parent but stays invisible and lets input through until
        /// Show is called.
        /// </summary>
        private PlaceSelectionOverlayContentView(PlaceSelectionOverlayViewModel viewModel, Layout<View> parent)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;

            this.parent = parent;

            // Lets the view model close the overlay; the most-searched callback closes it this
            // way.
            viewModel.OnHide = Hide;
            viewModel.AutoHide = true;

            this.parent.Children.Add(this);

            LvSelectionList.GestureRecognizers.Add(new TapGestureRecognizer());

            SetupTapGestureRecognizers();

            CustomSearchBar.SetCancelButtonVisibility(false);
            CustomSearchBar.SetListener(this);
            CustomSearchBar.Show();

            defaultContentFrameMargin = FrmContent.Margin;
            defaultContentFrameCornerRadius = FrmContent.CornerRadius;
            defaultContentFrameHasShadow = FrmContent.HasShadow;
            defaultContentFrameBorderColor = FrmContent.BorderColor;

            //Register event to set entrysearch visibility
            MostSearchedPlacesView.VisibilityChanged += (bool visible) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
               {
                   ShowSearchBar(!visible);
               });
            };
            //register callback for item selected
            MostSearchedPlacesView.SetSelectedCallback((string placeObjectId) =>
            {
                // The callback only gets an id, so the place is looked up in the database; for an
                // unknown id nothing is reported and nothing is hidden.
                var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
                if (place != null)
                {
                    // Index -1 because the item does not come from a list position; OnOk and
                    // OnDeselect pass the same index.
                    var args = new SelectedItemChangedEventArgs(place, -1);
                    viewModel.ItemSelectedEvent?.Invoke(this, args);

                    // The icon is reset to the history icon, which the switch handler treats as
                    // "tree list visible", so the next open starts on the tree list.
                    if (viewModel.AutoHide)
                    {
                        //set tree image
                        viewModel.ButtonIconTreeViewMostSearched = "outline_history_white_24";
                        //hide treeview
                        MostSearchedPlacesView.Hide();
                        //hide overlay
                        viewModel.OnHide?.Invoke();
                    }
                }
            });
            MostSearchedPlacesView.SetPlaceModule(viewModel.PlaceModule);
            Hide();
        }

        public PlaceSelectionOverlayContentView(quaveTix.Core.PlaceManager.PlaceModule placeModule, Layout<View> parent)
            : this(new PlaceSelectionOverlayViewModel(placeModule), parent)
        {
        }

        /// <summary>
        /// Passes the id list and sub-place flag on to the view model, which applies them to the
        /// places it offers.
        /// </summary>
        public PlaceSelectionOverlayContentView(quaveTix.Core.PlaceManager.PlaceModule placeModule, List<int> placeIds, bool allowSubPlaces, Layout<View> parent)
            : this(new PlaceSelectionOverlayViewModel(placeModule, placeIds, allowSubPlaces), parent)
        {
        }

        private void SetupTapGestureRecognizers()
        {
            var cancelGesture = new TapGestureRecognizer();
            cancelGesture.Tapped += OnCancel;
            ContentViewCancel.GestureRecognizers.Add(cancelGesture);

            var okGesture = new TapGestureRecognizer();
            okGesture.Tapped += OnOk;
            ContentViewOk.GestureRecognizers.Add(okGesture);
        }

        /// <summary>
        /// Puts the overlay back in its idle state: search text cleared and unfocused, overlay
        /// invisible, overlay and parent input-transparent, deselection button hidden and places
        /// reset.
        /// </summary>
        public void Hide()
        {
            CustomSearchBar.ClearEntryText();
            CustomSearchBar.Unfocus();
            IsVisible = false;
            InputTransparent = true;
            parent.InputTransparent = true;
            viewModel.IsDeselectionButtonVisible = false;
            viewModel.ResetPlaces();

            // Reruns the view model's search with empty text; the task is not awaited, so Hide can
            // return before the search has run.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await OnKeyboardEnterClicked(string.Empty);
            });

            // Scrolls back so the next Show starts at the first row.
            LvSelectionList.ScrollToTop();
        }

        /// <summary>
        /// All work is posted to the main thread, so Show returns before the overlay is visible or
        /// the new callbacks are stored. A non-blank defaultPlaceId opens that place instead of
        /// loading the list, and a callback passed as null replaces the one set by an earlier Show.
        /// </summary>
        public void Show(EventHandler<SelectedItemChangedEventArgs> onItemSelected,
            bool isDeselectionButtonVisible = false,
            EventHandler onCancel = null,
            Action onPlacesLoaded = null,
            string defaultPlaceId = null)
        {
            MainThread.BeginInvokeOnMainThread(() =>
           {
               viewModel.RestoreSelectionStates();

               if (!string.IsNullOrWhiteSpace(defaultPlaceId))
               {
                   viewModel.NavigateToPlace(defaultPlaceId);
               }
               else
               {
                   viewModel.LoadPlaces();
               }

               viewModel.ItemSelectedEvent = onItemSelected;
               viewModel.IsDeselectionButtonVisible = isDeselectionButtonVisible;
               viewModel.CancelEvent = onCancel;
               viewModel.OnPlacesLoaded = onPlacesLoaded;

               // Clears the list's selection so that tapping the same row as last time raises a
               // selection again.
               LvSelectionList.SelectedItem = null;

               IsVisible = true;
               InputTransparent = false;
               parent.InputTransparent = false;
           });
        }

        /// <summary>
        /// false makes the frame edge to edge with no radius, shadow or border and hides the
        /// background view; true restores the values captured in the constructor.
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
                FrmContent.Margin = new Thickness(0);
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

        public void EnableMultiSelection(bool enable = true)
        {
            viewModel.IsMultiSelectionEnabled = enable;
            // The title switches between the view model's two title strings to match the mode.
            viewModel.Title = enable ? viewModel.MultiSelectionTitle : viewModel.SingleSelectionTitle;
        }

        public void EnableCloseButton(bool enable = true)
        {
            // Uses opacity rather than visibility, so the button keeps its space in the layout;
            // OnCancel checks this opacity and ignores taps while it is 0.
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
                CustomSearchBar.Show();
            else
                CustomSearchBar.HideSearchBar();
        }

        public void ShowSelectedPlacesOnly(bool enable = true)
        {
            viewModel.ShowSelectedPlacesOnly(enable);
        }

        public void ShowFrame(bool show = true)
        {
            FrmContent.Margin = new Thickness(0);
            FrmContent.Padding = new Thickness(5);
            FrmContent.CornerRadius = 0;
            FrmContent.BorderColor = Color.Transparent;
            FrmList.Margin = new Thickness(0);
            FrmList.Padding = new Thickness(0);
            FrmList.CornerRadius = 0;
            FrmList.BorderColor = Color.Transparent;
            BtnPreviousPlace.CornerRadius = 0;
        }

        public void ShowPreviousPlaceButton(bool enable = true)
        {
            // The view model stores the inverse flag.
            viewModel.HidePreviousPlaceButton = !enable;
        }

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
            return viewModel.GetPlaceCount();
        }

        public RPlace GetFirstPlace()
        {
            return viewModel.GetFirstVisiblePlace();
        }

        public List<RPlace> GetCurrentPlaces()
        {
            return viewModel.GetCurrentPlaces();
        }

        public bool IsHidden()
        {
            return !IsVisible;
        }

        /// <summary>
        /// Reports a null item with index -1, so selection handlers must accept a null
        /// SelectedItem; a sender set with SetSender replaces the event's own sender.
        /// </summary>
        private void OnDeselect(object sender, EventArgs eventArgs)
        {
            viewModel.ItemSelectedEvent?.Invoke(viewModel.Sender ?? sender, new SelectedItemChangedEventArgs(null, -1));

            if (viewModel.AutoHide)
            {
                //set tree image
                viewModel.ButtonIconTreeViewMostSearched = "outline_history_white_24";
                //hide treeview
                MostSearchedPlacesView.Hide();
                Hide();
            }
        }

        private void OnDeselectAll(object sender, EventArgs eventArgs)
        {
            viewModel.DeselectAllPlaces();
        }

        private void OnBack(object sender, EventArgs eventArgs)
        {
            viewModel.LoadPreviousPlaces();
        }

        /// <summary>
        /// Does the same as the back handler but hands the result of LoadPreviousPlaces to the
        /// caller.
        /// </summary>
        public RPlace NavigateBack()
        {
            return viewModel.LoadPreviousPlaces();
        }

        public void NavigateToPlace(string id)
        {
            viewModel.NavigateToPlace(id);
        }

        public List<RPlace> GetPreviousPlaces()
        {
            return viewModel.GetPreviousPlaces();
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
            if (ImageCancel.Opacity > 0)
            {
                // In multi-selection mode the selection states are reset before the cancel
                // callback runs.
                if (viewModel.IsMultiSelectionEnabled)
                {
                    viewModel.ResetSelectionStates();
                }

                viewModel.CancelEvent?.Invoke(viewModel.Sender ?? sender, eventArgs);

                if (viewModel.AutoHide)
                {
                    //set tree image
                    viewModel.ButtonIconTreeViewMostSearched = "outline_history_white_24";
                    //hide treeview
                    MostSearchedPlacesView.Hide();
                    Hide();
                }
            }
        }

        private void OnOk(object sender, EventArgs eventArgs)
        {
            // SelectedItem is whatever GetSelectedPlaces returns, not the tapped row, so handlers
            // receive the view model's whole selection.
            var args = new SelectedItemChangedEventArgs(viewModel.GetSelectedPlaces(), -1);
            viewModel.ItemSelectedEvent?.Invoke(viewModel.Sender ?? sender, args);

            // Unlike cancel and deselect, OK neither resets the most-searched icon nor hides that
            // view before hiding the overlay.
            if (viewModel.AutoHide)
            {
                Hide();
            }
        }

        public void SetSender(object sender)
        {
            viewModel.Sender = sender;
        }

        #region ICustomSearchBarListener

        /// <summary>
        /// Each enter press runs a place search with the typed text; the method finishes
        /// synchronously and always reports true.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            viewModel.FindPlace(typedText);
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
            // nothing to do
        }

        /// <summary>
        /// Typing alone starts no search; only enter and Hide run one.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        #endregion ICustomSearchBarListener

        /// <summary>
        /// The icon string is also the state: the history icon means the tree list is shown and the
        /// most-searched view is hidden, and the language icon means the reverse. Example: starting
        /// from history, one tap sets the language icon and IsTreeListVisible to false and shows
        /// the most-searched view, whose visibility event then hides the search bar.
        /// </summary>
        private void ButtonSwitchTreeViewMostSearchedView_Tapped(object sender, EventArgs e)
        {
            //switch image between language/most searched
            viewModel.ButtonIconTreeViewMostSearched = viewModel.ButtonIconTreeViewMostSearched == "outline_history_white_24" ? "outline_language_white_24" : "outline_history_white_24";
            //switch treeview/mostsearched visibility
            viewModel.IsTreeListVisible = viewModel.ButtonIconTreeViewMostSearched == "outline_history_white_24";
            //hide or show most searched view
            if (viewModel.IsTreeListVisible)
            {
                MostSearchedPlacesView.Hide();
            }
            else
            {
                MostSearchedPlacesView.Show();
            }
        }
    }
}
