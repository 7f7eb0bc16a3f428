/*
 * Drives the risk assessment page for one place. It covers the place itself, its activities, the
 * equipment or hazardous materials of an activity, the selected node with its risk rating, and a
 * flattened hazard tree. Each Load method asks the risk assessment manager for object ids through
 * a callback, turns them into locally stored nodes sorted by text, assigns them to a bound list
 * and then runs the caller's callback. LoadHazards also follows parent links among all hazard
 * nodes of the place, building HazardItems in depth-first order with ancestor paths. Most other
 * members are notifying properties that show or hide page sections, and one static instance holds
 * display modes shared across views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.RiskAssessment
{
    /// <summary>
    /// Risk assessment of a workplace: place, activity, node type, then the chosen node or the hazard tree.
    /// </summary>
    public class RiskAssessmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Display modes shared by the risk assessment page and every hazard view.
        /// </summary>
        public class StaticProperties : BaseViewModel
        {
            /// <summary>
            /// Public field behind IsHazardTreeModeEnabled; assigning the field directly changes
            /// the mode without raising a change notification.
            /// </summary>
            public bool isHazardTreeModeEnabled;
            private bool _isHorizontalModeEnabled;

            public bool IsHazardTreeModeEnabled
            {
                get => isHazardTreeModeEnabled;
                set
                {
                    isHazardTreeModeEnabled = value;
                    RaisePropertyChanged(nameof(IsHazardTreeModeEnabled));
                }
            }

            public bool IsHorizontalModeEnabled
            {
                get => _isHorizontalModeEnabled;
                set
                {
                    _isHorizontalModeEnabled = value;
                    RaisePropertyChanged(nameof(IsHorizontalModeEnabled));
                }
            }
        }

        /// <summary>
        /// One instance shared by every view model and view that binds to it, so a mode change made
        /// on one page is seen everywhere.
        /// </summary>
        public static StaticProperties Static { get; } = new StaticProperties();

        /// <summary>
        /// Backing fields for the notifying properties. Each setter announces only its own
        /// property, except Node, whose setter also recomputes the rating fields.
        /// </summary>
        private RPlace _place;
        private bool _isPlaceVisible;
        private bool _isPlaceExpanded;
        private List<RRiskAssessmentNode> _activities;
        private RRiskAssessmentNode _activity;
        private bool _isActivityVisible;
        private bool _isActivityExpanded;
        private bool _isActivityDirectiveVisible;
        private string _activityAttachmentCountText;
        private string _activityMeasureCountText;
        private bool _isNodeTypeSelectionVisible;
        private bool _isNodeTypeVisible;
        private string _nodeType;
        private List<RRiskAssessmentNode> _currentNodes;
        private RRiskAssessmentNode _node;
        private string _nodeText;
        private string _nodeInfoText;
        private bool _isNodeVisible;
        private bool _isNodeExpanded;
        private bool _isNodeMeasuresVisible;
        private bool _isNodeDirectiveVisible;
        private bool _isNodeSafetyDataSheetsVisible;
        private string _nodeAttachmentCountText;
        private string _nodeMeasureCountText;
        private string _nodeSafetyDataSheetsCountText;
        private Color _riskFactorColor;
        private Color _riskFactorTextColor;
        private string _riskFactorText;
        private List<HazardItem> _hazardItems;
        private bool _isHazardListVisible;
        private bool _isSearchModeNotActive;
        private bool _areNoEntriesAvailable;
        private string _noDataMessage;
        private bool _isActivityIndicatorVisible;
        private string _activityIndicatorText;

        public RiskAssessmentViewModel(string placeObjectId, bool isPlaceSelectionEnabled)
        {
            IsPlaceSelectionEnabled = isPlaceSelectionEnabled;

            // A blank id or a place that isn't found gives an empty RPlace, so Place is never null
            // after construction.
            RPlace place = string.IsNullOrWhiteSpace(placeObjectId) ? null : DBManager.GetInstance().Find<RPlace>(placeObjectId);
            Place = place ?? new RPlace();

            // Empty lists and placeholder nodes let bindings read members safely before any load
            // has finished.
            Activities = new List<RRiskAssessmentNode>();
            CurrentNodes = new List<RRiskAssessmentNode>();
            HazardItems = new List<HazardItem>();
            Activity = new RRiskAssessmentNode();
            Node = new RRiskAssessmentNode();
            IsSearchModeNotActive = true;
            // The indicator starts visible with the loading message. Nothing in this class hides
            // it again, so the page has to do that.
            IsActivityIndicatorVisible = true;
            ActivityIndicatorText = MessageLoadingData;
        }

        #region Loading

        /// <summary>
        /// objectIds stays null if the manager never calls back, and GetNodes then returns an empty
        /// list. Activities gets a new list rather than being changed in place, so the binding
        /// receives a notification.
        /// </summary>
        public async Task LoadActivities(string placeId, Action callback)
        {
            List<string> objectIds = null;
            await RiskAssessmentManager.Instance.LoadActivities(placeId, ids => objectIds = ids);

            Activities = GetNodes(objectIds);
            callback?.Invoke();
        }

        public async Task LoadEquipment(string placeId, string activityId, Action callback)
        {
            List<string> objectIds = null;
            // Equipment and hazardous materials share CurrentNodes; whichever load ran last
            // decides what it holds.
            await RiskAssessmentManager.Instance.LoadEquipment(placeId, activityId, ids => objectIds = ids);

            CurrentNodes = GetNodes(objectIds);
            callback?.Invoke();
        }

        public async Task LoadHazardousMaterials(string placeId, string activityId, Action callback)
        {
            List<string> objectIds = null;
            await RiskAssessmentManager.Instance.LoadHazardousMaterials(placeId, activityId, ids => objectIds = ids);

            CurrentNodes = GetNodes(objectIds);
            callback?.Invoke();
        }

        public async Task LoadHazards(string placeId, string nodeId, Action callback)
        {
            List<string> objectIds = null;
            await RiskAssessmentManager.Instance.LoadHazards(placeId, nodeId, ids => objectIds = ids);

            // A placeId that isn't a number parses to 0, and then only hazards with plId 0 are
            // considered.
            int.TryParse(placeId, out int placeIdNumber);
            // All hazard nodes of the place are fetched once, so the recursion finds children in
            // this in-memory list instead of querying for each node.
            List<RRiskAssessmentNode> hazards = DBManager.GetInstance().All<RRiskAssessmentNode>()
                .Where(n => n.plId == placeIdNumber && n.reviewType == RRiskAssessmentNode.TYPE_HAZARD)
                .ToList();

            var hazardItems = new List<HazardItem>();
            // Shared by all roots, so a hazard reachable from two roots appears only once, under
            // the first root visited.
            var visitedIds = new HashSet<string>();
            // The roots come from GetNodes and are therefore already sorted by text.
            foreach (RRiskAssessmentNode root in GetNodes(objectIds))
            {
                AddHazardItem(root, null, hazards, hazardItems, visitedIds);
            }

            HazardItems = hazardItems;
            callback?.Invoke();
        }

        private void AddHazardItem(RRiskAssessmentNode hazard, HazardItem parentItem, List<RRiskAssessmentNode> hazards,
            List<HazardItem> hazardItems, HashSet<string> visitedIds)
        {
            // HashSet.Add returns false for an id already seen. This stops a cycle in parent links
            // from recursing forever and drops repeated subtrees.
            if (!visitedIds.Add(hazard.id))
            {
                return;
            }

            // Children are sorted by text, and each item is added before its children, giving
            // pre-order. Example: root A with children C and B is listed A, B, C.
            List<RRiskAssessmentNode> children = hazards.Where(h => h.parentId == hazard.id).OrderBy(h => h.text).ToList();

            // Path lists the ancestor texts but not the hazard's own text. Example: for the chain
            // A > B > C, A gets an empty path, B gets "A" and C gets "A > B".
            string path = string.Empty;
            if (parentItem != null)
            {
                path = string.IsNullOrEmpty(parentItem.Path) ? parentItem.Hazard.text : parentItem.Path + " > " + parentItem.Hazard.text;
            }

            // ListIndex is the position this item takes in the flat list. NumChildren counts every
            // child found, including a child that visitedIds later skips.
            var hazardItem = new HazardItem
            {
                Hazard = hazard,
                ParentItem = parentItem,
                IsRoot = parentItem == null,
                NumChildren = children.Count,
                ListIndex = hazardItems.Count,
                Path = path
            };
            hazardItems.Add(hazardItem);

            foreach (RRiskAssessmentNode child in children)
            {
                // Recursion goes as deep as the hazard tree itself.
                AddHazardItem(child, hazardItem, hazards, hazardItems, visitedIds);
            }
        }

        private static List<RRiskAssessmentNode> GetNodes(List<string> objectIds)
        {
            // Null or empty ids return a new empty list without reading the database.
            if (objectIds == null || !objectIds.Any())
            {
                return new List<RRiskAssessmentNode>();
            }

            var ids = new HashSet<string>(objectIds);
            // ToList reads every stored node first, so the id filter and the sort by text then run
            // in memory over all of them.
            return DBManager.GetInstance().All<RRiskAssessmentNode>()
                .ToList()
                .Where(n => ids.Contains(n.ObjectId))
                .OrderBy(n => n.text)
                .ToList();
        }

        #endregion

        #region Place and activity

        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public bool IsPlaceSelectionEnabled { get; }

        public RPlace Place
        {
            get => _place;
            set
            {
                _place = value;
                RaisePropertyChanged(nameof(Place));
            }
        }

        /// <summary>
        /// Place, activity and node section flags are set only from outside this class; each setter
        /// just stores the value and notifies.
        /// </summary>
        public bool IsPlaceVisible
        {
            get => _isPlaceVisible;
            set
            {
                _isPlaceVisible = value;
                RaisePropertyChanged(nameof(IsPlaceVisible));
            }
        }

        public bool IsPlaceExpanded
        {
            get => _isPlaceExpanded;
            set
            {
                _isPlaceExpanded = value;
                RaisePropertyChanged(nameof(IsPlaceExpanded));
            }
        }

        public List<RRiskAssessmentNode> Activities
        {
            get => _activities;
            set
            {
                _activities = value;
                RaisePropertyChanged(nameof(Activities));
            }
        }

        /// <summary>
        /// Starts as an empty placeholder node rather than null.
        /// </summary>
        public RRiskAssessmentNode Activity
        {
            get => _activity;
            set
            {
                _activity = value;
                RaisePropertyChanged(nameof(Activity));
            }
        }

        public bool IsActivityVisible
        {
            get => _isActivityVisible;
            set
            {
                _isActivityVisible = value;
                RaisePropertyChanged(nameof(IsActivityVisible));
            }
        }

        public bool IsActivityExpanded
        {
            get => _isActivityExpanded;
            set
            {
                _isActivityExpanded = value;
                RaisePropertyChanged(nameof(IsActivityExpanded));
            }
        }

        public bool IsActivityDirectiveVisible
        {
            get => _isActivityDirectiveVisible;
            set
            {
                _isActivityDirectiveVisible = value;
                RaisePropertyChanged(nameof(IsActivityDirectiveVisible));
            }
        }

        public string ActivityAttachmentCountText
        {
            get => _activityAttachmentCountText;
            set
            {
                _activityAttachmentCountText = value;
                RaisePropertyChanged(nameof(ActivityAttachmentCountText));
            }
        }

        public string ActivityMeasureCountText
        {
            get => _activityMeasureCountText;
            set
            {
                _activityMeasureCountText = value;
                RaisePropertyChanged(nameof(ActivityMeasureCountText));
            }
        }

        #endregion

        #region Node

        public bool IsNodeTypeSelectionVisible
        {
            get => _isNodeTypeSelectionVisible;
            set
            {
                _isNodeTypeSelectionVisible = value;
                RaisePropertyChanged(nameof(IsNodeTypeSelectionVisible));
            }
        }

        public bool IsNodeTypeVisible
        {
            get => _isNodeTypeVisible;
            set
            {
                _isNodeTypeVisible = value;
                RaisePropertyChanged(nameof(IsNodeTypeVisible));
            }
        }

        public string NodeType
        {
            get => _nodeType;
            set
            {
                _nodeType = value;
                RaisePropertyChanged(nameof(NodeType));
            }
        }

        /// <summary>
        /// Holds equipment or hazardous materials, depending on which of LoadEquipment and
        /// LoadHazardousMaterials ran last.
        /// </summary>
        public List<RRiskAssessmentNode> CurrentNodes
        {
            get => _currentNodes;
            set
            {
                _currentNodes = value;
                RaisePropertyChanged(nameof(CurrentNodes));
            }
        }

        /// <summary>
        /// Setting Node also announces the two type flags and recomputes the rating colours, rating
        /// text and data sheet count, so callers never update those separately.
        /// </summary>
        public RRiskAssessmentNode Node
        {
            get => _node;
            set
            {
                _node = value;
                RaisePropertyChanged(nameof(Node));
                RaisePropertyChanged(nameof(IsNodeEquipment));
                RaisePropertyChanged(nameof(IsNodeHazardousMaterial));

                // IsValid is checked before any other member is read. A null, invalid or unrated
                // node gets the default white, black and not-available values.
                bool isRated = value != null && value.IsValid && value.AreRiskFactorInformationAvailable;
                RiskFactorColor = isRated ? value.Color : DefaultRiskFactorColor;
                RiskFactorTextColor = isRated ? value.TextColor : DefaultRiskFactorTextColor;
                RiskFactorText = isRated ? value.riskRating.ratingText : LabelNoRiskFactorAvailable;
                // Example: a valid node with 2 safety data sheets shows "2"; a null or invalid
                // node shows "0".
                NodeSafetyDataSheetsCountText = value != null && value.IsValid ? value.safetyDataSheets.Count.ToString() : "0";
            }
        }

        /// <summary>
        /// Derived from Node on each read and announced by the Node setter.
        /// </summary>
        public bool IsNodeEquipment => Node != null && Node.IsValid && Node.IsEquipment;

        public bool IsNodeHazardousMaterial => Node != null && Node.IsValid && Node.IsMaterial;

        public string NodeText
        {
            get => _nodeText;
            set
            {
                _nodeText = value;
                RaisePropertyChanged(nameof(NodeText));
            }
        }

        public string NodeInfoText
        {
            get => _nodeInfoText;
            set
            {
                _nodeInfoText = value;
                RaisePropertyChanged(nameof(NodeInfoText));
            }
        }

        public bool IsNodeVisible
        {
            get => _isNodeVisible;
            set
            {
                _isNodeVisible = value;
                RaisePropertyChanged(nameof(IsNodeVisible));
            }
        }

        public bool IsNodeExpanded
        {
            get => _isNodeExpanded;
            set
            {
                _isNodeExpanded = value;
                RaisePropertyChanged(nameof(IsNodeExpanded));
            }
        }

        public bool IsNodeMeasuresVisible
        {
            get => _isNodeMeasuresVisible;
            set
            {
                _isNodeMeasuresVisible = value;
                RaisePropertyChanged(nameof(IsNodeMeasuresVisible));
            }
        }

        public bool IsNodeDirectiveVisible
        {
            get => _isNodeDirectiveVisible;
            set
            {
                _isNodeDirectiveVisible = value;
                RaisePropertyChanged(nameof(IsNodeDirectiveVisible));
            }
        }

        public bool IsNodeSafetyDataSheetsVisible
        {
            get => _isNodeSafetyDataSheetsVisible;
            set
            {
                _isNodeSafetyDataSheetsVisible = value;
                RaisePropertyChanged(nameof(IsNodeSafetyDataSheetsVisible));
            }
        }

        public string NodeAttachmentCountText
        {
            get => _nodeAttachmentCountText;
            set
            {
                _nodeAttachmentCountText = value;
                RaisePropertyChanged(nameof(NodeAttachmentCountText));
            }
        }

        public string NodeMeasureCountText
        {
            get => _nodeMeasureCountText;
            set
            {
                _nodeMeasureCountText = value;
                RaisePropertyChanged(nameof(NodeMeasureCountText));
            }
        }

        public string NodeSafetyDataSheetsCountText
        {
            get => _nodeSafetyDataSheetsCountText;
            set
            {
                _nodeSafetyDataSheetsCountText = value;
                RaisePropertyChanged(nameof(NodeSafetyDataSheetsCountText));
            }
        }

        public Color RiskFactorColor
        {
            get => _riskFactorColor;
            set
            {
                _riskFactorColor = value;
                RaisePropertyChanged(nameof(RiskFactorColor));
            }
        }

        public Color RiskFactorTextColor
        {
            get => _riskFactorTextColor;
            set
            {
                _riskFactorTextColor = value;
                RaisePropertyChanged(nameof(RiskFactorTextColor));
            }
        }

        public string RiskFactorText
        {
            get => _riskFactorText;
            set
            {
                _riskFactorText = value;
                RaisePropertyChanged(nameof(RiskFactorText));
            }
        }

        /// <summary>
        /// Asked of the risk assessment manager on each read; not cached.
        /// </summary>
        public bool IsCreateMeasureWithoutRiskRatingEnabled => RiskAssessmentManager.Instance.IsCreateMeasuresWithoutRiskRatingEnabled();

        #endregion

        #region Hazards

        /// <summary>
        /// Replaced as a whole by LoadHazards, in depth-first order, with each item's ListIndex
        /// matching its position.
        /// </summary>
        public List<HazardItem> HazardItems
        {
            get => _hazardItems;
            set
            {
                _hazardItems = value;
                RaisePropertyChanged(nameof(HazardItems));
            }
        }

        /// <summary>
        /// Plain auto property without change notification, so bindings don't see updates to it.
        /// </summary>
        public HazardItem CurrentHazardItem { get; set; }

        public bool IsHazardListVisible
        {
            get => _isHazardListVisible;
            set
            {
                _isHazardListVisible = value;
                RaisePropertyChanged(nameof(IsHazardListVisible));
            }
        }

        /// <summary>
        /// Set to true in the constructor and otherwise changed only from outside.
        /// </summary>
        public bool IsSearchModeNotActive
        {
            get => _isSearchModeNotActive;
            set
            {
                _isSearchModeNotActive = value;
                RaisePropertyChanged(nameof(IsSearchModeNotActive));
            }
        }

        #endregion

        #region State

        /// <summary>
        /// These state flags and texts are only stored and announced here; no method in this class
        /// sets NoDataMessage or AreNoEntriesAvailable.
        /// </summary>
        public bool AreNoEntriesAvailable
        {
            get => _areNoEntriesAvailable;
            set
            {
                _areNoEntriesAvailable = value;
                RaisePropertyChanged(nameof(AreNoEntriesAvailable));
            }
        }

        public string NoDataMessage
        {
            get => _noDataMessage;
            set
            {
                _noDataMessage = value;
                RaisePropertyChanged(nameof(NoDataMessage));
            }
        }

        public bool IsActivityIndicatorVisible
        {
            get => _isActivityIndicatorVisible;
            set
            {
                _isActivityIndicatorVisible = value;
                RaisePropertyChanged(nameof(IsActivityIndicatorVisible));
            }
        }

        public string ActivityIndicatorText
        {
            get => _activityIndicatorText;
            set
            {
                _activityIndicatorText = value;
                RaisePropertyChanged(nameof(ActivityIndicatorText));
            }
        }

        /// <summary>
        /// IsPageDisappearing and AttachmentNode are plain auto properties without notification.
        /// </summary>
        public bool IsPageDisappearing { get; set; }

        public RRiskAssessmentNode AttachmentNode { get; set; }

        /// <summary>
        /// Fallback colours used by the Node setter for unrated nodes; they match the white and
        /// black used in the node detail view.
        /// </summary>
        public Color DefaultRiskFactorColor => Color.White;

        public Color DefaultRiskFactorTextColor => Color.Black;

        #endregion

        #region Texts

        /// <summary>
        /// Localized texts are read again on each access. Several messages share one key and
        /// therefore show the same text.
        /// </summary>
        public string Title => Localize.GetString("risk_assessment");
        public string LabelPlace => Localize.GetString("common_label_place");
        public string LabelActivity => Localize.GetString("risk_assessment_activity");
        public string LabelSelectActivity => Localize.GetString("common_label_please_choose");
        public string LabelEquipment => Localize.GetString("risk_assessment_equipment");
        public string LabelEquipmentAcronym => Localize.GetString("risk_assessment_equipment_acronym");
        public string LabelHazard => Localize.GetString("risk_assessment_hazards");
        public string LabelHazardAcronym => Localize.GetString("risk_assessment_hazard_acronym");
        public string LabelHazardousMaterial => Localize.GetString("risk_assessment_hazardous_materials");
        public string LabelHazardousMaterialAcronym => Localize.GetString("risk_assessment_hazardous_material_acronym");
        public string LabelRiskFactor => Localize.GetString("risk_assessment_current_risk_assessment");
        public string LabelNoRiskFactorAvailable => Localize.GetString("common_label_na");
        public string LabelSafetyDataSheets => Localize.GetString("terminal_mode_gbu_safety_data_sheet_title");
        public string LabelAttention => Localize.GetString("common_label_attention");
        public string LabelError => Localize.GetString("Error");
        public string LabelNote => Localize.GetString("Note");
        public string LabelOk => Localize.GetString("Ok");
        public string LabelYes => Localize.GetString("Yes");
        public string LabelNo => Localize.GetString("No");
        public string MessageLoadingData => Localize.GetString("common_message_loading_data");
        /// <summary>
        /// Uses the generic please-wait key instead of a hazard-specific one.
        /// </summary>
        public string MessageInitializeHazardList => Localize.GetString("common_message_please_wait");
        public string MessageNoPlacesAvailable => Localize.GetString("manager_load_for_ui_no_elements");
        public string MessageNoActivitiesAvailable => Localize.GetString("manager_load_for_ui_no_elements");
        public string MessageNoAssessmentsAvailable => Localize.GetString("risk_assessment_no_assessments_available");
        public string MessageNoEquipmentAvailable => Localize.GetString("manager_load_for_ui_no_elements");
        public string MessageNoHazardsAvailable => Localize.GetString("risk_assessment_no_hazards_available");
        public string MessageNoHazardousMaterialsAvailable => Localize.GetString("manager_load_for_ui_no_elements");
        public string MessageEvaluateRiskFirst => Localize.GetString("risk_assessment_evaluate_risk_first");
        public string MessageSubstanceEvaluationNotSupported => Localize.GetString("risk_assessment_substance_evaluation_not_supported");
        public string MessageUploadPrompt => Localize.GetString("risk_assessment_upload_attachments_prompt");

        #endregion
    }
}
