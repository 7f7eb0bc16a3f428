/*
 * Holds one inspection checklist task as a Realm object serialized to JSON, and also acts as its
 * own bindable view model. Changes to ResultMinMax, ResultYesNo, Standard and ResultValue raise
 * PropertyChanged, which the constructor routes through OnValueChanged to a handler for each of
 * these properties. The min/max and yes/no handlers write the normalized answer into ResultValue
 * inside a Realm write, opening one only when none is active, and then report through
 * OnResultChanged. Clearing ResultValue pushes a default back into the input, which re-enters
 * those handlers. The Ignored members derive validity, error visibility and localized labels from
 * the stored fields.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Newtonsoft.Json;
using Realms;

using quaveTix.UI.Helper;

using Xamarin.Forms;

namespace quaveTix.Core
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, and Realm does not persist the members
    /// marked Ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RInspectionChecklistDetail : RealmObject
    {
        /// <summary>
        /// TaskType values that IsMinMaxType and IsYesNoType compare against.
        /// </summary>
        public const string TYPE_MIN_MAX = "minmax";
        public const string TYPE_YES_NO = "yesno";

        /// <summary>
        /// Strings written to ResultValue for a yes or a no answer.
        /// </summary>
        public const string RESULT_VALUE_YES = "1";
        public const string RESULT_VALUE_NO  = "0";

        /// <summary>
        /// Defaults to a new GUID string so each instance has a unique key; JSON with an objectId
        /// field overwrites it.
        /// </summary>
        [PrimaryKey, JsonProperty, Preserve]
        public string ObjectId { get; set; } = System.Guid.NewGuid().ToString();

        [JsonProperty("checklistType"), Preserve]
        public string ChecklistType { get; set; }

        [JsonProperty("inspectionId"), Preserve]
        public string InspectionId { get; set; }

        [JsonProperty("inspectionType"), Preserve]
        public string InspectionType { get; set; }

        [JsonProperty("checklistId"), Preserve]
        public string ChecklistId { get; set; }

        [JsonProperty("checklistTitle"), Preserve]
        public string ChecklistTitle { get; set; }

        [JsonProperty("orderNo"), Preserve]
        public string OrderNo { get; set; }

        [JsonProperty("taskId"), Preserve]
        public string TaskId { get; set; }

        [JsonProperty("taskTitle"), Preserve]
        public string TaskTitle { get; set; }

        [JsonProperty("taskDescription"), Preserve]
        public string TaskDescription { get; set; }

        [JsonProperty("taskType"), Preserve]
        public string TaskType { get; set; }

        /// <summary>
        /// OnMinMaxValueChanged parses both bounds with the invariant culture, and both must be
        /// non-blank for the task to count as min/max.
        /// </summary>
        [JsonProperty("taskValueMin"), Preserve]
        public string TaskValueMin { get; set; }

        [JsonProperty("taskValueMax"), Preserve]
        public string TaskValueMax { get; set; }

        /// <summary>
        /// A blank or "0" value means the task needs no standard object (see HasStandard).
        /// </summary>
        [JsonProperty("taskNormalCategoryId"), Preserve]
        public string TaskNormalCategoryId { get; set; }

        [JsonProperty("resultId"), Preserve]
        public string ResultId { get; set; }

        /// <summary>
        /// OnValueChanged routes each set to OnResultValueChanged; the min/max and yes/no handlers
        /// write here.
        /// </summary>
        [JsonProperty("resultValue"), Preserve]
        public string ResultValue { get => _resultValue; set { _resultValue = value; RaisePropertyChanged(); } }

        [JsonProperty("resultStatus"), Preserve]
        public string ResultStatus { get; set; }

        [JsonProperty("resultComment"), Preserve]
        public string ResultComment { get; set; }

        [JsonProperty("resultNormalObjectId"), Preserve]
        public string ResultNormalObjectId { get; set; }

        [JsonProperty("resultNormalObjectName"), Preserve]
        public string ResultNormalObjectName { get; set; }

        [JsonProperty("resultNormalObjectInventoryNumber"), Preserve]
        public string ResultNormalObjectInventoryNumber { get; set; }

        [JsonProperty("ptaCreated"), Preserve]
        public string PtaCreated { get; set; }

        [JsonProperty("ptaEffective"), Preserve]
        public string PtaEffective { get; set; }

        [JsonProperty("ptaEnd"), Preserve]
        public string PtaEnd { get; set; }

        [JsonProperty("ptaUserid"), Preserve]
        public string PtaUserid { get; set; }

        [JsonProperty("ptaUseriddelete"), Preserve]
        public string PtaUseriddelete { get; set; }

        [JsonProperty("idHash"), Preserve]
        public string IdHash { get; set; }

        /// <summary>
        /// Each set refreshes StandardObjectErrorMessage through OnValueChanged.
        /// </summary>
        [Preserve]
        public string Standard { get => _standard; set { _standard = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Raw text input; each set reparses it, rechecks the range and rewrites ResultValue.
        /// </summary>
        [Preserve]
        public string ResultMinMax { get => _resultMinMax; set { _resultMinMax = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Each set, even to the same value, writes "1" or "0" to ResultValue and reports the
        /// answer through OnResultChanged.
        /// </summary>
        [Preserve]
        public bool ResultYesNo { get => _resultYesNo; set { _resultYesNo = value; RaisePropertyChanged(); } }

        // Realm's weaver makes stored properties notify; OnValueChanged listens to these four.
        private string _resultValue;
        private string _standard;
        private string _resultMinMax;
        private bool _resultYesNo;

        [Preserve]
        public DateTimeOffset Timestamp { get; set; }

        [Ignored]
        public ICommand StandardObjectSelectionTappedCommand { get; set; }

        [Ignored]
        public Action<RInspectionChecklistDetail> OnStandardObjectSelectionTapped { get; set; }

        /// <summary>
        /// Receives the new validity after a min/max edit, or the answer itself after a yes/no
        /// edit.
        /// </summary>
        [Ignored]
        public Action<bool> OnResultChanged { get; set; }

        [Ignored]
        public bool IsReadOnly { get; set; }


        [Preserve]
        public RInspectionChecklistDetail()
        {
            // The command passes this instance to the tap callback, so the callback knows which
            // record's row was tapped; it does nothing while IsReadOnly.
            StandardObjectSelectionTappedCommand = new Command(() =>
            {
                if (IsReadOnly)
                    return;
                OnStandardObjectSelectionTapped?.Invoke(this);
            });

            // Every instance built through this constructor reacts to its own property changes.
            PropertyChanged += OnValueChanged;
            Timestamp = DateTimeOffset.Now;
        }


        /// <summary>
        /// Dispatches by property name; changes to any other property are ignored.
        /// </summary>
        void OnValueChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
            if (eventArgs.PropertyName == nameof(ResultMinMax))
            {
                OnMinMaxValueChanged();
            }
            else if (eventArgs.PropertyName == nameof(ResultYesNo))
            {
                OnYesNoValueChanged();
            }
            else if (eventArgs.PropertyName == nameof(Standard))
            {
                OnStandardValueChanged();
            }
            else if (eventArgs.PropertyName == nameof(ResultValue))
            {
                OnResultValueChanged();
            }
        }


        private void OnMinMaxValueChanged()
        {
            try
			{
                // A missing or unparseable bound stays 0, so a blank TaskValueMax makes the range
                // [min, 0].
                double.TryParse(TaskValueMin, NumberStyles.Any, CultureInfo.InvariantCulture, out double min);
                double.TryParse(TaskValueMax, NumberStyles.Any, CultureInfo.InvariantCulture, out double max);
                double result = 0.0;
                // A comma is turned into a dot, so "3,5" reads as 3.5. "1,000.5" becomes "1.000.5"
                // and throws. Blank or null input also throws, since the empty string does not
                // parse. Either way the catch is reached. ResultValue keeps its earlier value,
                // and the result is marked invalid.
                result = Convert.ToDouble(ResultMinMax?.Replace(",", ".") ?? string.Empty,
                    CultureInfo.CreateSpecificCulture("en-US"));

                // Inclusive range check: with min "2" and max "5", inputs 2, 3.5 and 5 pass and
                // 5.1 fails.
                IsMinMaxResultValid = result.CompareTo(min) == 0 || result.CompareTo(max) == 0 || (result > min && result < max);

                var realm = DBManager.GetInstance();
                Transaction transaction = null;
                // Reuses the caller's transaction when one is open, as when OnResultValueChanged
                // resets the input, so writes are never nested.
                if (!realm.IsInTransaction)
                    transaction = realm.BeginWrite();

                // Stored in invariant form, so input "3,5" is saved as "3.5". This set fires
                // OnResultValueChanged, which returns at once because the text is non-blank.
                ResultValue = result.ToString(CultureInfo.InvariantCulture);

                if (transaction != null)
                {
                    transaction.Commit();
                    transaction.Dispose();
                }

                // A valid result clears the message so the error label hides.
                ResultErrorMessage = IsMinMaxResultValid ? null : LabelValueOutOfRange;
                OnResultChanged?.Invoke(IsMinMaxResultValid);
            }
            catch(Exception ex)
			{
                Logger.WriteLine(ex.Message);
                IsMinMaxResultValid = false;
                // Exceptions from the Realm write also land here. An empty field shows no message
                // but still counts as invalid, and any other failure shows the out-of-range label.
                ResultErrorMessage = string.IsNullOrWhiteSpace(ResultMinMax) ? null : LabelValueOutOfRange;
                OnResultChanged?.Invoke(false);
			}
        }

        private void OnYesNoValueChanged()
        {
            var realm = DBManager.GetInstance();
            Transaction transaction = null;
            if (!realm.IsInTransaction)
                transaction = realm.BeginWrite();

            // Also fires OnResultValueChanged, which ignores it because "1" and "0" are non-blank.
            ResultValue = ResultYesNo ? RESULT_VALUE_YES : RESULT_VALUE_NO;

            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
            }

            // Passes the answer itself, so a "no" is reported as false, which matches
            // IsResultValid accepting only yes.
            OnResultChanged?.Invoke(ResultYesNo);
        }

        private void OnStandardValueChanged()
        {
            // The message is shown only when HasStandard is true and the row is not read-only (see
            // IsStandardObjectErrorMessageVisible).
            StandardObjectErrorMessage = string.IsNullOrWhiteSpace(Standard) ? LabelSelectStandardObject : null;
        }

        private void OnResultValueChanged()
        {
            // Only a blank ResultValue is acted on.
            if (!string.IsNullOrWhiteSpace(ResultValue))
                return;

            var realm = DBManager.GetInstance();
            Transaction transaction = null;
            if (!realm.IsInTransaction)
                transaction = realm.BeginWrite();

            // Resetting the input re-enters OnMinMaxValueChanged or OnYesNoValueChanged. These
            // write "0" to ResultValue inside this transaction, since IsInTransaction is then
            // true. A task of neither type is left unchanged.
            if (IsMinMaxType)
            {
                ResultMinMax = "0";
            }
            else if (IsYesNoType)
            {
                ResultYesNo = false;
            }

            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
            }
        }


        /// <summary>
        /// A "minmax" task missing either bound counts as neither type, so IsInvalid is true for
        /// it.
        /// </summary>
        [Ignored]
        public bool IsMinMaxType { get { return TaskType == TYPE_MIN_MAX && !string.IsNullOrWhiteSpace(TaskValueMin) && !string.IsNullOrWhiteSpace(TaskValueMax); } }

        [Ignored]
        public bool IsYesNoType  { get { return TaskType == TYPE_YES_NO; } }

        /// <summary>
        /// Set only by OnMinMaxValueChanged and never announced through PropertyChanged; false
        /// until the first min/max edit.
        /// </summary>
        [Ignored]
        public bool IsMinMaxResultValid { get; set; }

        [Ignored]
        public bool IsResultValid
        {
            get
            {
                // Read-only rows always pass.
                if (IsReadOnly)
                    return true;

                var result = false;

                if (IsMinMaxType)
                {
                    result = IsMinMaxResultValid;
                }
                else if (IsYesNoType)
                {
                    result = ResultYesNo;
                }

                // A task with a standard category also needs a chosen standard object id that is
                // non-blank and not "0"; a task of neither type stays false.
                if (result && HasStandard)
                    result = !string.IsNullOrWhiteSpace(ResultNormalObjectId) && ResultNormalObjectId != "0";

                return result;
            }
        }

        [Ignored]
        public bool IsInvalid { get { return !IsMinMaxType && !IsYesNoType; } }

        [Ignored]
        public bool HasStandard { get { return !string.IsNullOrWhiteSpace(TaskNormalCategoryId) && TaskNormalCategoryId != "0"; } }

        [Preserve]
        public bool IsStandardBusy { get; set; }

        [Ignored]
        public bool IsStandardObjectErrorMessageVisible { get { return !IsReadOnly && HasStandard && !string.IsNullOrWhiteSpace(StandardObjectErrorMessage); } }

        private string standardObjectErrorMessage;

        [Ignored]
        public string StandardObjectErrorMessage
        {
            get { return standardObjectErrorMessage; }
            set
            {
                standardObjectErrorMessage = value;
                // The visibility is computed, so the setter announces it along with the message
                // for bound views to refresh.
                RaisePropertyChanged(nameof(StandardObjectErrorMessage));
                RaisePropertyChanged(nameof(IsStandardObjectErrorMessageVisible));
            }
        }

        [Ignored]
        public bool IsResultErrorMessageVisible { get { return !IsReadOnly && !string.IsNullOrWhiteSpace(ResultErrorMessage); } }

        private string resultErrorMessage;

        [Ignored]
        public string ResultErrorMessage
        {
            get { return resultErrorMessage; }
            set
            {
                resultErrorMessage = value;
                // IsResultErrorMessageVisible depends on this message, so both are announced.
                RaisePropertyChanged(nameof(ResultErrorMessage));
                RaisePropertyChanged(nameof(IsResultErrorMessageVisible));
            }
        }

        private bool isBusy;

        [Ignored]
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                // IsNotBusy is derived, so it is announced together with IsBusy.
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(IsNotBusy));
            }
        }

        [Ignored]
        public bool IsNotBusy { get { return !IsBusy; } }

        /// <summary>
        /// Each label is looked up again on every read, so it follows the current localization.
        /// </summary>
        [Ignored]
        public string LabelDescription { get { return LocalizationPortableLib.Localize.GetString("common_label_description"); } }

        [Ignored]
        public string LabelStandard { get { return LocalizationPortableLib.Localize.GetString("inspection_standard"); } }

        [Ignored]
        public string LabelMinValue { get { return LocalizationPortableLib.Localize.GetString("common_label_min_value"); } }

        [Ignored]
        public string LabelMaxValue { get { return LocalizationPortableLib.Localize.GetString("common_label_max_value"); } }

        [Ignored]
        public string LabelResult { get { return LocalizationPortableLib.Localize.GetString("common_label_result"); } }

        [Ignored]
        public string LabelValueOutOfRange { get { return LocalizationPortableLib.Localize.GetString("inspection_detail_value_out_of_range"); } }

        [Ignored]
        public string LabelSelectStandardObject { get { return LocalizationPortableLib.Localize.GetString("inspection_object_details_select_task_normal_hint"); } }

        /// <summary>
        /// For example TaskId "7" and TaskTitle "Pump" give "7 | Pump"; a null part becomes empty.
        /// </summary>
        [Ignored]
        public string QueueItemTitle { get { return TaskId + " | " + TaskTitle; } }

        /// <summary>
        /// Falls back to an empty string when the lookup returns null.
        /// </summary>
        [Ignored]
        public string QueueItemType { get { return (LocalizationPortableLib.Localize.GetString("queue_list_item_checklist_task") ?? ""); } }
    }
}
