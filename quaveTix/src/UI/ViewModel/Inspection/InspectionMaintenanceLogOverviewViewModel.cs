/*
 * Drives a paged list of inspection maintenance logs for one object, category and place.
 * LoadMaintenanceLogsPaged asks InspectionMaintenanceLogManager to fetch a page. It then reads the
 * result back from the first RInspectionMaintenanceLogsPaged record in the local database, not
 * from the response. The loaded and total counts kept here decide whether another page exists, the
 * next page size shown in MaintenanceLogCount, and the progress values. RefreshMaintenanceLogs
 * reloads everything already loaded, starting from offset zero. Forced offline mode always takes
 * the first-load path and filters the stored logs by object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Inspection;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Inspection
{
    public class InspectionMaintenanceLogOverviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed as the object filter to every LoadPaged call; in offline mode only logs whose
        /// InventoryId equals it are kept, and a value of zero or below turns that local filter
        /// off.
        /// </summary>
        public int ObjectId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Holds every log loaded so far and is re-sorted newest first by Date at the end of each
        /// load, so appended pages merge into date order.
        /// </summary>
        public List<RInspectionMaintenanceLogDetails> AllMaintenanceLogItems { get; set; }

        public List<RInspectionMaintenanceLogDetails> ListMaintenanceLogItems { get; set; }

        /// <summary>
        /// Count of logs loaded so far and the offset for the next page; a value below 1 sends the
        /// next load down the first-page path.
        /// </summary>
        public int LoadedMaintenanceLogCount { get; set; }

        /// <summary>
        /// Total reported by the stored paged record, or the filtered loaded count when offline; it
        /// is the divisor for the progress values and the cap for the next page size.
        /// </summary>
        private int totalPagedMaintenanceLogCount = 0;

        /// <summary>
        /// Requested page size as text; it is parsed on every load, and text that does not parse
        /// counts as zero.
        /// </summary>
        private string maintenanceLogCount = "10";

        private bool areMoreMaintenanceLogsAvailable = false;

        private bool isSearchModeEnabled = false;

        /// <summary>
        /// PlaceId and CategoryId are passed unchanged to every LoadPaged call.
        /// </summary>
        public int PlaceId { get; set; } = 0;

        public int CategoryId { get; set; } = 1;

        public InspectionMaintenanceLogOverviewViewModel(int objectId)
        {
            ObjectId = objectId;
            Title = LabelMaintenanceLog;
            AllMaintenanceLogItems = new List<RInspectionMaintenanceLogDetails>();
            ListMaintenanceLogItems = new List<RInspectionMaintenanceLogDetails>();
        }

        /// <summary>
        /// Returns the response of the last LoadPaged call; when no fetch happens it returns the
        /// initial response carrying the loading-error message, whose Success only the
        /// too-many-entries dialog can change.
        /// </summary>
        public async Task<SamResponse> LoadMaintenanceLogsPaged(bool refresh = false)
        {
            var inspectionMaintenanceLogsPaged = DBManager.GetInstance().All<RInspectionMaintenanceLogsPaged>().FirstOrDefault();
            var samResponse = new SamResponse() { Message = LabelErrorLoadingData };
            // Read once so that the branch choice and the offline filtering below use the same
            // value.
            var isOfflineModeEnabled = QueueManager.IsForcedOfflineModeOn();

            int.TryParse(MaintenanceLogCount, out int convertedMaintenanceLogCount);
            
            // First-page path: the refresh flag is not consulted here, and the manager is always
            // called with offset 0 and a final argument of true.
            if (LoadedMaintenanceLogCount < 1 || isOfflineModeEnabled)
            {
                samResponse = await InspectionMaintenanceLogManager.Instance.LoadPaged(0,
                    convertedMaintenanceLogCount, ObjectId, CategoryId, PlaceId, true);

                // The stored record is read back whether or not samResponse reports success.
                inspectionMaintenanceLogsPaged = DBManager.GetInstance().All<RInspectionMaintenanceLogsPaged>().FirstOrDefault();

                if (inspectionMaintenanceLogsPaged != null)
                {
                    AllMaintenanceLogItems =
                        inspectionMaintenanceLogsPaged.MaintenanceLogs.ToList(); 

                    // Offline, only logs for this object are kept, and the total is set to that
                    // filtered count, so AreMoreMaintenanceLogsAvailable becomes false and no
                    // further page is offered.
                    if (isOfflineModeEnabled && ObjectId > 0)
                        AllMaintenanceLogItems =
                            AllMaintenanceLogItems.Where(i => i.InventoryId == ObjectId).ToList();

                    LoadedMaintenanceLogCount = AllMaintenanceLogItems.Count;
                    totalPagedMaintenanceLogCount = isOfflineModeEnabled
                        ? LoadedMaintenanceLogCount
                        : inspectionMaintenanceLogsPaged.TotalCount;
                    AreMoreMaintenanceLogsAvailable =
                        LoadedMaintenanceLogCount < totalPagedMaintenanceLogCount;
                }
                else
                    AllMaintenanceLogItems = new List<RInspectionMaintenanceLogDetails>();
            }
            else if (inspectionMaintenanceLogsPaged != null)
            {
                // Count after one more page, e.g. 20 loaded plus page size 10 gives 30.
                var newLoadedInspectionCount = LoadedMaintenanceLogCount + convertedMaintenanceLogCount;
                var tcs = new TaskCompletionSource<bool>();

                if (!refresh)
                {
                    // Warns only when a page would pass the total, e.g. total 25, loaded 20 and
                    // page 10 gives 30 > 25, so the message shows 5 remaining; Yes continues,
                    // while No skips the load and leaves Success true on the returned response.
                    if (LoadedMaintenanceLogCount > 0 && (newLoadedInspectionCount > inspectionMaintenanceLogsPaged.TotalCount))
                    {
                        var text = LabelTooManyEntries ?? "";
                        text = text.Replace("$$$", (inspectionMaintenanceLogsPaged.TotalCount - LoadedMaintenanceLogCount).ToString());

                        // The callback completes tcs, and the await below waits for the user's
                        // answer before any fetch.
                        DependencyService.Get<IMessageHelper>().DisplayAlert(LabelInfo, text, LabelYes, LabelNo, (isConfirmed) =>
                        {
                            samResponse.Success = !isConfirmed;
                            tcs.SetResult(isConfirmed);
                        });
                    }
                    else
                    {
                        // No warning is needed, so loading continues at once.
                        tcs.SetResult(true);
                    }
                }
                else
                {
                    tcs.SetResult(true);
                }

                if (await tcs.Task)
                {
                    var offset = refresh ? 0 : LoadedMaintenanceLogCount;
                    // A refresh reloads from offset 0 everything loaded so far, with at least 10
                    // entries: 25 loaded gives limit 25, while 4 loaded gives limit 10. Otherwise
                    // the next page is fetched from the current offset.
                    var limit = refresh ? LoadedMaintenanceLogCount < 10 ? 10 : LoadedMaintenanceLogCount : convertedMaintenanceLogCount;
                    samResponse = await InspectionMaintenanceLogManager.Instance.LoadPaged(
                        offset, limit, ObjectId, CategoryId, PlaceId, refresh);

                    if (samResponse.Success)
                    {
                        inspectionMaintenanceLogsPaged = DBManager.GetInstance().All<RInspectionMaintenanceLogsPaged>().FirstOrDefault();

                        if (inspectionMaintenanceLogsPaged != null)
                        {
                            if (!refresh)
                            {
                                // Capped at the total, e.g. 20 + 10 with total 25 gives 25; the
                                // logs held in the stored record are appended to the list.
                                LoadedMaintenanceLogCount = Math.Min(newLoadedInspectionCount, inspectionMaintenanceLogsPaged.TotalCount);
                                AllMaintenanceLogItems.AddRange(inspectionMaintenanceLogsPaged.MaintenanceLogs);
                            }
                            else
                            {
                                // A refresh replaces the list and takes the count from the
                                // record's Count.
                                LoadedMaintenanceLogCount = inspectionMaintenanceLogsPaged.Count;
                                AllMaintenanceLogItems =
                                    inspectionMaintenanceLogsPaged.MaintenanceLogs.ToList();
                            }

                            AreMoreMaintenanceLogsAvailable = LoadedMaintenanceLogCount < inspectionMaintenanceLogsPaged.TotalCount;
                            totalPagedMaintenanceLogCount = inspectionMaintenanceLogsPaged.TotalCount;
                        }

                        // Any successful load leaves search mode.
                        IsSearchModeEnabled = false;
                    }
                    else if (refresh)
                        AllMaintenanceLogItems = new List<RInspectionMaintenanceLogDetails>();
                }
            }

            if (AreMoreMaintenanceLogsAvailable)
            {
                // Next page size is capped at what remains, e.g. loaded 20, page 10 and total 25
                // gives "5"; when no more logs are available the text stays as it was.
                MaintenanceLogCount = LoadedMaintenanceLogCount + convertedMaintenanceLogCount > totalPagedMaintenanceLogCount
                        ? $"{totalPagedMaintenanceLogCount - LoadedMaintenanceLogCount}"
                        : $"{convertedMaintenanceLogCount}";
            }

            // Progress bindings are refreshed only once a positive total is known.
            if (totalPagedMaintenanceLogCount > 0)
            {
                RaisePropertyChanged(nameof(LoadedMaintenanceLogsProgressText));
                RaisePropertyChanged(nameof(LoadedMaintenanceLogsProgress));
            }

            AllMaintenanceLogItems = AllMaintenanceLogItems.OrderByDescending(i => i.Date).ToList();

            return samResponse;
        }

        /// <summary>
        /// Search mode is cleared first; if nothing is loaded yet, the load falls into the
        /// first-page path.
        /// </summary>
        public async Task RefreshMaintenanceLogs()
        {
            IsSearchModeEnabled = false;
            await LoadMaintenanceLogsPaged(true);
        }

        public string MaintenanceLogCount
        {
            get { return this.maintenanceLogCount; }
            set
            {
                maintenanceLogCount = value;
                RaisePropertyChanged("MaintenanceLogCount");
            }
        }

        public bool AreMoreMaintenanceLogsAvailable
        {
            get { return this.areMoreMaintenanceLogsAvailable; }
            set
            {
                areMoreMaintenanceLogsAvailable = value;
                RaisePropertyChanged("AreMoreMaintenanceLogsAvailable");
            }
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

        /// <summary>
        /// Percentage from 0 to 100, e.g. 20 of 50 gives 40; a total of zero or less returns 0
        /// instead of dividing.
        /// </summary>
        public double LoadedMaintenanceLogsProgress
        {
            get
            {
                if (totalPagedMaintenanceLogCount <= 0)
                    return 0;

                return ((double)LoadedMaintenanceLogCount / (double)totalPagedMaintenanceLogCount) * 100;
            }
        }

        public string LoadedMaintenanceLogsProgressText
        {
            get
            {
                // E.g. 20 of 50 reads "20/50" followed by the localized loaded label.
                return $"{LoadedMaintenanceLogCount}/{totalPagedMaintenanceLogCount} {LabelLoaded}";
            }
        }

        public string LabelMaintenanceLog => Localize.GetString("inspection_maintenance_log");

        public string LabelError => Localize.GetString("Error");

        public string LabelOk => Localize.GetString("Ok");

        public string LabelErrorLoadingData => Localize.GetString("common_label_error_while_loading_data");

        public string LabelLoadMoreEntries => Localize.GetString("common_label_load_more_entries");

        public string LabelCount => Localize.GetString("common_label_count");

        public string LabelInvalidValue => Localize.GetString("inspection_detail_invalid_value");

        /// <summary>
        /// Its "$$$" marker is replaced with the number of remaining logs before the text is shown
        /// in the dialog.
        /// </summary>
        public string LabelTooManyEntries => Localize.GetString("inspection_overview_too_many_entries");

        public string LabelInfo => Localize.GetString("common_label_info");

        public string LabelYes => Localize.GetString("Yes");

        public string LabelNo => Localize.GetString("No");

        public string LabelType => Localize.GetString("common_label_type");

        public string LabelDuration => Localize.GetString("group_confirmation_form_label_duration");

        public string LabelStatus => Localize.GetString("common_label_state");

        public string LabelDate => Localize.GetString("common_label_date");

        /// <summary>
        /// A colon is appended to the localized text.
        /// </summary>
        public string LabelProcessingDate => Localize.GetString("common_label_processing date") + ":";

        public string LabelAll => Localize.GetString("checklist_filter_none");

        public string LabelLoaded => Localize.GetString("common_label_loaded");

        public string LabelPlace => Localize.GetString("common_label_place");

        public string LabelCategory => Localize.GetString("common_label_category");
    }
}
