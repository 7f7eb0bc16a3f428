/*
 * Drives an inspection overview page that has a folder list (categories or places, with nested
 * categories) and an inspection list. Inspections are loaded by place, by category, by object in
 * pages, or found by search text. A completed load stores its raw result in Inspections, and
 * FilterInspections then narrows it into ListInspections. The ListInspections and Folders setters
 * rebuild the header labels and raise notices for the derived flags such as IsInspectionListEmpty
 * and AreListsEmpty. The lastSelected fields record which load ran last, so RefreshInspections can
 * repeat it, or repeat the search while search mode is on. All label texts come from the
 * localization library on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Inspection.Objects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Inspection
{
    public class InspectionOverviewViewModel : BaseViewModel
    {
        #region FILTERING

        /// <summary>
        /// Entry pushed onto PreviousFolders when the user opens a subcategory; Name becomes the
        /// folder header label and ParentId is the parent of the opened category.
        /// </summary>
        public class Folder
        {
            public string Name { get; set; }

            public int ParentId { get; set; }
        }

        /// <summary>
        /// Category and Place choose the folder header label in the Folders setter; Object is
        /// recorded after a paged object load so a refresh repeats that load.
        /// </summary>
        public enum FolderType
        {
            Category,
            Place,
            Object
        }

        /// <summary>
        /// Open keeps inspections with DaysLeft above 0 and Overdue keeps those with DaysLeft of 0
        /// or less; None has no case in the filter switch, so it keeps everything.
        /// </summary>
        public enum FilterType
        {
            None,
            Open,
            Overdue
        }

        /// <summary>
        /// Lowercased search text, stored only once a search passes the three-character minimum; it
        /// is shown in the list label and reused by RefreshInspections.
        /// </summary>
        private string searchText;
        /// <summary>
        /// Filtered list the page shows; set only through ListInspections so the labels and flags
        /// stay in step.
        /// </summary>
        private List<RInspectionDetails> listInspections;
        /// <summary>
        /// Unfiltered result of the last load, which FilterInspections reads again whenever the
        /// filter is reapplied.
        /// </summary>
        private List<RInspectionDetails> inspections;
        /// <summary>
        /// Held as objects, but LoadInspectionCategoriesByParentId fills it only with
        /// RInspectionCategory entries and casts them back.
        /// </summary>
        private List<object> folders;
        /// <summary>
        /// Total count reported for the paged object load (or the local count when offline); the
        /// object label shows this total, not the size of the list.
        /// </summary>
        private int totalPagedInspectionCount;
        public int lastSelectedCategoryId;
        public string lastSelectedPlaceObjectId;
        public FolderType lastSelectedFolderType;

        public string ObjectId { get; set; }
        public string PlaceId { get; set; }

        /// <summary>
        /// Most recently entered category on top; its Name heads the folder list, and a non-empty
        /// stack makes IsFolderChild true.
        /// </summary>
        public Stack<Folder> PreviousFolders { get; set; }

        public FolderType CurrentFolderType { get; set; }

        public FilterType CurrentFilterType { get; set; }

        /// <summary>
        /// Id and list position of the inspection last opened, used by
        /// UpdateLastSelectedInspection; the index must still be valid for ListInspections.
        /// </summary>
        public int LastSelectedInspectionId { get; set; }

        public int LastSelectedInspectionIndex { get; set; }

        public string LastSelectedFolderName { get; set; }

        public ICommand OnRefreshInspections { get; private set; }

        /// <summary>
        /// Number of paged inspections loaded so far, used as the offset of the next page and as
        /// the count refetched on refresh.
        /// </summary>
        public int LoadedInspectionCount { get; set; }

        #endregion

        #region UI VARIABLES

        private bool isSearchModeEnabled;
        private string labelFolderList;
        private string labelInspectionList;
        private bool areFoldersExpanded;
        private bool areInspectionsExpanded;
        private bool isFolderListVisible;
        private bool isInspectionListVisible;
        private bool areInspectionsRefreshing;
        private bool areMoreInspectionsAvailable;

        /// <summary>
        /// Page step kept as text for binding, starting at "10"; after a page it may be narrowed to
        /// the number of entries still left.
        /// </summary>
        private string inspectionCount = "10";


        public bool IsSearchModeEnabled
        {
            get => isSearchModeEnabled;
            set
            {
                isSearchModeEnabled = value;
                RaisePropertyChanged("IsSearchModeEnabled");
            }
        }

        public string LabelFolderList
        {
            get => labelFolderList;
            set
            {
                labelFolderList = value;
                RaisePropertyChanged("LabelFolderList");
            }
        }

        public string LabelInspectionList
        {
            get => labelInspectionList;
            set
            {
                labelInspectionList = value;
                RaisePropertyChanged("LabelInspectionList");
            }
        }

        public bool AreFoldersExpanded
        {
            get => areFoldersExpanded;
            set
            {
                areFoldersExpanded = value;
                RaisePropertyChanged("AreFoldersExpanded");
                // The arrow image is derived from this flag, so its notice is raised together with
                // it.
                RaisePropertyChanged("FolderExpanderImageSource");
            }
        }

        public bool AreInspectionsExpanded
        {
            get => areInspectionsExpanded;
            set
            {
                areInspectionsExpanded = value;
                RaisePropertyChanged("AreInspectionsExpanded");
                RaisePropertyChanged("InspectionExpanderImageSource");
            }
        }

        /// <summary>
        /// Label choice goes by priority: search mode first, then a set ObjectId, then an open
        /// subcategory; with none of these the label keeps its last text.
        /// </summary>
        public List<RInspectionDetails> ListInspections
        {
            get => listInspections;
            set
            {
                listInspections = value;
                if (IsSearchModeEnabled)
                {
                    LabelInspectionList = $"{LabelInspections} ({ListInspections.Count}) ➝ \"{searchText}\"";
                }
                else if (!string.IsNullOrWhiteSpace(ObjectId))
                {
                    // The object is looked up by Oid for its description; with 5 of 23 loaded the
                    // label still shows (23), because it uses the paged total.
                    var inspectionObject = DBManager.GetInstance().All<RInspectionObject>().FirstOrDefault(o => o.Oid == ObjectId);
                    LabelInspectionList = $"{LabelInspections} ({totalPagedInspectionCount}) ➝ {inspectionObject?.Desc}";
                }
                else if (PreviousFolders != null && PreviousFolders.Any())
                {
                    LabelInspectionList = $"{LabelInspections} ({ListInspections.Count}) ➝ {LastSelectedFolderName}";
                }
                // The derived properties read this list, so their notices are raised here for
                // bound views to recompute.
                RaisePropertyChanged("ListInspections");
                RaisePropertyChanged("IsInspectionListEmpty");
                RaisePropertyChanged("AreListsEmpty");
                RaisePropertyChanged("FolderListRowSpan");
            }
        }

        public List<RInspectionDetails> Inspections
        {
            get => inspections;
            set
            {
                inspections = value;
                RaisePropertyChanged("Inspections");
            }
        }

        public List<object> Folders
        {
            get => folders;
            set
            {
                folders = value;
                if (PreviousFolders != null)
                {
                    switch (CurrentFolderType)
                    {
                        case FolderType.Category:
                            // Stack.First returns the top of the stack, so a nested list reads
                            // like "Subcategory (4)"; at the root it shows the generic title with
                            // the count.
                            LabelFolderList = PreviousFolders.Any() ? $"{PreviousFolders.First().Name} ({Folders.Count})" : $"{LabelCategories} ({Folders.Count})";
                            break;
                        case FolderType.Place:
                            LabelFolderList = PreviousFolders.Any() ? $"{PreviousFolders.First().Name} ({Folders.Count})" : $"{LabelPlaces} ({Folders.Count})";
                            break;
                    }
                }

                // IsFolderListEmpty, AreListsEmpty and IsFolderChild all depend on Folders and are
                // raised with it.
                RaisePropertyChanged("Folders");
                RaisePropertyChanged("IsFolderListEmpty");
                RaisePropertyChanged("AreListsEmpty");
                RaisePropertyChanged("IsFolderChild");
            }
        }

        public bool IsFolderListVisible
        {
            get => isFolderListVisible;
            set
            {
                isFolderListVisible = value;
                RaisePropertyChanged("IsFolderListVisible");
            }
        }

        public bool IsInspectionListVisible
        {
            get => isInspectionListVisible;
            set
            {
                isInspectionListVisible = value;
                RaisePropertyChanged("IsInspectionListVisible");
            }
        }

        public bool AreInspectionsRefreshing
        {
            get => areInspectionsRefreshing;
            set
            {
                areInspectionsRefreshing = value;
                RaisePropertyChanged("AreInspectionsRefreshing");
            }
        }

        public string InspectionCount
        {
            get => inspectionCount;
            set
            {
                inspectionCount = value;
                RaisePropertyChanged("InspectionCount");
            }
        }

        public bool AreMoreInspectionsAvailable
        {
            get => areMoreInspectionsAvailable;
            set
            {
                areMoreInspectionsAvailable = value;
                RaisePropertyChanged("AreMoreInspectionsAvailable");
            }
        }

        /// <summary>
        /// A null placeId falls back to the globally selected place, and the folder list is visible
        /// only when neither an object nor a place is given.
        /// </summary>
        public InspectionOverviewViewModel(string objectId, string placeId, Action onRefreshInspections)
        {
            ObjectId = objectId;
            PlaceId = placeId ?? GlobalSettings.Instance.CurrentPlaceId;
            IsFolderListVisible = string.IsNullOrWhiteSpace(ObjectId) && string.IsNullOrWhiteSpace(PlaceId);
            // The refresh action is wrapped as a command that FindInspections and
            // UpdateLastSelectedInspection execute.
            OnRefreshInspections = new Command(onRefreshInspections);
            Inspections = new List<RInspectionDetails>();
            // PreviousFolders is still null while these two setters run, so they skip the
            // stack-based labels; LabelFolderList is then set explicitly.
            ListInspections = new List<RInspectionDetails>();
            Folders = new List<object>();
            LabelFolderList = LabelCategories;
            PreviousFolders = new Stack<Folder>();
            AreFoldersExpanded = true;
            AreInspectionsExpanded = true;
            // A place context browses places; otherwise the folder list starts with categories.
            CurrentFolderType = string.IsNullOrWhiteSpace(PlaceId) ? FolderType.Category : FolderType.Place;
        }

        /// <summary>
        /// Looks the place up by its key, loads inspections by the place's pId, and records the
        /// place so RefreshInspections can repeat the load.
        /// </summary>
        public async Task LoadInspectionsByPlace(string placeObjectId)
        {
            var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
            Inspections = await InspectionManager.Instance.GetInspectionsByPlace(place.pId);
            IsSearchModeEnabled = false;
            IsInspectionListVisible = true;
            lastSelectedFolderType = FolderType.Place;
            lastSelectedPlaceObjectId = placeObjectId;
            FilterInspections(Inspections);
        }

        /// <summary>
        /// Records the category id so RefreshInspections and FindInspections know a category was
        /// chosen.
        /// </summary>
        public async Task LoadInspectionsByCategory(int categoryId)
        {
            Inspections = await InspectionManager.Instance.GetInspectionsByCategory(categoryId);
            IsSearchModeEnabled = false;
            IsInspectionListVisible = true;
            lastSelectedFolderType = FolderType.Category;
            lastSelectedCategoryId = categoryId;
            FilterInspections(Inspections);
        }

        /// <summary>
        /// Loads inspections for ObjectId page by page, or all of them from the local database in
        /// forced offline mode; refresh reloads the range already shown instead of adding a page.
        /// </summary>
        public async Task LoadInspectionsByObjectPaged(bool refresh = false)
        {
            var db = DBManager.GetInstance();

            if (QueueManager.IsForcedOfflineModeOn())
            {
                // A non-numeric ObjectId parses to 0 and is matched against InventoryId as such.
                int.TryParse(ObjectId, out int objectIdNumber);
                Inspections = db.All<RInspectionDetails>().Where(i => i.InventoryId == objectIdNumber).ToList();
                totalPagedInspectionCount = Inspections.Count;
                AreMoreInspectionsAvailable = false;
            }
            else
            {
                // The first stored RInspectionsPaged row carries TotalCount and the inspections of
                // the last page; without it the method returns before anything is shown or
                // filtered.
                var convertedObject = db.All<quaveTix.Models.Inspection.RInspectionsPaged>().FirstOrDefault();

                if (convertedObject == null)
                {
                    return;
                }

                // The step is the count the user set on the page; text that does not parse gives 0.
                int.TryParse(InspectionCount, out int convertedInspectionCount);
                // Example: 20 already loaded plus a step of 10 gives 30 as the new target.
                var newLoadedInspectionCount = LoadedInspectionCount + convertedInspectionCount;

                // The TaskCompletionSource turns the callback of the alert into something
                // awaitable; the else branch completes it at once, so no alert is shown on the
                // first page or on refresh. With TotalCount 23, 20 loaded and a step of 10, 30
                // exceeds 23 and the alert names 3.
                var taskCompletionSource = new TaskCompletionSource<bool>();
                // Asks before loading when the next step would go past TotalCount; the message
                // reports TotalCount minus LoadedInspectionCount.
                if (!refresh && LoadedInspectionCount > 0 && newLoadedInspectionCount > convertedObject.TotalCount)
                {
                    var messageTooManyEntries = LabelTooManyEntries ?? "";
                    messageTooManyEntries = messageTooManyEntries.Replace("$$$", (convertedObject.TotalCount - LoadedInspectionCount).ToString());
                    DependencyService.Get<IMessageHelper>().DisplayAlert(LabelInfo, messageTooManyEntries,
                        LabelYes, LabelNo, value =>
                        {
                            taskCompletionSource.SetResult(value);
                        });
                }
                else
                {
                    taskCompletionSource.SetResult(true);
                }

                // Answering no to the alert leaves every list and counter unchanged.
                var result = await taskCompletionSource.Task;
                if (!result)
                {
                    return;
                }

                // Refresh fetches from offset 0 with LoadedInspectionCount entries so the same
                // range is reloaded; otherwise the next page starts at LoadedInspectionCount with
                // the step size.
                var visitCount = refresh ? 0 : LoadedInspectionCount;
                var resultCount = refresh ? LoadedInspectionCount : convertedInspectionCount;

                var operationResult = await InspectionManager.Instance.LoadByObjectPaged(ObjectId, visitCount, resultCount, refresh);

                // On failure the method returns before Inspections or the counters change.
                if (!operationResult.Success)
                {
                    return;
                }

                db = DBManager.GetInstance();
                // The paging row is read again, so the values below come from the state after
                // LoadByObjectPaged.
                convertedObject = db.All<quaveTix.Models.Inspection.RInspectionsPaged>().FirstOrDefault();
                if (convertedObject != null)
                {
                    if (!refresh)
                    {
                        // Clamped to the total: a target of 30 with 23 in total stores 23.
                        LoadedInspectionCount = Math.Min(newLoadedInspectionCount, convertedObject.TotalCount);
                        // A new page is appended to the inspections already held, while refresh
                        // replaces them with the reloaded range.
                        Inspections.AddRange(convertedObject.Inspections);
                    }
                    else
                    {
                        Inspections = convertedObject.Inspections.ToList();
                    }

                    AreMoreInspectionsAvailable = LoadedInspectionCount < convertedObject.TotalCount;
                    totalPagedInspectionCount = convertedObject.TotalCount;
                }

                if (AreMoreInspectionsAvailable)
                {
                    // Narrows the next step to what is left: with 20 of 23 loaded and a step of 10
                    // it becomes "3"; with 10 of 23 loaded it stays "10".
                    InspectionCount = LoadedInspectionCount + convertedInspectionCount > totalPagedInspectionCount ?
                        $"{totalPagedInspectionCount - LoadedInspectionCount}" : $"{convertedInspectionCount}";
                }
            }

            IsSearchModeEnabled = false;
            IsInspectionListVisible = true;
            // Set on both the offline and online paths, so RefreshInspections falls to its default
            // case and repeats a paged refresh.
            lastSelectedFolderType = FolderType.Object;
            FilterInspections(Inspections);
        }

        /// <summary>
        /// Loads all categories through the manager, then shows the root level, the categories
        /// whose ParentId is 0.
        /// </summary>
        public async Task LoadAllInspectionCategories()
        {
            await InspectionObjectCategoryManager.Instance.LoadAll(null, true, false);
            LoadInspectionCategoriesByParentId(0);
        }

        public void LoadInspectionCategoriesByParentId(int parentId)
        {
            var categories = DBManager.GetInstance().All<RInspectionCategory>().Where(c => c.ParentId == parentId);
            // Folders is assigned before the tap commands are attached, so the setter's label uses
            // the count of this level.
            Folders = categories.ToList().ConvertAll(c => (object)c);
            foreach (RInspectionCategory category in Folders)
            {
                // A tap opens the subcategory and then asks every InspectionOverviewPage on the
                // detail page's navigation stack to update its category list.
                category.OnSubCategoriesTapped = new Command(() =>
                {
                    LoadSubCategories(category.Id, category.ParentId, category.Name);
                    if (Application.Current.MainPage is FlyoutPage mainPage && mainPage.Detail != null)
                    {
                        foreach (Page page in mainPage.Detail.Navigation.NavigationStack)
                        {
                            if (page is InspectionOverviewPage inspectionOverviewPage)
                            {
                                inspectionOverviewPage.UpdateCategoryList();
                            }
                        }
                    }
                });
            }
        }

        public void LoadSubCategories(int id, int parentId, string name)
        {
            // Pushed before loading the children so the Folders setter sees the new top and labels
            // the list with this category's name.
            var currentFolder = new Folder {Name = name, ParentId = parentId};
            PreviousFolders.Push(currentFolder);
            LoadInspectionCategoriesByParentId(id);
        }

        /// <summary>
        /// Empty text leaves search mode and reloads or refilters; text of one or two characters
        /// turns search mode on but searches nothing; longer text searches online or filters
        /// locally. IsBusy is set for the duration.
        /// </summary>
        public async Task FindInspections(string text)
        {
            IsBusy = true;
            IsSearchModeEnabled = !string.IsNullOrWhiteSpace(text);
            if (!IsSearchModeEnabled)
            {
                // The refresh callback runs only when online, not forced offline, and a category,
                // place or object has been chosen; otherwise the held Inspections are filtered
                // again.
                if (!QueueManager.IsForcedOfflineModeOn() && Connectivity.NetworkAccess == NetworkAccess.Internet
                    && (lastSelectedCategoryId != 0 || !string.IsNullOrWhiteSpace(lastSelectedPlaceObjectId) || !string.IsNullOrWhiteSpace(ObjectId)))
                {
                    OnRefreshInspections?.Execute(null);
                }
                else
                {
                    FilterInspections(Inspections);
                }

                IsBusy = false;
                return;
            }
            else
            {
                if (text.Length < 3)
                {
                    // IsBusy is reset on this early return and on the one above, as well as
                    // after a full search below.
                    IsBusy = false;
                    return;
                }

                searchText = text.ToLower();

                if (!QueueManager.IsForcedOfflineModeOn() && Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Online results replace Inspections, so leaving search later refilters these
                    // results unless the refresh callback reloads.
                    Inspections = await InspectionManager.Instance.Find(searchText);
                    FilterInspections(Inspections);
                }
                else
                {
                    // Offline, the held Inspections are matched case-insensitively on inventory
                    // name, inventory number or serial number, and the matches still go through
                    // FilterInspections.
                    ListInspections = Inspections.Where(inspection => (inspection.Result != "y" &&
                                                                       inspection.InventoryName != null && inspection.InventoryName.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                                                                      || (inspection.InventarNr != null && inspection.InventarNr.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                                                                      || (inspection.SerienNr != null && inspection.SerienNr.Contains(searchText, StringComparison.OrdinalIgnoreCase))).ToList();
                    FilterInspections(ListInspections);
                }

                IsInspectionListVisible = true;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Works on a copy, so the list passed in is never changed; a null or empty input gives an
        /// empty ListInspections without filtering.
        /// </summary>
        public void FilterInspections(List<RInspectionDetails> inspections)
        {
            var filteredInspections = inspections != null ? inspections.ToList() : new List<RInspectionDetails>();
            if (filteredInspections.Any())
            {
                switch (CurrentFilterType)
                {
                    case FilterType.Open:
                        filteredInspections = filteredInspections.Where(i => i.DaysLeft > 0).ToList();
                        break;
                    case FilterType.Overdue:
                        filteredInspections = filteredInspections.Where(i => i.DaysLeft <= 0).ToList();
                        break;
                }

                if (!string.IsNullOrWhiteSpace(ObjectId))
                {
                    // Compares InventoryId as text with ObjectId, so "0042" would not match an id
                    // of 42.
                    filteredInspections = filteredInspections.Where(i => i.InventoryId.ToString() == ObjectId).ToList();
                }

                if (!string.IsNullOrWhiteSpace(PlaceId))
                {
                    // Place filtering is left to the inspection manager, which receives the
                    // already narrowed list.
                    filteredInspections = InspectionManager.Instance.FilterByPlace(filteredInspections, PlaceId);
                }
            }

            ListInspections = filteredInspections;
        }

        /// <summary>
        /// Re-reads the last opened inspection from the database; when its Result is not "y" the
        /// row at the stored index refreshes its display values and the list is re-sorted by
        /// PlannedDate, otherwise the refresh callback runs. Any exception, such as an index
        /// outside the list, is only logged.
        /// </summary>
        public void UpdateLastSelectedInspection()
        {
            try
            {
                var selectedInspection = DBManager.GetInstance().All<RInspectionDetails>().FirstOrDefault(o => o.Id == LastSelectedInspectionId);
                if (selectedInspection != null)
                {
                    if (selectedInspection.Result != "y")
                    {
                        ListInspections[LastSelectedInspectionIndex].RefreshOverviewListProperties();
                        // Assigning a new sorted list goes through the setter, so labels and flags
                        // are rebuilt.
                        ListInspections = ListInspections.OrderBy(i => i.PlannedDate).ToList();
                    }
                    else
                    {
                        OnRefreshInspections?.Execute(null);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
            }
        }

        public async Task RefreshInspections()
        {
            // Search mode repeats the last search text; otherwise the last recorded load runs
            // again, with Object and any other type leading to a paged refresh.
            if (IsSearchModeEnabled)
            {
                await FindInspections(searchText);
            }
            else
            {
                switch (lastSelectedFolderType)
                {
                    case FolderType.Category:
                        await LoadInspectionsByCategory(lastSelectedCategoryId);
                        break;
                    case FolderType.Place:
                        await LoadInspectionsByPlace(lastSelectedPlaceObjectId);
                        break;
                    default:
                        await LoadInspectionsByObjectPaged(refresh: true);
                        break;
                }
            }
        }

        public bool IsFolderListEmpty => Folders == null || !Folders.Any();
        public bool IsInspectionListEmpty => ListInspections == null || !ListInspections.Any();
        public bool AreListsEmpty => IsFolderListEmpty && IsInspectionListEmpty;
        /// <summary>
        /// True as soon as any subcategory has been entered.
        /// </summary>
        public bool IsFolderChild => PreviousFolders != null && PreviousFolders.Any();

        public string FolderExpanderImageSource => AreFoldersExpanded ? "ic_expand_more_white" : "ic_expand_less_white";
        public string InspectionExpanderImageSource => AreInspectionsExpanded ? "ic_expand_more_white" : "ic_expand_less_white";

        /// <summary>
        /// The folder list takes both rows while the inspection list is hidden.
        /// </summary>
        public int FolderListRowSpan => IsInspectionListVisible ? 1 : 2;

        public Color FolderHeaderColor => Colors.ButtonDefaultBackgroundColor;
        public Color InspectionHeaderColor => Colors.SAM_CDC;
        #endregion

        #region LABELS

        public string LabelPlaces => LocalizationPortableLib.Localize.GetString("place_selection_page_tree_root_title");
        public string LabelInspections => LocalizationPortableLib.Localize.GetString("dashboard_headline_inspection");
        public string LabelNoEntriesFound => LocalizationPortableLib.Localize.GetString("inspection_overview_no_items_found_hint");

        public string LabelCategories => LocalizationPortableLib.Localize.GetString("inspection_object_category_selection_headline");
        public string LabelOpen => LocalizationPortableLib.Localize.GetString("checklist_filter_open");
        public string LabelOverdue => LocalizationPortableLib.Localize.GetString("checklist_filter_overdue");
        public string LabelDone => LocalizationPortableLib.Localize.GetString("checklist_details_done_button");
        public string LabelAll => LocalizationPortableLib.Localize.GetString("checklist_filter_none");

        public string LabelSelect => LocalizationPortableLib.Localize.GetString("Select");
        public string LabelCancel => LocalizationPortableLib.Localize.GetString("Cancel");
        public string LabelYes => LocalizationPortableLib.Localize.GetString("Yes");
        public string LabelNo => LocalizationPortableLib.Localize.GetString("No");
        public string LabelTooManyEntries => LocalizationPortableLib.Localize.GetString("inspection_overview_too_many_entries");
        public string LabelInfo => LocalizationPortableLib.Localize.GetString("common_label_info");
        public string LabelInvalidValue => LocalizationPortableLib.Localize.GetString("inspection_detail_invalid_value");
        public string LabelError => LocalizationPortableLib.Localize.GetString("Error");
        public string LabelOk => LocalizationPortableLib.Localize.GetString("Ok");

        public string LabelLoadMoreEntries => LocalizationPortableLib.Localize.GetString("common_label_load_more_entries");
        public string LabelCount => LocalizationPortableLib.Localize.GetString("common_label_count");
        public string LabelLoadingError => LocalizationPortableLib.Localize.GetString("common_label_error_while_loading_data");

        public string LabelPlannedDate => LocalizationPortableLib.Localize.GetString("inspection_object_target_date_label");
        public string LabelState => LocalizationPortableLib.Localize.GetString("common_label_state");
        public string LabelInspectionDate => LocalizationPortableLib.Localize.GetString("inspection_object_date_actual_label");
        public string LabelInspector => LocalizationPortableLib.Localize.GetString("checklist_detail_lbl_inspector");
        #endregion
    }
}
