/*
 * Backs an overlay for browsing a place hierarchy one level at a time, searching it, and picking
 * one or several places, with selection kept on Realm `RPlace` objects. `LoadPlaces` shows the
 * children of a place and pushes that place onto `placeStack`; `LoadPreviousPlaces` and
 * `NavigateToPlace` rework that stack. In single-selection mode a tap raises `ItemSelectedEvent`
 * and then either hides the overlay or drills down. In multi-selection mode a tap toggles the
 * place inside a database write and adjusts the selected-child counters of its ancestors.
 * Per-module selection lives in arrays indexed by `(int)PlaceModule`; `RestoreSelectionStates`
 * loads and snapshots them, and `ResetSelectionStates` writes that snapshot back, so it must be
 * called before a reset.
 */
using Realms;
using quaveTix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static quaveTix.Core.PlaceManager;

namespace quaveTix.UI.ViewModel.Places
{
    /// <summary>
    /// Every public operation that changes the list returns early while `IsBusy` is set, except the
    /// selection helpers and `NavigateToPlace`.
    /// </summary>
    public class PlaceSelectionOverlayViewModel : BaseViewModel
    {

        public const string BUTTON_SWITCH_MOST_SEARCHED_ICON = "outline_language_white_24";
        /// <summary>
        /// Initial icon of the toggle button, assigned in the constructor.
        /// </summary>
        public const string BUTTON_ICON_TREE_VIEW = "outline_history_white_24";

        /// <summary>
        /// Top-level places, shown when `LoadPlaces` runs with no parent.
        /// </summary>
        private readonly List<RPlace> modulePlaces;
        /// <summary>
        /// Every place of the module; search, deselection, state backup and `NavigateToPlace` work
        /// on this list rather than on the current level.
        /// </summary>
        private readonly List<RPlace> allModulePlaces;
        private readonly PlaceManager placeManager;
        /// <summary>
        /// Path of opened places; the top is the place whose children are currently shown.
        /// </summary>
        private readonly Stack<RPlace> placeStack;
        public readonly PlaceModule PlaceModule;

        private List<RPlace> places;
        /// <summary>
        /// The list that was shown before a search began, restored when the search text is cleared.
        /// </summary>
        private List<RPlace> placesBeforeSearch;
        private List<RPlace> mostSearchedPlaces;
        private bool areEntriesAvailable;
        private bool isDeselectionButtonVisible;
        private bool isSearchListVisible;
        private bool isTreeListVisible;
        private bool isMultiSelectionEnabled;
        private bool showSelectedPlacesOnly;
        private bool areSubPlacesEnabled;
        private bool hidePreviousPlaceButton;
        private bool showMostSearchedListButton;
        private string title;
        private string previousPlaceName;
        private string buttonIconTreeViewMostSearched;

        /// <summary>
        /// Snapshots taken by `RestoreSelectionStates`, keyed by place, and read back by
        /// `ResetSelectionStates`.
        /// </summary>
        private Dictionary<RPlace, bool> isSelectedStateBackup;
        private Dictionary<RPlace, int> numsSelectedChildrenBackup;

        /// <summary>
        /// Static, so it is shared by every instance; it copies `ShowSelectedPlacesOnlyProperty` on
        /// each `LoadPlaces` call, even one that returns early because the view model is busy.
        /// </summary>
        public static bool IsCurrentlyShowSelectedPlacesOnlyEnabled { get; private set; }
        public EventHandler<SelectedItemChangedEventArgs> ItemSelectedEvent;
        public EventHandler<SelectedItemChangedEventArgs> SubItemSelectedEvent;
        public EventHandler CancelEvent;
        public EventHandler OkEvent;
        public Action OnHide;
        public Action OnPlacesLoaded;
        public object Sender { get; set; }
        public ICommand OnPlaceTapped { get; set; }
        public ICommand OnSubPlacesTapped { get; set; }
        public bool AutoHide { get; set; }

        /// <summary>
        /// Shared defaults for both public constructors: tree list visible, search list hidden,
        /// single-selection title and sub-places allowed.
        /// </summary>
        private PlaceSelectionOverlayViewModel()
        {
            ButtonIconTreeViewMostSearched = BUTTON_ICON_TREE_VIEW;
            placeManager = new PlaceManager();
            OnPlaceTapped = new Command<RPlace>(PlaceTapped);
            OnSubPlacesTapped = new Command<RPlace>((p) => LoadSubPlaces(p));
            placeStack = new Stack<RPlace>();
            IsSearchListVisible = false;
            IsTreeListVisible = true;
            Title = SingleSelectionTitle;
            AreEntriesAvailable = true;
            AreSubPlacesEnabled = true;
        }

