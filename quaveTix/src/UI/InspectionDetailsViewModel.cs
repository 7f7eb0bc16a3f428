/*
 * Loads one inspection and its checklists from the local database, and goes to the server when
 * nothing is stored or when a forced refresh meets a stored inspection that isn't queued. It then
 * exposes the fields for editing and writes them back before upload. LoadInspection must run
 * before LoadChecklists, because it sets WasAlreadyDone, which locks every checklist, and
 * CategoryId and InventoryId, which decide whether checklist attachments are loaded. Both upload
 * methods first run GetInputError. UploadInspection then copies the edited fields into the stored
 * RInspectionDetails inside a database write and hands its ObjectId to the manager. Dates are held
 * as DateTime here and converted through ParseDate and FormatDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// View model of one inspection with its checklist tasks, as edited and uploaded by the inspector.
    /// </summary>
    public class InspectionDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// When true, loading goes to the server even if a local copy exists, except for an
        /// inspection that is queued.
        /// </summary>
        private readonly bool _forceDownload;
        /// <summary>
        /// Id of the selected inspector, or 0 once the selection is cleared. LoadInspection,
        /// LoadCheckUserSettings and OnUserSelected set it, and UploadInspection writes it to the
        /// stored inspection.
        /// </summary>
        private int _checkUserId;
        private string _title;
        private string _idHeader;
        private bool _isDone;
        private string _typeName;
        private string _checkUser;
        /// <summary>
        /// Both dates hold today until LoadInspection replaces them.
        /// </summary>
        private DateTime _plannedDate = DateTime.Today;
        private DateTime _checkedDate = DateTime.Today;
        private DateTime? _nextDate;
        private string _resultText;
        private string _comment;
        private bool _isCheckUserRequired;
        private bool _isNextDateReadOnly;

        /// <summary>
        /// The refresh callback is wrapped in a command that does nothing when the callback is
        /// null. Checklists starts as an empty list, so it is never null before LoadChecklists
        /// runs.
        /// </summary>
        public InspectionDetailsViewModel(int inspectionId, bool forceDownload, Action onRefreshInspection)
        {
            Id = inspectionId;
            _forceDownload = forceDownload;
            OnRefreshInspection = new Command(() => onRefreshInspection?.Invoke());
            OnCheckUserSelected = OnUserSelected;
            Checklists = new List<RInspectionChecklistDetail>();
        }

        #region loading

        /// <summary>
        /// Returns false, after an alert, only when no inspection can be found. With a stored,
        /// unqueued copy and _forceDownload set, a failed download keeps the stored copy and shows
        /// no error.
        /// </summary>
        public async Task<bool> LoadInspection()
        {
            var inspection = InspectionManager.Instance.GetById(Id);

            // A queued inspection is never reloaded here, even when a download is forced.
            if (inspection == null || (_forceDownload && !inspection.IsQueued))
            {
                var samResponse = await InspectionManager.Instance.LoadById(Id);
                if (samResponse.Success)
                {
                    inspection = InspectionManager.Instance.GetById(Id);
                }
                else if (inspection == null)
                {
                    ShowError(samResponse.Message);
                    return false;
                }
            }

            // Reached when a download succeeded but the record still isn't in the local database.
            if (inspection == null)
            {
                ShowError(LabelLoadingError);
                return false;
            }

            ObjectId = inspection.ObjectId;
            InventoryId = inspection.InventoryId;
            WasAlreadyDone = inspection.IsChecked;
            Title = string.IsNullOrWhiteSpace(inspection.InventoryName) ? LabelInspection : inspection.InventoryName;
            IdHeader = $"{Localize.GetString("common_label_id")}: {Id}";
            TypeName = inspection.TypeName;
            PlannedDate = ParseDate(inspection.PlannedDate) ?? DateTime.Today;
            // For an inspection not yet checked, the checked date starts at today. For a checked
            // one, a missing or unparsable stored date also falls back to today.
            CheckedDate = WasAlreadyDone ? ParseDate(inspection.CheckedDate) ?? DateTime.Today : DateTime.Today;
            _checkUserId = inspection.CheckUserId;
            CheckUser = inspection.CheckUser;
            ResultText = inspection.ResultText;
            Comment = inspection.Comment;
            NextDate = ParseDate(inspection.NextDate);
            // Records whether a next date was already stored. That, or an inspection that is
            // already done, makes the next date read-only from the start.
            WasNextDateInitialSet = NextDate.HasValue;
            IsNextDateReadOnly = WasAlreadyDone || WasNextDateInitialSet;
            IsDone = WasAlreadyDone;

            // Must follow the assignments to WasAlreadyDone and CheckUser, because a default
            // inspector is filled in only for an unfinished inspection that has none.
            await LoadCheckUserSettings();
            // LoadChecklists reads CategoryId to decide whether to load category attachments.
            CategoryId = await GetCategoryId(inspection);

            await AttachmentManager.Instance.Load(ObjectId, Id.ToString(), AttachmentManager.InspectionRelationType, true);

            return true;
        }

        /// <summary>
        /// Relies on LoadInspection having set WasAlreadyDone, CategoryId and InventoryId. Returns
        /// false only when the download failed and no checklists are stored locally.
        /// </summary>
        public async Task<bool> LoadChecklists()
        {
            var checklists = InspectionChecklistsManager.Instance.GetByInspectionId(Id);
            var isQueued = InspectionManager.Instance.GetById(Id)?.IsQueued ?? false;

            // A queued inspection never downloads. Otherwise the download runs when forced or when
            // nothing is stored, and a failed download with stored checklists keeps them silently.
            if (!isQueued && (_forceDownload || !checklists.Any()))
            {
                var samResponse = await InspectionChecklistsManager.Instance.Load(new List<int> { Id });
                if (samResponse.Success)
                {
                    checklists = InspectionChecklistsManager.Instance.GetByInspectionId(Id);
                }
                else if (!checklists.Any())
                {
                    ShowError(samResponse.Message);
                    return false;
                }
            }

            foreach (var checklist in checklists)
            {
                // Every checklist of an inspection that was already done becomes read-only.
                checklist.IsReadOnly = WasAlreadyDone;
            }

            Checklists = checklists;

            // The first checklist of each type supplies the object id for that type's attachments.
            // The id is an empty string when no checklist of that type exists.
            CategoryObjectId = checklists
                .FirstOrDefault(c => c.ChecklistType == InspectionChecklistsManager.CHECKLIST_TYPE_CATEGORY)?.ObjectId ?? string.Empty;
            InventoryObjectId = checklists
                .FirstOrDefault(c => c.ChecklistType == InspectionChecklistsManager.CHECKLIST_TYPE_INVENTORY)?.ObjectId ?? string.Empty;

            // Each attachment load is skipped when its id is 0 or no checklist of the matching
            // type was found.
            if (CategoryId > 0 && !string.IsNullOrWhiteSpace(CategoryObjectId))
            {
                await AttachmentManager.Instance.Load(CategoryObjectId, CategoryId.ToString(), AttachmentManager.InspectionChecklistCategoryRelationType, true);
            }

            if (InventoryId > 0 && !string.IsNullOrWhiteSpace(InventoryObjectId))
            {
                await AttachmentManager.Instance.Load(InventoryObjectId, InventoryId.ToString(), AttachmentManager.InspectionChecklistInventoryRelationType, true);
            }

            return true;
        }

        /// <summary>
        /// Reads only the local database and returns an already completed task. It keeps objects
        /// whose CategoryId is among the ids GetIdsRecursive returns for the given category, sorted
        /// by Desc. All stored objects are materialised before filtering.
        /// </summary>
        public Task<List<RInspectionObject>> LoadStandardObjectsOffline(int taskNormalCategoryId)
        {
            var categoryIds = InspectionObjectCategoryManager.Instance.GetIdsRecursive(taskNormalCategoryId);
            var standardObjects = DBManager.GetInstance().All<RInspectionObject>().ToList()
                .Where(o => categoryIds.Contains(o.CategoryId))
                .OrderBy(o => o.Desc)
                .ToList();

            return Task.FromResult(standardObjects);
        }

        /// <summary>
        /// On failure it shows a toast and returns an empty list. On success it returns every
        /// stored RInspectionStandardObject sorted by Desc, with no filter on the category.
        /// </summary>
        public async Task<List<RInspectionStandardObject>> LoadStandardObjectsOnline(int taskNormalCategoryId)
        {
            var samResponse = await InspectionObjectManager.Instance.Load<RInspectionStandardObject>(InspectionObjectManager.ROOT_PLACE_ID, taskNormalCategoryId);
            if (!samResponse.Success)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(samResponse.Message ?? LabelLoadingError, true);
                return new List<RInspectionStandardObject>();
            }

            return DBManager.GetInstance().All<RInspectionStandardObject>().ToList()
                .OrderBy(o => o.Desc)
                .ToList();
        }

        #endregion

        #region editing

        /// <summary>
        /// A null checklist is ignored. The description goes into both ResultNormalObjectName and
        /// Standard.
        /// </summary>
        public void UpdateChecklistStandardObject(RInspectionChecklistDetail checklistDetail, string oid, string description, string inventoryNumber)
        {
            if (checklistDetail == null)
            {
                return;
            }

            DBManager.GetInstance().Write(() =>
            {
                checklistDetail.ResultNormalObjectId = oid;
                checklistDetail.ResultNormalObjectName = description;
                checklistDetail.ResultNormalObjectInventoryNumber = inventoryNumber;
                checklistDetail.Standard = description;
            });

            // The callback runs after the write, so IsResultValid is evaluated against the new
            // values.
            checklistDetail.OnResultChanged?.Invoke(checklistDetail.IsResultValid);
        }

        /// <summary>
        /// Has no effect on an inspection that was already done, so its next date stays read-only.
        /// </summary>
        public void UpdateNextDate(bool isEditable)
        {
            if (WasAlreadyDone)
            {
                return;
            }

            IsNextDateReadOnly = !isEditable;
        }

        /// <summary>
        /// Any selection that isn't an RUsers clears both the id (to 0) and the name. If an
        /// inspector is required and IsDone is set, GetInputError then fails.
        /// </summary>
        private void OnUserSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs?.SelectedItem is RUsers user)
            {
                _checkUserId = user.Id;
                CheckUser = user.FormattedFullName;
            }
            else
            {
                _checkUserId = 0;
                CheckUser = string.Empty;
            }
        }

        #endregion

        #region uploading

        /// <summary>
        /// An input error returns a failed response carrying the message. An inspection that was
        /// already done, or one with no checklists, returns success with an empty message and
        /// uploads nothing.
        /// </summary>
        public async Task<SamResponse> UploadChecklists()
        {
            var inputError = GetInputError();
            if (inputError != null)
            {
                return new SamResponse { Success = false, Message = inputError };
            }

            if (WasAlreadyDone || Checklists == null || !Checklists.Any())
            {
                return new SamResponse { Success = true, Message = string.Empty };
            }

            return await InspectionChecklistsManager.Instance.Upload(Checklists);
        }

        /// <summary>
        /// Fails with the loading error when the record for ObjectId is no longer stored. Otherwise
        /// it writes the edited fields in one transaction and then asks the manager to upload that
        /// record.
        /// </summary>
        public async Task<SamResponse> UploadInspection()
        {
            var inputError = GetInputError();
            if (inputError != null)
            {
                return new SamResponse { Success = false, Message = inputError };
            }

            var realm = DBManager.GetInstance();
            var inspection = realm.Find<RInspectionDetails>(ObjectId);
            if (inspection == null)
            {
                return new SamResponse { Success = false, Message = LabelLoadingError };
            }

            realm.Write(() =>
            {
                // Clearing IsDone empties both the result and the checked date.
                inspection.Result = IsDone ? RInspectionDetails.RESULT_DONE : string.Empty;
                inspection.CheckedDate = IsDone ? FormatDate(CheckedDate) : string.Empty;
                // The planned date is rewritten only when its day changed. A stored string with a
                // time part that parses to the same day is left as it is.
                if (ParseDate(inspection.PlannedDate) != PlannedDate)
                {
                    inspection.PlannedDate = FormatDate(PlannedDate);
                }

                // A cleared next date is stored as an empty string.
                inspection.NextDate = NextDate.HasValue ? FormatDate(NextDate.Value) : string.Empty;
                inspection.CheckUserId = _checkUserId;
                inspection.CheckUser = CheckUser;
                inspection.ResultText = ResultText;
                inspection.Comment = Comment;
            });

            return await InspectionManager.Instance.Upload(ObjectId);
        }

        /// <summary>
        /// Returns null when there is no error, and always when IsDone is false. For a done
        /// inspection it reports missing input when a required inspector is blank. It also reports
        /// missing input when the inspection wasn't done before and any checklist not marked
        /// invalid lacks a valid result.
        /// </summary>
        private string GetInputError()
        {
            if (!IsDone)
            {
                return null;
            }

            if (IsCheckUserRequired && string.IsNullOrWhiteSpace(CheckUser))
            {
                return LabelMissingInput;
            }

            if (!WasAlreadyDone && Checklists != null && Checklists.Any(c => !c.IsInvalid && !c.IsResultValid))
            {
                return LabelMissingInput;
            }

            return null;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Loads the system configuration from the server only when none is stored. Without a
        /// configuration, no inspector is required and none is filled in by default. The default
        /// inspector is the current user's formatted name, or "LastName, FirstName" when that user
        /// isn't found by id.
        /// </summary>
        private async Task LoadCheckUserSettings()
        {
            var systemConfiguration = InspectionConfigurationManager.Instance.GetSystemConfiguration();
            if (systemConfiguration == null)
            {
                await InspectionConfigurationManager.Instance.Load();
                systemConfiguration = InspectionConfigurationManager.Instance.GetSystemConfiguration();
            }

            IsCheckUserRequired = systemConfiguration?.ControllerLiability ?? false;

            if (!WasAlreadyDone && string.IsNullOrWhiteSpace(CheckUser) && (systemConfiguration?.ControllerDefault ?? false))
            {
                var userManager = new UserManager();
                var user = userManager.GetUser();
                if (user != null)
                {
                    _checkUserId = user.Id;
                    CheckUser = userManager.GetUserById(user.Id)?.FormattedFullName ?? $"{user.LastName}, {user.FirstName}";
                }
            }
        }

        /// <summary>
        /// Uses InventoryId, as a string, to find the inspection object, and fetches it from the
        /// server when it is missing and the id is positive. Without an object, it returns the id
        /// of the first stored category whose Name equals the inspection's CategoryName, or 0 when
        /// none matches.
        /// </summary>
        private async Task<int> GetCategoryId(RInspectionDetails inspection)
        {
            var oid = inspection.InventoryId.ToString();
            var inspectionObject = InspectionObjectManager.Instance.GetByOid(oid);

            if (inspectionObject == null && inspection.InventoryId > 0)
            {
                await InspectionObjectManager.Instance.LoadById(oid);
                inspectionObject = InspectionObjectManager.Instance.GetByOid(oid);
            }

            if (inspectionObject != null)
            {
                return inspectionObject.CategoryId;
            }

            return DBManager.GetInstance().All<RInspectionCategory>().ToList()
                .FirstOrDefault(c => c.Name == inspection.CategoryName)?.Id ?? 0;
        }

        /// <summary>
        /// A blank message is replaced by the generic loading error.
        /// </summary>
        private void ShowError(string message)
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(LabelError,
                string.IsNullOrWhiteSpace(message) ? LabelLoadingError : message, LabelOk);
        }

        /// <summary>
        /// Returns null for a blank string or one the parser can't read, which the parser signals
        /// by returning the default DateTime. Only the first 10 characters are parsed, so a value
        /// with a trailing time part is cut to its date. The result is always at midnight.
        /// </summary>
        private static DateTime? ParseDate(string date)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return null;
            }

            var parsedDate = DateFormatter.ParseStringToDateTime(date.Length > 10 ? date.Substring(0, 10) : date,
                DateFormatter.PATTERN_NEXT_INSPECTION);
            return parsedDate == default ? (DateTime?)null : parsedDate.Date;
        }

        private static string FormatDate(DateTime date)
        {
            return DateFormatter.ParseDateTimeToString(date, DateFormatType.YYYY_MM_DD);
        }

        #endregion

        #region properties

        /// <summary>
        /// Inspection id given to the constructor. It is used for every manager lookup.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Database key of the stored inspection. UploadInspection needs it to find and upload the
        /// record.
        /// </summary>
        public string ObjectId { get; private set; }

        public int CategoryId { get; private set; }

        public string CategoryObjectId { get; private set; }

        public int InventoryId { get; private set; }

        public string InventoryObjectId { get; private set; }

        public List<RInspectionChecklistDetail> Checklists { get; private set; }

        /// <summary>
        /// Done state at load time. IsDone is the editable flag the user changes.
        /// </summary>
        public bool WasAlreadyDone { get; private set; }

        /// <summary>
        /// True when a next date was stored at load time.
        /// </summary>
        public bool WasNextDateInitialSet { get; private set; }

        public ICommand OnRefreshInspection { get; }

        /// <summary>
        /// Handler for the inspector selection; it forwards to OnUserSelected.
        /// </summary>
        public EventHandler<SelectedItemChangedEventArgs> OnCheckUserSelected { get; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string IdHeader
        {
            get => _idHeader;
            set
            {
                _idHeader = value;
                RaisePropertyChanged(nameof(IdHeader));
            }
        }

        /// <summary>
        /// When true, upload stores the done result and checked date, and GetInputError validates
        /// the input.
        /// </summary>
        public bool IsDone
        {
            get => _isDone;
            set
            {
                _isDone = value;
                RaisePropertyChanged(nameof(IsDone));
            }
        }

        public string TypeName
        {
            get => _typeName;
            set
            {
                _typeName = value;
                RaisePropertyChanged(nameof(TypeName));
            }
        }

        public string CheckUser
        {
            get => _checkUser;
            set
            {
                _checkUser = value;
                RaisePropertyChanged(nameof(CheckUser));
            }
        }

        public DateTime PlannedDate
        {
            get => _plannedDate;
            set
            {
                _plannedDate = value;
                RaisePropertyChanged(nameof(PlannedDate));
            }
        }

        public DateTime CheckedDate
        {
            get => _checkedDate;
            set
            {
                _checkedDate = value;
                RaisePropertyChanged(nameof(CheckedDate));
            }
        }

        public DateTime? NextDate
        {
            get => _nextDate;
            set
            {
                _nextDate = value;
                RaisePropertyChanged(nameof(NextDate));
            }
        }

        public string ResultText
        {
            get => _resultText;
            set
            {
                _resultText = value;
                RaisePropertyChanged(nameof(ResultText));
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                _comment = value;
                RaisePropertyChanged(nameof(Comment));
            }
        }

        public bool IsCheckUserRequired
        {
            get => _isCheckUserRequired;
            set
            {
                _isCheckUserRequired = value;
                RaisePropertyChanged(nameof(IsCheckUserRequired));
            }
        }

        /// <summary>
        /// Set from the load state, and afterwards changed only through UpdateNextDate.
        /// </summary>
        public bool IsNextDateReadOnly
        {
            get => _isNextDateReadOnly;
            set
            {
                _isNextDateReadOnly = value;
                RaisePropertyChanged(nameof(IsNextDateReadOnly));
            }
        }

        #endregion

        #region labels

        /// <summary>
        /// Each label is looked up on every read, so it follows the current localization.
        /// </summary>
        public string LabelInspection => Localize.GetString("dashboard_item_type_inspection");
        public string LabelChecklistOptionInspectionObject => Localize.GetString("relations_page_qr_object_name");
        public string LabelChecklistOptionCategory => Localize.GetString("inspection_detail_lbl_category");
        public string LabelSelectAttachmentType => Localize.GetString("common_label_attachments");
        public string LabelSelectStandardObject => Localize.GetString("inspection_object_details_select_task_normal_hint");
        public string LabelIsDone => Localize.GetString("common_label_done");
        public string LabelType => Localize.GetString("inspection_overview_type_label");
        public string LabelCheckUser => Localize.GetString("checklist_detail_lbl_inspector");
        public string LabelPlannedDate => Localize.GetString("inspection_object_target_date_label");
        public string LabelCheckedDate => Localize.GetString("inspection_object_date_actual_label");
        public string LabelNextDate => Localize.GetString("safety_pass_pdf_data_header_next_date");
        public string LabelResultText => Localize.GetString("common_label_result");
        public string LabelComment => Localize.GetString("common_label_comment");
        public string LabelMissingInput => Localize.GetString("terminal_mode_suggestion_missing_input_hint");
        public string LabelLoadingError => Localize.GetString("common_label_error_while_loading_data");
        public string LabelPleaseWait => Localize.GetString("common_message_please_wait");
        public string LabelUploadSuccessful => Localize.GetString("common_message_upload_success");
        public string LabelInfo => Localize.GetString("common_label_info");
        public string LabelError => Localize.GetString("Error");
        public string LabelOk => Localize.GetString("Ok");
        public string LabelCancel => Localize.GetString("Cancel");

        #endregion
    }
}
