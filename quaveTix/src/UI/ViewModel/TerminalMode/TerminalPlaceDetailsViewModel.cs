/*
 * Builds the list of module entries a terminal user can open for a place, grouped under coloured
 * headers. For each module, the constructor checks a license setting that must read "true" plus
 * user rights or a manager access check, and adds the group only when these pass. It also tracks a
 * list of attachment ids, whose count feeds a localized counter label. Its refresh command runs a
 * reload callback supplied by the page.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.Labels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.TerminalMode
{
    public class TerminalPlaceDetailsViewModel : BaseViewModel
    {
        private bool isRefreshing;

        private Command refreshCommand;

        private IList<string> attachmentObjectIds;

        private int attachmentCount;

        private ObservableCollection<Group> groupedItems;

        private readonly Func<Task> reload;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// The command is built once and reused. The reload callback is optional; when it is null,
        /// the command only toggles IsRefreshing.
        /// </summary>
        public ICommand RefreshCommand
        {
            get => refreshCommand ??
                   (refreshCommand = new Command(() =>
                   {
                       IsRefreshing = true;
                       reload?.Invoke();
                       IsRefreshing = false;
                   }));
        }

        /// <summary>
        /// The private setter copies the new list's Count into AttachmentCount before notifying, so
        /// the count and the label follow every reassignment.
        /// </summary>
        public IList<string> AttachmentObjectIds
        {
            get => attachmentObjectIds;
            private set
            {
                attachmentObjectIds = value;
                AttachmentCount = AttachmentObjectIds.Count;
                RaisePropertyChanged(nameof(AttachmentObjectIds));
            }
        }

        public int AttachmentCount
        {
            get => attachmentCount;
            set
            {
                attachmentCount = value;
                RaisePropertyChanged(nameof(AttachmentCount));
                // AttachmentsCountLabel embeds the count, so it is re-raised together with it; for
                // example, a count of 3 yields the localized label followed by "(3)".
                RaisePropertyChanged(nameof(AttachmentsCountLabel));
            }
        }

        public ObservableCollection<Group> GroupedItems
        {
            get => groupedItems;
            set
            {
                groupedItems = value;
                RaisePropertyChanged(nameof(GroupedItems));
            }
        }

        public TerminalPlaceDetailsViewModel(Func<Task> reloadCallback)
        {
            // The list is assigned through the setter, so AttachmentCount starts at 0 and the
            // counter label is raised.
            AttachmentObjectIds = new List<string>();
            reload = reloadCallback;

            GroupedItems = new ObservableCollection<Group>();

            // The risk assessment group is filled first and kept only if at least one entry
            // qualifies.
            var riskAssessmentGroup = new Group(LabelRiskAssessment, Colors.ModuleGBU);
            var gBULicense = SettingManager.GetValue("gbuLicense", "");
            // License settings are compared with the exact string "true". A missing setting
            // defaults to empty, which turns the module off.
            if (gBULicense == "true")
            {
                // The two risk assessment entries are independent: editing needs the urGbuUse
                // right, and the workplace view needs manager access. Either, both or neither may
                // appear.
                if (UserRightManager.HasRight("urGbuUse", false))
                {
                    riskAssessmentGroup.Add(new TerminalModules { Title = LabelEditRiskAssessment });
                }

                if (RiskAssessmentManager.Instance.HasUserRiskAssessmentAccess())
                {
                    riskAssessmentGroup.Add(new TerminalModules { Title = LabelRiskAssmentWorkplace });
                }
            }

            // An empty group is dropped, so a license without the matching rights shows no header.
            if (riskAssessmentGroup.Any())
            {
                GroupedItems.Add(riskAssessmentGroup);
            }

            var inspectionLicense = SettingManager.GetValue("inspectionLicense", "");
            // Inspection always adds both of its entries together once the license and the right
            // are present.
            if (inspectionLicense == "true" && UserRightManager.HasRight("urInspectionShow", false))
            {
                var inspectionGroup = new Group(LabelInspection, Colors.ModuleInspection)
                {
                    new TerminalModules { Title = LabelInspectionOverview },
                    new TerminalModules { Title = LabelInspectionObjects }
                };
                GroupedItems.Add(inspectionGroup);
            }

            var suggestionLicense = SettingManager.GetValue("suggestionLicense", "");
            if (suggestionLicense == "true" && SuggestionManager.Instance.IsSuggestionAccessEnabled())
            {
                var suggestionGroup = new Group(LabelSuggestion, Colors.ModuleKVP)
                {
                    new TerminalModules { Title = LabelNewSuggestion }
                };
                GroupedItems.Add(suggestionGroup);
            }

            // The incident module reads the "accidentLicense" key and takes its header from the
            // LabelManager common labels rather than from Localize.
            var incidentLicense = SettingManager.GetValue("accidentLicense", string.Empty);
            if (incidentLicense == "true" && IncidentManagementManager.Instance.IsQuickEntryAllowed())
            {
                var incidentGroup = new Group(LabelManager.Instance.GetLabel<RCommonLabels>("UserAccident", false), Colors.ModuleMedical)
                {
                    new TerminalModules { Title = LabelIncidentQuickEntry }
                };
                GroupedItems.Add(incidentGroup);
            }
        }

        /// <summary>
        /// Titles come either from LabelManager label tables or from Localize resources, and each
        /// is resolved on every read.
        /// </summary>
        public string LabelRiskAssessment => LabelManager.Instance.GetLabel<RCommonLabels>("UserGbu", false);

        public string LabelEditRiskAssessment => LabelManager.Instance.GetLocalizedLabel("risk_assessment_edit_risk_assessment", false);

        public string LabelNewSuggestion => LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion", false);

        public string AttachmentsCountLabel => $"{Localize.GetString("terminal_mode_attachments_counter_label")} ({AttachmentCount})";

        public string LabelRiskAssmentWorkplace => Localize.GetString("risk_assessment_view_per_workplace");

        public string LabelInspection => Localize.GetString("terminal_mode_group_title_inspection");

        public string LabelInspectionOverview => Localize.GetString("terminal_mode_inspection_overview_title");

        public string LabelInspectionObjects => Localize.GetString("terminal_mode_inspection_objects_title");

        public string LabelSuggestion => Localize.GetString("terminal_mode_group_title_suggestion");

        public string LabelIncidentQuickEntry => LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle", false);


        /// <summary>
        /// A group is itself the collection of its entries; its name and colour for the header can
        /// be set only through the constructor.
        /// </summary>
        public class Group : ObservableCollection<TerminalModules>
        {
            public string GroupName { get; private set; }

            public Color ModuleColor { get; private set; }

            public Group(string groupName, Color color)
            {
                GroupName = groupName;
                ModuleColor = color;
            }
        }

        /// <summary>
        /// Holds only the title text shown for one entry.
        /// </summary>
        public class TerminalModules
        {
            public string Title { get; set; }
        }
    }
}
