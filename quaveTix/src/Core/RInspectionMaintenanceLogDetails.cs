using System;
using System.Globalization;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.Core
{
    /// <summary>
    /// One maintenance log entry of an inventory object. Edited on the device and sent back as
    /// JSON (Inspection_MaintenanceLogController update). The display members feed
    /// InspectionMaintenanceLogTemplate.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RInspectionMaintenanceLogDetails : RealmObject
    {
        public const int STATUS_ALRIGHT = 0;
        public const int STATUS_IN_PROCESS = 1;
        public const int STATUS_STANDSTILL = 2;

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The object (RInspectionObject.Oid as a number).
        /// </summary>
        [JsonProperty("inventoryId")]
        public int InventoryId { get; set; }

        [JsonProperty("inventoryName")]
        public string InventoryName { get; set; }

        /// <summary>
        /// Day and start time, "yyyy-MM-dd H:mm:ss".
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// When the entry was last edited, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [JsonProperty("processingDate")]
        public string ProcessingDate { get; set; }

        [JsonProperty("durationHours")]
        public int DurationHours { get; set; }

        [JsonProperty("operatingHours")]
        public int OperatingHours { get; set; }

        /// <summary>
        /// Index into InspectionMaintenanceLogManager.TypeLocalizations.
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// Index into InspectionMaintenanceLogManager.StatusLocalizations (STATUS_*).
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("troubleshooting")]
        public string Troubleshooting { get; set; }

        [JsonProperty("hasAttachments")]
        public bool HasAttachments { get; set; }

        #region Getter.

        /// <summary>
        /// Date as a DateTime; DateTime.MinValue when missing or unreadable.
        /// </summary>
        [Ignored]
        public DateTime ParsedDate => ParseDate(Date) ?? DateTime.MinValue;

        /// <summary>
        /// The time of day of Date, e.g. "7:30", as offered by the details page.
        /// </summary>
        [Ignored]
        public string StartTime => ParseDate(Date)?.ToString("H:mm", CultureInfo.InvariantCulture) ?? string.Empty;

        [Ignored]
        public string LocalizedType => InspectionMaintenanceLogManager.Instance.GetLocalizedType(Type);

        [Ignored]
        public string LocalizedStatus => InspectionMaintenanceLogManager.Instance.GetLocalizedStatus(Status);

        [Ignored]
        public string LocalizedDate => LocalizeDate(Date);

        [Ignored]
        public string LocalizedProcessingDate => LocalizeDate(ProcessingDate);

        [Ignored]
        public Color StatusColor
        {
            get
            {
                switch (Status)
                {
                    case STATUS_ALRIGHT:
                        return Colors.ChecklistHexColorOk;
                    case STATUS_IN_PROCESS:
                        return Colors.ColorInWork;
                    case STATUS_STANDSTILL:
                        return Colors.ChecklistHexColorOverdue;
                    default:
                        return Color.Black;
                }
            }
        }

        [Ignored]
        public string LabelId => Localize.GetString("common_label_id") + ": " + Id;

        [Ignored]
        public string LabelType => Localize.GetString("common_label_type") + ":";

        [Ignored]
        public string LabelDurationHours => Localize.GetString("group_confirmation_form_label_duration") + " (" + Localize.GetString("group_confirm_form_unit_hours") + "):";

        [Ignored]
        public string LabelStatus => Localize.GetString("common_label_state") + ":";

        [Ignored]
        public string LabelDate => Localize.GetString("common_label_date") + ":";

        [Ignored]
        public string LabelProcessingDate => Localize.GetString("common_label_processing date") + ":";

        [Ignored]
        public string LabelAttachmentsAvailable => Localize.GetString("common_label_attachments") + ":";

        [Ignored]
        public string LabelAttachmentsYesNo => HasAttachments ? Localize.GetString("Yes") : Localize.GetString("No");

        /// <summary>
        /// Title and kind of the entry in the upload queue list (read by QueueManager).
        /// </summary>
        [Ignored]
        public string QueueItemTitle => InventoryName;

        [Ignored]
        public string QueueItemType => Localize.GetString("inspection_maintenance_log");

        #endregion Getter.

        private static DateTime? ParseDate(string date)
        {
            if (!string.IsNullOrWhiteSpace(date)
                && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            {
                return parsed;
            }

            return null;
        }

        /// <summary>
        /// Date and time in the user's format; empty or unreadable text is shown as it is.
        /// </summary>
        private static string LocalizeDate(string date)
        {
            var parsed = ParseDate(date);
            return parsed.HasValue ? DateFormatter.FormatFull(parsed.Value, false) : date ?? string.Empty;
        }
    }
}
