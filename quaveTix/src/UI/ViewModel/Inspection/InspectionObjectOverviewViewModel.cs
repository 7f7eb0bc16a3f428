/*
 * Backs an inspection object browser that combines a category folder tree with a list of
 * inspection objects. Tapping a category pushes it onto PreviousFolders and reloads Folders with
 * its children. The Folders and ListObjects setters rebuild the header texts from that stack, the
 * search state and LastSelectedFolderName. Objects holds what was last loaded by category, by
 * place or by online search. ListObjects holds what is shown after FilterObjects narrows it to
 * PlaceId. The last folder type and id are stored so that RefreshObjects and a cleared search can
 * reload the same selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Inspection.Objects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Inspection
{
    public class InspectionObjectOverviewViewModel : BaseViewModel
    {
        private bool isFolderListVisible;
        private bool isObjectListVisible;
        private bool isSearchModeEnabled;

        private string labelFolderList;
        /// <summary>
        /// When set, the folder list starts hidden and every object list passed through
        /// FilterObjects is narrowed to this place.
        /// </summary>
        public string PlaceId { get; set; }

        /// <summary>
        /// Written by the load methods and read by RefreshObjects and FindObjects; a category id of
        /// 0 with no place id counts as nothing selected, so clearing a search then re-filters
        /// locally instead of reloading.
        /// </summary>
        public int lastSelectedCategoryId;
        public string lastSelectedPlaceObjectId;
        public FolderType lastSelectedFolderType;

        /// <summary>
        /// Stack of opened categories; enumerating a Stack starts at the most recently pushed item,
        /// so First() in the Folders setter returns the folder just opened.
        /// </summary>
        public Stack<Folder> PreviousFolders { get; set; }

        public FolderType CurrentFolderType { get; set; }

        /// <summary>
        /// Oid that UpdateLastSelectedObject looks up in the database.
        /// </summary>
        public string LastSelectedObjectId { get; set; }

        /// <summary>
        /// Appended to the object list header while the user is inside a subfolder.
        /// </summary>
        public string LastSelectedFolderName { get; set; }

        private string labelObjectList;

        private string searchText;

        /// <summary>
        /// Wraps the action given to the constructor; FindObjects runs it when a search is cleared
        /// while online.
        /// </summary>
        public ICommand OnRefreshObjects { get; private set; }

        public class Folder
        {
            public string Name { get; set; }

            /// <summary>
            /// Parent id of the opened category, stored alongside its name.
            /// </summary>
            public int ParentId { get; set; }
        }

        public enum FolderType
        {
            Category,

            Place
        }

        /// <summary>
        /// A null placeId falls back to the current place; a blank id shows the folder list and
        /// selects Category folders, otherwise Place.
        /// </summary>
        public InspectionObjectOverviewViewModel(string placeId, Action onRefreshObjects)
        {
            PlaceId = placeId ?? GlobalSettings.Instance.CurrentPlaceId;
            IsFolderListVisible = string.IsNullOrWhiteSpace(PlaceId);
            OnRefreshObjects = new Command(onRefreshObjects);
            Objects = new List<RInspectionObject>();
            ListObjects = new List<RInspectionObject>();
            // Folders is assigned before PreviousFolders exists, so its setter skips the header
            // logic; LabelFolderList is then set to the plain headline without a count.
            Folders = new List<object>();
            LabelFolderList = LabelCategories;
            PreviousFolders = new Stack<Folder>();
            AreFoldersExpanded = true;
            AreObjectsExpanded = true;
            CurrentFolderType = string.IsNullOrWhiteSpace(PlaceId) ? FolderType.Category : FolderType.Place;
        }

        public async Task LoadInspectionObjectsByPlace(string placeObjectId)
        {
            // A place that is not found, or a pId that does not parse, gives 0, which leads to an
            // empty object list.
            int.TryParse(DBManager.GetInstance().Find<RPlace>(placeObjectId)?.pId, out int placeId);

            if (placeId > 0)
                Objects = await InspectionObjectManager.Instance.GetInspectionObjectsByPlaceId(placeId, true);
            else
                Objects = new List<RInspectionObject>();

            // Visibility is set before FilterObjects so that the ListObjects setter re-raises
            // FolderListRowSpan with the list already visible.
            IsObjectListVisible = true;
            this.lastSelectedFolderType = FolderType.Place;
            this.lastSelectedPlaceObjectId = placeObjectId;
            FilterObjects(Objects);
        }

        public async Task LoadInspectionObjectsByCategory(int categoryId)
        {
            Objects = await InspectionObjectManager.Instance.GetInspectionObjectsByCategoryId(categoryId, true);

            IsObjectListVisible = true;
            this.lastSelectedFolderType = FolderType.Category;
            this.lastSelectedCategoryId = categoryId;
            FilterObjects(Objects);
        }

        /// <summary>
        /// Fetches all categories through the manager, then shows the root level, which is the
        /// categories whose ParentId is 0.
        /// </summary>
        public async Task LoadAllInspectionCategories()
        {
            await InspectionObjectCategoryManager.Instance.LoadAll(null, true, false);
            LoadInspectionCategoriesByParentId(0);
        }

        /// <summary>
        /// Reads only the local database, sorted by name; assigning Folders recomputes the folder
        /// header and the empty-state flags.
        /// </summary>
        public void LoadInspectionCategoriesByParentId(int parentId)
        {
            var categories = DBManager.GetInstance()
                .All<RInspectionCategory>()
                .Where(c => c.ParentId == parentId)
                .OrderBy(c => c.Name)
                .ToList<RInspectionCategory>();

            Folders = categories.ConvertAll<object>(c => c);

            // Each element is cast to RInspectionCategory, which holds because Folders was just
            // built from categories.
            foreach (RInspectionCategory category in Folders)
            {
                // Each foreach iteration has its own loop variable, so each command captures its
                // own category.
                category.OnSubCategoriesTapped = new Command(() =>
                {
                    LoadSubCategories(category.Id, category.ParentId, category.Name);

                    // After the subcategories load, every InspectionObjectOverviewPage in the
                    // flyout detail navigation stack is told to update its category list.
                    if (Application.Current.MainPage is FlyoutPage mainPage && mainPage.Detail != null)
                    {
                        foreach (Page page in mainPage.Detail.Navigation.NavigationStack)
                        {
                            if (page is InspectionObjectOverviewPage inspectionObjectOverviewPage)
                            {
                                inspectionObjectOverviewPage.UpdateCategoryList();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The push must come before the load, because the Folders setter reads the top of the
        /// stack for the header; e.g. tapping "Pumps" with three children gives "Pumps (3)".
        /// </summary>
        public void LoadSubCategories(int id, int parentId, string name)
        {
            var folder = new Folder()
            {
                Name = name,
                ParentId = parentId
            };

            PreviousFolders.Push(folder);
            LoadInspectionCategoriesByParentId(id);
        }

        /// <summary>
        /// Blank text leaves search mode. Text of three or more characters searches online when
        /// possible and otherwise within Objects. IsBusy is set at the start of the call.
        /// </summary>
        public async Task FindObjects(string text)
        {
            IsBusy = true;
            IsSearchModeEnabled = !string.IsNullOrWhiteSpace(text);

            if (!IsSearchModeEnabled)
            {
                // Reloads through the refresh command only when online, not forced offline, and
                // with a category or place selected; otherwise the held Objects are shown again
                // through the place filter.
                if (!QueueManager.IsForcedOfflineModeOn() &&
                    Connectivity.NetworkAccess.Equals(NetworkAccess.Internet) &&
                    (lastSelectedCategoryId != 0 || !String.IsNullOrWhiteSpace(lastSelectedPlaceObjectId)))
                    this.OnRefreshObjects?.Execute(null);
                else
                {
                    FilterObjects(Objects);
                    IsBusy = false;
                }

                // This early return skips resetting IsObjectListVisible, and on the refresh path
                // also IsBusy. The refresh command is expected to handle them.
                return;
            }
            else
            {
                // Searches under 3 characters do nothing.
                if (text.Length < 3)
                {
                    IsBusy = false;
                    return;
                }

                // Stored lowercased so that RefreshObjects can repeat the same search.
                searchText = text.ToLower();

                if (!QueueManager.IsForcedOfflineModeOn() &&
                    Connectivity.NetworkAccess.Equals(NetworkAccess.Internet))
                {
                    // Online results replace Objects, so later offline searching and clearing work
                    // on these results.
                    Objects = await InspectionObjectManager.Instance.Find(searchText);
                    FilterObjects(Objects);
                }
                else
                {
                    // Offline search is a case-insensitive substring match on description,
                    // inventory number and serial number within the held Objects; a null field
                    // never matches, and Objects itself is left unchanged.
                    ListObjects = Objects.Where(inspectionObject =>
                        (inspectionObject.Desc?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (inspectionObject.InventarNr?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (inspectionObject.SerienNr?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false)
                    ).ToList();
                    FilterObjects(ListObjects);
                }
            }

            IsObjectListVisible = true;
            IsBusy = false;
        }

        /// <summary>
        /// Reloads the last selected object by Oid and puts it into ListObjects at the same
        /// position; nothing changes if the object is not in the database or not listed, and
        /// exceptions are only logged.
        /// </summary>
        public void UpdateLastSelectedObject()
        {
            try
            {
                var realm = DBManager.GetInstance();
                var inspectionObject =
                    realm.All<RInspectionObject>().FirstOrDefault(o => o.Oid == LastSelectedObjectId);

                if (inspectionObject != null)
                {
                    var itemToUpdate =
                        ListObjects.FirstOrDefault(o => o.Oid == inspectionObject.Oid);

                    if (itemToUpdate != null)
                    {
                        var itemIndex = ListObjects.IndexOf(itemToUpdate);
                        // The indexer assignment does not go through the ListObjects setter, so no
                        // header update or change notification is raised here.
                        this.ListObjects[itemIndex] = inspectionObject;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Repeats the active search, or reloads the last folder type; before any selection the
        /// enum default is Category, so category id 0 is loaded.
        /// </summary>
        public async Task RefreshObjects()
        {
            if (IsSearchModeEnabled)
            {
                await FindObjects(searchText);
            }
            else
            {
                switch (this.lastSelectedFolderType)
                {
                    case FolderType.Category:
                        await LoadInspectionObjectsByCategory(this.lastSelectedCategoryId);
                        break;
                    case FolderType.Place:
                        await LoadInspectionObjectsByPlace(this.lastSelectedPlaceObjectId);
                        break;
                }
            }
        }

        /// <summary>
        /// Works on a copy; null becomes an empty list, and the place filter runs only for a
        /// non-empty list with PlaceId set. The result is always assigned through the ListObjects
        /// setter.
        /// </summary>
        public void FilterObjects(List<RInspectionObject> objects)
        {
            var inspectionObjects = objects != null ? objects.ToList() : new List<RInspectionObject>();

            if (inspectionObjects.Any() && !string.IsNullOrWhiteSpace(PlaceId))
            {
                inspectionObjects = InspectionObjectManager.Instance.FilterByPlace(inspectionObjects, PlaceId);
            }

            ListObjects = inspectionObjects;
        }

        public bool IsSearchModeEnabled
        {
            get { return this.isSearchModeEnabled; }
            set
            {
                isSearchModeEnabled = value;
                RaisePropertyChanged("IsSearchModeEnabled");
            }
        }

        public string LabelFolderList
        {
            get { return this.labelFolderList; }
            set
            {
                labelFolderList = value;
                RaisePropertyChanged("LabelFolderList");
            }
        }

        public string LabelObjectList
        {
            get { return this.labelObjectList; }
            set
            {
                labelObjectList = value;
                RaisePropertyChanged("LabelObjectList");
            }
        }

        private bool areFoldersExpanded;
        /// <summary>
        /// Also raises FolderExpanderImageSource, because the icon depends on this flag.
        /// </summary>
        public bool AreFoldersExpanded
        {
            get { return this.areFoldersExpanded; }
            set
            {
                areFoldersExpanded = value;
                RaisePropertyChanged("AreFoldersExpanded");
                RaisePropertyChanged("FolderExpanderImageSource");
            }
        }

        private bool areObjectsExpanded;
        /// <summary>
        /// Also raises IsObjectListVisible and the expander icon, so bindings that depend on
        /// expansion update together.
        /// </summary>
        public bool AreObjectsExpanded
        {
            get { return this.areObjectsExpanded; }
            set
            {
                areObjectsExpanded = value;
                RaisePropertyChanged("AreObjectsExpanded");
                RaisePropertyChanged("ObjectExpanderImageSource");
                RaisePropertyChanged("IsObjectListVisible");
            }
        }

        private List<RInspectionObject> listObjects;

        public List<RInspectionObject> ListObjects
        {
            get { return this.listObjects; }
            set
            {
                listObjects = value;

                // In search mode the header shows the count, e.g. "Objects (4)"; inside a
                // subfolder it adds the folder name, e.g. "Objects (4) ➝ Pumps"; at the root
                // outside search the header is left unchanged.
                if (IsSearchModeEnabled)
                {
                    LabelObjectList = $"{LabelObjects} ({ListObjects.Count})";
                }
                else if (PreviousFolders != null && PreviousFolders.Any())
                {
                    LabelObjectList = $"{LabelObjects} ({ListObjects.Count}) ➝ {LastSelectedFolderName}";
                }

                RaisePropertyChanged("ListObjects");
                RaisePropertyChanged("IsObjectListEmpty");
                RaisePropertyChanged("AreListsEmpty");
                // FolderListRowSpan is raised here rather than in the IsObjectListVisible setter,
                // so it updates whenever a new object list is assigned.
                RaisePropertyChanged(nameof(FolderListRowSpan));
            }
        }

        private List<RInspectionObject> objects;
        public List<RInspectionObject> Objects
        {
            get { return this.objects; }
            set
            {
                objects = value;
                RaisePropertyChanged("Objects");
            }
        }

        private List<object> folders;

        public List<object> Folders
        {
            get { return this.folders; }
            set
            {
                folders = value;

                // The null check covers the constructor, where Folders is set before the stack
                // exists; the header shows the opened folder with its count, or the category or
                // place headline for the root, chosen by CurrentFolderType.
                if (PreviousFolders != null)
                {
                    switch (CurrentFolderType)
                    {
                        case FolderType.Category:
                            if (PreviousFolders.Any())
                                LabelFolderList = $"{PreviousFolders.First().Name} ({Folders.Count})";
                            else
                                LabelFolderList = $"{LabelCategories} ({Folders.Count})";
                            break;
                        case FolderType.Place:
                            if (PreviousFolders.Any())
                                LabelFolderList = $"{PreviousFolders.First().Name} ({Folders.Count})";
                            else
                                LabelFolderList = $"{LabelPlaces} ({Folders.Count})";
                            break;
                    }
                }

                RaisePropertyChanged("Folders");
                RaisePropertyChanged("IsFolderListEmpty");
                RaisePropertyChanged("AreListsEmpty");
                // IsFolderChild is raised here because LoadSubCategories changes the stack just
                // before assigning Folders.
                RaisePropertyChanged(nameof(IsFolderChild));
            }
        }

        public bool IsFolderListVisible
        {
            get { return this.isFolderListVisible; }
            set
            {
                isFolderListVisible = value;
                RaisePropertyChanged("IsFolderListVisible");
            }
        }

        public bool IsObjectListVisible
        {
            get { return this.isObjectListVisible; }
            set
            {
                isObjectListVisible = value;
                RaisePropertyChanged("IsObjectListVisible");
            }
        }

        private bool areObjectsRefreshing;
        public bool AreObjectsRefreshing
        {
            get { return this.areObjectsRefreshing; }
            set
            {
                areObjectsRefreshing = value;
                RaisePropertyChanged("AreObjectsRefreshing");
            }
        }

        public bool IsFolderListEmpty => Folders == null || !Folders.Any();

        public bool IsObjectListEmpty => ListObjects == null || !ListObjects.Any();

        public bool AreListsEmpty => IsFolderListEmpty && IsObjectListEmpty;

        public bool IsFolderChild => PreviousFolders != null && PreviousFolders.Any();

        public string FolderExpanderImageSource
        {
            get
            {
                // A collapsed section shows ic_expand_less_white, and an expanded one shows
                // ic_expand_more_white.
                return !AreFoldersExpanded ? "ic_expand_less_white" : "ic_expand_more_white";
            }
        }

        public string ObjectExpanderImageSource
        {
            get
            {
                return !AreObjectsExpanded ? "ic_expand_less_white" : "ic_expand_more_white";
            }
        }

        /// <summary>
        /// Two rows while the object list is hidden, so the folder list fills the space; otherwise
        /// one row.
        /// </summary>
        public int FolderListRowSpan => !IsObjectListVisible ? 2 : 1;

        public Color FolderHeaderColor => Colors.ButtonDefaultBackgroundColor;

        public Color ObjectHeaderColor => Colors.SAM_CDC;

        public string LabelPlaces => Localize.GetString("place_selection_page_tree_root_title");

        public string LabelObjects => Localize.GetString("inspection_submodule_objects");

        public string LabelNoEntriesFound => Localize.GetString("inspection_overview_no_items_found_hint");

        public string LabelCategories => Localize.GetString("inspection_object_category_selection_headline");

        public string LabelSearchResult => Localize.GetString("common_label_search_result");

        public string LabelSearchPlaceholder => Localize.GetString("search_bar_entry_hint_3_characters");

        public string LabelError => Localize.GetString("Error");

        public string LabelLoadingError => Localize.GetString("common_label_error_while_loading_data");

        public string LabelOk => Localize.GetString("Ok");
    }
}
