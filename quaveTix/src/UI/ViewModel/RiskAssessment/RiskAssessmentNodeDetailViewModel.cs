/*
 * Shows and edits one risk assessment node: its header, description, hazard annotations and risk
 * rating colours. The constructor fills the header and rating from the node it is given, without a
 * database lookup. LoadData re-reads the node by id and loads the description and, for hazards,
 * the annotation text. UpdateData(true) refreshes the header and rating after the node may have
 * changed elsewhere. StoreToDatabase writes the edited Description back onto the node, and the
 * rating falls back to white, black and a not-available label when the node has no risk factor
 * information.
 */
using System;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.RiskAssessment
{
    /// <summary>
    /// Details of a risk assessment node: description, hazard annotations and risk rating.
    /// </summary>
    public class RiskAssessmentNodeDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Captured once from the constructor's node, and every later lookup uses it. A null node
        /// leaves it null, so LoadData sets Node to null and UpdateData never reloads.
        /// </summary>
        private readonly string _nodeId;
        private RRiskAssessmentNode _node;
        private string _headerText;
        private string _assessmentIdAndIdString;
        private string _description;
        private string _annotations;
        private Color _riskFactorColor;
        private Color _riskFactorTextColor;
        private string _riskFactorText;

        public RiskAssessmentNodeDetailViewModel(RRiskAssessmentNode node)
        {
            // The null-conditional avoids a throw for a null node; Node is then null and
            // UpdateData returns at once.
            _nodeId = node?.id;
            Node = node;
            // Passing false fills the display fields from the given node without touching the
            // database.
            UpdateData(false);
        }

        public async Task LoadData()
        {
            IsBusy = true;

            try
            {
                // Unlike UpdateData, this replaces Node with null when the id no longer resolves.
                Node = string.IsNullOrWhiteSpace(_nodeId) ? null : DBManager.GetInstance().Find<RRiskAssessmentNode>(_nodeId);

                if (Node != null)
                {
                    // Annotations load only for hazard nodes with a nonzero rftId. The manager
                    // loads that id first, and then GetAnnotationText is asked for it.
                    if (Node.IsHazard && Node.rftId != 0)
                    {
                        await RiskAssessmentHazardManager.Instance.Load(Node.rftId.ToString());
                        Annotations = RiskAssessmentHazardManager.Instance.GetAnnotationText(Node.rftId);
                    }

                    // When the node is not found, Description and Annotations keep their previous
                    // values.
                    Description = Node.description;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; whatever fields were already set stay as they are.
                Logger.WriteLine(ex.Message);
            }
        }

        public void UpdateData(bool reloadNode)
        {
            if (reloadNode && !string.IsNullOrWhiteSpace(_nodeId))
            {
                // Keeps the current Node when the lookup returns null, so a record that has
                // disappeared still shows the last loaded data.
                Node = DBManager.GetInstance().Find<RRiskAssessmentNode>(_nodeId) ?? Node;
            }

            // Without a node, the header and rating fields keep their earlier values.
            if (Node == null)
            {
                return;
            }

            HeaderText = Node.text;
            AssessmentIdAndIdString = Node.AssessmentIdAndIdString;

            // Example: an unrated node shows a white box with black text reading the localized
            // not-available label.
            bool isRated = Node.AreRiskFactorInformationAvailable;
            RiskFactorColor = isRated ? Node.Color : Color.White;
            RiskFactorTextColor = isRated ? Node.TextColor : Color.Black;
            RiskFactorText = isRated ? Node.riskRating.ratingText : Localize.GetString("common_label_na");
        }

        public void StoreToDatabase()
        {
            if (Node == null)
            {
                return;
            }

            // The stored node is changed inside the database's Write block. Setting Description
            // alone changes only this view model.
            var realm = DBManager.GetInstance();
            realm.Write(() =>
            {
                Node.description = Description;
            });
        }

        /// <summary>
        /// Only this class can replace the node, and its setter raises a notification for Node
        /// alone, so the header and rating fields update only through UpdateData.
        /// </summary>
        public RRiskAssessmentNode Node
        {
            get => _node;
            private set
            {
                _node = value;
                RaisePropertyChanged(nameof(Node));
            }
        }

        public string HeaderText
        {
            get => _headerText;
            set
            {
                _headerText = value;
                RaisePropertyChanged(nameof(HeaderText));
            }
        }

        public string AssessmentIdAndIdString
        {
            get => _assessmentIdAndIdString;
            set
            {
                _assessmentIdAndIdString = value;
                RaisePropertyChanged(nameof(AssessmentIdAndIdString));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string Annotations
        {
            get => _annotations;
            set
            {
                _annotations = value;
                RaisePropertyChanged(nameof(Annotations));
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
        /// Asked of the risk assessment manager on every read; the value is not cached.
        /// </summary>
        public bool IsCreateMeasureWithoutRiskRatingEnabled => RiskAssessmentManager.Instance.IsCreateMeasuresWithoutRiskRatingEnabled();

        /// <summary>
        /// Localized labels and messages. LabelAnnotations and LabelNote use the same key and so
        /// show the same text.
        /// </summary>
        public string Title => Localize.GetString("risk_assessment");
        public string LabelAnnotations => Localize.GetString("Note");
        public string LabelDescription => Localize.GetString("common_label_description");
        public string LabelRisk => Localize.GetString("risk_assessment_current_risk_assessment");
        public string LabelSafetyDataSheets => Localize.GetString("terminal_mode_gbu_safety_data_sheet_title");
        public string LabelInfo => Localize.GetString("common_label_info");
        public string LabelNote => Localize.GetString("Note");
        public string LabelError => Localize.GetString("Error");
        public string LabelOk => Localize.GetString("Ok");
        public string MessageDataError => Localize.GetString("common_label_error_while_loading_data");
        public string MessageEvaluateRiskFirst => Localize.GetString("risk_assessment_evaluate_risk_first");
        public string MessagePleaseWait => Localize.GetString("common_message_please_wait");
        public string MessageItemAddedToQueue => Localize.GetString("added_to_queue");
        public string MessageSuccessfullyUploaded => Localize.GetString("upload_success");
    }
}
