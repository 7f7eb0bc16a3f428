/*
 * Backs a custom search bar view. Bindable flags control which parts of the bar are shown, and the
 * hint, cancel button and extra label texts come from localized strings or setters. Cancelling
 * runs from CancelInputCommand through OnCancelInput to the instance SearchCanceled event, which
 * the owning view can subscribe to. Visibility changes are also broadcast through a static event,
 * so listeners hear every instance without holding a reference to any of them.
 */
using System;
using System.Windows.Input;
using LocalizationPortableLib;
using Xamarin.Forms;

namespace quaveTix.UI
{
    public class CustomSearchBarViewModel : BaseViewModel
    {
        /// <summary>
        /// Because the event is static, a subscriber receives changes from every instance, always
        /// with a null sender. Subscribers stay referenced until they unsubscribe.
        /// </summary>
        public static event EventHandler<bool> SearchBarVisibilityChange;

        public static void OnSearchBarVisibilityChanged(bool visible)
        {
            SearchBarVisibilityChange?.Invoke(null, visible);
        }

        /// <summary>
        /// Per-instance event, raised with EventArgs.Empty when the cancel command runs.
        /// </summary>
        public event EventHandler SearchCanceled;

        public void OnSearchCanceled()
        {
            SearchCanceled?.Invoke(this, EventArgs.Empty);
        }

        public ICommand CancelInputCommand { get => cancelInputCommand; }

        private Entry entry;
        private ICommand cancelInputCommand;

        private bool isSearchBarVisible;

        public bool IsSearchBarVisible
        {
            get
            {
                return isSearchBarVisible;
            }
            set
            {
                isSearchBarVisible = value;
                // The static broadcast runs before the binding notification. Both fire even if the
                // value did not change.
                CustomSearchBarViewModel.OnSearchBarVisibilityChanged(value);
                RaisePropertyChanged(nameof(this.IsSearchBarVisible));
            }
        }

        private bool isEraseTextInputButtonVisible;

        public bool IsEraseTextInputButtonVisible
        {
            get
            {
                return isEraseTextInputButtonVisible;
            }
            set
            {
                isEraseTextInputButtonVisible = value;
                RaisePropertyChanged(nameof(this.IsEraseTextInputButtonVisible));
            }
        }

        private bool isCancelButtonVisible;

        public bool IsCancelButtonVisible
        {
            get
            {
                return isCancelButtonVisible;
            }
            set
            {
                isCancelButtonVisible = value;
                RaisePropertyChanged(nameof(this.IsCancelButtonVisible));
            }
        }

        /// <summary>
        /// Looked up on every read and has no setter, so no change notification is ever raised for
        /// it.
        /// </summary>
        public string CancelButtonText
        {
            get
            {
                return Localize.GetString("Cancel");
            }
        }

        private bool isAdditionalLabelVisible;

        public bool IsAdditionalLabelVisible
        {
            get
            {
                return isAdditionalLabelVisible;
            }
            set
            {
                isAdditionalLabelVisible = value;
                RaisePropertyChanged(nameof(this.IsAdditionalLabelVisible));
            }
        }

        private string additionalLabel;
        public string AdditionalLabel
        {
            get
            {
                return additionalLabel;
            }
            set
            {
                additionalLabel = value;
                RaisePropertyChanged(nameof(this.AdditionalLabel));
            }
        }

        /// <summary>
        /// Initialized from the localized hint when the view model is created. Setting SearchHint
        /// replaces it for this instance only.
        /// </summary>
        private string searchHint = Localize.GetString("search_bar_entry_hint");

        public string SearchHint
        {
            get
            {
                return searchHint;
            }
            set
            {
                searchHint = value;
                RaisePropertyChanged(nameof(this.SearchHint));
            }
        }

        public CustomSearchBarViewModel(Entry entry)
        {
            this.cancelInputCommand = new Command(this.OnCancelInput);
            this.entry = entry;
        }

        public void OnCancelInput()
        {
            this.OnSearchCanceled();
        }
    }
}
