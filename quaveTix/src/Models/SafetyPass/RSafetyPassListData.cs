using System;
using System.Globalization;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;

namespace quaveTix.Models.SafetyPass
{
    /// <summary>
    /// One entry of a user's safety pass (Dashboard_SecurityPassportController getItems): a
    /// training or a check-up with its last date and the date it is valid until. The display
    /// members feed SafetyPassInstructionTemplate and the PDF.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RSafetyPassListData : RealmObject
    {
        public const string GROUP_TRAINING = "training";
        public const string GROUP_CHECKUP = "checkup";
        public const string GROUP_OFFERED_CHECKUP = "offeredcheckup";
        public const string GROUP_ELIGIBILITY_CHECKUP = "eligibilitycheckup";

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The server id of the training or check-up, sent back when a PDF is requested.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// One of the GROUP_* values.
        /// </summary>
        [JsonProperty("group")]
        public string Group { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Date of the last execution, "yyyy-MM-dd".
        /// </summary>
        [JsonProperty("timeLast")]
        public string TimeLast { get; set; }

        /// <summary>
        /// Date the entry is valid until (next date due), "yyyy-MM-dd".
        /// </summary>
        [JsonProperty("timeEnd")]
        public string TimeEnd { get; set; }

        /// <summary>
        /// Selection for the PDF; stored together with the border colour.
        /// </summary>
        public bool IsSafetyPassSelected { get; set; }

        public string FrameBorderColor { get; set; } = Colors.SAM_COMPLEMENT_HEX;

        [Ignored]
        public string TimeLastFormatted => LocalizeDate(TimeLast);

        [Ignored]
        public string TimeEndFormatted => LocalizeDate(TimeEnd);

        [Ignored]
        public string GroupLabel => Group == GROUP_TRAINING
            ? Localize.GetString("safety_pass_pdf_data_header_topic")
            : Localize.GetString("safety_pass_pdf_data_header_checkup");

        [Ignored]
        public string StartDateLabel => Localize.GetString("safety_pass_pdf_data_header_execution_data");

        [Ignored]
        public string LastDateLabel => Localize.GetString("safety_pass_pdf_data_header_next_date");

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
