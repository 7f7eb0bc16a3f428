using System;
using System.Globalization;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using Xamarin.Forms;

namespace quaveTix.Core
{
    /// <summary>
    /// One inspection (check) of an inventory object: when it is planned, when and by whom it was
    /// done, and its result. The display members feed InspectionTemplate; after an inspection is
    /// edited, RefreshOverviewListProperties updates a shown row.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RInspectionDetails : RealmObject
    {
        /// <summary>
        /// Result of a finished inspection.
        /// </summary>
        public const string RESULT_DONE = "y";

        public const int STATE_OVERDUE = 0;
        public const int STATE_OPEN = 1;
        public const int STATE_DONE = 2;

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The inspected object (RInspectionObject.Oid as a number).
        /// </summary>
        [JsonProperty("inventoryId")]
        public int InventoryId { get; set; }

        [JsonProperty("inventoryName")]
        public string InventoryName { get; set; }

        [JsonProperty("inventarNr")]
        public string InventarNr { get; set; }

        [JsonProperty("serienNr")]
        public string SerienNr { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// "yyyy-MM-dd".
        /// </summary>
        [JsonProperty("plannedDate")]
        public string PlannedDate { get; set; }

        /// <summary>
        /// "yyyy-MM-dd"; empty while not inspected.
        /// </summary>
        [JsonProperty("checkedDate")]
        public string CheckedDate { get; set; }

        /// <summary>
        /// Name of the inspector.
        /// </summary>
        [JsonProperty("checkUser")]
        public string CheckUser { get; set; }

        /// <summary>
        /// RESULT_DONE once inspected, else empty or another value.
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Id of the inspector (RUsers.Id); 0 while none is set.
        /// </summary>
        [JsonProperty("checkUserId")]
        public int CheckUserId { get; set; }

        /// <summary>
        /// "yyyy-MM-dd" of the object's next inspection; empty when none is set.
        /// </summary>
        [JsonProperty("nextDate")]
        public string NextDate { get; set; }

        /// <summary>
        /// The inspector's description of the result.
        /// </summary>
        [JsonProperty("resultText")]
        public string ResultText { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Set on the device while a change waits in the upload queue; such rows cannot be opened.
        /// </summary>
        public bool IsQueued { get; set; }

        #region Getter.

        /// <summary>
        /// 1970-01-01 when missing or unreadable, so lists can always sort on it.
        /// </summary>
        [Ignored]
        public DateTime ParsedPlannedDate => ParseDate(PlannedDate);

        [Ignored]
        public DateTime ParsedCheckedDate => ParseDate(CheckedDate);

        /// <summary>
        /// Days from today to the planned date, negative when overdue.
        /// </summary>
        [Ignored]
        public int DaysLeft => (ParsedPlannedDate.Date - DateTime.Today).Days;

        /// <summary>
        /// STATE_OVERDUE, STATE_OPEN or STATE_DONE; values below STATE_DONE count as open.
        /// </summary>
        [Ignored]
        public int StateOrder
        {
            get
            {
                if (Result == RESULT_DONE)
                {
                    return STATE_DONE;
                }

                return ParsedPlannedDate.Date < DateTime.Today ? STATE_OVERDUE : STATE_OPEN;
            }
        }

        [Ignored]
        public bool IsChecked => Result == RESULT_DONE;

        [Ignored]
        public string QueueItemTitle => InventoryName;

        [Ignored]
        public string QueueItemType => Localize.GetString("dashboard_item_type_inspection");

        [Ignored]
        public bool HasInventoryNumber => !string.IsNullOrWhiteSpace(InventarNr);

        [Ignored]
        public bool HasSerialNumber => !string.IsNullOrWhiteSpace(SerienNr);

        [Ignored]
        public string IdLabel => Localize.GetString("common_label_id") + ": " + Id;

        [Ignored]
        public string DateLabel => Localize.GetString("inspection_object_target_date_label") + ": " + LocalizeDate(PlannedDate);

        [Ignored]
        public string CheckedDateLabel => Localize.GetString("inspection_object_date_actual_label") + ": " + LocalizeDate(CheckedDate);

        [Ignored]
        public string TypeLabel => Localize.GetString("inspection_overview_type_label") + " " + TypeName;

        [Ignored]
        public string CategoryLabel => Localize.GetString("checklist_lbl_category") + " " + CategoryName;

        [Ignored]
        public string SerialNumberLabel => LabelManager.Instance.GetLabel<RInspectionLabels>("ilbMainInventorySerial", false) + ": " + SerienNr;

        [Ignored]
        public string InventoryNumberLabel => LabelManager.Instance.GetLabel<RInspectionLabels>("ilbMainInventoryInvNumber", false) + ": " + InventarNr;

        [Ignored]
        public Color DateColor
        {
            get
            {
                switch (StateOrder)
                {
                    case STATE_OVERDUE:
                        return Colors.ChecklistHexColorOverdue;
                    case STATE_DONE:
                        return Colors.ChecklistHexColorOk;
                    default:
                        return Colors.ChecklistHexColorOpen;
                }
            }
        }

        [Ignored]
        public string DateImageSource
        {
            get
            {
                switch (StateOrder)
                {
                    case STATE_OVERDUE:
                        return "ic_status_zeitnah_erledigen";
                    case STATE_DONE:
                        return "ic_status_erledigen";
                    default:
                        return "ic_status_offen";
                }
            }
        }

        #endregion Getter.

        /// <summary>
        /// Tells a shown row that the display members may have changed.
        /// </summary>
        public void RefreshOverviewListProperties()
        {
            RaisePropertyChanged(nameof(StateOrder));
            RaisePropertyChanged(nameof(DaysLeft));
            RaisePropertyChanged(nameof(IsChecked));
            RaisePropertyChanged(nameof(IsQueued));
            RaisePropertyChanged(nameof(IdLabel));
            RaisePropertyChanged(nameof(DateLabel));
            RaisePropertyChanged(nameof(DateColor));
            RaisePropertyChanged(nameof(DateImageSource));
            RaisePropertyChanged(nameof(CheckedDateLabel));
            RaisePropertyChanged(nameof(TypeLabel));
            RaisePropertyChanged(nameof(CategoryLabel));
            RaisePropertyChanged(nameof(SerialNumberLabel));
            RaisePropertyChanged(nameof(HasSerialNumber));
            RaisePropertyChanged(nameof(InventoryNumberLabel));
            RaisePropertyChanged(nameof(HasInventoryNumber));
            RaisePropertyChanged(nameof(InventoryName));
        }

        private static DateTime ParseDate(string date)
        {
            if (!string.IsNullOrWhiteSpace(date)
                && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            {
                return parsed;
            }

            return new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// The date in the user's format; empty or unreadable text is shown as it is.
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
