/*
 * View model for an overlay that shows a selectable list of objects with optional filter and sort
 * settings. It keeps a source list in Items and a displayed collection in ListItems. FilterItems
 * hands the filter entries that currently have a value to the OnFilterItems callback and replaces
 * ListItems with what comes back. Properties raise change notifications by name for data binding,
 * and the visibility flags also notify the computed SettingsTitle. CloseCommand runs the action
 * given to the constructor, and the label properties read their text from Localize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Properties that are backed by a field notify by their own name after storing the value. The
    /// setters do not compare old and new values, so every assignment raises a notification.
    /// </summary>
    public class ListSelectionOverlayViewModel : BaseViewModel
    {
        public EventHandler<SelectedItemChangedEventArgs> ItemSelectedEvent;
        public EventHandler CancelEvent;
        public OnSearch onSearch;
        private Command closeCommand;
        private readonly Action closeAction;
        /// <summary>
        /// Source list, separate from listItems; assigning Items never changes what ListItems
        /// shows.
        /// </summary>
        private List<object> items;
        private ObservableCollection<object> listItems;
        private string title;
        private string lastTitle;
        private bool areEntriesAvailable;
        private bool isDeselectionButtonVisible;
        /// <summary>
        /// Defaults to TailTruncation until a caller sets LineBreakMode.
        /// </summary>
        private LineBreakMode lineBreakMode = LineBreakMode.TailTruncation;
        private List<ListFilterItem> filter;
        private bool areSettingsVisible;
        private bool isFilterSelectionVisible;
        private bool isOrderBySelectionVisible;
        private List<ListFilterItem> orderFilterItems;
        private ListFilterItem orderFilter;
        private bool isFilterBusy;
        private string orderType;
        private List<string> orderTypes;

        /// <summary>
        /// Signature for a search step that takes the item list and the search text and returns a
        /// list; the onSearch field holds an instance of it.
        /// </summary>
        public delegate List<object> OnSearch(List<object> itemList, string searchText);
        public object Sender { get; set; }

        public ListSelectionOverlayViewModel(Action closeAction)
        {
            items = new List<object>();
            listItems = new ObservableCollection<object>();
            // The order type is stored as localized display text, so it is later matched against
            // LabelAscending or LabelDescending rather than against a resource key.
            orderType = LabelAscending;
            this.closeAction = closeAction;
            orderFilterItems = new List<ListFilterItem>();
            filter = new List<ListFilterItem>();
            // With no callback set, FilterItems returns at once, so callers must assign
            // OnFilterItems before filtering does anything.
            OnFilterItems = null;

            OrderTypes = new List<string> { LabelDescending, LabelAscending };
            // OrderBy with the default string comparer sorts by the translated text, so the
            // display order depends on the language; in English, "Ascending" comes before
            // "Descending".
            OrderTypes = OrderTypes.OrderBy(t => t).ToList();
        }

        /// <summary>
        /// Matches only entries whose Type is exactly "order", case-sensitive, and empties only
        /// their Value, leaving EntryValue as it was. Unlike FilterItems, this loop does not check
        /// Filter for null.
        /// </summary>
        public void ClearOrderItemValues()
        {
            foreach (ListFilterItem filterItem in Filter)
            {
                if (filterItem.Type == "order")
                {
                    filterItem.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Resets every entry whose Type is not "order". Plain entries lose both EntryValue and
        /// Value. Entries with an EntryItemSource get their EntryValue set back to the first key of
        /// LabelsAndValues, and their Value is left unchanged.
        /// </summary>
        public void ClearFilterValues()
        {
            foreach (ListFilterItem filterItem in Filter)
            {
                if (filterItem.Type != "order")
                {
                    if (filterItem.EntryItemSource == null)
                    {
                        filterItem.EntryValue = string.Empty;
                        filterItem.Value = string.Empty;
                    }
                    else
                    {
                        // If LabelsAndValues is empty, FirstOrDefault yields a default pair whose
                        // Key is null, so EntryValue becomes null.
                        KeyValuePair<string, string> keyValuePair = filterItem.LabelsAndValues.FirstOrDefault();
                        filterItem.EntryValue = keyValuePair.Key;
                    }
                }
            }
        }

        public void FilterItems()
        {
            if (IsBusy || OnFilterItems==null)
            {
                return;
            }

            // IsBusy is set before the action is queued, so a second call made before it runs is
            // turned away by the guard above.
            IsBusy = true;
            // The rest runs on the UI thread because it changes bound properties and replaces
            // ListItems.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // AreEntriesAvailable is forced to true while loading and recomputed from the
                // result at the end.
                AreEntriesAvailable = true;
                // Awaiting here gives control back to the UI dispatcher for 100 ms before the
                // callback starts, so pending UI work can run first.
                await Task.Delay(100);

                List<ListFilterItem> filterList = new List<ListFilterItem>();
                if (Filter != null)
                {
                    foreach (ListFilterItem filterItem in Filter)
                    {
                        // Only entries that are not offline-only and have both a non-blank
                        // Property and a non-blank Value are passed on. For example, an entry with
                        // Property "Name" and Value " " is skipped.
                        if (!filterItem.UseOnlyOffline &&
                            !string.IsNullOrWhiteSpace(filterItem.Property) &&
                            !string.IsNullOrWhiteSpace(filterItem.Value))
                        {
                            filterList.Add(filterItem);
                        }
                    }
                }

                // An empty filterList is still passed, so the callback decides what an unfiltered
                // result is.
                List<object> filteredObjectList = await OnFilterItems(filterList);
                // A null result leaves the previous ListItems in place, and AreEntriesAvailable
                // then reflects that earlier content.
                if (filteredObjectList != null)
                {
                    ListItems = new ObservableCollection<object>(filteredObjectList);
                }

                AreEntriesAvailable = ListItems.Any();
                IsBusy = false;
                return;
            });
        }

        public List<object> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                // A null or empty list gives false. ListItems is not consulted here.
                AreEntriesAvailable = items != null && items.Any();
                RaisePropertyChanged("Items");
            }
        }

        public ObservableCollection<object> ListItems
        {
            get
            {
                return listItems;
            }
            set
            {
                listItems = value;
                RaisePropertyChanged("ListItems");
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string LastTitle
        {
            get
            {
                return lastTitle;
            }
            set
            {
                lastTitle = value;
                RaisePropertyChanged("LastTitle");
            }
        }

        public bool AreEntriesAvailable
        {
            get
            {
                return areEntriesAvailable;
            }
            set
            {
                areEntriesAvailable = value;
                RaisePropertyChanged("AreEntriesAvailable");
            }
        }

        public bool AutoHide { get; set; }

        public bool IsDeselectionButtonVisible
        {
            get
            {
                return isDeselectionButtonVisible;
            }
            set
            {
                isDeselectionButtonVisible = value;
                RaisePropertyChanged("IsDeselectionButtonVisible");
            }
        }

        public LineBreakMode LineBreakMode
        {
            get
            {
                return lineBreakMode;
            }
            set
            {
                lineBreakMode = value;
                RaisePropertyChanged("LineBreakMode");
            }
        }

        public List<ListFilterItem> Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
                RaisePropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Receives only the filter entries that FilterItems selected and returns the new displayed
        /// items, or null to keep the current ones.
        /// </summary>
        public Func<List<ListFilterItem>, Task<List<object>>> OnFilterItems { get; set; }

        public bool AreSettingsVisible
        {
            get
            {
                return areSettingsVisible;
            }
            set
            {
                areSettingsVisible = value;
                RaisePropertyChanged("AreSettingsVisible");
            }
        }

        public bool IsFilterSelectionVisible
        {
            get
            {
                return isFilterSelectionVisible;
            }
            set
            {
                isFilterSelectionVisible = value;
                RaisePropertyChanged("IsFilterSelectionVisible");
                // SettingsTitle is computed from this flag, so bindings to it are told to reread.
                RaisePropertyChanged("SettingsTitle");
            }
        }

        public bool IsOrderBySelectionVisible
        {
            get
            {
                return isOrderBySelectionVisible;
            }
            set
            {
                isOrderBySelectionVisible = value;
                RaisePropertyChanged("IsOrderBySelectionVisible");
                // Also notifies SettingsTitle, although that getter reads only
                // IsFilterSelectionVisible.
                RaisePropertyChanged("SettingsTitle");
            }
        }

        public List<ListFilterItem> OrderFilterItems
        {
            get
            {
                return orderFilterItems;
            }
            set
            {
                orderFilterItems = value;
                RaisePropertyChanged("OrderFilterItems");
            }
        } 

        public ListFilterItem OrderFilter
        {
            get
            {
                return orderFilter;
            }
            set
            {
                orderFilter = value;
                RaisePropertyChanged("OrderFilter");
            }
        }

        public bool IsFilterBusy
        {
            get
            {
                return isFilterBusy;
            }
            set
            {
                isFilterBusy = value;
                RaisePropertyChanged("IsFilterBusy");
            }
        }

        public string OrderType
        {
            get
            {
                return orderType;
            }
            set
            {
                orderType = value;
                RaisePropertyChanged("OrderType");
            }
        }

        public List<string> OrderTypes
        {
            get
            {
                return orderTypes;
            }
            set
            {
                orderTypes = value;
                RaisePropertyChanged("OrderTypes");
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                // The command is created on the first read and the same instance is returned
                // afterwards; if closeAction is null, executing it does nothing.
                return closeCommand ?? (closeCommand = new Command(() =>
                 {
                     closeAction?.Invoke();
                 }));
            }
        }

        public string SettingsTitle
        {
            get
            {
                // The filter heading wins whenever filter selection is visible. Otherwise the
                // order-by heading is returned, even when neither panel is shown.
                if (IsFilterSelectionVisible)
                {
                    return LabelFilter;
                }

                return LabelOrderBy;
            }
        }

        public string UnicodeCheckmark
        {
            get
            {
                return "\x2713";
            }
        }

        public string Cancel
        {
            get
            {
                // Each label getter looks the key up on every read instead of caching it, so it
                // returns whatever Localize gives at that moment. No change notification is raised
                // for these labels.
                return Localize.GetString("Cancel");
            }
        }

        public string PlaceholderFind
        {
            get
            {
                return Localize.GetString("placeholder_find");
            }
        }

        public string Find
        {
            get
            {
                // A colon is appended to the localized text here.
                return Localize.GetString("common_label_find") + ":";
            }
        }

        public string NoEntriesFound
        {
            get
            {
                return Localize.GetString("inspection_overview_no_items_found_hint");
            }
        }

        public string Deselect
        {
            get
            {
                return Localize.GetString("common_label_deselect");
            }
        }

        public string MessagePleaseWait
        {
            get
            {
                return Localize.GetString("common_message_loading_data");
            }
        }

        public string LabelDescending
        {
            get
            {
                return Localize.GetString("common_label_descending");
            }
        }

        public string LabelAscending
        {
            get
            {
                return Localize.GetString("common_label_ascending");
            }
        }

        public string LabelFilter
        {
            get
            {
                return Localize.GetString("checklist_filter_headline");
            }
        }

        public string LabelOrderBy
        {
            get
            {
                return Localize.GetString("checklist_sorting_headline");
            }
        }

        public string LabelOrderFilter
        {
            get
            {
                return Localize.GetString("common_label_value");
            }
        }

        public string LabelOrderFilterType
        {
            get
            {
                return Localize.GetString("common_label_type");
            }
        }

        public string LabelResetSettings
        {
            get
            {
                return Localize.GetString("common_label_reset_settings");
            }
        }
    }
}
