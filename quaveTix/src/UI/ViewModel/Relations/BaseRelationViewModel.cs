/*
 * Shared base for the relation list view models. It keeps the refreshing and items-available
 * flags, each of which raises a change notification when set, and wraps a reload function supplied
 * by the subclass in a lazily built refresh command. The static properties look up localized
 * alert, loading and filter texts on every read, so they follow the current language.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using LocalizationPortableLib;
using quaveTix.Core;

namespace quaveTix.UI.ViewModel.Relations
{
    public class BaseRelationViewModel : BaseViewModel
    {

        public const string TOOLBAR_FILTER_ICON = "ic_filter_list_white.png";
        public const string UNICODE_CHECKMARK = "✓"; 
        public const int LOADING_MSG_CREATE = 1;
        public const int LOADING_MSG_DELETE = 2;

        /// <summary>
        /// Reload function handed in by the subclass constructor, which the refresh command invokes
        /// with true. It may be null, in which case refreshing only sets the flag.
        /// </summary>
        private readonly Func<bool, System.Threading.Tasks.Task> reloadCallback;

        private Command refreshCommand;
        private bool isRefreshing;
        private bool itemsAvailable;

        protected BaseRelationViewModel(Func<bool, System.Threading.Tasks.Task> doRefresh)
        {
            reloadCallback = doRefresh;
        }


        public ICommand RefreshCommand
        {
            get
            {
                // The command is built on first read and then cached, so bindings keep the same
                // instance. It sets the backing field rather than IsRefreshing, so this step
                // raises no IsRefreshing notification. Its CanExecute is false while IsRefreshing
                // is true.
                return refreshCommand ?? (refreshCommand = new Command(() =>
                {
                    isRefreshing = true;
                    reloadCallback?.Invoke(true);
                }, () => !IsRefreshing));
            }

        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Like IsRefreshing, this raises a notification on every set, even when the value is
        /// unchanged, so bound views re-read it each time.
        /// </summary>
        public bool ItemsAvailable
        {
            get => itemsAvailable;
            set
            {
                itemsAvailable = value;
                RaisePropertyChanged("ItemsAvailable");
            }
        }

        public static string AlertCancel => Localize.GetString("Cancel");

        public static string AlertTitleNewLink => Localize.GetString("relations_page_link_new_selection_alert_title");

        public static string AlertTitleEditLink => Localize.GetString("relations_page_link_edit_selection_alert_title");

        public static string AlertOptionLinkWithPlace => Localize.GetString("relations_page_link_option_place");

        public static string AlertOptionLinkWithInspectionObject => Localize.GetString("relations_page_link_option_inspection_object");

        public static string AlertOptionDeleteLink => Localize.GetString("relations_page_delete_link");

        public static string AlertDeleteSuccess => Localize.GetString("relations_page_delete_link_success");

        public static string AlertDeleteError => Localize.GetString("relations_page_delete_link_error");

        public static string AlertCreateSuccess => Localize.GetString("relations_page_create_success");
        public static string AlertCreateError => Localize.GetString("relations_page_create_error");
        public static string AlertUnknownError => Localize.GetString("Unknown_error");
        public static string AlertOptionTryAgain => Localize.GetString("common_label_try_again");
        public static string StandardLoadingMsg => Localize.GetString("common_message_please_wait");
        public static string DeleteLoadingMsg => Localize.GetString("common_message_deleting");
        public static string CreateLoadingMsg => Localize.GetString("relations_page_creating_loading_msg");


        /// <summary>
        /// Texts for the QR filter dialog, fetched by key on each read like the alert texts above.
        /// </summary>
        public static string FilterDialogTitle => Localize.GetString("relations_page_qr_filter_title");
        public static string ResetFilter => Localize.GetString("relations_page_qr_reset_filter");
        public static string FilterOptionOnlyPlaces => Localize.GetString("relations_page_qr_filter_only_places");
        public static string FilterOptionOnlyInspection => Localize.GetString("relations_page_qr_filter_only_inventory");
        public static string FilterOptionOnlyLinked => Localize.GetString("relations_page_qr_filter_only_linked");
        public static string FilterOptionOnlyNotLinked => Localize.GetString("relations_page_qr_filter_only_not_linked");
    }
}
