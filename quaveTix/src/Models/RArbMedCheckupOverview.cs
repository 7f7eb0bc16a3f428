using System;
using System.Globalization;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;

namespace quaveTix.Models
{
    /// <summary>
    /// An occupational medical check-up of the user (Medical_UserCheckup). The display members
    /// feed the overview list and the details page.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RArbMedCheckupOverview : RealmObject
    {
        public const string TYPE_LIABILITY = "liability";
        public const string TYPE_ELIGIBILITY = "eligibility";
        public const string TYPE_OFFER = "offer";

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// One of the TYPE_* values.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// The date the check-up is due, "yyyy-MM-dd".
        /// </summary>
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        /// <summary>
        /// The last date it may be done, "yyyy-MM-dd".
        /// </summary>
        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        /// <summary>
        /// Description (HTML) shown on the details page.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        [Ignored]
        public string LabelType => Localize.GetString("common_label_type") + ":";

        [Ignored]
        public string LabelDueDate => Localize.GetString("arbmed_checkup_label_due_date");

        [Ignored]
        public string LabelEndDate => Localize.GetString("arbmed_checkup_label_end_date");

        [Ignored]
        public string LocalizedType
        {
            get
            {
                switch (Type)
                {
                    case TYPE_LIABILITY:
                        return Localize.GetString("arbmed_checkup_type_liability");
                    case TYPE_ELIGIBILITY:
                        return Localize.GetString("arbmed_checkup_type_eligibility");
                    case TYPE_OFFER:
                        return Localize.GetString("arbmed_checkup_type_offer");
                    default:
                        return Type ?? string.Empty;
                }
            }
        }

        [Ignored]
        public string LocalizedStartDate => LocalizeDate(StartDate);

        [Ignored]
        public string LocalizedEndDate => LocalizeDate(EndDate);

        /// <summary>
        /// The date in the user's format; an unreadable date is shown as it is.
        /// </summary>
        private static string LocalizeDate(string date)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return string.Empty;
            }

            return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                ? DateFormatter.Format(parsed)
                : date;
        }
    }
}
