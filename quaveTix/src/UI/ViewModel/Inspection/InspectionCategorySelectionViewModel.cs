/*
 * Lets the user browse, search and select inspection categories as a tree. Categories whose parent
 * id is 1 form the top level. LoadCategories fills the bound Categories list on the main thread,
 * and categoryStack records the path of opened categories so LoadPreviousCategories can step back
 * up it. A tap either fires ItemSelectedEvent and opens the category (single selection) or toggles
 * its IsSelected flag in the database and adjusts NumSelectedChildren on every ancestor
 * (multi-selection). RestoreSelectionStates takes a snapshot of the selection flags, and
 * ResetSelectionStates writes that snapshot back, so the snapshot must be taken first.
 */
using quaveTix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinForms = LocalizationPortableLib.Localize;

namespace quaveTix.UI.ViewModel.Inspection
{
    public class InspectionCategorySelectionViewModel : BaseViewModel
    {
        public const string BUTTON_SWITCH_MOST_SEARCHED_ICON = "outline_language_white_24";
        /// <summary>
        /// Initial value of ButtonIconTreeViewMostSearched, set in the constructor.
        /// </summary>
        public const string BUTTON_ICON_TREE_VIEW = "outline_history_white_24";

        /// <summary>
        /// Static, so it is shared by all instances; each LoadCategories call overwrites it with
        /// that instance's filter flag, even when the call then returns early because the instance
        /// is busy.
        /// </summary>
        public static bool IsCurrentlyShowSelectedCategoriesOnlyEnabled { get; private set; }

        #region Attributes

        /// <summary>
        /// Used as the sender of ItemSelectedEvent and SubItemSelectedEvent when set; otherwise the
        /// view model itself is the sender.
        /// </summary>
        public object Sender { get; set; }
        public ICommand OnCategoryTapped { get; set; }
        public ICommand OnSubCategoriesTapped { get; set; }
        /// <summary>
        /// In single selection, true closes the picker through OnHide after a pick; false opens the
        /// picked category's children instead.
        /// </summary>
        public bool AutoHide { get; set; } = false;

        /// <summary>
        /// Path of opened categories, with the most recently opened one on top; enumeration and
        /// FirstOrDefault read from the top.
        /// </summary>
        private Stack<RInspectionCategory> categoryStack;
        /// <summary>
        /// Source for the top level, search and bulk deselection; the second constructor narrows it
        /// to the given ids.
        /// </summary>
        private List<RInspectionCategory> allCategories;
        private List<RInspectionCategory> categories = null;
        /// <summary>
        /// List shown before a search began, restored when the search text is cleared.
        /// </summary>
        private List<RInspectionCategory> categoriesBeforeSearch = null;
        private List<RInspectionCategory> mostSearchedCategories = null;
        private bool areEntriesAvailable = false;
        private bool isDeselectionButtonVisible = false;
        private bool isSearchListVisible = false;
        private bool isTreeListVisible = false;
        private bool isMultiSelectionEnabled = false;
        private bool showSelectedCategoriesOnly = false;
        private bool areSubCategoriesEnabled = false;
        private bool hidePreviousCategoriesButton = false;
        private bool showMostSearchedListButton = false;
        private string title = null;
        private string previousCategoryName = null;
        private string buttonIconTreeViewMostSearched;
        /// <summary>
        /// Snapshot from RestoreSelectionStates, keyed by category object and read back by
        /// ResetSelectionStates.
        /// </summary>
        private Dictionary<RInspectionCategory, bool> isSelectedStateBackup = null;
        private Dictionary<RInspectionCategory, int> numsSelectedChildrenBackup = null;

        #endregion

        #region Events

        public EventHandler<SelectedItemChangedEventArgs> ItemSelectedEvent;
        public EventHandler<SelectedItemChangedEventArgs> SubItemSelectedEvent;
        public EventHandler CancelEvent;
        public EventHandler OkEvent;
        public Action OnHide;
        public Action OnPlacesLoaded;

        #endregion

        #region Init

