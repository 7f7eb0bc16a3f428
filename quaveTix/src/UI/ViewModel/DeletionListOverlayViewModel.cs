/*
 * Backs an overlay that lists items and lets the user remove them one at a time. Setting
 * CurrentItems keeps AreEntriesAvailable in step with whether the list has any entries. RemoveItem
 * filters CurrentItems and then rebuilds ListItems from the result, so the two hold the same items
 * after each removal. The confirm and cancel handlers and the search delegate are public fields
 * for other code to assign.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    public class DeletionListOverlayViewModel : BaseViewModel
    {
        #region Events
        public EventHandler<SelectedItemChangedEventArgs> ConfirmEvent;
        public EventHandler CancelEvent;
        #endregion

        #region DelegateArgs
        /// <summary>
        /// Takes the full item sequence and the search text, and returns the items to show.
        /// </summary>
        public delegate IEnumerable<object> OnSearch(IEnumerable<object> itemList, string searchText);
        #endregion


        #region Properties
        public List<object> InitialItems { get; set; }

        public object Sender { get; set; }

        public OnSearch onSearch;

        List<object> currentItems;
        public List<object> CurrentItems
        {
            get => currentItems;
            set
            {
                currentItems = value;

                // This is false for both a null list and an empty list. The flag is recomputed
                // before CurrentItems itself is announced.
                AreEntriesAvailable = currentItems != null && currentItems.Any();
                RaisePropertyChanged(nameof(CurrentItems));
            }
        }

        ObservableCollection<object> listItems;
        public ObservableCollection<object> ListItems
        {
            get => listItems;
            set
            {
                listItems = value;
                RaisePropertyChanged(nameof(ListItems));
            }
        }

        string title;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        string lastTitle;
        public string LastTitle
        {
            get => lastTitle;
            set
            {
                lastTitle = value;
                RaisePropertyChanged(nameof(LastTitle));
            }
        }

        bool areEntriesAvailable;
        public bool AreEntriesAvailable
        {
            get => areEntriesAvailable;
            set
            {
                areEntriesAvailable = value;
                RaisePropertyChanged(nameof(AreEntriesAvailable));
            }
        }

        public ICommand OnRemoveItem { get; set; }

        #endregion
        #region Constructors
        public DeletionListOverlayViewModel()
        {
            // Assigning the field directly skips the setter, so AreEntriesAvailable keeps its
            // default of false, which matches the empty list.
            currentItems = new List<object>();
            OnRemoveItem = new Command<object>(RemoveItem);
        }

        private void RemoveItem(object item)
        {
            // The != operator on object compares references, so every occurrence of that same
            // instance is removed. For example, [a, b, a] minus a gives [b]. Removing b from [b]
            // then leaves an empty list, which sets AreEntriesAvailable to false. CurrentItems
            // must not be null when this runs.
            CurrentItems = CurrentItems.Where(i => i != item).ToList();
            ListItems = new ObservableCollection<object>(CurrentItems);
        }
        #endregion

        #region Languages
        public string Cancel => LocalizationPortableLib.Localize.GetString("Cancel");
        public string PlaceholderFind => LocalizationPortableLib.Localize.GetString("placeholder_find");
        public string Find => $"{LocalizationPortableLib.Localize.GetString("common_label_find")}:";
        public string NoEntriesFound => LocalizationPortableLib.Localize.GetString("inspection_overview_no_items_found_hint");
        #endregion
    }
}