        public PlaceSelectionOverlayViewModel(PlaceModule placeModule) : this()
        {
            PlaceModule = placeModule;
            // Roots and the full set come from separate `PlaceManager` lookups, so here the two
            // lists differ.
            modulePlaces = GetRootPlacesPerModule(PlaceModule);
            allModulePlaces = GetPlacesPerModule(PlaceModule);
        }

        /// <summary>
        /// Builds the lists from explicit ids; an id with no matching place is skipped, and a
        /// repeated id adds the same place twice.
        /// </summary>
        public PlaceSelectionOverlayViewModel(PlaceModule placeModule, List<int> placeIds, bool allowSubPlaces) : this()
        {
            PlaceModule = placeModule;
            AreSubPlacesEnabled = allowSubPlaces;
            var db = DBManager.GetInstance();
            modulePlaces = new List<RPlace>();

            foreach (var placeIdNumber in placeIds)
            {
                var placeIdString = placeIdNumber.ToString();
                var place = db.All<RPlace>().FirstOrDefault(p => p.pId == placeIdString);
                if (place != null)
                {
                    modulePlaces.Add(place);
                }
            }

            // Both fields point to the same list, so the roots and the full set are identical for
            // this constructor.
            allModulePlaces = modulePlaces;
        }

        /// <summary>
        /// Records the tap in the most-selected counter before branching on the selection mode.
        /// </summary>
        private void PlaceTapped(RPlace place)
        {
            if (IsBusy)
            {
                return;
            }

            PlaceManager.UpdateMostPlaceSelectionCount(place.objectId);

            if (IsMultiSelectionEnabled)
            {
                DBManager.GetInstance().Write(() =>
                {
                    place.IsSelected = !place.IsSelected;
                    var placeModuleIndex = (int)PlaceModule;
                    // Mirrors the toggle into this module's slot so that a later
                    // `RestoreSelectionStates` reads it back.
                    place.IsSelectedStates[placeModuleIndex] = place.IsSelected;

                    // Update parent counts
                    var parent = place.pParentId != "1" ? GetPlaceById(place.pParentId) : null;

                    while (parent != null)
                    {
                        // A parent whose counter array is too short for this module is skipped,
                        // but the walk still goes on to its own parent. For example, selecting
                        // leaf C under B under A raises both B's and A's counters by one;
                        // deselecting C lowers both by one.
                        if (placeModuleIndex < parent.NumsSelectedChildren.Count())
                        {
                            if (place.IsSelected)
                            {
                                parent.NumSelectedChildren++;
                                parent.NumsSelectedChildren[placeModuleIndex]++;
                            }
                            else
                            {
                                parent.NumSelectedChildren--;
                                parent.NumsSelectedChildren[placeModuleIndex]--;
                            }
                        }
                        parent = parent.pParentId != "1" ? GetPlaceById(parent.pParentId) : null;
                    }

                });
            }
            else
            {
                // In selected-only mode, unselected places ignore taps in single-selection mode.
                if (!ShowSelectedPlacesOnlyProperty || place.IsSelected)
                {
                    var eventArgs = new SelectedItemChangedEventArgs(place, -1);
                    ItemSelectedEvent?.Invoke(Sender ?? this, eventArgs);

                    // With `AutoHide` set, the overlay closes instead of drilling into the tapped
                    // place.
                    if (AutoHide)
                    {
                        OnHide?.Invoke();
                        return;
                    }

                    LoadPlaces(place);
                }
            }
        }

