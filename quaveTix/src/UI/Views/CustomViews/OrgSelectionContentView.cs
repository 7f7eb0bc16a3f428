/*
 * Shows an organisation picker as an overlay inside a parent layout and switches it between shown
 * and hidden. The constructor builds the view model with the given organisations and title, adds
 * itself to the parent, records the frame's styling and then hides. Show passes the caller's
 * handlers to the view model, lets the overlay and its parent take input, starts the activity
 * indicator and asks the view model to load. The view model reports loading through
 * SetLoadingState and is given Hide as OnHide. The search bar calls back into this view after
 * SetListener.
 */
using Lottie.Forms;
using Realms;
using quaveTix.Core;
using quaveTix.Models;
using quaveTix.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrgSelectionContentView : ContentView, ICustomSearchBar
    {
        private readonly OrgSelectionViewModel viewModel;
        private readonly Layout<View> parentView;
        /// <summary>
        /// These four fields are read once from the XAML frame in the constructor, and
        /// ShowBorders(true) puts them back after ShowBorders(false) has cleared them.
        /// </summary>
        private Thickness defaultContentFrameMargin;
        private float defaultContentFrameCornerRadius;
        private bool defaultContentFrameHasShadow;
        private Color defaultContentFrameBorderColor;

        public OrgSelectionContentView(Layout<View> parent, List<ROrganisation> organisations, bool specificOrgs, string title = null)
        {
            InitializeComponent();
            // The readonly field is still null at this point, so a new view model is always built
            // here, with SetLoadingState as its loading callback.
            viewModel = viewModel ?? new OrgSelectionViewModel(title, SetLoadingState);
            viewModel.LoadSpecificOrganisations = specificOrgs;
            viewModel.SpecificOrganisations = organisations;

            viewModel.OnHide = Hide;
            viewModel.AutoHide = true;
            BindingContext = viewModel;
            parentView = parent;
            // The overlay joins the parent's layout as soon as it is built, and the parent is kept
            // so its InputTransparent can be switched with the overlay's.
            parentView.Children.Add(this);

            // add dummy gesture to prevent taps outside list to propagate to other parent views
            lvSelectionList.GestureRecognizers.Add(new TapGestureRecognizer());

            SetupTapGestureRecognizers();
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);

            // These are captured after InitializeComponent so they hold the XAML values, and
            // before any ShowBorders call changes them.
            defaultContentFrameMargin = frmContent.Margin;
            defaultContentFrameCornerRadius = frmContent.CornerRadius;
            defaultContentFrameHasShadow = frmContent.HasShadow;
            defaultContentFrameBorderColor = frmContent.BorderColor;

            // The overlay starts hidden and input-transparent, so it blocks nothing until Show is
            // called.
            Hide();
        }

        private void SetLoadingState(bool isLoading)
        {
            // This runs on the main thread because the view model may report loading from
            // background work.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityIndicator.IsVisible = isLoading;
                ActivityIndicator.IsRunning = isLoading;
            });
        }

        private void SetupTapGestureRecognizers()
        {
            TapGestureRecognizer cancelTapGestureRecognizer = new TapGestureRecognizer();
            cancelTapGestureRecognizer.Tapped += OnCancel;
            imgCancel.GestureRecognizers.Add(cancelTapGestureRecognizer);
            TapGestureRecognizer okTapGestureRecognizer = new TapGestureRecognizer();
            okTapGestureRecognizer.Tapped += OnOk;
            imgOk.GestureRecognizers.Add(okTapGestureRecognizer);
        }

        public void Hide()
        {
            customSearchBar.ClearEntryText();
            customSearchBar.Unfocus();
            IsVisible = false;

            // hide black background
            InputTransparent = true;
            // The parent is made input-transparent too, so taps pass through to the views beneath
            // it while the picker is hidden.
            parentView.InputTransparent = true;

            viewModel.IsDeselectionButtonVisible = false;

            // reset scroll position
            lvSelectionList.ScrollToTop();
        }

        public void Show(EventHandler<SelectedItemChangedEventArgs> onItemSelected,
            bool isDeselectionButtonVisible = false, EventHandler onCancel = null, Action onPlacesLoaded = null)
        {
            viewModel.Sender = this;
            viewModel.ItemSelectedEvent = onItemSelected;
            viewModel.IsDeselectionButtonVisible = isDeselectionButtonVisible;
            viewModel.CancelEvent = onCancel;

            // Clearing the selection lets the user pick the previously selected row again and
            // still count as a change.
            lvSelectionList.SelectedItem = null;
            IsVisible = true;

            // allow taps only when visible
            InputTransparent = false;
            parentView.InputTransparent = false;

            // The indicator turns on before loading starts; the view model holds SetLoadingState
            // for any later change.
            SetLoadingState(true);
            viewModel.LoadOrganisations();
        }

        public void ShowBorders(bool show = true)
        {
            if (show)
            {
                // show borders
                frmContent.Margin = defaultContentFrameMargin;
                frmContent.CornerRadius = defaultContentFrameCornerRadius;
                frmContent.HasShadow = defaultContentFrameHasShadow;
                frmContent.BorderColor = defaultContentFrameBorderColor;
                bvBackground.IsVisible = true;
            }
            else
            {
                // hide borders
                frmContent.Margin = 0;
                frmContent.CornerRadius = 0;
                frmContent.HasShadow = false;
                frmContent.BorderColor = Color.Transparent;
                bvBackground.IsVisible = false;
            }
        }

        public void EnableAutoHide(bool autoHide = true)
        {
            viewModel.AutoHide = autoHide;
        }

        public void EnableCloseButton(bool enable = true)
        {
            // Only the opacity changes, so the image keeps its space in the layout and its tap
            // recognizer stays attached.
            imgCancel.Opacity = enable ? 1 : 0;
        }

        public void ShowToolbar(bool show = true)
        {
            slToolbar.IsVisible = show;
            bvHeaderSeparatingLine.IsVisible = show;
        }

        #region ICustomSearchBar methods

        public void ShowSelectedOrgsOnly(bool enable = true)
        {
            viewModel.ShowSelectedOrgsOnly(enable);
        }

        private void OnDeselect(object sender, EventArgs eventArgs)
        {
        }

        private void OnDeselectAll(object sender, EventArgs eventArgs)
        {
        }

        private void OnBack(object sender, EventArgs eventArgs)
        {
            // Loading runs on the thread pool and is not awaited, so the tap handler returns at
            // once.
            _ = Task.Run(async () => await viewModel.LoadPreviousOrganisations());
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
        }

        private void OnOk(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// The typed text is not used and the call returns an already completed true.
        /// </summary>
        public Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }

        /// <summary>
        /// The typed text is not used and the call returns an already completed true.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        #endregion
    }
}
