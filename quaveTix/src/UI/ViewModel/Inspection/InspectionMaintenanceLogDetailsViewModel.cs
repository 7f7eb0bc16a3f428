/*
 * Holds the editable fields of one inspection maintenance log entry for a form bound to it, backed
 * by a local Realm database. LoadMaintenanceLog finds the record whose Id matches, copies its
 * fields into the bindable properties and loads its attachments. Type and status are shown as
 * localized strings and are converted back to stored ids by SaveMaintenanceLog, which writes the
 * edits to the same record inside a Realm write transaction. The constructor must run first,
 * because it fixes Id and fills the choice lists that the form offers. Both load and save report
 * success as a bool.
 */
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quaveTix.UI.ViewModel.Inspection
{
    public class InspectionMaintenanceLogDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties below, which are the only code here that
        /// raises change notifications for them.
        /// </summary>
        private DateTime date;
        private string startTime;
        private int durationHours;
        private int operatingHours;
        private string type;
        private string status;
        private string description;
        private string troubleshooting;

        /// <summary>
        /// Lookup key for both the load and the save query, so it must not change between those two
        /// calls.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Filled only by a successful load, and then used as a key for loading attachments.
        /// </summary>
        public string RealmObjectId { get; set; }
        /// <summary>
        /// Filled once by the constructor with 48 half-hour slots, and never replaced afterwards.
        /// </summary>
        public List<string> StartTimeValues { get; private set; }
        public List<string> TypeValues { get; private set; }
        public List<string> StatusValues { get; private set; }
        /// <summary>
        /// Copy of the operating hours at load time. It stays 0 until a load succeeds and is not
        /// changed by edits or by saving.
        /// </summary>
        public int OldOperatingHours { get; private set; }
        public string ObjectName { get; set; }

        /// <summary>
        /// Does no database work. The properties stay at their defaults until LoadMaintenanceLog is
        /// awaited.
        /// </summary>
        public InspectionMaintenanceLogDetailsViewModel(int id)
        {
            Id = id;
            TypeValues = InspectionMaintenanceLogManager.Instance.TypeLocalizations;
            StatusValues = InspectionMaintenanceLogManager.Instance.StatusLocalizations;
            InitializeStartTimeValues();
        }

        public async Task<bool> LoadMaintenanceLog()
        {
            var realm = DBManager.GetInstance();
            // FirstOrDefault gives null when no record has this Id, and it takes the first match
            // if there are several.
            var maintenanceLogDetails = realm.All<RInspectionMaintenanceLogDetails>().FirstOrDefault(d => d.Id == Id);

            if (maintenanceLogDetails != null)
            {
                RealmObjectId = maintenanceLogDetails.ObjectId;
                ObjectName = maintenanceLogDetails.InventoryName;
                Date = maintenanceLogDetails.ParsedDate;
                StartTime = maintenanceLogDetails.StartTime;
                DurationHours = maintenanceLogDetails.DurationHours;
                OperatingHours = maintenanceLogDetails.OperatingHours;
                // Taken after OperatingHours is assigned, so it matches the stored value, not the
                // value the user later edits.
                OldOperatingHours = OperatingHours;
                // Stored type and status ids are turned into the same localized strings that
                // TypeValues and StatusValues offer, so a picker can match them.
                Type = InspectionMaintenanceLogManager.Instance.GetLocalizedType(maintenanceLogDetails.Type);
                Status = InspectionMaintenanceLogManager.Instance.GetLocalizedStatus(maintenanceLogDetails.Status);
                Description = maintenanceLogDetails.Description;
                Troubleshooting = maintenanceLogDetails.Troubleshooting;
                // Runs only when the record exists, and only after every property has been set
                // from it.
                await AttachmentManager.Instance.Load(RealmObjectId, Id.ToString(), AttachmentManager.InspectionMaintenanceLogType, true);
            }

            // On false, the properties keep whatever values they had before the call.
            return maintenanceLogDetails != null;
        }

        public async Task<bool> SaveMaintenanceLog()
        {
            var realm = DBManager.GetInstance();
            var isSuccessful = false;

            // The lambda runs inside the write transaction. isSuccessful is captured from the
            // outer scope so that its result can leave the lambda.
            await realm.WriteAsync(r =>
            {
                // Exceptions are logged and not rethrown, so a failure shows only as a false
                // return value.
                try
                {
                    var maintenanceLogDetails = r.All<RInspectionMaintenanceLogDetails>().FirstOrDefault(d => d.Id == Id);
                    if (maintenanceLogDetails != null)
                    {
                        // Rebuilds the stored text from the date part formatted as YYYY_MM_DD, a
                        // space, then StartTime and ":00". For example, the slot "9:30" gives
                        // "<date> 9:30:00", with no leading zero on the hour.
                        maintenanceLogDetails.Date = $"{DateFormatter.ParseDateTimeToString(Date, DateFormatType.YYYY_MM_DD)} {StartTime}:00";
                        // Stamps the record with the current local time each time it is saved.
                        maintenanceLogDetails.ProcessingDate = DateFormatter.ParseDateTimeToPTAEffectiveFormatString(DateTime.Now);
                        maintenanceLogDetails.DurationHours = DurationHours;
                        maintenanceLogDetails.OperatingHours = OperatingHours;
                        // These are the reverse of the localized lookups done on load, turning the
                        // shown strings back into stored ids.
                        maintenanceLogDetails.Type = InspectionMaintenanceLogManager.Instance.GetTypeId(Type);
                        maintenanceLogDetails.Status = InspectionMaintenanceLogManager.Instance.GetStatusId(Status);
                        maintenanceLogDetails.Description = Description;
                        maintenanceLogDetails.Troubleshooting = Troubleshooting;
                        // Set only after every field is assigned, so an exception before this
                        // point leaves the result false.
                        isSuccessful = true;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
            });

            // False when no record has this Id or when an exception was thrown inside the write.
            return isSuccessful;
        }

        private void InitializeStartTimeValues()
        {
            StartTimeValues = new List<string>();
            // Two entries per hour for hours 0 to 23, in the order "0:00", "0:30", "1:00" and so
            // on up to "23:30", which makes 48 strings.
            for (var i = 0; i < 24; ++i)
            {
                // The format "0" gives no zero padding, so hour 9 becomes "9:00", not "09:00".
                var hour = i.ToString("0") + ":00";
                var halfHour = i.ToString("0") + ":30";
                StartTimeValues.Add(hour);
                StartTimeValues.Add(halfHour);
            }
        }

        #region -----Properties-----

        /// <summary>
        /// Each setter raises PropertyChanged with a hard-coded name string. If a property is
        /// renamed, its string must be renamed with it, or bindings will stop updating.
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            set
            {
                date = value;
                RaisePropertyChanged("Date");
            }
        }

        public string StartTime
        {
            get { return startTime; }
            set
            {
                startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        public int DurationHours
        {
            get { return durationHours; }
            set
            {
                durationHours = value;
                RaisePropertyChanged("DurationHours");
            }
        }

        public int OperatingHours
        {
            get { return operatingHours; }
            set
            {
                operatingHours = value;
                RaisePropertyChanged("OperatingHours");
            }
        }

        public string Type
        {
            get { return type; }
            set
            {
                type = value;
                RaisePropertyChanged("Type");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string Troubleshooting
        {
            get { return troubleshooting; }
            set
            {
                troubleshooting = value;
                RaisePropertyChanged("Troubleshooting");
            }
        }

        /// <summary>
        /// Label getters look up their localization key on every read. They raise no change
        /// notification, so a language switch shows only when the view reads them again.
        /// </summary>
        public string LabelProperties
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_properties"); }
        }

        public string LabelDate
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_date"); }
        }

        public string LabelStartTime
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_start_time"); }
        }

        public string LabelDuration
        {
            get { return LocalizationPortableLib.Localize.GetString("group_confirmation_form_label_duration"); }
        }

        public string LabelHours
        {
            get { return LocalizationPortableLib.Localize.GetString("group_confirm_form_unit_hours"); }
        }

        public string LabelDurationHours
        {
            // Built from two other labels, the duration label followed by the hours unit in
            // parentheses.
            get { return LabelDuration + " (" + LabelHours + ")"; }
        }

        public string LabelOperatingHours
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_operating_hours"); }
        }

        public string LabelType
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_type"); }
        }

        public string LabelMaintenance
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_maintenance"); }
        }

        public string LabelFault
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_fault"); }
        }

        public string LabelRepair
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_repair"); }
        }

        public string LabelStatus
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_state"); }
        }

        public string LabelAlright
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_alright"); }
        }

        public string LabelInProcess
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_in_process"); }
        }

        public string LabelStandstill
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_standstill"); }
        }

        public string LabelDetails
        {
            get { return LocalizationPortableLib.Localize.GetString("checklist_details_tabbar_details"); }
        }

        public string LabelDescription
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_description"); }
        }

        public string LabelTroubleshooting
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_troubleshooting"); }
        }

        /// <summary>
        /// The message labels from here on are not read by this class's own methods. Load and save
        /// return only a bool, and the caller picks which message to show.
        /// </summary>
        public string LabelError
        {
            get { return LocalizationPortableLib.Localize.GetString("Error"); }
        }

        public string LabelOk
        {
            get { return LocalizationPortableLib.Localize.GetString("Ok"); }
        }

        public string LabelErrorLoadingData
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_error_while_loading_data"); }
        }

        public string LabelMissingInput
        {
            get { return LocalizationPortableLib.Localize.GetString("terminal_mode_suggestion_missing_input_hint"); }
        }

        public string LabelPleaseWait
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_please_wait"); }
        }

        public string LabelInfo
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_info"); }
        }

        public string LabelUploadSuccessful
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_upload_success"); }
        }

        public string LabelDatabaseError
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_database_error"); }
        }

        public string LabelInvalidOperatingHours
        {
            get { return LocalizationPortableLib.Localize.GetString("inspection_invalid_operating_hours"); }
        }

        #endregion
    }
}
