using System;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using quaveTix.Models.Measures;
using Xamarin.Forms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// A measure of a risk assessment node, or of an activity when loaded by act id. The measure
    /// itself is opened as RMeasureDetail by its id. RiskAssessmentMeasureTemplate binds the
    /// display members.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentMeasure : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("title")]
        public string title { get; set; }

        /// <summary>
        /// One of the RMeasureDetail.MEASURE_STATUS_* values, e.g. "OPEN" or "DONE".
        /// </summary>
        [JsonProperty("status")]
        public string status { get; set; }

        /// <summary>
        /// Stored locally only. RiskAssessmentNodeManager sets it on the measures of every node
        /// that is not an activity, so measures loaded by act id can be told apart.
        /// </summary>
        public bool HasNode { get; set; }

        [Ignored]
        public string LabelId => Localize.GetString("common_label_id") + ":";

        [Ignored]
        public string LabelStatus => Localize.GetString("Status") + ":";

        /// <summary>
        /// Localized status; statuses not listed are shown raw.
        /// </summary>
        [Ignored]
        public string StatusText
        {
            get
            {
                switch (status)
                {
                    case RMeasureDetail.MEASURE_STATUS_DONE:
                        return Localize.GetString("measures_progress_done");
                    case RMeasureDetail.MEASURE_STATUS_OVERDUE:
                        return Localize.GetString("common_label_overdue");
                    case RMeasureDetail.MEASURE_STATUS_WARNING:
                        return Localize.GetString("measures_progress_warning");
                    case RMeasureDetail.MEASURE_STATUS_OPEN:
                        return Localize.GetString("common_label_open");
                    case RMeasureDetail.MEASURE_STATUS_DECLINED:
                        return Localize.GetString("measures_progress_declined");
                    default:
                        return status;
                }
            }
        }

        [Ignored]
        public Color StatusColor
        {
            get
            {
                switch (status)
                {
                    case RMeasureDetail.MEASURE_STATUS_DONE:
                        return Colors.ChecklistHexColorOk;
                    case RMeasureDetail.MEASURE_STATUS_OVERDUE:
                        return Colors.ChecklistHexColorOverdue;
                    case RMeasureDetail.MEASURE_STATUS_WARNING:
                        return Colors.ChecklistHexColorWarning;
                    case RMeasureDetail.MEASURE_STATUS_OPEN:
                        return Colors.ChecklistHexColorOpen;
                    case RMeasureDetail.MEASURE_STATUS_DECLINED:
                        return Colors.ChecklistHexColorDeclined;
                    default:
                        return Color.Black;
                }
            }
        }

        public override string ToString()
        {
            return title;
        }
    }
}
