/*
 * Drives a page that lists inspection maintenance logs, either for one object or, with objectId 0,
 * for all objects, inside a list overlay with sort, status, type and optional place/category
 * filters. The constructor builds the view model, the overlays and the filter set, but loads no
 * data. The first OnAppearing loads categories and the first page of logs, then sets
 * wasPageInitialized; later appearances and pull-to-refresh go through RefreshList. Filter changes
 * reach OnFilterList, which reloads from the view model and then sorts and narrows the items in
 * memory before handing them to UpdateList.
 */
using quaveTix.Core;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.Inspection;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.Inspection.Templates;
using Xamarin.Forms;
using quaveTix.Manager.Api;
using Sentry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Interfaces;
using Xamarin.Essentials;

namespace quaveTix.UI.Views.Inspection
{
    public partial class InspectionMaintenanceLogOverviewPage : ContentPage
    {
        /// <summary>
        /// Owns the log data and the PlaceId/CategoryId/count state that the filter handlers write
        /// and the reload methods read.
        /// </summary>
        InspectionMaintenanceLogOverviewViewModel viewModel;

        private DataTemplate maintenanceLogTemplate;
        private ToolbarItem filterToolbarItem;

        /// <summary>
        /// Hosts the visible log list, its filter bar, search text and refresh state.
        /// </summary>
        private ListSelectionOverlayContentView listSelectionOverlayContentView;
        /// <summary>
        /// Built once in SetupFilter and handed to the list overlay in the constructor, so
        /// SetupFilter must run before SetFilter.
        /// </summary>
        private List<ListFilterItem> filter;
        
        /// <summary>
        /// Stays null until the first OnAppearing has loaded all inspection categories.
        /// </summary>
        private InspectionCategorySelectionOverlayContentView inspectionCategorySelectionOverlayContentView;
        private PlaceSelectionOverlayContentView placeSelectionOverlayContentView;
        /// <summary>
        /// Gates OnFilterList and decides whether OnAppearing does the first load or a refresh; it
        /// is set only after the first page loads successfully.
        /// </summary>
        private bool wasPageInitialized = false;
        /// <summary>
        /// Chooses whether the value item below picks a place or a category; both items exist only
        /// when SetupFilter adds the place/category section.
        /// </summary>
        ListFilterItem placeCategoryTypeFilterItem;
        ListFilterItem placeCategoryValueFilterItem;

        public InspectionMaintenanceLogOverviewPage(int objectId = 0)
        {
            InitializeComponent();
            viewModel = new InspectionMaintenanceLogOverviewViewModel(objectId:objectId);
            BindingContext = viewModel;

            maintenanceLogTemplate = new DataTemplate(typeof(InspectionMaintenanceLogTemplate));

            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridOverlay);
            listSelectionOverlayContentView.SetItemTemplate(ref maintenanceLogTemplate);

            placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.inspection, gridPlaceCategoryOverlay);
            
            Title = viewModel.Title;
            viewModel.IsBusy = true;

