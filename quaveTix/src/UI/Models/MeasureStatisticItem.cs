/*
 * View model for one expandable row of measure statistics. It holds a count per role (initiator,
 * responsible, execution, control), derives an enabled flag from each count, and exposes commands
 * created in the constructor. A tap on a role or on "all" builds a filter list of four role items
 * followed by one status item and passes it to OnTapped. A tap on the header collapses the sibling
 * rows listed in Items and toggles this one. Labels are looked up through Localize on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LocalizationPortableLib;

using Xamarin.Forms;

namespace quaveTix.UI.Models
{
    public class MeasureStatisticItem : BaseViewModel
    {
        #region fields

        Color backgroundColor;

        bool isExpanded;

        string headerImageSource;
        string labelHeader;

        int initiatorCount;
        int responsibleCount;
        int executionCount;
        int controlCount;

        #endregion

        #region properties

        public string Status { get; set; }
        /// <summary>
        /// Used by CreateStatusFilter: Status becomes the filter's starting Value and StatusLabel
        /// its shown entry.
        /// </summary>
        public string StatusLabel { get; set; }

        /// <summary>
        /// Sibling rows of the same list; may contain this item, which ExpandTapped skips.
        /// </summary>
        public List<MeasureStatisticItem> Items { get; set; }
        /// <summary>
        /// Receives the filter list built by a tap; if it is null, a tap builds the list and
        /// nothing more happens.
        /// </summary>
        public Action<List<ListFilterItem>> OnTapped { get; set; }

        #endregion

        /// <summary>
        /// Each command wraps a parameterless private handler, so any CommandParameter supplied by
        /// the view is ignored.
        /// </summary>
        public MeasureStatisticItem()
        {
            OnExpandTapped = new Command(ExpandTapped);
            OnAllTapped = new Command(AllTapped);
            OnInitiatorTapped = new Command(InitiatorTapped);
            OnResponsibleTapped = new Command(ResponsibleTapped);
            OnExecutionTapped = new Command(ExecutionTapped);
            OnControlTapped = new Command(ControlTapped);
        }

        private void ExpandTapped()
        {
            // Every other row in Items is collapsed before this row flips, so after a tap at most
            // this row is open among them. With Items null, only this row toggles.
            if (Items != null)
            {
                foreach (MeasureStatisticItem item in Items)
                {
                    if (item != this)
                    {
                        item.IsExpanded = false;
                    }
                }
            }

            // If this row was already open, the flip closes it and leaves every row in Items
            // closed.
            IsExpanded = !IsExpanded;
        }

        private void AllTapped()
        {
            // Enabled when the four counts sum above zero. For example, counts 0, 2, 0 and 1 sum
            // to 3, so the tap builds filters with all four roles set to "true".
            if (!IsAllEnabled)
                return;

            List<ListFilterItem> filterItems = CreateRoleFilter (true, true, true, true);
            filterItems.Add(CreateStatusFilter());
            // The status filter is appended last, so OnTapped receives five items: the four roles,
            // then status.
            OnTapped?.Invoke(filterItems);
        }

        private void InitiatorTapped()
        {
            // These guards keep a tap on a role with a zero count from producing a filter; the
            // role filter built here sets only the initiator flag.
            if (!IsInitiatorEnabled)
                return;

            List<ListFilterItem> filterItems = CreateRoleFilter(true, false, false, false);
            filterItems.Add (CreateStatusFilter());
            OnTapped?.Invoke(filterItems);
        }

        private void ResponsibleTapped()
        {
            if (!IsResponsibleEnabled)
                return;

            List<ListFilterItem> filterItems = CreateRoleFilter(false, true, false, false);
            filterItems.Add (CreateStatusFilter());
            OnTapped?.Invoke(filterItems);
        }

        private void ExecutionTapped()
        {
            if (!IsExecutionEnabled)
                return;

            List<ListFilterItem> filterItems = CreateRoleFilter(false, false, true, false);
            filterItems.Add(CreateStatusFilter());
            OnTapped?.Invoke(filterItems);
        }

        private void ControlTapped()
        {
            if (!IsControlEnabled)
                return;

            List<ListFilterItem> filterItems = CreateRoleFilter(false, false, false, true);
            filterItems.Add(CreateStatusFilter());
            OnTapped?.Invoke(filterItems);
        }

        /// <summary>
        /// Always yields four TYPE_ROLE items in a fixed order: initiator, responsible, execution,
        /// control. Each value is the bool text in lower case, "true" or "false", and
        /// IgnoreBadgeCheckmark is set on each.
        /// </summary>
        private List<ListFilterItem> CreateRoleFilter(bool initiator, bool responsiblePerson, bool executor, bool controller)
        {
            List<ListFilterItem> filterItems = new List<ListFilterItem>();

            var filterItem = ListFilterItem.CreateFilterItem("initiator", ListFilterItem.TYPE_ROLE, initiator.ToString().ToLower());
            filterItem.IgnoreBadgeCheckmark = true;
            filterItems.Add(filterItem);
            filterItem = ListFilterItem.CreateFilterItem("responsible", ListFilterItem.TYPE_ROLE, responsiblePerson.ToString().ToLower());
            filterItem.IgnoreBadgeCheckmark = true;
            filterItems.Add(filterItem);
            filterItem = ListFilterItem.CreateFilterItem("execution", ListFilterItem.TYPE_ROLE, executor.ToString().ToLower());
            filterItem.IgnoreBadgeCheckmark = true;
            filterItems.Add(filterItem);
            filterItem = ListFilterItem.CreateFilterItem("control", ListFilterItem.TYPE_ROLE, controller.ToString().ToLower());
            filterItem.IgnoreBadgeCheckmark = true;
            filterItems.Add(filterItem);

            return filterItems;
        }

        private ListFilterItem CreateStatusFilter()
        {
            // Pairs a localized label with a status code: the label is the key the user sees and
            // picks, and the code is what goes into Value.
            var tmpDict = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(LabelOpen, "OPEN"),
                new KeyValuePair<string, string>(LabelWarning, "WARNING"),
                new KeyValuePair<string, string>(LabelOverdue, "OVERDUE"),
                new KeyValuePair<string, string>(LabelDone, "DONE"),
                new KeyValuePair<string, string>(LabelDeclined, "DECLINED"),
            };
            // Sorting by the localized label makes the order depend on the language. "All" is
            // inserted afterwards at index 0 so it stays first, with an empty value. Two statuses
            // with the same translated label would make the Dictionary constructor throw on the
            // duplicate key.
            tmpDict = tmpDict.OrderBy(kvp => kvp.Key).ToList();
            tmpDict.Insert(0, new KeyValuePair<string, string>(LabelAll, string.Empty));
            // Status becomes the starting Value and StatusLabel the shown entry, so the filter
            // starts on this row's current status.
            return ListFilterItem.CreateFilterItemWithListEntry(
               "status", ListFilterItem.TYPE_LIST, false, LabelStatus,
               "ic_art_grau", new Dictionary<string, string>(tmpDict), Status, StatusLabel);
        }

        #region properties

        /// <summary>
        /// BackgroundColor notifies on change; HeaderColor and ItemColor are fixed and never
        /// notify.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                backgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        public Color HeaderColor
        {
            // Translucent white: alpha CC is about 80% opacity, and ItemColor's 99 is about 60%.
            get { return Color.FromHex("#CCFFFFFF"); }
        }

        public Color ItemColor
        {
            get { return Color.FromHex("#99FFFFFF"); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
                // ExpanderImageSource depends on IsExpanded, so it is re-announced here.
                RaisePropertyChanged(nameof(ExpanderImageSource));
            }
        }

        public string ExpanderImageSource
        {
            get
            {
                if (IsExpanded)
                    return "ic_expand_less";

                return "ic_expand_more";
            }
        }

        public string HeaderImageSource
        {
            get { return headerImageSource; }
            set
            {
                headerImageSource = value;
                RaisePropertyChanged(nameof(HeaderImageSource));
            }
        }

        public string LabelHeader
        {
            get { return labelHeader; }
            set
            {
                labelHeader = value;
                RaisePropertyChanged(nameof(LabelHeader));
            }
        }

        public int InitiatorCount
        {
            get { return initiatorCount; }
            set
            {
                initiatorCount = value;
                RaisePropertyChanged(nameof(InitiatorCount));
                // Each count setter also announces the matching enabled flag, since that flag is
                // derived from the count.
                RaisePropertyChanged(nameof(IsInitiatorEnabled));
            }
        }

        public int ResponsibleCount
        {
            get { return responsibleCount; }
            set
            {
                responsibleCount = value;
                RaisePropertyChanged(nameof(ResponsibleCount));
                RaisePropertyChanged(nameof(IsResponsibleEnabled));
            }
        }

        public int ExecutionCount
        {
            get { return executionCount; }
            set
            {
                executionCount = value;
                RaisePropertyChanged(nameof(ExecutionCount));
                RaisePropertyChanged(nameof(IsExecutionEnabled));
            }
        }

        public int ControlCount
        {
            get { return controlCount; }
            set
            {
                controlCount = value;
                RaisePropertyChanged(nameof(ControlCount));
                RaisePropertyChanged(nameof(IsControlEnabled));
            }
        }

        #endregion

        #region true/false dependent on count

        public bool IsAllEnabled
        {
            get
            {
                // Sum of all four counts; any role with a positive count enables it.
                return (InitiatorCount + ResponsibleCount + ExecutionCount + ControlCount) > 0;
            }
        }

        public bool IsInitiatorEnabled
        {
            get
            {
                // A zero or negative count disables the role.
                return InitiatorCount > 0;
            }
        }

        public bool IsResponsibleEnabled
        {
            get
            {
                return ResponsibleCount > 0;
            }
        }

        public bool IsExecutionEnabled
        {
            get
            {
                return ExecutionCount > 0;
            }
        }

        public bool IsControlEnabled
        {
            get
            {
                return ControlCount > 0;
            }
        }

        #endregion

        #region labels

        public string LabelAll
        {
            get
            {
                // Fetched from Localize on every read rather than cached, so the text follows
                // whatever Localize returns at that moment.
                return Localize.GetString("survey_overview_filter_all");
            }
        }

        public string LabelStatus
        {
            get
            {
                return Localize.GetString("Status");
            }
        }

        public string LabelOpen
        {
            get
            {
                return Localize.GetString("common_label_open");
            }
        }

        public string LabelWarning
        {
            get
            {
                return Localize.GetString("measures_progress_warning");
            }
        }

        public string LabelOverdue
        {
            get
            {
                return Localize.GetString("common_label_overdue");
            }
        }

        public string LabelDone
        {
            get
            {
                return Localize.GetString("measures_progress_done");
            }
        }

        public string LabelDeclined
        {
            get
            {
                return Localize.GetString("measures_progress_declined");
            }
        }

        public string LabelInitiator
        {
            get
            {
                return Localize.GetString("measures_person_initiator");
            }
        }

        public string LabelResponsiblePerson
        {
            get
            {
                return Localize.GetString("measures_person_responsible");
            }
        }

        public string LabelExecutor
        {
            get
            {
                return Localize.GetString("measures_person_executive");
            }
        }

        public string LabelController
        {
            get
            {
                return Localize.GetString("measures_person_controlling");
            }
        }

        #endregion

        #region ICommand


        public ICommand OnExpandTapped { get; set; }

        public ICommand OnAllTapped { get; set; }

        public ICommand OnInitiatorTapped { get; set; }

        public ICommand OnResponsibleTapped { get; set; }

        public ICommand OnExecutionTapped { get; set; }

        public ICommand OnControlTapped { get; set; }

        #endregion
    }
}
