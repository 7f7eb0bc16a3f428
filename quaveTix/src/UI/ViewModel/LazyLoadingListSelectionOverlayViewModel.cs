/*
 * Loads entries for a selection overlay in pages through caller-supplied callbacks, keeping loaded
 * and total counts for a progress display. LoadItems marks itself busy, then queues its work on
 * the main thread. That work asks for the total on the first page, appends each page to ListItems
 * and corrects the total once the list runs out. Filter holds both filter entries and sort entries
 * (TYPE_ORDER). The two Clear methods reset one kind each, and GetActiveFilter decides which
 * entries reach the callbacks. OnLoadItems and ItemCountPerLoading must be set before LoadItems,
 * and the total is only requested while ItemsLoadedCount is 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Backs the lazy-loading selection overlay: entries are fetched page by page through
    /// OnLoadItems, the total through OnLoadItemCount, both with the filter and order settings the
    /// user chose.
    /// </summary>
    public class LazyLoadingListSelectionOverlayViewModel : BaseViewModel
    {
        /// <summary>
        /// A plain public delegate field, not an event, so any holder can replace it or invoke it.
        /// </summary>
        public EventHandler<SelectedItemChangedEventArgs> ItemSelectedEvent;

        private ObservableCollection<object> _listItems = new ObservableCollection<object>();
        private int _itemsLoadedCount;
        private int _totalItemCount;
        private bool _areEntriesAvailable;
        private List<ListFilterItem> _filter = new List<ListFilterItem>();
        private bool _areSettingsVisible;
        private bool _isFilterSelectionVisible;
        private bool _isOrderBySelectionVisible;
        private List<ListFilterItem> _orderFilterItems = new List<ListFilterItem>();
        private ListFilterItem _orderFilter;
        private bool _isFilterBusy;
        private string _orderType;
        private List<string> _orderTypes;
        private LineBreakMode _lineBreakMode = LineBreakMode.TailTruncation;

        public LazyLoadingListSelectionOverlayViewModel()
        {
            // OrderType holds the label text itself, which OnConfirmSettings compares with
            // Ascending.
            _orderType = Ascending;
            // The two localized labels are sorted alphabetically, so their order in the picker
            // depends on the language, not on this list literal.
            _orderTypes = new List<string> { Descending, Ascending }.OrderBy(t => t).ToList();
        }

        /// <summary>
        /// Returns the number of entries that match the filter; asked before the first page.
        /// </summary>
        public Func<List<ListFilterItem>, Task<int>> OnLoadItemCount { get; set; }

        /// <summary>
        /// Returns one page: the arguments are the number of entries already loaded (the offset),
        /// the page size and the filter.
        /// </summary>
        public Func<int, int, List<ListFilterItem>, Task<List<object>>> OnLoadItems { get; set; }

        /// <summary>
        /// Page size, and also the end-of-list threshold. For example, with 20 per page a reply of
        /// 7 entries ends the list.
        /// </summary>
        public int ItemCountPerLoading { get; set; }

        public ObservableCollection<object> ListItems
        {
            get => _listItems;
            set
            {
                // A null assignment becomes an empty collection, so LoadItems can call Add and Any
                // without null checks.
                _listItems = value ?? new ObservableCollection<object>();
                RaisePropertyChanged(nameof(ListItems));
            }
        }

        public int ItemsLoadedCount
        {
            get => _itemsLoadedCount;
            set
            {
                _itemsLoadedCount = value;
                RaisePropertyChanged(nameof(ItemsLoadedCount));
                // ItemCountText and ItemsLoadedProgress are derived from both counts, so both
                // count setters notify them.
                RaisePropertyChanged(nameof(ItemCountText));
                RaisePropertyChanged(nameof(ItemsLoadedProgress));
            }
        }

        public int TotalItemCount
        {
            get => _totalItemCount;
            set
            {
                _totalItemCount = value;
                RaisePropertyChanged(nameof(TotalItemCount));
                RaisePropertyChanged(nameof(ItemCountText));
                RaisePropertyChanged(nameof(ItemsLoadedProgress));
            }
        }

        /// <summary>
        /// Percentage of the matching entries loaded so far; 0 while the total is unknown.
        /// </summary>
        public double ItemsLoadedProgress => TotalItemCount > 0 ? (double)ItemsLoadedCount / TotalItemCount * 100 : 0;

        /// <summary>
        /// For example, 40 loaded of 125 gives "40/125 " followed by the localized loaded label.
        /// </summary>
        public string ItemCountText => $"{ItemsLoadedCount}/{TotalItemCount} {LabelLoaded}";

        public bool AreEntriesAvailable
        {
            get => _areEntriesAvailable;
            set
            {
                _areEntriesAvailable = value;
                RaisePropertyChanged(nameof(AreEntriesAvailable));
            }
        }

        public List<ListFilterItem> Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                RaisePropertyChanged(nameof(Filter));
            }
        }

        public bool AreSettingsVisible
        {
            get => _areSettingsVisible;
            set
            {
                _areSettingsVisible = value;
                RaisePropertyChanged(nameof(AreSettingsVisible));
            }
        }

        public bool IsFilterSelectionVisible
        {
            get => _isFilterSelectionVisible;
            set
            {
                _isFilterSelectionVisible = value;
                RaisePropertyChanged(nameof(IsFilterSelectionVisible));
                // SettingsTitle is chosen from IsFilterSelectionVisible, so both selection flags
                // announce it.
                RaisePropertyChanged(nameof(SettingsTitle));
            }
        }

        public bool IsOrderBySelectionVisible
        {
            get => _isOrderBySelectionVisible;
            set
            {
                _isOrderBySelectionVisible = value;
                RaisePropertyChanged(nameof(IsOrderBySelectionVisible));
                RaisePropertyChanged(nameof(SettingsTitle));
            }
        }

        public List<ListFilterItem> OrderFilterItems
        {
            get => _orderFilterItems;
            set
            {
                _orderFilterItems = value;
                RaisePropertyChanged(nameof(OrderFilterItems));
            }
        }

        public ListFilterItem OrderFilter
        {
            get => _orderFilter;
            set
            {
                _orderFilter = value;
                RaisePropertyChanged(nameof(OrderFilter));
            }
        }

        public bool IsFilterBusy
        {
            get => _isFilterBusy;
            set
            {
                _isFilterBusy = value;
                RaisePropertyChanged(nameof(IsFilterBusy));
            }
        }

        public string OrderType
        {
            get => _orderType;
            set
            {
                _orderType = value;
                RaisePropertyChanged(nameof(OrderType));
            }
        }

        public List<string> OrderTypes
        {
            get => _orderTypes;
            set
            {
                _orderTypes = value;
                RaisePropertyChanged(nameof(OrderTypes));
            }
        }

        public LineBreakMode LineBreakMode
        {
            get => _lineBreakMode;
            set
            {
                _lineBreakMode = value;
                RaisePropertyChanged(nameof(LineBreakMode));
            }
        }

        /// <summary>
        /// Loads the next page and appends it. The total is asked for first when nothing is loaded
        /// yet. A page shorter than ItemCountPerLoading marks the end of the list. Calls made
        /// while a page is loading are ignored.
        /// </summary>
        public void LoadItems()
        {
            // IsBusy is set before the work is queued. A second call that arrives before the
            // queued work finishes therefore returns here instead of loading the same offset
            // twice.
            if (IsBusy || OnLoadItems == null)
            {
                return;
            }

            IsBusy = true;
            // The no-entries hint stays hidden while the first page loads.
            AreEntriesAvailable = true;

            // The work runs on the main thread, so ListItems.Add and the property notifications
            // happen there. LoadItems itself returns before any page is fetched.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The filter is computed once, so the count and the page are asked with the
                    // same entries.
                    var activeFilter = GetActiveFilter();

                    // The total is only requested for the first page. Later pages rely on the
                    // stored total.
                    if (ItemsLoadedCount == 0 && OnLoadItemCount != null)
                    {
                        TotalItemCount = await OnLoadItemCount(activeFilter);
                    }

                    // A null reply is treated as an empty page.
                    var items = await OnLoadItems(ItemsLoadedCount, ItemCountPerLoading, activeFilter) ?? new List<object>();
                    foreach (var item in items)
                    {
                        ListItems.Add(item);
                    }
                    // The new count becomes the offset for the next call.
                    ItemsLoadedCount += items.Count;

                    // Corrects the total once the list ends. With pages of 20 and a reported total
                    // of 45, replies of 20, 20 and 5 stop at 45 because 5 < 20. If 30 is reported
                    // but 20 and 20 arrive, 40 > 30 sets the total to 40. With exactly 40 matches,
                    // the third call returns 0, and 0 < 20 fixes the total at 40.
                    if (items.Count < ItemCountPerLoading || ItemsLoadedCount > TotalItemCount)
                    {
                        TotalItemCount = ItemsLoadedCount;
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. Entries appended before the failure stay in the
                    // list, and the finally block clears IsBusy so a later call can retry.
                    Logger.WriteLine(ex.Message);
                }
                finally
                {
                    // The no-entries hint shows only if nothing has been loaded at all.
                    AreEntriesAvailable = ListItems.Any();
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Empties the values of the sort entries.
        /// </summary>
        public void ClearOrderItemValues()
        {
            // Only Value is cleared; EntryValue of the sort entries is left as it is.
            foreach (var filterItem in Filter.Where(f => f.Type == ListFilterItem.TYPE_ORDER))
            {
                filterItem.Value = string.Empty;
            }
        }

        /// <summary>
        /// Resets every non-sort entry: a free entry is emptied, a choice goes back to its first
        /// option.
        /// </summary>
        public void ClearFilterValues()
        {
            foreach (var filterItem in Filter.Where(f => f.Type != ListFilterItem.TYPE_ORDER))
            {
                if (filterItem.EntryItemSource == null)
                {
                    filterItem.EntryValue = string.Empty;
                    filterItem.Value = string.Empty;
                }
                else
                {
                    // For choice entries only EntryValue is set here; Value is not touched by this
                    // method.
                    filterItem.EntryValue = filterItem.LabelsAndValues.FirstOrDefault().Key;
                }
            }
        }

        /// <summary>
        /// Only entries with a property and a value take part; offline-only entries never do.
        /// </summary>
        private List<ListFilterItem> GetActiveFilter()
        {
            // A null Filter counts as empty. A Property or Value made only of whitespace counts as
            // missing.
            return (Filter ?? new List<ListFilterItem>())
                .Where(f => !f.UseOnlyOffline && !string.IsNullOrWhiteSpace(f.Property) && !string.IsNullOrWhiteSpace(f.Value))
                .ToList();
        }

        public string SettingsTitle => IsFilterSelectionVisible ? LabelFilter : LabelOrderBy;

        /// <summary>
        /// C#'s \x escape takes up to four hex digits, so this is the single character U+2713.
        /// </summary>
        public string UnicodeCheckmark => "\x2713";

        #region Languages
        public string Ascending => Localize.GetString("common_label_ascending");
        public string Descending => Localize.GetString("common_label_descending");
        public string NoEntriesFound => Localize.GetString("inspection_overview_no_items_found_hint");
        public string LoadingData => Localize.GetString("common_message_loading_data");
        public string LabelLoaded => Localize.GetString("common_label_loaded");
        public string LabelFilter => Localize.GetString("checklist_filter_headline");
        public string LabelOrderBy => Localize.GetString("checklist_sorting_headline");
        public string LabelOrderFilter => Localize.GetString("common_label_value");
        public string LabelOrderFilterType => Localize.GetString("common_label_type");
        public string LabelResetSettings => Localize.GetString("common_label_reset_settings");
        #endregion
    }
}
