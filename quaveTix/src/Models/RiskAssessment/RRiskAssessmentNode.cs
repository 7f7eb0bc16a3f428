using System.Collections.Generic;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// A node of a workplace's risk assessment tree (RiskAssessment_HazardReview getAllNodes): an
    /// activity, or below it a hazard, a piece of equipment or a hazardous material.
    /// RiskAssessmentNodeSelectionTemplate binds the display members.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentNode : RealmObject
    {
        /// <summary>
        /// Values of reviewType, also sent as the type filter of getAllNodes. TYPE_ALL is never
        /// stored; it loads nodes of every type.
        /// </summary>
        public const string TYPE_ALL = "all";
        public const string TYPE_ACTIVITY = "activity";
        public const string TYPE_HAZARD = "hazard";
        public const string TYPE_EQUIPMENT = "equipment";
        public const string TYPE_MATERIAL = "material";

        /// <summary>
        /// The server id is the key, as in RRiskAssessmentHazard, so a node loaded again replaces
        /// the stored one (the nodes are downloaded with override) instead of being added twice.
        /// Numeric in practice; callers parse it with int.TryParse.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        public string id { get; set; }

        /// <summary>
        /// Place id, compared with the place's pId parsed to a number.
        /// </summary>
        [JsonProperty("plId")]
        public int plId { get; set; }

        /// <summary>
        /// id of the parent node; for a hazard, equipment or material the activity or hazard above
        /// it.
        /// </summary>
        [JsonProperty("parentId")]
        public string parentId { get; set; }

        /// <summary>
        /// One of the TYPE_* values except TYPE_ALL.
        /// </summary>
        [JsonProperty("reviewType")]
        public string reviewType { get; set; }

        [JsonProperty("text")]
        public string text { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        /// <summary>
        /// Number of the assessment shown in front of the node text, e.g. "3.2".
        /// </summary>
        [JsonProperty("modeNo")]
        public string modeNo { get; set; }

        [JsonProperty("assessmentId")]
        public string AssessmentId { get; set; }

        [JsonProperty("hasChildren")]
        public bool hasChildren { get; set; }

        /// <summary>
        /// A read-only node is shown greyed out and cannot be rated.
        /// </summary>
        [JsonProperty("readOnly")]
        public bool readOnly { get; set; }

        /// <summary>
        /// Risk factor type id; set from a workplace file's typeId when a directive is opened from
        /// the workplace page.
        /// </summary>
        [JsonProperty("rftId")]
        public int rftId { get; set; }

        /// <summary>
        /// The chosen matrix steps (their no), 0 when not rated; frequenceId only in the
        /// three-factor matrix.
        /// </summary>
        [JsonProperty("probabilityId")]
        public int probabilityId { get; set; }

        [JsonProperty("impactId")]
        public int impactId { get; set; }

        [JsonProperty("frequenceId")]
        public int frequenceId { get; set; }

        /// <summary>
        /// Null while the node is not rated.
        /// </summary>
        [JsonProperty("riskRating")]
        public RRiskAssessmentRiskRating riskRating { get; set; }

        [JsonProperty("directive")]
        public RRiskAssessmentDirective directive { get; set; }

        [JsonProperty("measures")]
        public IList<RRiskAssessmentMeasure> measures { get; }

        /// <summary>
        /// Number of measures of an activity including those of the nodes below it.
        /// </summary>
        [JsonProperty("measureCountAll")]
        public int measureCountAll { get; set; }

        [JsonProperty("safetyDataSheets")]
        public IList<RRiskAssessmentSafetyDataSheet> safetyDataSheets { get; }

        [JsonProperty("attachments")]
        public IList<RAttachment> attachments { get; }

        /// <summary>
        /// Same as id; attachments and the queue refer to the node by it.
        /// </summary>
        [Ignored]
        public string ObjectId => id;

        [Ignored]
        public bool IsActivity => reviewType == TYPE_ACTIVITY;

        [Ignored]
        public bool IsHazard => reviewType == TYPE_HAZARD;

        [Ignored]
        public bool IsEquipment => reviewType == TYPE_EQUIPMENT;

        [Ignored]
        public bool IsMaterial => reviewType == TYPE_MATERIAL;

        /// <summary>
        /// True while the node has a rating; a rating removed from the database no longer counts.
        /// </summary>
        [Ignored]
        public bool AreRiskFactorInformationAvailable => riskRating != null && riskRating.IsValid;

        /// <summary>
        /// Colour of the rating, white when there is none.
        /// </summary>
        [Ignored]
        public Color Color
        {
            get
            {
                if (!AreRiskFactorInformationAvailable || string.IsNullOrWhiteSpace(riskRating.color))
                {
                    return Color.White;
                }

                return Color.FromHex(riskRating.color);
            }
        }

        /// <summary>
        /// Black or white, whichever reads better on Color.
        /// </summary>
        [Ignored]
        public Color TextColor => Colors.GetReadableTextColor(Color);

        [Ignored]
        public string LabelId => Localize.GetString("common_label_id") + ":";

        [Ignored]
        public string LabelAssessmentId => Localize.GetString("risk_assessment_assessment") + ":";

        /// <summary>
        /// For example "Assessment: 12, ID: 345".
        /// </summary>
        [Ignored]
        public string AssessmentIdAndIdString => $"{LabelAssessmentId} {AssessmentId}, {LabelId} {id}";

        [Ignored]
        public string LabelNoAssessmentsAvailable => Localize.GetString("risk_assessment_no_assessments_available");

        [Ignored]
        public string LabelNoHazardsAvailable => Localize.GetString("risk_assessment_no_hazards_available");

        public override string ToString()
        {
            return text;
        }
    }
}
