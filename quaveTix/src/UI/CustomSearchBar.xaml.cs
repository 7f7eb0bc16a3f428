/*
 * A search bar view that wraps a XAML entry and frame and keeps its visibility flags, hint and
 * extra label text in a view model bound as its binding context. Typing, the keyboard enter key,
 * the erase button and the view model's cancel event are all forwarded to one optional listener
 * set through SetListener, and they are dropped until one is set.
 */
using System;
using quaveTix.Core;
using quaveTix.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomSearchBar : ContentView, IChecklistBridge
    {
        private readonly CustomSearchBarViewModel viewModel;

        private readonly Entry entry;

        private ICustomSearchBar customSearchBarListener;

        public CustomSearchBar()
        {
            // This must run first, because the entry and frame fields it fills are null before it.
            InitializeComponent();
            entry = _customSearchBarEntry;
            entry.Completed += EntryTypingCompleted;
            entry.TextChanged += EntryTyping;
            viewModel = new CustomSearchBarViewModel(entry);
            // The listener field is read when the event fires, so a listener set later through
            // SetListener still gets cancellations.
            viewModel.SearchCanceled += (sender, e) => customSearchBarListener?.OnSearchCanceled();
            BindingContext = viewModel;
            viewModel.IsEraseTextInputButtonVisible = true;
            // Called with its default argument, so the additional label starts hidden.
            IsAdditionalLabelVisible();
        }

        public void SetListener(ICustomSearchBar listener)
        {
            customSearchBarListener = listener;
        }

        public void SetEraseEntryButtonVisibility(bool visible)
        {
            viewModel.IsEraseTextInputButtonVisible = visible;
        }

        public void SetCancelButtonVisibility(bool visible)
        {
            viewModel.IsCancelButtonVisible = visible;
        }

        public void SetAdditionalLabelText(string text)
        {
            viewModel.AdditionalLabel = text;
        }

        public float GetCornerRadius() => frame.CornerRadius;
        public void SetCornerRadius(float cornerRadius) => frame.CornerRadius = cornerRadius;

        public void IsAdditionalLabelVisible(bool visible = false)
        {
            viewModel.IsAdditionalLabelVisible = visible;
        }

        public void OnSearchClicked()
        {
            // Toggles visibility: a hidden bar is shown and returns early, a shown bar is hidden.
            if (viewModel.IsSearchBarVisible == false)
            {
                viewModel.IsSearchBarVisible = true;
                return;
            }

            viewModel.IsSearchBarVisible = false;
        }

        public void Show()
        {
            viewModel.IsSearchBarVisible = true;
        }

        public void ClearEntryText()
        {
            entry.Text = "";
        }

        private void OnEraseText(object sender, EventArgs eventArgs)
        {
            ClearEntryText();
            // Sends the now empty text as an enter press, so the listener can rerun its search
            // with an empty query.
            customSearchBarListener?.OnKeyboardEnterClicked(entry.Text);
        }

        public void HideSearchBar()
        {
            entry.Unfocus();
            viewModel.IsSearchBarVisible = false;
        }

        public void Unfocus() => entry.Unfocus();

        private void EntryTypingCompleted(object sender, EventArgs args)
        {
            // The constructor wires only the entry to this handler, so the sender cast holds.
            customSearchBarListener?.OnKeyboardEnterClicked(((Entry) sender).Text);
            Unfocus();
        }

        private void EntryTyping(object sender, EventArgs args)
        {
            customSearchBarListener?.OnKeyboardInput(((Entry) sender).Text);
        }

        public void SetEntryHint(string hint)
        {
            viewModel.SearchHint = hint;
        }

        public void SetText(string text) => entry.Text = text;
    }
}
