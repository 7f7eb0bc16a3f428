/*
 * Wraps one Realm inspection record as a list-cell view model. It turns the planned date into a
 * days-left count, an open or overdue status, a status color and a short status mark. It also
 * formats category, type, serial and inventory number with localized labels. The constructor runs
 * dateCalculations, which parses the planned date into Date; the Date setter derives Status, and
 * the loop then counts whole days. The text properties return an empty string once the record is
 * no longer valid.
 */
using System;
using LocalizationPortableLib;
using Realms;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using Xamarin.Forms;

namespace quaveTix.UI
{
    public class InspectionItem : BaseViewModel
    {
        /// <summary>
        /// Resolved once when the type is initialized, so these two labels keep the language that
        /// was active at that time.
        /// </summary>
        private static readonly string CATEGORY_LABEL_TRANS = Localize.GetString("checklist_lbl_category");
        private static readonly string TYPE_LABEL_TRANS = Localize.GetString("inspection_overview_type_label");

        private static readonly string TAG = typeof(InspectionItem).FullName;

        public static readonly string REALM_OBJECT_ID = "realmObjectId";
        public static readonly string ITEM_IID = "itemIid";
        public static readonly string ITEM_DESCRIPTION = "itemDescription";
        public static readonly string ITEM_CATEGORY = "itemCategory";
        public static readonly string ITEM_SERIAL_NO = "itemSerialNo";
        public static readonly string ITEM_INVENTORY_NO = "itemInventoryNo";
        public static readonly string ITEM_RESPONSIBLE_USER = "itemResponsibleUser";
        public static readonly string ITEM_RESPONSIBLE_USER_ID = "itemResponsibleUserId";
        public static readonly string ITEM_RESPONSIBLE_IS_EXTERNAL = "itemResponsibleUserIsExternal";
        public static readonly string ITEM_NEXT_DATE = "itemNextDate";
        public static readonly string ITEM_TYPE = "itemType";

        #region status
        /// <summary>
        /// Status codes. The status field starts at 0, so an item counts as open until Date is set.
        /// </summary>
        public static readonly int CHECKLIST_STATUS_OPEN = 0;
        public static readonly int CHECKLIST_STATUS_OVERDUE = 1;

        #endregion

        public RInspectionDetails Inspection { get; set; }

        public int daysLeft { get; set; }

        public Color currentCheckStatusColor { get; set; }

        public string Category
        {
            get
            {
                // IsValid is false once the Realm object is deleted or its Realm is closed.
                // Reading fields would then throw, so an empty string is returned instead.
                if (Inspection.IsValid)
                {
                    return CATEGORY_LABEL_TRANS + " " + Inspection?.CategoryName;
                }
                return string.Empty;
            }
        }

        public string InspectionType
        {
            get
            {
                if (Inspection.IsValid)
                {
                    return TYPE_LABEL_TRANS + " " + Inspection?.TypeName;
                }
                return string.Empty;
            }
        }

        public string SerialNo
        {
            get
            {
                if (Inspection.IsValid)
                {
                    // The label is fetched from LabelManager on every read and formatted as
                    // "label: value".
                    var trans = LabelManager.Instance.GetLabel<RInspectionLabels>(nameof(RInspectionLabels.ilbMainInventorySerial), false);
                    return $"{trans}: {Inspection.SerienNr}";
                }
                return string.Empty;

            }
        }