        /// <summary>
        /// The initial top-level list is assigned to the field, bypassing the setter, so it is
        /// neither sorted by name nor announced to bindings until a later load.
        /// </summary>
        public InspectionCategorySelectionViewModel()
        {
            ButtonIconTreeViewMostSearched = BUTTON_ICON_TREE_VIEW;

            OnCategoryTapped = new Command<RInspectionCategory>(CategoryTapped);
            OnSubCategoriesTapped = new Command<RInspectionCategory>((p) => LoadSubCategories(p));

            categoryStack = new Stack<RInspectionCategory>();
            allCategories = DBManager.GetInstance().All<RInspectionCategory>().ToList();
            categories = InspectionObjectCategoryManager.Instance.GetByParentId(1).ToList();

            IsSearchListVisible = false;
            IsTreeListVisible = true;
            Title = SingleSelectionTitle;
            AreEntriesAvailable = true;
            AreSubCategoriesEnabled = true;
        }

        /// <summary>
        /// Restricts allCategories to the given ids, in the given order; ids with no matching row
        /// are skipped, and a repeated id adds the category twice. Child lists loaded on navigation
        /// still come from InspectionObjectCategoryManager and are not restricted.
        /// </summary>
        public InspectionCategorySelectionViewModel(List<int> categoryIds, bool allowSubCategories) : this()
        {
            AreSubCategoriesEnabled = allowSubCategories;

            var db = DBManager.GetInstance();

            // Filter only the passed categories
            allCategories = new List<RInspectionCategory>();
            foreach (int categoryId in categoryIds)
            {
                // Runs a separate database query for each id.
                RInspectionCategory category = db.All<RInspectionCategory>().FirstOrDefault(p => p.Id == categoryId);

                if (category != null)
                {
                    allCategories.Add(category);
                }
            }
        }

        #endregion

        #region Events

        private void CategoryTapped(RInspectionCategory category)
        {
            // Ignores taps while a load is running, so the list cannot change under the tap.
            if (IsBusy) return;

            // update most selected count
            InspectionObjectCategoryManager.UpdateMostSelectedCategoriesCount(category.ObjectId);

            if (IsMultiSelectionEnabled)
            {
                // The toggle and the ancestor counts change in one write so they stay consistent.
                // Example: for C under B under A, with A's parent id 1, selecting C raises B and A
                // by one and deselecting it lowers both; the walk stops at A.
                DBManager.GetInstance().Write(() =>
                {
                    category.IsSelected = !category.IsSelected;
                    // Ancestors are looked up through InspectionObjectCategoryManager, not
                    // allCategories, so they are found even when the list has been narrowed.
                    RInspectionCategory parent = category.ParentId != 1 ? InspectionObjectCategoryManager.Instance.GetById(category.ParentId) : null;

                    while (parent != null)
                    {
                        if (category.IsSelected)
                        {
                            parent.NumSelectedChildren++;
                        }
                        else
                        {
                            parent.NumSelectedChildren--;
                        }

                        parent = parent.ParentId != 1 ? InspectionObjectCategoryManager.Instance.GetById(parent.ParentId) : null;
                    }
                });
            }
            else if (!ShowSelectedCategoriesOnlyProperty || category.IsSelected)
            {
                SelectedItemChangedEventArgs eventArgs = new SelectedItemChangedEventArgs(category, -1);
                ItemSelectedEvent?.Invoke(Sender ?? this, eventArgs);

                if (AutoHide)
                {
                    OnHide?.Invoke();
                }
                else
                {
                    LoadCategories(category);
                }
            }
        }

        #endregion

