using System;
using System.Globalization;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// A survey assigned to the user (Survey getAll, and the details of a dashboard entry of type
    /// "survey"). The display members feed SurveyOverviewDataTemplate.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyAssignment : Realms.RealmObject
    {
        public const string STATUS_OPEN = "open";
        public const string STATUS_STARTED = "started";
        public const string STATUS_DONE = "done";

        public const string TYPE_SURVEY = "survey";
        public const string TYPE_THREESIXTY = "threesixty";

        /// <summary>
        /// Format of start, end and lastStatusDate.
        /// </summary>
        public const string DATE_PATTERN = "yyyy-MM-dd HH:mm:ss";

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The survey (group) id sent with start, get and end.
        /// </summary>
        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public string name { get; set; }

        /// <summary>
        /// TYPE_SURVEY or TYPE_THREESIXTY.
        /// </summary>
        [JsonProperty]
        public string type { get; set; }

        /// <summary>
        /// STATUS_OPEN, STATUS_STARTED or STATUS_DONE.
        /// </summary>
        [JsonProperty]
        public string status { get; set; }

        /// <summary>
        /// The user who did the survey; only this user may reopen or confirm it.
        /// </summary>
        [JsonProperty]
        public int cuId { get; set; }

        [JsonProperty]
        public string start { get; set; }

        [JsonProperty]
        public string end { get; set; }

        /// <summary>
        /// When the status last changed.
        /// </summary>
        [JsonProperty]
        public string lastStatusDate { get; set; }

        [JsonProperty]
        public bool anonymous { get; set; }

        /// <summary>
        /// The ad hoc survey this one was created from, 0 for none.
        /// </summary>
        [JsonProperty]
        public int adhocParentId { get; set; }

        /// <summary>
        /// For a 360 survey: "open", "none", "confirmed" or "notconfirmed".
        /// </summary>
        [JsonProperty]
        public string confirmState { get; set; }

        /// <summary>
        /// Text shown when a 360 survey is confirmed; a blank one falls back to a local text.
        /// </summary>
        [JsonProperty]
        public string confirmText { get; set; }

        /// <summary>
        /// Welcome text (HTML) shown before a 360 confirmation.
        /// </summary>
        [JsonProperty]
        public string desc { get; set; }

        /// <summary>
        /// Set on the device once the survey's details were loaded for this assignment.
        /// </summary>
        public bool DetailsLoadedFromSam { get; set; }

        [Ignored]
        public bool IsThreeSixty => type == TYPE_THREESIXTY;

        [Ignored]
        public string StatusValue
        {
            get
            {
                switch (status)
                {
                    case STATUS_OPEN:
                        return Localize.GetString("common_label_open");
                    case STATUS_STARTED:
                        return Localize.GetString("common_label_started");
                    case STATUS_DONE:
                        return Localize.GetString("common_label_done");
                    default:
                        return status ?? string.Empty;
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
                    case STATUS_OPEN:
                        return Colors.ColorOpen;
                    case STATUS_STARTED:
                        return Colors.ColorInWork;
                    case STATUS_DONE:
                        return Colors.ColorDone;
                    default:
                        return Color.Black;
                }
            }
        }

        /// <summary>
        /// An open or started survey outside its date range cannot be started and is dimmed.
        /// </summary>
        [Ignored]
        public double SurveyViewCellOpacity
        {
            get
            {
                if (status == STATUS_DONE)
                {
                    return 1;
                }

                var today = DateTime.Today;
                var startDate = ParseDate(start);
                var endDate = ParseDate(end);
                var inRange = (startDate == null || startDate <= today) && (endDate == null || endDate >= today);
                return inRange ? 1 : 0.5;
            }
        }

        [Ignored]
        public string LabelIsAnonymousSurvey => Localize.GetString("survey_overview_label_anonymous");

        [Ignored]
        public string LabelIsThreeSixtySurvey => Localize.GetString("survey_overview_label_threesixty");

        [Ignored]
        public string StartDateLabel => Localize.GetString("instrution_overview_page_item_lbl_start");

        [Ignored]
        public string EndDateLabel => Localize.GetString("instrution_overview_page_item_lbl_end");

        [Ignored]
        public string LastStatusDateLabel => Localize.GetString("survey_overview_label_last_status_date");

        [Ignored]
        public string LocalizedStartDate => LocalizeDate(start);

        [Ignored]
        public string LocalizedEndDate => LocalizeDate(end);

        [Ignored]
        public string LastStatusDateLocalized => LocalizeDate(lastStatusDate);

        private static DateTime? ParseDate(string date)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return null;
            }

            if (DateTime.TryParseExact(date, DATE_PATTERN, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                || DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed;
            }

            return null;
        }

        /// <summary>
        /// The date in the user's format; an unreadable date is shown as it is.
        /// </summary>
        private static string LocalizeDate(string date)
        {
            var parsed = ParseDate(date);
            return parsed.HasValue ? DateFormatter.Format(parsed.Value) : date ?? string.Empty;
        }
    }
}
