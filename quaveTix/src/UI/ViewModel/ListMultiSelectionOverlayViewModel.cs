/*
 * Supports a multi-selection list whose selection state lives on the entries themselves. Each
 * entry's public bool IsSelected property is found and written by reflection; entries without a
 * writable one read as unselected and are left unchanged. Select-all, backup and restore cover
 * Items plus any ListItems entry not already in Items. After a change, ListItems is replaced by a
 * copy if any shown entry does not raise PropertyChanged, so the view re-reads it. To undo
 * changes, call BackupSelectionStates before them and RestoreSelectionStates afterwards.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using LocalizationPortableLib;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Backs the multi-selection overlay. Items holds every entry and ListItems the ones shown;
    /// each entry carries its own bool IsSelected property, which taps toggle.
    /// </summary>
    public class ListMultiSelectionOverlayViewModel : BaseViewModel
    {
        /// <summary>
        /// Matched by exact name and by type bool, so a bool? property of this name is not used.
        /// </summary>
        private const string IS_SELECTED_PROPERTY = "IsSelected";

        private string _title;
        private List<object> _items;
        private List<object> _listItems;
        private bool _areEntriesAvailable;
        private LineBreakMode _lineBreakMode = LineBreakMode.TailTruncation;
        /// <summary>
        /// Empty until the first backup, so a restore before any backup only refreshes the list.
        /// </summary>
        private List<KeyValuePair<object, bool>> _selectionStatesBackup = new List<KeyValuePair<object, bool>>();

        public ListMultiSelectionOverlayViewModel()
        {
            // Each tap passes the row's entry, and ToggleItemSelection ignores a null parameter.
            OnSelectItem = new Command<object>(ToggleItemSelection);
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public List<object> Items
        {
            get => _items;
            set
            {
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public List<object> ListItems
        {
            get => _listItems;
            set
            {
                _listItems = value;
                // The hint flag is derived here, so replacing the list also updates the no-entries
                // display.
                AreEntriesAvailable = _listItems != null && _listItems.Any();
                RaisePropertyChanged(nameof(ListItems));
            }
        }

        public bool AreEntriesAvailable
        {
            get => _areEntriesAvailable;
            set
            {
                _areEntriesAvailable = value;
                RaisePropertyChanged(nameof(AreEntriesAvailable));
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
        /// Bound by each row with the row's entry as parameter.
        /// </summary>
        public ICommand OnSelectItem { get; }

        /// <summary>
        /// Remembers the selection state of every entry, so RestoreSelectionStates can undo the
        /// changes made while the overlay is open.
        /// </summary>
        public void BackupSelectionStates()
        {
            // Stores entry references with their state at this moment. A later restore sets those
            // entries back; entries added after the backup are not touched.
            _selectionStatesBackup = AllEntries()
                .Select(item => new KeyValuePair<object, bool>(item, IsSelected(item)))
                .ToList();
        }

        public void RestoreSelectionStates()
        {
            foreach (var state in _selectionStatesBackup)
            {
                SetSelected(state.Key, state.Value);
            }

            // The refresh lets rows of non-notifying entries show the restored states.
            RefreshListItems();
        }

        /// <summary>
        /// Sets the state of every entry, shown or filtered out.
        /// </summary>
        public void SelectAllItems(bool select)
        {
            foreach (var item in AllEntries())
            {
                SetSelected(item, select);
            }

            // The refresh makes rows of non-notifying entries show the new states.
            RefreshListItems();
        }

        private void ToggleItemSelection(object item)
        {
            if (item == null)
            {
                return;
            }

            SetSelected(item, !IsSelected(item));

            // Entries that raise PropertyChanged update their own row, so only other entries need
            // the list copy.
            if (!(item is INotifyPropertyChanged))
            {
                RefreshListItems();
            }
        }

        /// <summary>
        /// Entries that do not announce their changes only show a new state when the list is set
        /// again, so a copy is assigned.
        /// </summary>
        private void RefreshListItems()
        {
            if (ListItems != null && ListItems.Any(item => !(item is INotifyPropertyChanged)))
            {
                // The setter receives a new list instance, raises the ListItems notification and
                // recomputes AreEntriesAvailable.
                ListItems = ListItems.ToList();
            }
        }

        private IEnumerable<object> AllEntries()
        {
            var items = Items ?? new List<object>();
            var listItems = ListItems ?? new List<object>();
            // Removes duplicates by reference. For example, Items {a, b} and ListItems {b, c} give
            // a, b, c, while two distinct but equal objects are both kept.
            return items.Concat(listItems.Where(listItem => !items.Any(item => ReferenceEquals(item, listItem))));
        }

        private static PropertyInfo GetSelectionProperty(object item)
        {
            // A null item yields a null property, which IsSelected reads as false and SetSelected
            // skips.
            return item?.GetType().GetProperties().FirstOrDefault(p => p.Name == IS_SELECTED_PROPERTY && p.PropertyType == typeof(bool));
        }

        private static bool IsSelected(object item)
        {
            var property = GetSelectionProperty(item);
            return property != null && (bool)property.GetValue(item);
        }

        private static void SetSelected(object item, bool isSelected)
        {
            var property = GetSelectionProperty(item);
            // A read-only IsSelected property is left unchanged without any error.
            if (property != null && property.CanWrite)
            {
                property.SetValue(item, isSelected);
            }
        }

        #region Languages
        public string NoEntriesFound => Localize.GetString("inspection_overview_no_items_found_hint");
        public string SelectAll => Localize.GetString("safety_pass_button_select_all");
        public string DeselectAll => Localize.GetString("common_deselect_places");
        #endregion
    }
}
