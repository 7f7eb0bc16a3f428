/*
 * Builds the cards of a measure overview for one place. Load first awaits MeasureManager's
 * statistics request for PlaceObjectId, then reads RMeasureStatistic and RMeasureStatisticTypes
 * rows from Realm. The cards come out in a fixed order: an aggregate "all" card, then OPEN,
 * WARNING, OVERDUE, DONE and DECLINED. Any status with no row, or with no types, is skipped. Every
 * card shares the same list instance and the same tap callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Measures;
using quaveTix.UI;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.iOS.UI.ViewModel
{
    public class MeasureStatisticsViewModel : BaseViewModel
    {
        /// <summary>
        /// Each Label property looks up its key again on every get, so no localized text is cached.
        /// </summary>
        public string LabelMeasureOverview
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("measure_overview");
            }
        }

        public string LabelLoadingError
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_error_while_loading_data");
            }
        }

        public string LabelAll
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("survey_overview_filter_all");
            }
        }

        public string LabelOpen
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_open");
            }
        }

        public string LabelWarning
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("measures_progress_warning");
            }
        }

        public string LabelOverdue
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_overdue");
            }
        }

        public string LabelDone
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("measures_progress_done");
            }
        }

        public string LabelDeclined
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("measures_progress_declined");
            }
        }

        /// <summary>
        /// The place whose statistics Load requests; the constructor may replace it with the
        /// globally selected place.
        /// </summary>
        public string PlaceObjectId { get; set; }

        /// <summary>
        /// Backing field for IsDataAvailable; Load never sets it.
        /// </summary>
        bool isDataAvailable;

        /// <summary>
        /// A null, empty or whitespace id falls back to the current global place, but only when one
        /// is selected; otherwise the given value stays as it is, so "" remains "".
        /// </summary>
        public MeasureStatisticsViewModel(string placeObjectId)
        {
            PlaceObjectId = placeObjectId;

            if (string.IsNullOrWhiteSpace(PlaceObjectId) && GlobalSettings.Instance.IsCurrentlyAPlaceSelected)
            {
                PlaceObjectId = GlobalSettings.Instance.CurrentPlaceObjectId;
            }
        }

        /// <summary>
        /// The callback is stored on each card as OnTapped. If no rows match, the result is an
        /// empty list.
        /// </summary>
        public async Task<List<MeasureStatisticItem>> Load(System.Action<List<ListFilterItem>> onStatisticTapped)
        {
            // The source is completed synchronously just before it is awaited, so awaiting its
            // task simply hands back the finished list.
            TaskCompletionSource<List<MeasureStatisticItem>> taskCompletionSource = new TaskCompletionSource<List<MeasureStatisticItem>>();

            // This must complete before the Realm queries below, which read whatever statistics
            // rows exist at that point.
            await MeasureManager.Instance.GetMeasureStatistics(PlaceObjectId);

            List<MeasureStatisticItem> measureStatisticItems = new List<MeasureStatisticItem>();

            var realm = DBManager.GetInstance();

            // Only statistics that have a types record count toward the aggregate header number.
            var measureStatistics = realm.All<RMeasureStatistic>().Where(s => s.types != null).ToList();

            if (measureStatistics.Any())
            {
                // Unfiltered: the role counts add up every types row in Realm, not just those
                // linked to the statistics selected above.
                var measureStatisticTypes = realm.All<RMeasureStatisticTypes>().ToList();

                // For example, statistics with number 3 and 5 give the header "8 " followed by
                // LabelAll. Status is empty because this card stands for no single status.
                var measureStatistic = new MeasureStatisticItem
                {
                    LabelHeader = measureStatistics.Sum(s => s.number).ToString() + " " + LabelAll,
                    InitiatorCount = measureStatisticTypes.Sum(t => t.initiator),
                    ResponsibleCount = measureStatisticTypes.Sum(t => t.responsible),
                    ExecutionCount = measureStatisticTypes.Sum(t => t.execution),
                    ControlCount = measureStatisticTypes.Sum(t => t.control),
                    BackgroundColor = Color.FromHex("#95a5a6"),
                    HeaderImageSource = "ic_modul_massnahmenv",
                    Status = string.Empty,
                    StatusLabel = LabelAll,
                    Items = measureStatisticItems,
                    OnTapped = onStatisticTapped
                };

                // Items of this card and of every later card is this same list, so each card ends
                // up holding the full set, itself included.
                measureStatisticItems.Add(measureStatistic);
            }

            // Only the first row with a given gmStatus is used. When none matches, ?. yields null
            // and the card is skipped.
            var statistic = realm.All<RMeasureStatistic>().FirstOrDefault(s => s.gmStatus == "OPEN");

            // A row whose types is null is skipped as well, even if its number is nonzero.
            if (statistic?.types != null)
            {
                var measureStatistic = new MeasureStatisticItem
                {
                    LabelHeader = statistic.number.ToString() + " " + LabelOpen,
                    InitiatorCount = statistic.types.initiator,
                    ResponsibleCount = statistic.types.responsible,
                    ExecutionCount = statistic.types.execution,
                    ControlCount = statistic.types.control,
                    BackgroundColor = Colors.ChecklistHexColorOpen,
                    HeaderImageSource = "measure_open",
                    Status = "OPEN",
                    StatusLabel = LabelOpen,
                    Items = measureStatisticItems,
                    OnTapped = onStatisticTapped
                };

                measureStatisticItems.Add(measureStatistic);
            }

            // The same variable is reused for each status, and the order of these blocks sets the
            // order of the cards.
            statistic = realm.All<RMeasureStatistic>().FirstOrDefault(s => s.gmStatus == "WARNING");

            if (statistic?.types != null)
            {
                var measureStatistic = new MeasureStatisticItem
                {
                    LabelHeader = statistic.number.ToString() + " " + LabelWarning,
                    InitiatorCount = statistic.types.initiator,
                    ResponsibleCount = statistic.types.responsible,
                    ExecutionCount = statistic.types.execution,
                    ControlCount = statistic.types.control,
                    BackgroundColor = Colors.ChecklistHexColorWarning,
                    HeaderImageSource = "measure_warning",
                    Status = "WARNING",
                    StatusLabel = LabelWarning,
                    Items = measureStatisticItems,
                    OnTapped = onStatisticTapped
                };

                measureStatisticItems.Add(measureStatistic);
            }

            statistic = realm.All<RMeasureStatistic>().FirstOrDefault(s => s.gmStatus == "OVERDUE");

            if (statistic?.types != null)
            {
                var measureStatistic = new MeasureStatisticItem
                {
                    LabelHeader = statistic.number.ToString() + " " + LabelOverdue,
                    InitiatorCount = statistic.types.initiator,
                    ResponsibleCount = statistic.types.responsible,
                    ExecutionCount = statistic.types.execution,
                    ControlCount = statistic.types.control,
                    BackgroundColor = Colors.ChecklistHexColorOverdue,
                    HeaderImageSource = "measure_overdue",
                    Status = "OVERDUE",
                    StatusLabel = LabelOverdue,
                    Items = measureStatisticItems,
                    OnTapped = onStatisticTapped
                };

                measureStatisticItems.Add(measureStatistic);
            }

            // DONE is shown with the OK color.
            statistic = realm.All<RMeasureStatistic>().FirstOrDefault(s => s.gmStatus == "DONE");

            if (statistic?.types != null)
            {
                var measureStatistic = new MeasureStatisticItem
                {
                    LabelHeader = statistic.number.ToString() + " " + LabelDone,
                    InitiatorCount = statistic.types.initiator,
                    ResponsibleCount = statistic.types.responsible,
                    ExecutionCount = statistic.types.execution,
                    ControlCount = statistic.types.control,
                    BackgroundColor = Colors.ChecklistHexColorOk,
                    HeaderImageSource = "measure_done",
                    Status = "DONE",
                    StatusLabel = LabelDone,
                    Items = measureStatisticItems,
                    OnTapped = onStatisticTapped
                };

                measureStatisticItems.Add(measureStatistic);
            }

            // DECLINED is the last card checked, so it always ends the list when present.
            statistic = realm.All<RMeasureStatistic>().FirstOrDefault(s => s.gmStatus == "DECLINED");

            if (statistic?.types != null)
            {
                var measureStatistic = new MeasureStatisticItem
                {
                    LabelHeader = statistic.number.ToString() + " " + LabelDeclined,
                    InitiatorCount = statistic.types.initiator,
                    ResponsibleCount = statistic.types.responsible,
                    ExecutionCount = statistic.types.execution,
                    ControlCount = statistic.types.control,
                    BackgroundColor = Colors.ChecklistHexColorDeclined,
                    HeaderImageSource = "measure_declined",
                    Status = "DECLINED",
                    StatusLabel = LabelDeclined,
                    Items = measureStatisticItems,
                    OnTapped = onStatisticTapped
                };

                measureStatisticItems.Add(measureStatistic);
            }

            // The source is completed exactly once, here, so SetResult cannot find it already
            // completed.
            taskCompletionSource.SetResult(measureStatisticItems);

            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsDataAvailable
        {
            get
            {
                return isDataAvailable;
            }
            set
            {
                isDataAvailable = value;
                RaisePropertyChanged("IsDataAvailable");
            }
        }
    }
}