        /// <summary>
        /// A null place loads the roots and leaves the stack untouched; any other place loads its
        /// children. The work is posted to the main thread without being awaited, so the method
        /// returns before `Places` changes.
        /// </summary>
        public void LoadPlaces(RPlace place = null)
        {
            IsCurrentlyShowSelectedPlacesOnlyEnabled = ShowSelectedPlacesOnlyProperty;
            if (IsBusy)
            {
                return;
            }

            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                IsBusy = true;
                IsTreeListVisible = false;
                // The view first sees an empty list and a hidden tree for 100 ms before the new
                // list is assigned.
                Places = new List<RPlace>();
                await Task.Delay(100);

                if (place == null)
                {
                    // Assigns the `modulePlaces` instance itself; the filter below builds a new
                    // list, so the field is not modified.
                    Places = modulePlaces;
                    PreviousPlaceName = null;
                }
                else
                {
                    Places = placeManager.GetPlacesByParentId(place.pId).ToList();
                    PreviousPlaceName = place.pName;
                    // Prevents a duplicate entry when the place is already on the stack, for
                    // example after `NavigateToPlace` or `LoadPreviousPlaces` reloads the current
                    // top.
                    if (!placeStack.Contains(place))
                    {
                        placeStack.Push(place);
                    }
                }

                // Keeps places that are selected or that have at least one selected descendant,
                // according to the counter kept by `PlaceTapped`.
                if (ShowSelectedPlacesOnlyProperty)
                {
                    Places = Places
                        .Where(p => p.IsSelected || p.NumSelectedChildren > 0)
                        .ToList();
                }

                // Feeds the `IsTreeListVisible` getter, which hides the tree when the list is
                // empty.
                AreEntriesAvailable = Places.Any();
                IsBusy = false;
                IsTreeListVisible = true;
                OnPlacesLoaded?.Invoke();
            });
        }

        /// <summary>
        /// The event fires right after the load is posted, before `Places` holds the children.
        /// </summary>
        private void LoadSubPlaces(RPlace place)
        {
            LoadPlaces(place);
            var eventArgs = new SelectedItemChangedEventArgs(place, -1);
            SubItemSelectedEvent?.Invoke(Sender ?? this, eventArgs);
        }

        public void ResetPlaces()
        {
            placeStack.Clear();

            // Leaves `Places` null; `GetCurrentPlaces` and `GetFirstVisiblePlace` handle that
            // case.
            Places = null;
            PreviousPlaceName = null;
        }

        /// <summary>
        /// This method removes the last place of the <see cref="placeStack"/> and then
        /// loads all child places of the new place at the top of the stack. If the stack
        /// is empty, the root places are loaded.
        /// </summary>
        /// <returns>The new current place. (May be null.)</returns>
        public RPlace LoadPreviousPlaces()
        {
            if (IsBusy || !placeStack.Any())
            {
                return null;
            }

            placeStack.Pop();
            // Enumerating a `Stack` starts at the top, so this is the new top, or null once the
            // stack is empty. For example, with a stack of A then B, popping B loads A's children
            // and returns A.
            var newCurrentPlace = placeStack.FirstOrDefault();
            LoadPlaces(newCurrentPlace);
            return newCurrentPlace;
        }

        /// <summary>
        /// Matching ignores case and tests whether the place's text followed by its id contains the
        /// search text, across `allModulePlaces` rather than only the current level.
        /// </summary>
        public void FindPlace(string searchText)
        {
            if (IsBusy)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                searchText = searchText.ToLower();
                IsSearchListVisible = true;
                // Only the first search after a clear records the previous list. Typing "a" and
                // then "ab" keeps the list that was shown before "a".
                placesBeforeSearch ??= Places;

                Places = allModulePlaces.Where(place =>
                   {
                       // Unlike `LoadPlaces`, selected-only filtering here checks the place's own
                       // flag and ignores selected descendants.
                       if (ShowSelectedPlacesOnlyProperty && !place.IsSelected)
                       {
                           return false;
                       }

                       return $"{place?.ToString()}{place.pId}".ToLower().Contains(searchText);
                   }).ToList();
            }
            else
            {
                IsSearchListVisible = false;
                // Falls back to the roots when no list was recorded before the search.
                Places = placesBeforeSearch ?? modulePlaces;
                placesBeforeSearch = null;
            }

            AreEntriesAvailable = Places.Any();
        }

        public List<RPlace> GetSelectedPlaces()
        {
            // Queries every `RPlace` in the database, not only places of this module.
            return DBManager.GetInstance().All<RPlace>().Where(p => p.IsSelected).ToList();
        }

        public void DeselectAllPlaces()
        {
            // Clears the flat flags and this module's slots; the slots of other modules stay
            // unchanged.
            DBManager.GetInstance().Write(() =>
            {
                foreach (var place in allModulePlaces)
                {
                    place.IsSelected = false;
                    place.IsSelectedStates[(int)PlaceModule] = false;
                    place.NumSelectedChildren = 0;
                    place.NumsSelectedChildren[(int)PlaceModule] = 0;
                }
            });
        }

        public void ShowSelectedPlacesOnly(bool enable = true)
        {
            ShowSelectedPlacesOnlyProperty = enable;
        }

        /// <summary>
        /// Copies this module's slot into the flat `IsSelected` and `NumSelectedChildren` fields
        /// for every module place, then snapshots those values.
        /// </summary>
        public void RestoreSelectionStates()
        {
            var db = DBManager.GetInstance();
            isSelectedStateBackup = new Dictionary<RPlace, bool>();
            numsSelectedChildrenBackup = new Dictionary<RPlace, int>();

            db.Write(() =>
            {
                foreach (var place in allModulePlaces)
                {
                    place.InitializeSelectionStates();
                    place.IsSelected = place.IsSelectedStates[(int)PlaceModule];
                    place.NumSelectedChildren = place.NumsSelectedChildren[(int)PlaceModule];
                    isSelectedStateBackup[place] = place.IsSelected;
                    numsSelectedChildrenBackup[place] = place.NumSelectedChildren;
                }
            });
        }

        /// <summary>
        /// Writes the snapshot back to both the flat fields and the module slot, discarding changes
        /// made since `RestoreSelectionStates`. Without that earlier call the dictionaries are
        /// null, and the lookups fail.
        /// </summary>
        public void ResetSelectionStates()
        {
            DBManager.GetInstance().Write(() =>
            {
                foreach (var place in allModulePlaces)
                {
                    var isSelected = isSelectedStateBackup[place];
                    var numsSelectedChildre = numsSelectedChildrenBackup[place];

                    place.IsSelected = isSelected;
                    place.NumSelectedChildren = numsSelectedChildre;
                    place.IsSelectedStates[(int)PlaceModule] = isSelected;
                    place.NumsSelectedChildren[(int)PlaceModule] = numsSelectedChildre;
                }
            });
        }

        public int GetPlaceCount()
        {
            return allModulePlaces?.Count ?? 0;
        }

        public RPlace GetFirstVisiblePlace()
        {
            return Places?.FirstOrDefault();
        }

        /// <summary>
        /// Returns a copy, so a caller that changes it does not alter the bound list.
        /// </summary>
        public List<RPlace> GetCurrentPlaces()
        {
            return Places == null ? new List<RPlace>() : Places.ToList();
        }

        /// <summary>
        /// An unknown or blank id does nothing. Otherwise the stack is rebuilt from the top level
        /// down to the target's parent, and `LoadPlaces` then pushes the target itself. For
        /// example, for C under B under A, the ancestors are collected as B, A and pushed as A, B,
        /// and C ends up on top.
        /// </summary>
        public void NavigateToPlace(string id)
        {
            var db = DBManager.GetInstance();
            var target = string.IsNullOrWhiteSpace(id) ? null : allModulePlaces.FirstOrDefault(p => p.pId == id);

            if (target != null)
            {
                placeStack.Clear();
                var parentId = target.pParentId;
                var ancestors = new List<RPlace>();

                while (!string.IsNullOrWhiteSpace(parentId) && parentId != "1")
                {
                    var stackItem = allModulePlaces.FirstOrDefault(p => p.pId == parentId);
                    if (stackItem != null)
                    {
                        ancestors.Add(stackItem);
                    }
                    // A parent id that is not in `allModulePlaces` yields null here, which ends
                    // the walk.
                    parentId = stackItem?.pParentId;
                }

                for (var i = ancestors.Count - 1; i >= 0; i--)
                {
                    placeStack.Push(ancestors[i]);
                }

                LoadPlaces(target);
            }
        }

        public List<RPlace> GetPreviousPlaces()
        {
            // Stack enumeration puts the current place first and the top-level ancestor last.
            return placeStack.ToList();
        }

        #region Properties

        public List<RPlace> Places
        {
            get => places;
            set
            {
                places = value;
                RaisePropertyChanged("Places");
            }
        }

        public List<RPlace> MostSearchedPlaces
        {
            get => mostSearchedPlaces;
            set
            {
                mostSearchedPlaces = value;
                RaisePropertyChanged("MostSearchedPlaces");
            }
        }

        /// <summary>
        /// Also notifies `IsTreeListVisible`, because that getter depends on this value.
        /// </summary>
        public bool AreEntriesAvailable
        {
            get => areEntriesAvailable;
            set
            {
                areEntriesAvailable = value;
                RaisePropertyChanged("AreEntriesAvailable");
                RaisePropertyChanged("IsTreeListVisible");
            }
        }

        public bool IsDeselectionButtonVisible
        {
            // Shown only when the flag is set and either the tree list is visible or the
            // most-searched button is shown.
            get => isDeselectionButtonVisible && (IsTreeListVisible || ShowMostSearchedListButton);
            set
            {
                isDeselectionButtonVisible = value;
                RaisePropertyChanged("IsDeselectionButtonVisible");
            }
        }

        public string PreviousPlaceName
        {
            get => previousPlaceName;
            set
            {
                previousPlaceName = value;
                RaisePropertyChanged("PreviousPlaceName");
                RaisePropertyChanged("IsPreviousPlaceButtonVisible");
            }
        }

        public bool IsSearchListVisible
        {
            get => isSearchListVisible;
            set
            {
                isSearchListVisible = value;
                RaisePropertyChanged("IsSearchListVisible");
                RaisePropertyChanged("IsPreviousPlaceButtonVisible");;
            }
        }

        public bool IsTreeListVisible
        {
            // Reads false whenever there are no entries, even if it was set to true.
            get => isTreeListVisible && AreEntriesAvailable;
            set
            {
                isTreeListVisible = value;
                RaisePropertyChanged("IsTreeListVisible");
                RaisePropertyChanged("IsPreviousPlaceButtonVisible");
                RaisePropertyChanged("IsDeselectionButtonVisible");
            }
        }

        public bool IsMultiSelectionEnabled
        {
            get => isMultiSelectionEnabled;
            set
            {
                isMultiSelectionEnabled = value;
                RaisePropertyChanged("IsMultiSelectionEnabled");
            }
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public bool ShowSelectedPlacesOnlyProperty
        {
            get => showSelectedPlacesOnly;
            set
            {
                showSelectedPlacesOnly = value;
                RaisePropertyChanged("ShowSelectedPlacesOnlyProperty");
            }
        }

        public bool AreSubPlacesEnabled
        {
            get => areSubPlacesEnabled;
            set
            {
                areSubPlacesEnabled = value;
                RaisePropertyChanged("AreSubPlacesEnabled");
            }
        }

        public bool HidePreviousPlaceButton
        {
            get => hidePreviousPlaceButton;
            set
            {
                hidePreviousPlaceButton = value;
                RaisePropertyChanged("HidePreviousPlaceButton");
                RaisePropertyChanged("IsPreviousPlaceButtonVisible");
            }
        }

        public bool ShowMostSearchedListButton
        {
            get => showMostSearchedListButton;
            set
            {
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
                RaisePropertyChanged("ButtonIconTreeViewMostSearched");
            }
        }

        /// <summary>
        /// All four conditions must hold: the button is not hidden, a parent name exists, no search
        /// is active and the tree is visible.
        /// </summary>
        public bool IsPreviousPlaceButtonVisible => !HidePreviousPlaceButton && !string.IsNullOrWhiteSpace(PreviousPlaceName) && !IsSearchListVisible && IsTreeListVisible;

        #endregion Properties

        #region Strings

        /// <summary>
        /// Localized strings are looked up again on every read.
        /// </summary>
        public string SingleSelectionTitle => LocalizationPortableLib.Localize.GetString("common_select_place");

        public string MultiSelectionTitle => LocalizationPortableLib.Localize.GetString("common_select_places");

        public string Cancel => LocalizationPortableLib.Localize.GetString("Cancel");

        public string PlaceholderFind => LocalizationPortableLib.Localize.GetString("placeholder_find");

        public string Find => LocalizationPortableLib.Localize.GetString("common_label_find") + ":";

        public string NoEntriesFound => LocalizationPortableLib.Localize.GetString("inspection_overview_no_items_found_hint");

        public string Deselect => LocalizationPortableLib.Localize.GetString("common_label_deselect");

        public string DeselectAll => LocalizationPortableLib.Localize.GetString("common_deselect_places");

        public string LabelId => LocalizationPortableLib.Localize.GetString("common_label_id") + ":";
        #endregion Strings
    }
}
