/*
 * Loads the measures of one risk assessment node, narrows them by a status filter, orders them by
 * a sort choice and works out the share that is done. The constructor looks up the node in the
 * local database. LoadMeasures then fetches the full measure list: through the measure manager's
 * object ids when the node is an activity, or from the node's own measures otherwise. Every load,
 * filter change or sort change rebuilds FilteredMeasures from that stored full list, so the chosen
 * filter and sort carry over to the next load. OnMeasureCreated only marks that the next
 * LoadMeasures must reload the nodes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.Measures;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Helper;

namespace quaveTix.UI.ViewModel.RiskAssessment
{
    /// <summary>
    /// Measures of a risk assessment node or activity, filtered, sorted and with the share done.
    /// </summary>
    public class RiskAssessmentMeasureOverviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Id for every database lookup of the node; a null or blank id skips the lookup and leaves
        /// Node null.
        /// </summary>
        private readonly string _nodeId;
        private RRiskAssessmentNode _node;
        /// <summary>
        /// Full unfiltered list from the last load. AreMeasuresAvailable and both progress values
        /// count this list, not the filtered one.
        /// </summary>
        private List<RRiskAssessmentMeasure> _measures;
        private List<RRiskAssessmentMeasure> _filteredMeasures;
        /// <summary>
        /// These hold localized labels and are matched by plain string comparison against the
        /// Status and Sorting text properties below.
        /// </summary>
        private string _filterStatus;
        private string _sortingType;
        /// <summary>
        /// Set by OnMeasureCreated. The next non-activity load clears it before the reload runs, so
        /// a reload that throws is not tried again.
        /// </summary>
        private bool _isReloadRequired;

        public RiskAssessmentMeasureOverviewViewModel(string nodeId)
        {
            _nodeId = nodeId;
            _measures = new List<RRiskAssessmentMeasure>();
            _filteredMeasures = new List<RRiskAssessmentMeasure>();
            _filterStatus = StatusAll;
            _sortingType = SortingID;
            // The node is resolved here, so HeaderText and IsBottomBarVisible have values before
            // any measures are loaded.
            UpdateMeasure();
        }

        public void UpdateMeasure()
        {
            // Setting Node raises change notifications for the header, the id string and the
            // bottom bar, which all derive from it.
            Node = string.IsNullOrWhiteSpace(_nodeId) ? null : DBManager.GetInstance().Find<RRiskAssessmentNode>(_nodeId);
        }

        public async Task LoadMeasures(Action onLoaded)
        {
            var measures = new List<RRiskAssessmentMeasure>();

            try
            {
                if (Node != null && Node.IsActivity)
                {
                    List<string> objectIds = new List<string>();
                    // The ids arrive through the callback. A null list becomes empty, so the
                    // HashSet below still builds, and the result is then no measures.
                    await MeasureManager.Instance.GetRiskAssessmentMeasuresByActId(Node.plId.ToString(), Node.id, Node.modeNo,
                        ids => objectIds = ids ?? new List<string>());

                    var ids = new HashSet<string>(objectIds);
                    // Reads every stored measure and keeps those whose objectId the manager
                    // returned. The HashSet makes each membership check a single lookup.
                    measures = DBManager.GetInstance().All<RRiskAssessmentMeasure>().ToList().Where(m => ids.Contains(m.objectId)).ToList();
                }
                else
                {
                    // Only the non-activity path reloads. After the node manager reloads,
                    // UpdateMeasure looks the node up again so that Node.measures includes the
                    // newly created measure.
                    if (_isReloadRequired)
                    {
                        _isReloadRequired = false;
                        await RiskAssessmentNodeManager.Instance.ReloadLastNodes();
                        UpdateMeasure();
                    }

                    if (Node != null)
                    {
                        measures = Node.measures.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the message is logged and the page continues with an empty
                // list, because measures is only replaced by a query that completes.
                Logger.WriteLine(ex.Message);
            }

            // The list is replaced and its derived properties are announced even after a failure,
            // so counts and progress never stay from an earlier load.
            _measures = measures;
            RaisePropertyChanged(nameof(AreMeasuresAvailable));
            RaisePropertyChanged(nameof(MeasureProgress));
            RaisePropertyChanged(nameof(MeasureProgressText));
            UpdateFilteredMeasures();

            // Runs after FilteredMeasures has been rebuilt, so the caller already sees the final
            // list.
            onLoaded?.Invoke();
        }

        public async Task LoadMeasure(int id)
        {
            // Errors reported by the manager go to the log. A null result sets MeasureObjectId to
            // null. No change notification is raised, so callers read the value after awaiting
            // this method.
            RMeasureDetail measure = await MeasureManager.Instance.GetById(id, message => Logger.WriteLine(message));
            MeasureObjectId = measure?.ObjectId;
        }

        public void OnMeasureCreated(string measureObjectId, bool success, bool isCreated)
        {
            // Both flags must be true, meaning the save worked and produced a new measure; edits
            // of existing measures don't force a reload.
            if (success && isCreated)
            {
                _isReloadRequired = true;
            }
        }

        public void FilterMeasures(string status)
        {
            // Null, blank or the localized Cancel label keeps the current filter, but the list is
            // still rebuilt.
            if (!string.IsNullOrWhiteSpace(status) && status != Cancel)
            {
                _filterStatus = status;
            }

            UpdateFilteredMeasures();
        }

        public void SortMeasures(string type)
        {
            if (!string.IsNullOrWhiteSpace(type) && type != Cancel)
            {
                _sortingType = type;
            }

            UpdateFilteredMeasures();
        }

        private void UpdateFilteredMeasures()
        {
            IEnumerable<RRiskAssessmentMeasure> measures = _measures;

            // Done keeps only done measures, Open also keeps warning measures, and Overdue keeps
            // overdue ones. Any other label, such as StatusAll, applies no filter.
            if (_filterStatus == StatusDone)
            {
                measures = measures.Where(m => m.status == RMeasureDetail.MEASURE_STATUS_DONE);
            }
            else if (_filterStatus == StatusOpen)
            {
                measures = measures.Where(m => m.status == RMeasureDetail.MEASURE_STATUS_OPEN || m.status == RMeasureDetail.MEASURE_STATUS_WARNING);
            }
            else if (_filterStatus == StatusOverdue)
            {
                measures = measures.Where(m => m.status == RMeasureDetail.MEASURE_STATUS_OVERDUE);
            }

            // Sorting by status compares the localized StatusText and breaks ties by id. Any
            // unknown sort label falls back to id order. Example: ids 3, 1, 2 whose texts are
            // Open, Done, Open come out as 1, 2, 3 when "Done" sorts before "Open".
            if (_sortingType == SortingTitle)
            {
                measures = measures.OrderBy(m => m.title);
            }
            else if (_sortingType == SortingStatus)
            {
                measures = measures.OrderBy(m => m.StatusText).ThenBy(m => m.id);
            }
            else
            {
                measures = measures.OrderBy(m => m.id);
            }

            // ToList runs the deferred filter and sort once, so the bound list doesn't re-evaluate
            // the query.
            FilteredMeasures = measures.ToList();
        }

        public RRiskAssessmentNode Node
        {
            get => _node;
            private set
            {
                _node = value;
                RaisePropertyChanged(nameof(Node));
                RaisePropertyChanged(nameof(HeaderText));
                RaisePropertyChanged(nameof(AssessmentIdAndIdString));
                RaisePropertyChanged(nameof(IsBottomBarVisible));
            }
        }

        public List<RRiskAssessmentMeasure> FilteredMeasures
        {
            get => _filteredMeasures;
            private set
            {
                _filteredMeasures = value;
                RaisePropertyChanged(nameof(FilteredMeasures));
            }
        }

        public string MeasureObjectId { get; private set; }

        public string HeaderText => Node?.text;

        public string AssessmentIdAndIdString => Node?.AssessmentIdAndIdString;

        public bool AreMeasuresAvailable => _measures.Any();

        /// <summary>
        /// Percentage of done measures. For example, 3 of 4 done gives 3 * 100.0 / 4 = 75.0. The
        /// empty case returns 0 instead of dividing by zero.
        /// </summary>
        public double MeasureProgress => _measures.Any()
            ? _measures.Count(m => m.status == RMeasureDetail.MEASURE_STATUS_DONE) * 100.0 / _measures.Count
            : 0;

        /// <summary>
        /// Example: 3 done of 4 gives "3/4 " followed by the localized done label.
        /// </summary>
        public string MeasureProgressText => $"{_measures.Count(m => m.status == RMeasureDetail.MEASURE_STATUS_DONE)}/{_measures.Count} {StatusDone}";

        /// <summary>
        /// The bottom bar needs a loaded node that is not read-only and the user's right to edit
        /// measures.
        /// </summary>
        public bool IsBottomBarVisible => Node != null && !Node.readOnly && UserRightManager.HasRight("urEditMeasure", false);

        /// <summary>
        /// Localized page texts are read again on each access. StatusDone also serves as the filter
        /// key and as the suffix of the progress text.
        /// </summary>
        public string MeasureOverview => Localize.GetString("measure_overview");
        public string NoMeasuresFound => Localize.GetString("manager_load_for_ui_no_elements");
        public string MeasureNotFound => Localize.GetString("measure_not_found");
        public string FilterMessageTitle => Localize.GetString("checklist_filter_headline");
        public string SortingMessageTitle => Localize.GetString("checklist_sorting_headline");
        public string SortingID => Localize.GetString("common_label_id");
        public string SortingTitle => Localize.GetString("common_label_title");
        public string SortingStatus => Localize.GetString("Status");
        public string StatusAll => Localize.GetString("checklist_filter_none");
        public string StatusDone => Localize.GetString("measures_progress_done");
        public string StatusOpen => Localize.GetString("common_label_open");
        public string StatusOverdue => Localize.GetString("common_label_overdue");
        public string Cancel => Localize.GetString("Cancel");
        public string Error => Localize.GetString("Error");
        public string Ok => Localize.GetString("Ok");
    }
}