            // Adds extra bottom padding on devices that report themselves as iPhone X.
            gridCountEntry.Padding = DependencyService.Get<IDeviceInformation>().IsIphoneX() ? new Thickness(5, 5, 5, 15) : new Thickness(5);
            SetupFilter();
            listSelectionOverlayContentView.ShowBorders(false);
            listSelectionOverlayContentView.ShowToolbar(false);
            listSelectionOverlayContentView.SetFilter(this, filter, OnFilterList, false, null, 1);
            // The command returns at once and runs the reload on the main thread.
            listSelectionOverlayContentView.SetRefreshCommand(new Command(() =>
            {
                MainThread.InvokeOnMainThreadAsync(async ()=>{ await RefreshList(); });
            }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Later appearances, such as returning from the details page, reload the list
                // instead of setting the page up again.
                if(wasPageInitialized)
                {
                    await RefreshList();
                } 
                else
                { 
                    // Categories load before the category overlay is created and before the first
                    // page of logs is fetched.
                    await InspectionObjectCategoryManager.Instance.LoadAll();
                    inspectionCategorySelectionOverlayContentView = new InspectionCategorySelectionOverlayContentView(gridPlaceCategoryOverlay);
                    var response = await viewModel.LoadMaintenanceLogsPaged();
                    
                    if(response.Success)
                    {
                        UpdateList();
                        wasPageInitialized = true;
                        // IsBusy is cleared only on success; on failure the alert's callback pops
                        // this page.
                        viewModel.IsBusy = false;
                    }
                    else
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, response.Message, viewModel.LabelOk, null, (confirmed) =>
                        {
                            MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await Navigation.PopAsync();
                            });
                        });
                    }
                }
            });
        }
        
        private void SetupFilter()
        {
            filter = new System.Collections.Generic.List<ListFilterItem>();
            filter.AddRange(new List<ListFilterItem>
            {
                ListFilterItem.CreateOrderItemWithEntry("DurationHours", viewModel.LabelDuration),
                ListFilterItem.CreateOrderItemWithEntry("Status", viewModel.LabelStatus),
                ListFilterItem.CreateOrderItemWithEntry("Date", viewModel.LabelDate),
                ListFilterItem.CreateOrderItemWithEntry("ProcessingDate", viewModel.LabelProcessingDate)
            });
            // Sorts the four order items by their displayed labels, so their order follows the
            // current language.
            filter = filter.OrderBy(f => f.EntryLabel).ToList();

            #region Property Filter
            var maintenanceLogStatusList = InspectionMaintenanceLogManager.Instance.StatusLocalizations;
            var maintenanceLogStatusDict = new Dictionary<string, string>();
            for (int i = 0; i < maintenanceLogStatusList.Count(); i++)
            {
                // Key and value are the same localized text, so the filter value can be compared
                // straight with LocalizedStatus; Dictionary.Add throws if the list holds the same
                // text twice.
                maintenanceLogStatusDict.Add(maintenanceLogStatusList[i], maintenanceLogStatusList[i]);
            }
            maintenanceLogStatusDict = maintenanceLogStatusDict.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
            // Puts the "all" entry, with an empty value, ahead of the sorted statuses;
            // ToDictionary throws if a status text equals that label.
            var statusCombinedDict = new Dictionary<string, string>() { {viewModel.LabelAll, string.Empty} }.Concat(maintenanceLogStatusDict);
            maintenanceLogStatusDict = statusCombinedDict.ToDictionary(f => f.Key, f => f.Value);
            
            // Filters on the LocalizedStatus property, with an empty default value shown as the
            // "all" label.
            var maintenanceLogStatusDictFilterItem = ListFilterItem.CreateFilterItemWithListEntry(nameof(RInspectionMaintenanceLogDetails.LocalizedStatus), "list", false, 
                viewModel.LabelStatus, "ic_art_control_intervall", maintenanceLogStatusDict, string.Empty, viewModel.LabelAll);
            maintenanceLogStatusDictFilterItem.IsRequired = true;
            filter.Add(maintenanceLogStatusDictFilterItem);

            // Built the same way as the status list, from the localized type texts.
            var listOfMaintenanceLogTypes = InspectionMaintenanceLogManager.Instance.TypeLocalizations;
            var typeDictionary = new Dictionary<string, string>();
            for (int i = 0; i < listOfMaintenanceLogTypes.Count(); i++)
            {
                typeDictionary.Add(listOfMaintenanceLogTypes[i], listOfMaintenanceLogTypes[i]);
            }
            typeDictionary = typeDictionary.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
            var typeCombinedDict = new Dictionary<string, string>() { {viewModel.LabelAll, string.Empty} }.Concat(typeDictionary);
            typeDictionary = typeCombinedDict.ToDictionary(f => f.Key, f => f.Value);
            
            var typeDictionaryFilterItem =  ListFilterItem.CreateFilterItemWithListEntry(nameof(RInspectionMaintenanceLogDetails.LocalizedType), "list", false, 
                viewModel.LabelType, "ic_art_control_intervall", typeDictionary, string.Empty, viewModel.LabelAll);
            typeDictionaryFilterItem.IsRequired = true;
            filter.Add(typeDictionaryFilterItem);
            #endregion

            #region Place / category filter
            // The place/category filter is offered only when the page is not tied to one object
            // and forced offline mode is off.
            if(viewModel.ObjectId == 0 && !QueueManager.IsForcedOfflineModeOn())
            {
                var placeDictionary = new Dictionary<string, string>
                {
                    { viewModel.LabelPlace, viewModel.LabelPlace },
                    { viewModel.LabelCategory, viewModel.LabelCategory },
                }.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);

                // This item has no property name; its value only tells OnPlaceCategoryFilterTapped
                // which overlay to open, and it defaults to the category label.
                placeCategoryTypeFilterItem =  ListFilterItem.CreateFilterItemWithListEntry(string.Empty, "list", false, 
                viewModel.LabelCategory + " / " + viewModel.LabelPlace, "ic_art_control_intervall", placeDictionary, viewModel.LabelCategory, viewModel.LabelCategory);
                placeCategoryTypeFilterItem.IsRequired = true;
                placeCategoryTypeFilterItem.OnChanged = OnPlaceCategorySelectionChanged;
                placeCategoryTypeFilterItem.IgnoreBadgeCheckmarkLabel = viewModel.LabelCategory;
                
                filter.Add(placeCategoryTypeFilterItem);

                // An action item: tapping it opens the overlay that matches the type chosen above.
                placeCategoryValueFilterItem = ListFilterItem.CreateFilterItemWithAction("placeCategoryValue", viewModel.LabelCategory, "ic_art_control_intervall", OnPlaceCategoryFilterTapped);
                filter.Add(placeCategoryValueFilterItem);

                
            }

            #endregion


        }

        private void OnPlaceCategoryFilterTapped()
        {
            // If the value is neither label, the tap does nothing.
            var selectedType = placeCategoryTypeFilterItem.EntryValue?.ToString();

            if(selectedType == viewModel.LabelCategory)
            {
                // Relies on the category overlay created during the first OnAppearing.
                inspectionCategorySelectionOverlayContentView.Show(OnCategorySelected);
            }
            else if(selectedType == viewModel.LabelPlace)
            {
                placeSelectionOverlayContentView.Show(OnPlaceSelected);
            }
        }

        private void OnPlaceCategorySelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Reacts only when the displayed text changes, not to other property changes.
            if(eventArgs.PropertyName == "Text")
            {
                // Relabels the value item to the chosen type and clears the earlier pick, since a
                // place name no longer fits once category is chosen, or the reverse.
                placeCategoryValueFilterItem.EntryContentView.Label = placeCategoryTypeFilterItem.EntryValue?.ToString();
                placeCategoryValueFilterItem.EntryValue = string.Empty;
                placeCategoryValueFilterItem.EntryContentView.Entry = string.Empty;
                viewModel.PlaceId = 0;
                // PlaceId 0 with CategoryId 1 is the same reset state that OnFilterList uses when
                // no filter is selected.
                viewModel.CategoryId = 1;
            }
        }

        private void OnCategorySelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var selectedItem = eventArgs.SelectedItem as RInspectionCategory;

            if(selectedItem != null)
            {
                placeCategoryValueFilterItem.EntryValue = selectedItem.Name;
                placeCategoryValueFilterItem.EntryContentView.Entry = selectedItem.Name;
                 viewModel.CategoryId = selectedItem.Id;
                // Place and category are kept exclusive: choosing one zeroes the other's id.
                viewModel.PlaceId = 0;
            }
        }

        private void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var selectedPlace = eventArgs.SelectedItem as RPlace;

            if(selectedPlace != null)
            {
                placeCategoryValueFilterItem.EntryValue = selectedPlace.pName;
                placeCategoryValueFilterItem.EntryContentView.Entry = selectedPlace.pName;
                
                // pId is text; if it does not parse, PlaceId becomes 0.
                int.TryParse(selectedPlace.pId, out int placeId);
                viewModel.PlaceId = placeId;
                viewModel.CategoryId = 0;
            }
        }

        private async Task<List<object>> OnFilterList(List<ListFilterItem> selectedFilter)
        {
            if(!wasPageInitialized)
            {
                // Returns null before the first load; the list is updated through UpdateList,
                // never through the return value.
                return null;
            }
            viewModel.IsBusy = true;
            await Task.Delay(100);

            if(!selectedFilter.Any())
            {
                // An empty selection brings back the reset place/category state before reloading.
                viewModel.CategoryId = 1;
                viewModel.PlaceId = 0;
            }

            // Reloads from the view model, which also shows the full list, clears the search text
            // and sets IsBusy false; the steps below then replace that list.
            await RefreshList();

            // Only the first order item is used; its Value decides between DESC and ascending.
            var orderItem = selectedFilter.FirstOrDefault(f => f.Type == "order");
            IEnumerable<RInspectionMaintenanceLogDetails> filteredList = viewModel.AllMaintenanceLogItems;

            if(orderItem != null)
            {
                try
                {
                    // Sorts by the property named in the order item through reflection; if no such
                    // property exists, every key is null and the order does not change.
                    filteredList = orderItem.Value == "DESC" ? filteredList.OrderByDescending(i => i.GetType().GetProperty(orderItem.Property)?.GetValue(i, null)) : filteredList.OrderBy(i => i.GetType().GetProperty(orderItem.Property)?.GetValue(i, null));
                }
                catch (Exception e)
                {
                    SentryService.Log(e, SentryLevel.Error);
                }
            }

            var activeFilters = selectedFilter
                .Where(f => f.Type != "order").ToList();

            if(activeFilters.Any())
            {
                // Status, Type
                var filterItem =  activeFilters.FirstOrDefault(i => i.EntryLabel == viewModel.LabelStatus);
                if(filterItem != null)
                {
                    var filterValue = filterItem.Value;
                    // Exact text match against the localized status, e.g. a filter value "Open"
                    // keeps only logs whose LocalizedStatus is "Open".
                    filteredList = filteredList.Where(i => i.LocalizedStatus == filterValue);
                }

                filterItem =  activeFilters.FirstOrDefault(i => i.EntryLabel == viewModel.LabelType);
                if(filterItem != null)
                {
                    var filterValue = filterItem.Value;
                    filteredList = filteredList.Where(i => i.LocalizedType == filterValue);
                }


            }
            

            UpdateList(filteredList);
            viewModel.IsBusy = false;
            return null;
        }

        

        private void UpdateList(IEnumerable<RInspectionMaintenanceLogDetails> items = null)
        {
            // Without arguments, it shows every loaded log and drops any sort or filter applied by
            // OnFilterList.
            listSelectionOverlayContentView.InitializeAndShow("", items ?? viewModel.AllMaintenanceLogItems, OnMaintenanceLogSelected);
        }

        private void OnMaintenanceLogSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var selectedItem = eventArgs.SelectedItem;
            var selectedMaintenanceLog = selectedItem as RInspectionMaintenanceLogDetails;

            if(selectedMaintenanceLog != null)
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    viewModel.IsBusy = true;
                    await Task.Delay(100);

                    // The details page is opened by the log's Id, not with the list object.
                    var page = new InspectionMaintenanceLogDetailsPage(selectedMaintenanceLog.Id);
                    await Navigation.PushAsync(page);

                    viewModel.IsBusy = false;
                });
            }
        }

        async void OnLoadMoreMaintenanceLogs(object sender, EventArgs eventArgs)
        {
            // Text that does not parse gives 0, which fails the check below.
            int.TryParse(viewModel.MaintenanceLogCount, out int number);
            if (number < 1)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelInvalidValue, viewModel.LabelOk);
                return;
            }

            viewModel.IsBusy = true;
            await Task.Delay(100);
            // The response is not checked; the list shows whatever the view model holds
            // afterwards, unfiltered.
            await viewModel.LoadMaintenanceLogsPaged();
            UpdateList();
            viewModel.IsBusy = false;
        }

        void OnMaintenanceLogCountChanged(object sender, EventArgs eventArgs)
        {
            if (!string.IsNullOrWhiteSpace(viewModel.MaintenanceLogCount))
            {
                // Rounds the typed count up to a whole number, e.g. text parsed as 2.3 becomes
                // "3"; text that does not parse becomes "0", which load-more then rejects. Writing
                // the result back may raise this handler again, but a whole number stays the same.
                float.TryParse(viewModel.MaintenanceLogCount, out float number);
                number = (float)Math.Ceiling(number);
                viewModel.MaintenanceLogCount = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Shared by pull-to-refresh, later appearances and OnFilterList; it leaves the full list
        /// shown with an empty search and the refresh indicator stopped.
        /// </summary>
        private async Task RefreshList()
        {
            viewModel.IsBusy = true;
            await Task.Delay(100);
            await viewModel.RefreshMaintenanceLogs();
            UpdateList();
            listSelectionOverlayContentView.SetSearchText(string.Empty);
            listSelectionOverlayContentView.EnableRefreshState(false);
            viewModel.IsBusy = false;
        }
    }
}
