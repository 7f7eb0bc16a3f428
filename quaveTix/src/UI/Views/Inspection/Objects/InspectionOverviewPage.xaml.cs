/*
 * Lists inspections for one place or object given to the constructor or, when neither is given,
 * lets the user browse a folder pane that switches between a category tree and a place tree. The
 * constructor embeds two folder overlays in gridFolderList and an inspection overlay in
 * gridInspectionList, then wires up the search bar and the filter. OnAppearing does the first load
 * for the chosen mode on the main thread, and every later appearance refreshes instead. Folder
 * selections push entries onto the view model's PreviousFolders stack and load inspections, and
 * the back handler pops that stack. Most async handlers set IsBusy, wait 100 ms and then work, and
 * several entry points return early while IsBusy is set.
 */
using Sentry;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Manager.Api;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.Inspection;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.Inspection.Objects.Details.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Inspection.Objects
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionOverviewPage : SEContentPage, ICustomSearchBar
    {
        /// <summary>
        /// Shared by every handler; it is built with the optional ids and with RefreshInpections as
        /// the callback the view model can use to trigger a reload.
        /// </summary>
        private InspectionOverviewViewModel viewModel;

        /// <summary>
        /// Both folder overlays live in gridFolderList; OnFolderItemTapped hides one before showing
        /// the other.
        /// </summary>
        private PlaceSelectionOverlayContentView placeSelectionOverlay;
        private ListSelectionOverlayContentView categoryListSelectionOverlay;
        private ListSelectionOverlayContentView inspectionListSelectionOverlay;

        /// <summary>
        /// Kept in fields because SetItemTemplate takes them by ref.
        /// </summary>
        private DataTemplate categoryTemplate;
        private DataTemplate inspectionTemplate;

        /// <summary>
        /// False until the first OnAppearing load completes; it chooses between a first load and a
        /// refresh, and in UpdateToolbar between adding the folder button and editing it.
        /// </summary>
        private bool isPageInitialized = false;

        private ToolbarItem filterToolbarItem;
        private List<ListFilterItem> filter;

        public InspectionOverviewPage(string objectId = null, string placeId = null) : base(true, true)
        {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();

            // With both ids null the page runs in browse mode with the folder pane.
            viewModel = new InspectionOverviewViewModel(objectId, placeId, RefreshInpections);
            BindingContext = viewModel;
            Title = viewModel.LabelInspections;
            // Stays set until OnAppearing has loaded, so folder toggles, inspection taps and
            // searches are ignored until then.
            viewModel.IsBusy = true;

            categoryTemplate = new DataTemplate(typeof(InspectionObjectCategoryTemplate));
            inspectionTemplate = new DataTemplate(typeof(Objects.Details.Templates.InspectionTemplate));

            // Auto-hide, borders, toolbar, search bar, frame and back button are switched off so
            // the overlay acts as an embedded list; sub-place navigation only reaches
            // OnSubFolderSelected.
            placeSelectionOverlay = new PlaceSelectionOverlayContentView(Core.PlaceManager.PlaceModule.inspection, gridFolderList);
            placeSelectionOverlay.SetSubPlaceSelectedEvent(OnSubFolderSelected);
            placeSelectionOverlay.EnableAutoHide(false);
            placeSelectionOverlay.ShowBorders(false);
            placeSelectionOverlay.ShowToolbar(false);
            placeSelectionOverlay.ShowSearchBar(false);
            placeSelectionOverlay.ShowFrame(false);
            placeSelectionOverlay.ShowPreviousPlaceButton(false);

            categoryListSelectionOverlay = new ListSelectionOverlayContentView(gridFolderList);
            categoryListSelectionOverlay.EnableAutoHide(false);
            categoryListSelectionOverlay.ShowBorders(false);
            categoryListSelectionOverlay.ShowToolbar(false);
            categoryListSelectionOverlay.ShowSearchBar(false);
            categoryListSelectionOverlay.SetItemTemplate(ref categoryTemplate);

            inspectionListSelectionOverlay = new ListSelectionOverlayContentView(gridInspectionList);
            inspectionListSelectionOverlay.EnableAutoHide(false);
            inspectionListSelectionOverlay.ShowBorders(false);
            inspectionListSelectionOverlay.ShowToolbar(false);
            inspectionListSelectionOverlay.ShowSearchBar(false);
            inspectionListSelectionOverlay.SetItemTemplate(ref inspectionTemplate);
            // Pull-to-refresh on the inspection list runs the view model's command, which ends in
            // RefreshInpections.
            inspectionListSelectionOverlay.SetRefreshCommand(viewModel.OnRefreshInspections);

            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.SetCornerRadius(0);
            customSearchBar.Show();

            // Extra bottom padding on devices the helper reports as iPhone X.
            gridOtherInspections.Padding = DependencyService.Get<IDeviceInformation>().IsIphoneX() ? new Thickness(5, 5, 5, 15) : new Thickness(5);

            // isPageInitialized is still false here, so this adds the folder button unless a place
            // or object id was passed.
            UpdateToolbar();
            SetupFilter();
            // SetupFilter must run first so the overlay receives the complete list, including the
            // state filter.
            inspectionListSelectionOverlay.SetFilter(this, filter, OnFilterList, true, gridRoot, 3);
        }

        /// <summary>
        /// Builds four sort entries and one required state filter; OnFilterList interprets what the
        /// user selects from them.
        /// </summary>
        private void SetupFilter()
        {
            filter = new List<ListFilterItem>();
            filter.AddRange(new List<ListFilterItem>
            {
                ListFilterItem.CreateOrderItemWithEntry(nameof(RInspectionDetails.StateOrder), viewModel.LabelState),
                ListFilterItem.CreateOrderItemWithEntry(nameof(RInspectionDetails.ParsedPlannedDate), viewModel.LabelPlannedDate),
                ListFilterItem.CreateOrderItemWithEntry(nameof(RInspectionDetails.ParsedCheckedDate), viewModel.LabelInspectionDate),
                ListFilterItem.CreateOrderItemWithEntry(nameof(RInspectionDetails.CheckUser), viewModel.LabelInspector),
            });
            // Sorted by the displayed label, so the menu order follows the localized text.
            filter = filter.OrderBy(f => f.EntryLabel).ToList();

            Dictionary<string, string> results = new Dictionary<string, string>();
            results.Add(viewModel.LabelOpen, viewModel.LabelOpen);
            results.Add(viewModel.LabelOverdue, viewModel.LabelOverdue);
            results.Add(viewModel.LabelDone, viewModel.LabelDone);
            // Keys and values are both the localized labels, sorted alphabetically; for example
            // Open, Overdue and Done become Done, Open, Overdue.
            results = results.OrderBy(f => f.Key).ToDictionary(f => f.Key, f => f.Value);
            // "All" is placed ahead of the sorted labels, so the list reads All, Done, Open,
            // Overdue.
            IEnumerable<KeyValuePair<string, string>> resultsList = new Dictionary<string, string> { { viewModel.LabelAll, string.Empty } }.Concat(results);
            results = resultsList.ToDictionary(f => f.Key, f => f.Value);

            // The chosen entry's value is compared with the labels in OnFilterList, so renaming a
            // label changes both sides together.
            var filterItem = ListFilterItem.CreateFilterItemWithListEntry(nameof(RInspectionDetails.Result), "list", false, viewModel.LabelState, "ic_art_control_intervall", results, string.Empty, viewModel.LabelAll);
            filterItem.IsRequired = true;
            filter.Add(filterItem);
        }

        /// <summary>
        /// Scoped pages (place or object id given) get no folder button. The button is recognised
        /// by its Text "1", which the lookup below relies on; its icon reflects the current folder
        /// type.
        /// </summary>
        private void UpdateToolbar()
        {
            if (!string.IsNullOrWhiteSpace(viewModel.PlaceId) || !string.IsNullOrWhiteSpace(viewModel.ObjectId))
            {
                return;
            }

            if (!isPageInitialized)
            {
                var folderToolbarItem = new ToolbarItem
                {
                    IconImageSource = viewModel.CurrentFolderType == InspectionOverviewViewModel.FolderType.Category ? "ic_art_white" : "ic_ort_white",
                    Text = "1",
                    Command = new Command(OnFolderItemTapped)
                };
                ToolbarItems.Add(folderToolbarItem);
                return;
            }

            var folderToolbarItemEdit = ToolbarItems.FirstOrDefault(t => t.Text == "1");
            if (folderToolbarItemEdit != null)
            {
                folderToolbarItemEdit.IconImageSource = viewModel.CurrentFolderType == InspectionOverviewViewModel.FolderType.Category ? "ic_art_white" : "ic_ort_white";
            }
        }

        /// <summary>
        /// Switches the folder pane between the category tree and the place tree; ignored while
        /// busy.
        /// </summary>
        private void OnFolderItemTapped()
        {
            if (viewModel.IsBusy)
            {
                return;
            }

            switch (viewModel.CurrentFolderType)
            {
                case InspectionOverviewViewModel.FolderType.Category:
                    viewModel.CurrentFolderType = InspectionOverviewViewModel.FolderType.Place;
                    // Stack entries belong to one tree, so switching trees discards them.
                    viewModel.PreviousFolders.Clear();
                    categoryListSelectionOverlay.Hide();
                    // OnPlacesLoaded copies the loaded places into Folders once the overlay has
                    // them.
                    placeSelectionOverlay.Show(OnFolderSelected, false, null, OnPlacesLoaded);
                    break;
                case InspectionOverviewViewModel.FolderType.Place:
                    viewModel.CurrentFolderType = InspectionOverviewViewModel.FolderType.Category;
                    viewModel.PreviousFolders.Clear();
                    placeSelectionOverlay.Hide();
                    // Parent id 0 loads the root categories.
                    viewModel.LoadInspectionCategoriesByParentId(0);
                    UpdateCategoryList();
                    break;
            }

            // The pane is expanded after a switch so the new tree is visible; the icon is updated
            // last to match the new type.
            viewModel.AreFoldersExpanded = true;
            UpdateListGrid();
            UpdateToolbar();
        }

        private void OnFilterItemTapped()
        {
            // Open and Overdue are sorted by label, with All inserted first.
            List<string> results = new List<string> { viewModel.LabelOpen, viewModel.LabelOverdue };
            results = results.OrderBy(o => o).ToList();
            results.Insert(0, viewModel.LabelAll);

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelSelect, viewModel.LabelCancel, string.Empty, results.ToArray(), OnFilterSelected);
        }

        private void OnFilterSelected(string selection)
        {
            // Cancel keeps the current filter; a selection matching none of the labels also keeps
            // it but still refilters.
            if (selection == viewModel.LabelCancel)
            {
                return;
            }

            if (selection == viewModel.LabelOpen)
            {
                viewModel.CurrentFilterType = InspectionOverviewViewModel.FilterType.Open;
            }
            else if (selection == viewModel.LabelOverdue)
            {
                viewModel.CurrentFilterType = InspectionOverviewViewModel.FilterType.Overdue;
            }
            else if (selection == viewModel.LabelAll)
            {
                viewModel.CurrentFilterType = InspectionOverviewViewModel.FilterType.None;
            }

            // A check-mark badge marks an active filter and is cleared for None.
            DependencyService.Get<IToolbarItemBadgeHelper>().SetBadgeText(this, filterToolbarItem, viewModel.CurrentFilterType == InspectionOverviewViewModel.FilterType.None ? null : "✓", Color.Red, Color.White);
            // Filters the full Inspections set, then UpdateInspectionList re-sorts the result.
            viewModel.FilterInspections(viewModel.Inspections);
            UpdateInspectionList();
        }

        /// <summary>
        /// On return from the details page the list was emptied by OnInspectionSelected, so later
        /// appearances refresh to repopulate it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!isPageInitialized)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Place mode looks the place up locally by pId; if it is missing the page
                    // shows an error and closes, leaving isPageInitialized false.
                    if (!string.IsNullOrWhiteSpace(viewModel.PlaceId))
                    {
                        var place = DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.pId == viewModel.PlaceId);
                        if (place == null)
                        {
                            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelLoadingError, viewModel.LabelOk, string.Empty);
                            await Navigation.PopAsync();
                            return;
                        }

                        var folder = new InspectionOverviewViewModel.Folder { Name = place.pName };
                        // Only the name is set, so the back handler has one entry to pop for this
                        // place.
                        viewModel.PreviousFolders.Push(folder);

                        // Inspections are loaded by the place's objectId, not its pId.
                        await viewModel.LoadInspectionsByPlace(place.objectId);
                        viewModel.IsBusy = false;
                        UpdateInspectionList();
                    }
                    else if (!string.IsNullOrWhiteSpace(viewModel.ObjectId))
                    {
                        await viewModel.LoadInspectionsByObjectPaged(false);
                        viewModel.IsBusy = false;
                        UpdateInspectionList();
                    }
                    else
                    {
                        // Browse mode only shows categories; no inspections are loaded until a
                        // folder is chosen.
                        await viewModel.LoadAllInspectionCategories();
                        UpdateCategoryList();
                    }

                    // Set after the load so a reappearing page refreshes rather than loading
                    // again.
                    isPageInitialized = true;
                    viewModel.IsBusy = false;
                });
            }
            else
            {
                RefreshInpections();
                // Runs before the posted refresh action, which sets and clears IsBusy itself.
                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Shows the view model's Folders with OnFolderSelected as handler, then resizes the rows.
        /// </summary>
        public void UpdateCategoryList()
        {
            categoryListSelectionOverlay.InitializeAndShow(string.Empty, viewModel.Folders, OnFolderSelected, false, null, null);
            UpdateListGrid();
        }

        /// <summary>
        /// Without an argument it re-sorts ListInspections by StateOrder ascending, then
        /// PlannedDate descending: items with StateOrder 0 planned 10 and 5 days ahead and one with
        /// StateOrder 1 show as 0/10, 0/5, 1. A passed list, from OnFilterList, is shown in its own
        /// order and ListInspections stays unchanged.
        /// </summary>
        private void UpdateInspectionList(List<RInspectionDetails> inspections = null)
        {
            if (inspections == null)
            {
                viewModel.ListInspections = viewModel.ListInspections.OrderBy(i => i.StateOrder).ThenByDescending(i => i.PlannedDate).ToList();
            }

            inspectionListSelectionOverlay.InitializeAndShow(string.Empty, inspections ?? viewModel.ListInspections, OnInspectionSelected, false, null, null);
            UpdateListGrid();
        }

        /// <summary>
        /// Always starts from ListInspections, so a new selection replaces the previous sort and
        /// filter instead of adding to them. The first "order" entry sorts, the first other entry
        /// filters by state, and the caller gets null.
        /// </summary>
        private async Task<List<object>> OnFilterList(List<ListFilterItem> selectedFilter)
        {
            viewModel.IsBusy = true;
            await Task.Delay(100);
            var orderItem = selectedFilter.FirstOrDefault(f => f.Type == "order");
            IEnumerable<RInspectionDetails> inspections = viewModel.ListInspections;

            if (orderItem != null)
            {
                try
                {
                    var isDescending = orderItem.Value == "DESC";
                    // The query is deferred until ToList, and orderItem is reassigned below; this
                    // copy keeps the sort reading the order entry's property rather than the state
                    // filter's.
                    var item = orderItem;
                    // Sorts by the property named in the entry via reflection; an unknown name
                    // gives null for every item. Value "DESC" selects descending order.
                    inspections = isDescending ? inspections.OrderByDescending(i => i.GetType().GetProperty(item.Property)?.GetValue(i)) : inspections.OrderBy(i => i.GetType().GetProperty(item.Property)?.GetValue(i));
                }
                catch (Exception ex)
                {
                    // The error is sent to Sentry and the list stays unsorted.
                    SentryService.Log(ex);
                }
            }

            // The state filter is the first entry whose Type is not "order".
            orderItem = selectedFilter.FirstOrDefault(f => f.Type != "order");
            if (orderItem != null)
            {
                if (orderItem.Value == viewModel.LabelOpen)
                {
                    // Open keeps StateOrder 0 and 1, so overdue items also count as open; Overdue
                    // keeps only 0 and Done keeps 2 and above.
                    inspections = inspections.Where(i => i.StateOrder < 2);
                }
                else if (orderItem.Value == viewModel.LabelOverdue)
                {
                    inspections = inspections.Where(i => i.StateOrder == 0);
                }
                else if (orderItem.Value == viewModel.LabelDone)
                {
                    inspections = inspections.Where(i => i.StateOrder > 1);
                }
            }

            // The deferred sort and filter run here, when the list is built.
            UpdateInspectionList(inspections.ToList());
            viewModel.IsBusy = false;
            return null;
        }

        /// <summary>
        /// Rebuilds the two rows, folder pane first and inspection list second. A hidden pane gets
        /// 1 px, a collapsed one sizes to its content, an expanded one takes a star share; both
        /// expanded split the space evenly.
        /// </summary>
        private void UpdateListGrid()
        {
            gridLists.RowDefinitions.Clear();
            gridLists.RowDefinitions.Add(!viewModel.IsFolderListVisible ? new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) } : !viewModel.AreFoldersExpanded ? new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) } : new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridLists.RowDefinitions.Add(!viewModel.IsInspectionListVisible ? new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) } : !viewModel.AreInspectionsExpanded ? new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) } : new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// Runs on the main thread. Places push a stack entry and load by objectId; categories load
        /// their children into the folder list, then their inspections. Afterwards the folders
        /// collapse and the inspections expand.
        /// </summary>
        private void OnFolderSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);

                if (eventArgs.SelectedItem is RPlace place)
                {
                    var folder = new InspectionOverviewViewModel.Folder { Name = place.pName };
                    // Recorded for both folder kinds so the view model knows the last folder name.
                    viewModel.LastSelectedFolderName = place.pName;
                    viewModel.PreviousFolders.Push(folder);

                    await viewModel.LoadInspectionsByPlace(place.objectId);
                }
                else if (eventArgs.SelectedItem is RInspectionCategory category)
                {
                    viewModel.LastSelectedFolderName = category.Name;
                    viewModel.LoadSubCategories(category.Id, category.ParentId, category.Name);
                    UpdateCategoryList();
                    await viewModel.LoadInspectionsByCategory(category.Id);
                }

                viewModel.AreFoldersExpanded = false;
                viewModel.AreInspectionsExpanded = true;
                viewModel.IsBusy = false;
                UpdateInspectionList();
            });
        }

        /// <summary>
        /// Only records navigation; no inspections are loaded, which OnFolderSelected does on a
        /// final selection.
        /// </summary>
        private void OnSubFolderSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is RPlace place)
            {
                var folder = new InspectionOverviewViewModel.Folder { Name = place.pName };
                // Pushed so OnPreviousFolderTapped has an entry to pop when the overlay navigates
                // back.
                viewModel.PreviousFolders.Push(folder);
            }
            else if (eventArgs.SelectedItem is RInspectionCategory category)
            {
                viewModel.LoadSubCategories(category.Id, category.ParentId, category.Name);
                UpdateCategoryList();
            }
        }

        /// <summary>
        /// Ignored while busy and for queued inspections.
        /// </summary>
        private void OnInspectionSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (viewModel.IsBusy)
            {
                return;
            }

            var selectedItem = eventArgs.SelectedItem;
            if (selectedItem is RInspectionDetails inspection && !inspection.IsQueued)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The id and index are kept in the view model before the list is cleared.
                    viewModel.LastSelectedInspectionId = inspection.Id;
                    viewModel.LastSelectedInspectionIndex = eventArgs.SelectedItemIndex;
                    // Emptied before navigating; OnAppearing refreshes the list on return.
                    viewModel.ListInspections = new List<RInspectionDetails>();
                    viewModel.IsBusy = true;
                    await Task.Delay(100);
                    var inspectionDetailsPage = new InspectionDetailsPage(inspection.Id);
                    await Navigation.PushAsync(inspectionDetailsPage);
                });
            }
        }

        /// <summary>
        /// An empty stack does nothing. In category mode the popped folder's ParentId reloads that
        /// level; in place mode the overlay steps back itself.
        /// </summary>
        private void OnPreviousFolderTapped(object sender, EventArgs eventArgs)
        {
            if (!viewModel.PreviousFolders.Any())
            {
                return;
            }

            var folder = viewModel.PreviousFolders.Pop();

            if (viewModel.CurrentFolderType == InspectionOverviewViewModel.FolderType.Category)
            {
                viewModel.LoadInspectionCategoriesByParentId(folder.ParentId);
                UpdateCategoryList();
            }
            else if (viewModel.CurrentFolderType == InspectionOverviewViewModel.FolderType.Place)
            {
                placeSelectionOverlay.NavigateBack();
            }

            viewModel.AreFoldersExpanded = true;
            UpdateListGrid();
        }

        /// <summary>
        /// Callback from the place overlay; copies its current places into Folders as plain
        /// objects.
        /// </summary>
        private void OnPlacesLoaded()
        {
            viewModel.Folders = placeSelectionOverlay.GetCurrentPlaces().ToList().ConvertAll(p => (object)p);
            UpdateListGrid();
        }

        /// <summary>
        /// Toggles between the expanded star row and the content-sized row.
        /// </summary>
        private void OnExpandFoldersTapped(object sender, EventArgs eventArgs)
        {
            viewModel.AreFoldersExpanded = !viewModel.AreFoldersExpanded;
            UpdateListGrid();
        }

        private void OnExpandInspectionListTapped(object sender, EventArgs eventArgs)
        {
            viewModel.AreInspectionsExpanded = !viewModel.AreInspectionsExpanded;
            UpdateListGrid();
        }

        /// <summary>
        /// Called by the view model, the refresh command path and OnAppearing; it reloads, re-sorts
        /// and ends the pull-to-refresh spinner.
        /// </summary>
        private void RefreshInpections()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);
                await viewModel.RefreshInspections();

                UpdateInspectionList();
                inspectionListSelectionOverlay.EnableRefreshState(false);
                viewModel.AreInspectionsRefreshing = false;
                viewModel.IsBusy = false;
            });
        }

        /// <summary>
        /// Returns false while busy, so the search bar can tell the query was not run; otherwise
        /// the results replace the list with the folders collapsed.
        /// </summary>
        public async Task<bool> OnKeyboardEnterClicked(string searchText)
        {
            if (viewModel.IsBusy)
            {
                return false;
            }

            viewModel.IsBusy = true;
            await Task.Delay(100);

            await viewModel.FindInspections(searchText);

            viewModel.AreFoldersExpanded = false;
            viewModel.AreInspectionsExpanded = true;
            viewModel.IsBusy = false;
            UpdateInspectionList();
            return true;
        }

        /// <summary>
        /// Typing alone does nothing; only Enter searches.
        /// </summary>
        public Task<bool> OnKeyboardInput(string searchText)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Cancelling leaves the current results on screen.
        /// </summary>
        public void OnSearchCanceled()
        {

        }

        /// <summary>
        /// A non-numeric count parses to 0, so both "abc" and "0" show the invalid-value alert
        /// instead of loading.
        /// </summary>
        private async void OnLoadMoreInspections(object sender, EventArgs eventArgs)
        {
            int.TryParse(viewModel.InspectionCount, out int limit);
            if (limit < 1)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelInvalidValue, viewModel.LabelOk, null);
                return;
            }

            viewModel.IsBusy = true;
            await Task.Delay(100);
            // Loads the next page for the object.
            await viewModel.LoadInspectionsByObjectPaged(false);
            UpdateInspectionList();
            viewModel.IsBusy = false;
        }

        /// <summary>
        /// Rounds the entered count up to a whole number, for example "2.3" to "3", so int.TryParse
        /// in OnLoadMoreInspections can read it; unparsable text becomes "0". A whole value rounds
        /// to itself, so repeated calls leave it unchanged.
        /// </summary>
        private void OnInspectionCountChanged(object sender, EventArgs eventArgs)
        {
            if (!string.IsNullOrWhiteSpace(viewModel.InspectionCount))
            {
                float.TryParse(viewModel.InspectionCount, out float value);
                value = MathF.Ceiling(value);
                viewModel.InspectionCount = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