        public string InventoryNo
        {
            get
            {
                if (Inspection.IsValid)
                {
                    var trans = LabelManager.Instance.GetLabel<RInspectionLabels>(nameof(RInspectionLabels.ilbMainInventoryInvNumber), false);

                    return $"{trans}: {Inspection.InventarNr}";
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// Shows daysLeft as last computed by dateCalculations, followed by a localized unit word.
        /// A negative count means the date has passed.
        /// </summary>
        public string ViewCellDaysLeft
        {
            get
            {
                return $"{daysLeft} {Localize.GetString("inspection_overview_lbl_days")}";
            }
        }

        private bool isFirstInGroup;
        /// <summary>
        /// Plain flag with no change notification, so it must be set before the cell binds to it.
        /// </summary>
        public bool IsFirstItemInGroup
        {
            get
            { 
                return isFirstInGroup;
            }
            set
            {
                isFirstInGroup = value;
            }
        }

        public InspectionItem(RInspectionDetails inspection)
        {
            Inspection = inspection;
            dateCalculations();
        }

        /// <summary>
        /// Counts calendar days between today and the planned date one step at a time, capped at
        /// 365 in either direction. For example, with today the 10th, a planned date of the 13th
        /// gives 3 and the 7th gives -3. The loops compare against date.Date, so time of day is
        /// ignored.
        /// </summary>
        public void dateCalculations()
        {
            try
            {
                Date = Convert.ToDateTime(Inspection.PlannedDate);

                var today = DateTime.Today;
                var tomorrow = today;

                daysLeft = 0;
                // Any time after midnight today counts up, while today at midnight or earlier
                // counts down. A date of today gives 0 either way, because the loops stop when
                // tomorrow reaches date.Date.
                if (date > today)
                {
                    // there are still days left to do the check

                    while (tomorrow != date.Date && daysLeft < 365)
                    {
                        tomorrow = tomorrow.Add(TimeSpan.FromDays(1));
                        daysLeft++;
                    }
                }
                else
                {
                    while (tomorrow != date.Date && daysLeft > -365)
                    {
                        tomorrow = tomorrow.AddDays(-1);
                        daysLeft--;
                    }
                }
            }
            catch (RealmInvalidObjectException re)
            {
                Console.WriteLine(TAG + " -> realm exception " + re);
            }
            catch (FormatException)
            {
                Date = DateTime.Today;
                daysLeft = 0;
            }
        }

        private int status = 0;
        public int Status
        {
            get { return status; }
            set {
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        private DateTime date;
        public DateTime Date
        {
            get
            {
                date.GetDateTimeFormats();
                return date;
            }

            // Setting Date also sets Status: overdue when the date is before today's midnight,
            // open otherwise. A date later today therefore stays open.
            set
            {
                date = value;

                var currentDate = DateTime.Today;

                if (date < currentDate)
                {
                    Status = CHECKLIST_STATUS_OVERDUE;
                }
                else {
                    Status = CHECKLIST_STATUS_OPEN;
                }
            }
        }

        /// <summary>
        /// Compares the stored date with today on each read, so the color can change across
        /// midnight. On the open branch it also resets Status to open, which raises a Status change
        /// notification.
        /// </summary>
        public Color CurrentCheckStatusColor
        {
            get
            {
                var currentDate = DateTime.Today;

                // Due date
                if (date < currentDate)
                {
                    return Colors.ChecklistHexColorOverdue;
                }
                Status = CHECKLIST_STATUS_OPEN;
                return Colors.ChecklistHexColorOk;

            }

            set
            {
                currentCheckStatusColor = value;
            }
        }

        private string statusInfoLabel;
        public string StatusInfoLabel
        {
            // Derived from Status: "O" for open, "!" for overdue or any other value.
            get
            {
                if (Status == CHECKLIST_STATUS_OPEN)
                {
                    return "O";
                }
                else { return "!"; }
            }
            set
            {
                statusInfoLabel = value;
                RaisePropertyChanged("StatusInfoLabel");
            }
        }

        private bool isQueued;
        // show the Queue icon for offline actions on this activity (background)
        public bool IsQueued
        {
            get
            {
                return isQueued;
            }
            set
            {
                isQueued = value;
                RaisePropertyChanged("IsQueued");
            }
        }

        /// <summary>
        /// Built as "1," followed by Units.QueueItemTransparency converted with the current
        /// culture.
        /// </summary>
        public string QueueTransparency
        {
            get
            {
                return "1," + Units.QueueItemTransparency.ToString();
            }
        }
    }
}
