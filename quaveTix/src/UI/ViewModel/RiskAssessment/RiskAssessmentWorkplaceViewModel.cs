/*
 * Backs the risk assessment workplace documents screen. The constructor picks the place to show,
 * and LoadFileInfo reads that root place's file infos from the local database, optionally after
 * downloading them. It then splits them into groups with headers, by place or by area. FilterType
 * narrows the documents by type and OrderType chooses the grouping, and assigning the groups to
 * ListFileInfoGroups decides whether the no-entries message appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quaveTix.Core;
using quaveTix.iOS.UI.Models;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;

namespace quaveTix.UI.ViewModel.RiskAssessment
{
    public class RiskAssessmentWorkplaceViewModel : BaseViewModel
    {
        public List<int> WorkplaceIds { get; set; }

        public RPlace Place { get; set; }

        public string FilterType { get; set; }

        public string FilterName { get; set; }

        public string OrderType { get; set; }

        private List<RiskAssessmentWorkplaceFileInfoGroup> fileInfoGroups;

        private List<RiskAssessmentWorkplaceFileInfoGroup> listFileInfoGroups;

        private string labelNoEntriesFound;

        private bool isPlaceSelectionEnabled;

        public RiskAssessmentWorkplaceViewModel(string placeObjectId, bool isPlaceSelectionEnabled)
        {
            FileInfoGroups = new List<RiskAssessmentWorkplaceFileInfoGroup>();
            // Root place ids that count as workplaces. A place is accepted below only if its pId
            // is one of them.
            WorkplaceIds   = RiskAssessmentWorkplaceManager.Instance.GetWorkplaceIds();
            LabelNoEntriesFound = " ";
            FilterType = null;
            FilterName = LabelAll;
            // OrderType is compared against this localized text, so grouping by place is the
            // default.
            OrderType = LabelPlace;
            IsPlaceSelectionEnabled = isPlaceSelectionEnabled;

            // An empty or blank id falls back to the globally current place.
            placeObjectId = string.IsNullOrWhiteSpace(placeObjectId) ? GlobalSettings.Instance.CurrentPlaceObjectId : placeObjectId;

            if (!string.IsNullOrWhiteSpace(placeObjectId))
            {
                var place = DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.objectId == placeObjectId);
                // Example: a place whose pId is "12" is kept only when WorkplaceIds contains 12. A
                // non-numeric pId or a missing row leaves Place null.
                if (place != null && int.TryParse(place.pId, out var rootPlaceId) && WorkplaceIds.Contains(rootPlaceId))
                {
                    Place = place;
                }
            }

            if (Place == null)
            {
                // Ensures Place is not null for bindings when no workplace matched.
                Place = new RPlace();
            }
        }

        public async System.Threading.Tasks.Task LoadFileInfo(int placeId, bool download = true)
        {
            // When download is false, the manager call is skipped and only rows already in the
            // local database are grouped.
            if (download)
            {
                await RiskAssessmentWorkplaceManager.Instance.LoadFileInfo(placeId);
            }

            var isOrderedByPlace = OrderType == LabelPlace;

            FileInfoGroups.Clear();

            IEnumerable<RRiskAssessmentWorkplaceFileInfo> docs = FilterType == null
                ? DBManager.GetInstance().All<RRiskAssessmentWorkplaceFileInfo>().Where(f => f.RootPlaceId == placeId)
                : DBManager.GetInstance().All<RRiskAssessmentWorkplaceFileInfo>().Where(f => f.RootPlaceId == placeId && f.type == FilterType);

            if (docs.Any())
            {
                // order
                docs = OrderType == LabelPlace ? docs.OrderBy(f => f.placeId) : docs.OrderBy(f => f.areaId);

                // Grouping relies on the sort: consecutive documents with the same key form one
                // group. The -1 start makes the first document open a new group unless its key is
                // -1. Example: place ids 5, 3, 3 sort to 3, 3, 5 and give two groups.
                var previousOrderedId = -1;
                var fileInfoGroup = new RiskAssessmentWorkplaceFileInfoGroup();
                // The group type serves as a plain list that collects the current run. Clearing it
                // after each flush is safe because AddRange copies its items into the group.
                List<RRiskAssessmentWorkplaceFileInfo> fileInfoList = new RiskAssessmentWorkplaceFileInfoGroup();

                foreach (var doc in docs)
                {
                    var orderedId = isOrderedByPlace
                        ? doc.placeId 
                        : doc.areaId;

                    if (previousOrderedId != orderedId)
                    {
                        previousOrderedId = orderedId;

                        if (fileInfoList.Any())
                        {
                            fileInfoGroup.AddRange(fileInfoList);
                            FileInfoGroups.Add(fileInfoGroup);
                        }

                        // The header comes from the document that opens the group: its place name,
                        // or the document's ToString() result when grouping by area.
                        fileInfoGroup = new RiskAssessmentWorkplaceFileInfoGroup
                        {
                            Header = isOrderedByPlace ? doc.placeName : doc.ToString()
                        };

                        fileInfoList.Clear();
                    }

                    fileInfoList.Add(doc);
                }

                if (fileInfoList.Any())
                {
                    // order last dynamic group
                    fileInfoList = fileInfoList.OrderBy(f => f.title).ToList();
                    fileInfoGroup.AddRange(fileInfoList);
                    FileInfoGroups.Add(fileInfoGroup);
                }
            }

            // order all groups
            FileInfoGroups = FileInfoGroups.OrderBy(a => a.Header).ToList();
            // Sorting by header puts the groups in alphabetical order regardless of the id sort.
            // ListFileInfoGroups receives its own copy of the list.
            ListFileInfoGroups = FileInfoGroups.ToList();
        }

        public List<RiskAssessmentWorkplaceFileInfoGroup> FileInfoGroups
        {
            get => fileInfoGroups;
            set
            {
                fileInfoGroups = value;

                RaisePropertyChanged("FileInfoGroups");
            }
        }

        public List<RiskAssessmentWorkplaceFileInfoGroup> ListFileInfoGroups
        {
            get => listFileInfoGroups;
            set
            {
                listFileInfoGroups = value;

                // An empty result shows MessageNoEntriesFound; otherwise the label is reset to a
                // single space.
                if (labelNoEntriesFound != null && listFileInfoGroups.Any())
                {
                    LabelNoEntriesFound = " ";
                }
                else
                {
                    LabelNoEntriesFound = MessageNoEntriesFound;
                }

                RaisePropertyChanged("ListFileInfoGroups");
            }
        }

        public string LabelNoEntriesFound
        {
            get => labelNoEntriesFound;
            set
            {
                labelNoEntriesFound = value;

                RaisePropertyChanged("LabelNoEntriesFound");
            }
        }

        public bool IsPlaceSelectionEnabled
        {
            get => isPlaceSelectionEnabled;
            set
            {
                isPlaceSelectionEnabled = value;

                RaisePropertyChanged("IsPlaceSelectionEnabled");
            }
        }

        /// <summary>
        /// Display texts are looked up by key on each read. LabelAll and LabelPlace also seed
        /// FilterName and OrderType in the constructor.
        /// </summary>
        public string UnicodeCheckmark => "✓";
        public string LabelDirectives => LocalizationPortableLib.Localize.GetString("terminal_mode_gbu_operation_instructions_title");

        public string LabelSafetyDataSheets =>
            LocalizationPortableLib.Localize.GetString("terminal_mode_gbu_safety_data_sheet_title");

        public string LabelAll => LocalizationPortableLib.Localize.GetString("checklist_filter_none");

        public string LabelCancel => LocalizationPortableLib.Localize.GetString("Cancel");

        public string LabelOrderBy => LocalizationPortableLib.Localize.GetString("checklist_sorting_headline");

        public string LabelFilterBy => LocalizationPortableLib.Localize.GetString("checklist_filter_headline");

        public string LabelPlace => LocalizationPortableLib.Localize.GetString("common_label_place");

        public string LabelAssessment => LocalizationPortableLib.Localize.GetString("risk_assessment_assessment");

        public string MessageNoEntriesFound => LocalizationPortableLib.Localize.GetString("inspection_overview_no_items_found_hint");
    }
}