        /// <summary>
        /// Passing null loads the top level from allCategories; passing a category loads its
        /// children and pushes it onto the path. The work is queued on the main thread and not
        /// awaited, so the method returns before Categories changes; OnPlacesLoaded signals that
        /// loading has finished.
        /// </summary>
        public void LoadCategories(RInspectionCategory category = null)
        {
            IsCurrentlyShowSelectedCategoriesOnlyEnabled = ShowSelectedCategoriesOnlyProperty;

            if (IsBusy) return;

            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // IsBusy makes taps, searches, back navigation and further loads return early
                // until this load completes.
                IsBusy = true;

                // Hide tree list while loading
                IsTreeListVisible = false;
                // clear Categories and wait fixes the long loading on very large trees
                Categories = new List<RInspectionCategory>();

                await Task.Delay(100);

                if (category == null)
                {
                    Categories = allCategories.Where(c => c.ParentId == 1).ToList();
                    PreviousCategoryName = null;
                }
                else
                {
                    Categories = InspectionObjectCategoryManager.Instance.GetByParentId(category.Id).ToList();
                    PreviousCategoryName = category.Name;

                    // Add to stack if not already in
                    if (!categoryStack.Contains(category))
                    {
                        categoryStack.Push(category);
                    }
                }
                // A category stays visible if it is selected itself or if any of its descendants
                // is selected, as counted by NumSelectedChildren.
                if (ShowSelectedCategoriesOnlyProperty)
                {
                    Categories = Categories.Where(p => p.IsSelected || p.NumSelectedChildren > 0).ToList();
                }

                AreEntriesAvailable = Categories.Any();

                IsBusy = false;
                IsTreeListVisible = true;

                OnPlacesLoaded?.Invoke();
            });
        }

        /// <summary>
        /// Because LoadCategories does not wait for the load, SubItemSelectedEvent fires before the
        /// new child list is in place.
        /// </summary>
        private void LoadSubCategories(RInspectionCategory category)
        {
            LoadCategories(category);

            SelectedItemChangedEventArgs eventArgs = new SelectedItemChangedEventArgs(category, -1);
            SubItemSelectedEvent?.Invoke(Sender ?? this, eventArgs);
        }

        /// <summary>
        /// Leaves AreEntriesAvailable unchanged; Categories becomes null until the next load.
        /// </summary>
        public void ResetCategories()
        {
            categoryStack.Clear();
            Categories = null;
            PreviousCategoryName = null;
        }

        /// <summary>
        /// Pops the current category and reloads its parent, which is the new top of the stack and
        /// is therefore not pushed again. Example: after opening A then B the stack is B, A; this
        /// loads A and returns it. With only A on the stack it loads the top level and returns
        /// null. It also returns null when busy or when the stack is empty.
        /// </summary>
        public RInspectionCategory LoadPreviousCategories()
        {
            if (IsBusy || !categoryStack.Any()) return null;

            categoryStack.Pop();
            RInspectionCategory category = categoryStack.FirstOrDefault();
            LoadCategories(category);

            return category;
        }

        /// <summary>
        /// Searches every level of allCategories, not only the current list. The match text is the
        /// category's string form followed by its id, compared in lower case, so for example typing
        /// "42" finds the category with id 42.
        /// </summary>
        public void FindCategory(string searchText)
        {
            if (IsBusy) return;

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                searchText = searchText.ToLower();

                IsSearchListVisible = true;

                // Only the first non-empty search saves the list, so each later keystroke keeps
                // the original pre-search list.
                if (categoriesBeforeSearch == null)
                {
                    categoriesBeforeSearch = Categories;
                }

                Categories = allCategories.Where(category =>
                {
                    // Selected check
                    if (ShowSelectedCategoriesOnlyProperty && !category.IsSelected)
                    {
                        return false;
                    }

                    // Search text check
                    string checkString = category + "" + category.Id;
                    return (checkString).ToLower().Contains(searchText);
                }).ToList();
            }
            else
            {
                IsSearchListVisible = false;
                // Falls back to the whole allCategories list if no search had saved a list.
                Categories = categoriesBeforeSearch ?? allCategories;
                categoriesBeforeSearch = null;
            }

            AreEntriesAvailable = Categories.Any();
        }

        /// <summary>
        /// Queries the whole table, so a selected category outside a narrowed allCategories is
        /// still returned.
        /// </summary>
        public List<RInspectionCategory> GetSelectedCategories()
        {
            return DBManager.GetInstance().All<RInspectionCategory>().Where(p => p.IsSelected).ToList();
        }

        /// <summary>
        /// Clears the flags and child counts only for entries in allCategories.
        /// </summary>
        public void DeselectAllCategories()
        {
            DBManager.GetInstance().Write(() =>
            {
                foreach (RInspectionCategory category in allCategories)
                {
                    category.IsSelected = false;
                    category.NumSelectedChildren = 0;
                }
            });
        }

        /// <summary>
        /// Only sets the flag; the visible list changes on the next LoadCategories or FindCategory
        /// call.
        /// </summary>
        public void ShowSelectedCategoriesOnly(bool enable = true)
        {
            ShowSelectedCategoriesOnlyProperty = enable;
        }

        /// <summary>
        /// Despite the name, this takes a snapshot of the current flags and counts and replaces any
        /// earlier snapshot.
        /// </summary>
        public void RestoreSelectionStates()
        {
            var db = DBManager.GetInstance();

            isSelectedStateBackup = new Dictionary<RInspectionCategory, bool>();
            numsSelectedChildrenBackup = new Dictionary<RInspectionCategory, int>();
            db.Write(() =>
            {
                foreach (RInspectionCategory c in allCategories)
                {
                    isSelectedStateBackup[c] = c.IsSelected;
                    numsSelectedChildrenBackup[c] = c.NumSelectedChildren;
                }
            });
        }

        /// <summary>
        /// Writes the snapshot back. RestoreSelectionStates must have run before this call, and
        /// every entry in allCategories must be in the snapshot, or the lookups fail.
        /// </summary>
        public void ResetSelectionStates()
        {
            DBManager.GetInstance().Write(() =>
            {
                foreach (RInspectionCategory c in allCategories)
                {
                    bool isSelected = isSelectedStateBackup[c];
                    int numSelectedChildren = numsSelectedChildrenBackup[c];

                    c.IsSelected = isSelected;
                    c.NumSelectedChildren = numSelectedChildren;
                }
            });
        }

        public int GetCategoryCount()
        {
            return allCategories?.Count ?? 0;
        }

        public RInspectionCategory GetFirstVisibleCategory()
        {
            return Categories?.FirstOrDefault();
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the bound list; it returns an empty list
        /// instead of null.
        /// </summary>
        public List<RInspectionCategory> GetCurrentCategories()
        {
            if (Categories == null)
            {
                return new List<RInspectionCategory>();
            }

            return Categories.ToList();
        }

        #region Tree navigation

        /// <summary>
        /// Opens the category with the given id and rebuilds the path as if the user had opened
        /// each ancestor in turn. Ids below 1 and ids not found in allCategories do nothing.
        /// </summary>
        public void NavigateToCategory(int id)
        {
            DBManager.GetInstance();
            RInspectionCategory category = id < 1 ? null : allCategories.FirstOrDefault(p => p.Id == id);

            if (category != null)
            {
                categoryStack.Clear();

                // Build up category stack
                int parentCategoryId = category.ParentId;
                // Walks up through allCategories until reaching the top level; if an ancestor is
                // missing, its id becomes 0 and the walk ends. Example: for C under B under A, B
                // is pushed and then A. The stack is then reversed, and LoadCategories pushes C,
                // giving C, B, A from the top.
                while (parentCategoryId > 1)
                {
                    RInspectionCategory parentCategory = allCategories.FirstOrDefault(p => p.Id == parentCategoryId);
                    if (parentCategory != null)
                    {
                        categoryStack.Push(parentCategory);
                    }
                    parentCategoryId = parentCategory?.ParentId ?? 0;
                }
                // Reverse so the direct parent is on top, as with normal navigation.
                categoryStack = new Stack<RInspectionCategory>(categoryStack);

                LoadCategories(category);
            }
        }

        /// <summary>
        /// Ordered from the current category down to the top-level ancestor.
        /// </summary>
        public List<RInspectionCategory> GetPreviousCategories()
        {
            return categoryStack.ToList();
        }

        #endregion
        #region Properties

        public List<RInspectionCategory> Categories
        {
            get { return categories; }
            set {
                categories = value;

                // sort categories alphabetically
                if (categories != null)
                {
                    // Every list assigned through this setter is sorted by Name, including search
                    // results and restored lists; null is kept as null.
                    categories = categories.OrderBy(c => c.Name).ToList();
                }

                RaisePropertyChanged("Categories");
            }
        }

        public List<RInspectionCategory> MostSearchedCategories
        {
            get { return mostSearchedCategories; }
            set
            {
                mostSearchedCategories = value;
                RaisePropertyChanged("MostSearchedCategories");
            }
        }

        public bool AreEntriesAvailable
        {
            get { return areEntriesAvailable; }
            set
            {
                areEntriesAvailable = value;
                RaisePropertyChanged("AreEntriesAvailable");
                // Raised here because IsTreeListVisible reads AreEntriesAvailable.
                RaisePropertyChanged("IsTreeListVisible");
            }
        }

        public bool IsDeselectionButtonVisible
        {
            // Shown only when enabled and either the tree list or the most-searched button is
            // visible.
            get { return isDeselectionButtonVisible && (IsTreeListVisible || ShowMostSearchedListButton); }
            set
            {
                isDeselectionButtonVisible = value;
                RaisePropertyChanged("IsDeselectionButtonVisible");
            }
        }

        public string PreviousCategoryName
        {
            get { return previousCategoryName; }
            set
            {
                previousCategoryName = value;
                RaisePropertyChanged("PreviousCategoryName");
                RaisePropertyChanged("IsPreviousCategoryButtonVisible");
            }
        }

        public bool IsSearchListVisible
        {
            get { return isSearchListVisible; }
            set
            {
                isSearchListVisible = value;
                RaisePropertyChanged("IsSearchListVisible");
                RaisePropertyChanged("IsPreviousCategoryButtonVisible");
            }
        }

        public bool IsTreeListVisible
        {
            // Reads false whenever the current list is empty, even while the flag is set.
            get { return isTreeListVisible && AreEntriesAvailable; }
            set
            {
                isTreeListVisible = value;
                RaisePropertyChanged("IsTreeListVisible");
                RaisePropertyChanged("IsPreviousCategoryButtonVisible");
                RaisePropertyChanged("IsDeselectionButtonVisible");
            }
        }

        public bool IsMultiSelectionEnabled
        {
            get { return isMultiSelectionEnabled; }
            set {
                isMultiSelectionEnabled = value;
                RaisePropertyChanged("IsMultiSelectionEnabled");
            }
        }

        public string Title
        {
            get { return title; }
            set {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public bool ShowSelectedCategoriesOnlyProperty
        {
            get { return showSelectedCategoriesOnly; }
            set {
                showSelectedCategoriesOnly = value;
                RaisePropertyChanged("ShowSelectedCategoriesOnlyProperty");
            }
        }

        public bool AreSubCategoriesEnabled
        {
            get { return areSubCategoriesEnabled; }
            set {
                areSubCategoriesEnabled = value;
                RaisePropertyChanged("AreSubCategoriesEnabled");
            }
        }

        public bool HidePreviousCategoriesButton
        {
            get { return hidePreviousCategoriesButton; }
            set {
                hidePreviousCategoriesButton = value;
                RaisePropertyChanged("HidePreviousCategoriesButton");
                RaisePropertyChanged("IsPreviousCategoryButtonVisible");
            }
        }

        public bool ShowMostSearchedListButton
        {
            get { return showMostSearchedListButton; }
            set {
                showMostSearchedListButton = value;
                RaisePropertyChanged("ShowMostSearchedListButton");
            }
        }

        public string ButtonIconTreeViewMostSearched
        {
            get => buttonIconTreeViewMostSearched;
            set
            {
                buttonIconTreeViewMostSearched = value;
                RaisePropertyChanged(nameof(ButtonIconTreeViewMostSearched));
            }
        }

        #region Computed properties

        public bool IsPreviousCategoryButtonVisible
        {
            // Each setter this reads raises IsPreviousCategoryButtonVisible, except
            // AreEntriesAvailable, which raises IsTreeListVisible. The button needs a named parent
            // category, no active search and a visible tree list.
            get { return !HidePreviousCategoriesButton && !string.IsNullOrWhiteSpace(PreviousCategoryName) && !IsSearchListVisible && IsTreeListVisible; }
        }

        #endregion

        #endregion

        #region Record

        /// <summary>
        /// Each of these labels looks up the localized string on every read; Find and LabelId
        /// append a colon.
        /// </summary>
        public string SingleSelectionTitle
        {
            get { return XamarinForms.GetString("common_label_category"); }
        }
        public string MultiSelectionTitle
        {
            get { return XamarinForms.GetString("common_select_places"); }
        }

        public string Cancel
        {
            get { return XamarinForms.GetString("Cancel"); }
        }

        public string PlaceholderFind
        {
            get { return XamarinForms.GetString("placeholder_find"); }
        }

        public string Find
        {
            get { return XamarinForms.GetString("common_label_find") + ":"; }
        }

        public string NoEntriesFound
        {
            get { return XamarinForms.GetString("inspection_overview_no_items_found_hint"); }
        }

        public string Deselect
        {
            get { return XamarinForms.GetString("common_label_deselect"); }
        }

        public string DeselectAll
        {
            get { return XamarinForms.GetString("common_deselect_places"); }
        }

        public string LabelId
        {
            get { return XamarinForms.GetString("common_label_id") + ":"; }
        }

        #endregion
    }
}
