/*
 * Lists inspection objects, found either by browsing a category tree or a place tree in the upper
 * folder area or by typing a search, and shows the matching objects in the lower area. The
 * constructor builds the view model and three overlay lists: the place and category overlays share
 * gridFolderList, and the object overlay uses gridObjectList. Browsing state lives in the view
 * model: CurrentFolderType, the PreviousFolders stack and the two expand flags. Each handler
 * changes that state and then calls UpdateListGrid to resize the two rows. IsBusy keeps
 * folder-type toggles, object taps and searches from overlapping with running work.
 */
using quaveTix.Core;
using quaveTix.UI.ViewModel.Inspection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Inspection.Objects
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionObjectOverviewPage : SEContentPage, ICustomSearchBar
    {
        private readonly InspectionObjectOverviewViewModel viewModel;
        private readonly CustomViews.Lists.PlaceSelectionOverlayContentView placeSelectionOverlay;
        /// <summary>
        /// Both overlays need their own list view; the category overlay draws into the same grid as
        /// the place overlay, so OnFolderItemTapped hides one before showing the other.
        /// </summary>
        private readonly CustomViews.ListSelectionOverlayContentView categoryListSelectionOverlay, objectListSelectionOverlay;
        private DataTemplate categoryTemplate, objectTemplate;
        /// <summary>
        /// Set only after the first load in OnAppearing finishes, so every later appearance takes
        /// the refresh path instead.
        /// </summary>
        private bool isPageInitialized;


        /// <summary>
        /// With a placeId, the page opens directly on that place's objects, and UpdateToolbar adds
        /// no category/place switch.
        /// </summary>
        public InspectionObjectOverviewPage(string placeId = null) : base(showConectivityStatus: true, showCustomNavigationBar: true)
        {
            InitializeComponent();
            HideConnectivityStatusToolbarItem();

            // RefreshObjects is handed to the view model as a callback, alongside the optional
            // place id.
            viewModel = new InspectionObjectOverviewViewModel(placeId, RefreshObjects);

            BindingContext = viewModel;
            Title = viewModel.LabelObjects;
            // Stays true until OnAppearing finishes the first load, so taps on the toolbar or
            // objects are ignored until then.
            viewModel.IsBusy = true;

            categoryTemplate = new DataTemplate(typeof(InspectionObjectCategoryTemplate));
            objectTemplate = new DataTemplate(typeof(InspectionObjectTemplate));

            // The place overlay renders into gridFolderList, and drilling into a sub-place reports
            // to OnSubFolderSelected. Its own toolbar, search bar, frame and back button are
            // turned off, because this page provides the search bar and OnPreviousFolderTapped.
            placeSelectionOverlay = new CustomViews.Lists.PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.inspection, gridFolderList);
            placeSelectionOverlay.SetSubPlaceSelectedEvent(OnSubFolderSelected);
            placeSelectionOverlay.EnableAutoHide(false);
            placeSelectionOverlay.ShowBorders(false);
            placeSelectionOverlay.ShowToolbar(false);
            placeSelectionOverlay.ShowSearchBar(false);
            placeSelectionOverlay.ShowFrame(false);
            placeSelectionOverlay.ShowPreviousPlaceButton(false);

            categoryListSelectionOverlay = new CustomViews.ListSelectionOverlayContentView(gridFolderList);
            categoryListSelectionOverlay.EnableAutoHide(false);
            categoryListSelectionOverlay.ShowBorders(false);
            categoryListSelectionOverlay.ShowToolbar(false);
            categoryListSelectionOverlay.ShowSearchBar(false);
            categoryListSelectionOverlay.SetItemTemplate(ref categoryTemplate);

            objectListSelectionOverlay = new CustomViews.ListSelectionOverlayContentView(gridObjectList);
            objectListSelectionOverlay.EnableAutoHide(false);
            objectListSelectionOverlay.ShowBorders(false);
            objectListSelectionOverlay.ShowToolbar(false);
            objectListSelectionOverlay.ShowSearchBar(false);
            objectListSelectionOverlay.SetItemTemplate(ref objectTemplate);
            // Pull-to-refresh on the object list runs the view model's OnRefreshObjects command.
            objectListSelectionOverlay.SetRefreshCommand(viewModel.OnRefreshObjects);

            customSearchBar.SetCancelButtonVisibility(false);
            // The page is the listener, so Enter and cancel in the search bar arrive at
            // OnKeyboardEnterClicked and OnSearchCanceled.
            customSearchBar.SetListener(this);
            customSearchBar.SetCornerRadius(0);
            customSearchBar.SetEntryHint(viewModel.LabelSearchPlaceholder);
            customSearchBar.Show();

            UpdateToolbar();
        }

        /// <summary>
        /// Does nothing when a PlaceId was given. Otherwise it adds a single toolbar item on the
        /// first call and afterwards only swaps that item's icon. The icon is "ic_art_white" while
        /// categories are browsed and "ic_ort_white" while places are browsed.
        /// </summary>
        private void UpdateToolbar() // only needed if opened standalone
        {
            if (!string.IsNullOrWhiteSpace(viewModel.PlaceId))
            {
                return;
            }

            if (ToolbarItems.Count < 1)
            {
                var toolbarItem = new ToolbarItem
                {
                    IconImageSource = (viewModel.CurrentFolderType == InspectionObjectOverviewViewModel.FolderType.Category ? "ic_art_white" : "ic_ort_white"),
                    Command = new Command(OnFolderItemTapped)
                };
                ToolbarItems.Add(toolbarItem);
            }
            else
            {
                // Reusing the existing item means repeated toggles do not stack up extra toolbar
                // buttons.
                var toolbarItem = ToolbarItems.LastOrDefault();
                if (toolbarItem != null)
                {
                    toolbarItem.IconImageSource = (viewModel.CurrentFolderType == InspectionObjectOverviewViewModel.FolderType.Category ? "ic_art_white" : "ic_ort_white");
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The first appearance always loads all categories. It then either opens the given
            // place or shows the category list.
            if (!isPageInitialized)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await viewModel.LoadAllInspectionCategories();
                    if (!string.IsNullOrWhiteSpace(viewModel.PlaceId))
                    {
                        // The place is looked up by pId in the local database. If none matches, an
                        // error alert is shown and the page pops itself.
                        var place = DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.pId == viewModel.PlaceId);
                        if (place == null)
                        {
                            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelLoadingError, viewModel.LabelOk);
                            await Navigation.PopAsync();
                            return;
                        }
                        var placeRoot = new InspectionObjectOverviewViewModel.Folder { Name = place.pName };
                        // Pushing the place as a root folder gives the history stack an entry for
                        // this place.
                        viewModel.PreviousFolders.Push(placeRoot);
                        await viewModel.LoadInspectionObjectsByPlace(place.objectId);
                        viewModel.IsBusy = false;
                        UpdateObjectList();
                    }
                    else
                    {
                        UpdateCategoryList();
                    }
                    isPageInitialized = true;
                    viewModel.IsBusy = false;
                });
            }
            else
            {
                // Runs on later appearances, such as returning from the details page, so edits
                // made there show in the list.
                RefreshObjects();
                // Clears the busy flag that OnObjectSelected left set before pushing the details
                // page. RefreshObjects then sets it again inside its posted work.
                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Switches between browsing categories and browsing places. The history stack is cleared
        /// because its entries belong to the tree that was just left.
        /// </summary>
        private void OnFolderItemTapped() // only needed if opened standalone
        {
            if (viewModel.IsBusy)
            {
                return;
            }

            switch (viewModel.CurrentFolderType)
            {
                case InspectionObjectOverviewViewModel.FolderType.Category:
                    // swap list to locations
                    viewModel.CurrentFolderType = InspectionObjectOverviewViewModel.FolderType.Place;
                    viewModel.PreviousFolders.Clear();
                    categoryListSelectionOverlay.Hide();
                    // Once the overlay has loaded its places, OnPlacesLoaded copies them into
                    // viewModel.Folders.
                    placeSelectionOverlay.Show(OnFolderSelected, false, null, OnPlacesLoaded);
                    break;
                case InspectionObjectOverviewViewModel.FolderType.Place:
                    // swap list to categories
                    viewModel.CurrentFolderType = InspectionObjectOverviewViewModel.FolderType.Category;
                    viewModel.PreviousFolders.Clear();
                    placeSelectionOverlay.Hide();
                    // Parent id 0 reloads the top level of categories.
                    viewModel.LoadInspectionCategoriesByParentId(0);
                    UpdateCategoryList();
                    break;
            }

            viewModel.AreFoldersExpanded = true;
            UpdateListGrid();
            UpdateToolbar();
        }

        /// <summary>
        /// Rebuilds the category overlay from viewModel.Folders, then resizes the grid.
        /// </summary>
        public void UpdateCategoryList()
        {
            categoryListSelectionOverlay.InitializeAndShow("", viewModel.Folders, OnFolderSelected, false);
            UpdateListGrid();
        }

        private void UpdateObjectList()
        {
            objectListSelectionOverlay.InitializeAndShow("", viewModel.ListObjects, OnObjectSelected, false);
            UpdateListGrid();
        }

        /// <summary>
        /// Rebuilds both rows, folders first and objects second. A hidden list gets a 1-pixel
        /// absolute row, a visible and expanded list gets a star row, and a visible but collapsed
        /// list gets an auto row. For example, folders collapsed and objects expanded gives Auto
        /// then 1*, so the objects fill the remaining height. With both lists expanded, the height
        /// is split evenly.
        /// </summary>
        private void UpdateListGrid()
        {
            gridLists.RowDefinitions.Clear();
            gridLists.RowDefinitions.Add(viewModel.IsFolderListVisible ? (viewModel.AreFoldersExpanded ? new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } : new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }) : new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            gridLists.RowDefinitions.Add(viewModel.IsObjectListVisible ? (viewModel.AreObjectsExpanded ? new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } : new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }) : new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
        }

        /// <summary>
        /// A place is pushed onto the history stack and its objects are loaded by objectId. A
        /// category loads its sub-categories, redraws the category list, then loads that category's
        /// objects. Either way, the folders then collapse and the objects expand.
        /// </summary>
        private void OnFolderSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);
                if (eventArgs.SelectedItem is RPlace selectedPlace)
                {
                    var selectedPlaceFolder = new InspectionObjectOverviewViewModel.Folder { Name = selectedPlace.pName };
                    viewModel.LastSelectedFolderName = selectedPlace.pName;
                    viewModel.PreviousFolders.Push(selectedPlaceFolder);
                    await viewModel.LoadInspectionObjectsByPlace(selectedPlace.objectId);
                }
                else if (eventArgs.SelectedItem is RInspectionCategory selectedInspectionCategory)
                {
                    viewModel.LastSelectedFolderName = selectedInspectionCategory.Name;
                    viewModel.LoadSubCategories(selectedInspectionCategory.Id, selectedInspectionCategory.ParentId, selectedInspectionCategory.Name);
                    UpdateCategoryList();
                    await viewModel.LoadInspectionObjectsByCategory(selectedInspectionCategory.Id);
                }
                viewModel.AreFoldersExpanded = false;
                viewModel.AreObjectsExpanded = true;
                viewModel.IsBusy = false;
                UpdateObjectList();
            });
        }

        /// <summary>
        /// Called by the place overlay when it drills into a sub-place. Only the history stack
        /// changes, which gives OnPreviousFolderTapped a level to pop; no objects are loaded. A
        /// category instead redraws the list with its sub-categories.
        /// </summary>
        private void OnSubFolderSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is RPlace selectedPlace)
            {
                var selectedPlaceFolder = new InspectionObjectOverviewViewModel.Folder { Name = selectedPlace.pName };
                viewModel.PreviousFolders.Push(selectedPlaceFolder);
            }
            else if (eventArgs.SelectedItem is RInspectionCategory selectedInspectionCategory)
            {
                viewModel.LoadSubCategories(selectedInspectionCategory.Id, selectedInspectionCategory.ParentId, selectedInspectionCategory.Name);
                UpdateCategoryList();
            }
        }

        /// <summary>
        /// Taps are ignored while busy. IsBusy is left true after the push and is cleared by
        /// OnAppearing when the page shows again.
        /// </summary>
        private void OnObjectSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (viewModel.IsBusy)
            {
                return;
            }

            if (eventArgs.SelectedItem is RInspectionObject inspectionObject)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;
                    await Task.Delay(100);
                    viewModel.LastSelectedObjectId = inspectionObject.Oid;
                    var detailsPage = new InspectionObjectDetailsPage(inspectionObject.Oid, false);
                    await Navigation.PushAsync(detailsPage);
                });
            }
        }

        /// <summary>
        /// Goes up one level, and does nothing when the history stack is empty. In category mode,
        /// it reloads the siblings under the popped folder's ParentId. In place mode, the overlay
        /// navigates back itself.
        /// </summary>
        private void OnPreviousFolderTapped(object sender, EventArgs eventArgs)
        {
            if (viewModel.PreviousFolders.Any())
            {
                var folder = viewModel.PreviousFolders.Pop();
                if (viewModel.CurrentFolderType == InspectionObjectOverviewViewModel.FolderType.Category)
                {
                    viewModel.LoadInspectionCategoriesByParentId(folder.ParentId);
                    UpdateCategoryList();
                }
                else if (viewModel.CurrentFolderType == InspectionObjectOverviewViewModel.FolderType.Place)
                {
                    placeSelectionOverlay.NavigateBack();
                }
                viewModel.AreFoldersExpanded = true;
                UpdateListGrid();
            }
        }

        private void OnPlacesLoaded()
        {
            // Each place is cast to object so the list matches the element type of Folders, which
            // holds either places or categories.
            viewModel.Folders = placeSelectionOverlay.GetCurrentPlaces().ToList().ConvertAll(p => (object)p);
            UpdateListGrid();
        }

        private void OnExpandFoldersTapped(object sender, EventArgs eventArgs)
        {
            viewModel.AreFoldersExpanded = !viewModel.AreFoldersExpanded;
            UpdateListGrid();
        }

        private void OnExpandObjectListTapped(object sender, EventArgs eventArgs)
        {
            viewModel.AreObjectsExpanded = !viewModel.AreObjectsExpanded;
            UpdateListGrid();
        }

        /// <summary>
        /// Reloads the objects through the view model, rebuilds the list, then stops the
        /// pull-to-refresh spinner and the refreshing flag.
        /// </summary>
        private void RefreshObjects()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);
                await viewModel.RefreshObjects();
                UpdateObjectList();
                objectListSelectionOverlay.EnableRefreshState(false);
                viewModel.AreObjectsRefreshing = false;
                viewModel.IsBusy = false;
            });
        }

        public async Task<bool> OnKeyboardEnterClicked(string searchText)
        {
            // Rejects the search while busy, or when the text has one or two visible characters.
            // For example, "ab" returns false and "abc" searches. Empty or whitespace text passes,
            // which OnSearchCanceled uses to reset the results.
            if (viewModel.IsBusy || (searchText.Length < 3 && !string.IsNullOrWhiteSpace(searchText)))
            {
                return false;
            }
            viewModel.IsBusy = true;
            await Task.Delay(100);
            await viewModel.FindObjects(searchText);
            UpdateObjectList();
            viewModel.IsBusy = false;
            // Folders collapse only when the search found something, so an empty result leaves the
            // folder list as it was.
            if (viewModel.ListObjects.Any())
            {
                viewModel.AreFoldersExpanded = false;
            }
            UpdateListGrid();
            return true;
        }

        /// <summary>
        /// Typing alone triggers nothing; searching waits for Enter.
        /// </summary>
        public Task<bool> OnKeyboardInput(string searchText)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Cancelling runs an empty search on the main thread to bring back the unfiltered object
        /// list.
        /// </summary>
        public void OnSearchCanceled()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await OnKeyboardEnterClicked(string.Empty);
            });
        }
    }
}
