/*
 * Backs a screen that creates or edits a single measure record stored in Realm as RMeasureDetail,
 * together with its nested execution and control entries. The constructor fixes the mode, the area
 * and the permission-based read-only state. SetDefaultValues fills a blank form.
 * SetValuesFromMeasure runs those defaults first and then overwrites them with the stored record.
 * SaveMeasure maps the bound properties back onto the record inside one write transaction, and
 * UpdateDashboardItem copies the saved title onto a matching dashboard entry. Visibility and
 * read-only flags are recalculated from property setters, so the order in which fields are
 * assigned affects what the view shows.
 */
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Measures;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Every bindable setter raises change notification for its own name, and some also raise it
    /// for a derived flag. Localized label getters query the localization store again on each read.
    /// </summary>
    public class MeasureViewModel : BaseViewModel
    {
        /// <summary>
        /// Create is chosen when no ObjectId is passed to the constructor; Edit is chosen when one
        /// is passed. The mode decides whether SaveMeasure builds a new record or looks up an
        /// existing one.
        /// </summary>
        public enum Mode
        {
            Create,
            Edit
        }

        private string title;
        private bool isTitleReadOnly;
        private string type;
        private bool isTypeReadOnly;
        private string description;
        private bool isDescriptionReadOnly;
        private RPlace place;
        private bool isPlaceReadOnly;
        private string tag;
        private bool isTagReadOnly;
        private string instructions;
        private bool isInstructionsReadOnly;
        private quaveTix.Models.RUsers personInitiator;
        private bool isPersonInitiatorReadOnly;
        private quaveTix.Models.RUsers personResponsible;
        private bool isPersonResponsibleReadOnly;
        private quaveTix.Models.RUsers personExecutive;
        private bool isPersonExecutiveReadOnly;
        private quaveTix.Models.RUsers personControl;
        private bool isPersonControlReadOnly;
        private string intervalType;
        private bool isIntervalTypeReadOnly;
        private DateTime targetDate;
        private bool isTargetDateReadOnly;
        private bool isTargetDateVisible;
        private int interval;
        private string intervalUnit;
        private bool isIntervalReadOnly;
        private bool isIntervalVisible;
        private int leadTime;
        private string leadTimeUnit;
        private bool isLeadTimeReadOnly;
        private bool isLeadTimeVisible;
        private bool isLeadTimeMessageVisible;
        private int controlInterval;
        private string controlIntervalUnit;
        private bool isControlIntervalReadOnly;
        private bool isControlIntervalVisible;
        private int progress;
        private bool isDeclineSwitchActive;
        private string progressStatus;
        private DateTime executionDate;
        private string executionComment;
        private bool isResultOk;
        private DateTime protocolControlDate;
        private string protocolControlComment;
        private string measureIdLabel;

        public List<string> TypeLocalizations { get; }
        public List<string> IntervalTypeLocalizations { get; }
        public List<string> IntervalUnitLocalizations { get; }
        public Mode CurrentMode { get; }
        public string MeasureObjectId { get; set; }
        public int MeasureId { get; private set; }
        public string MeasureArea { get; private set; }
        public int MeasureAreaId { get; }
        /// <summary>
        /// In Edit mode SaveMeasure rewrites the executor columns only when this is true, so the
        /// stored executor stays untouched unless the view sets this flag.
        /// </summary>
        public bool WasPersonExecutiveChanged { get; set; }
        /// <summary>
        /// Chosen by SetupUserSelectionProperties from the area. The "gbu" area gets the
        /// risk-assessment filter and every other area gets the plain measure filter.
        /// </summary>
        public UserSelectionContentView.SelectionFilter UserFilter { get; private set; }
        public bool AllowRoleSelection { get; private set; }
        public string DefaultPlaceObjectId { get; private set; }
        /// <summary>
        /// Combines the caller's request with the "urEditMeasure" right. When set,
        /// SetupAreaReadOnlyFields locks every editable field regardless of area.
        /// </summary>
        public bool IsReadOnly { get; }
        /// <summary>
        /// Computed once in the constructor from the constructor's area. It selects the per-area
        /// read-only rules in SetupAreaReadOnlyFields.
        /// </summary>
        public bool IsLegalDbMeasure { get; }

        /// <summary>
        /// A blank or whitespace measureObjectId means a new record. The area falls back to
        /// "common" when blank. placeObjectId may be null, in which case SetDefaultPlace uses the
        /// globally current place.
        /// </summary>
        public MeasureViewModel(string measureObjectId, string area, int areaId, bool isReadOnly, string placeObjectId)
        {
            // Stays true until SetValuesFromMeasure finishes loading, so the view can show
            // BusyMessage while data is read.
            IsBusy = true;

            // The record is read-only if the caller asks for it or the user lacks the edit right.
            // Either condition alone is enough.
            IsReadOnly = isReadOnly || !UserRightManager.HasRight("urEditMeasure", false);
            // Place editing has its own right. SetupAreaReadOnlyFields can still force this flag
            // to true but never clears it.
            IsPlaceReadOnly = !UserRightManager.HasRight("urEditMeasurePlace", true);
            CurrentMode = string.IsNullOrWhiteSpace(measureObjectId) ? Mode.Create : Mode.Edit;
            MeasureArea = string.IsNullOrWhiteSpace(area) ? "common" : area;
            MeasureAreaId = areaId;
            // A new record gets a fresh GUID now, so SaveMeasure and the attachment loader have a
            // stable key before anything is written.
            MeasureObjectId = CurrentMode == Mode.Edit ? measureObjectId : Guid.NewGuid().ToString();
            // A new record must always write its executor, so the flag starts true in Create mode
            // and false in Edit mode.
            WasPersonExecutiveChanged = CurrentMode == Mode.Create;
            DefaultPlaceObjectId = placeObjectId;
            IsLegalDbMeasure = MeasureManager.Instance.IsLegalDbMeasure(MeasureArea);

            // These lists hold the localized display strings offered by the pickers. Selections
            // are turned back into stored codes in SaveMeasure through the GetXFromLocalization
            // helpers.
            TypeLocalizations = RMeasureDetail.Types.Values.ToList();
            IntervalTypeLocalizations = RMeasureDetail.IntervalTypes.Values.ToList();
            IntervalUnitLocalizations = RMeasureDetail.IntervalUnits.Values.ToList();
            // The place and person objects start out empty rather than null, so SaveMeasure can
            // read Id and Name even if nothing was picked.
            Place = new RPlace();
            PersonInitiator = new quaveTix.Models.RUsers();
            PersonResponsible = new quaveTix.Models.RUsers();
            PersonExecutive = new quaveTix.Models.RUsers();
            PersonControl = new quaveTix.Models.RUsers();

            SetupUserSelectionProperties(MeasureArea);
        }

        /// <summary>
        /// controlStateControlled decides whether the control entry is saved as DONE or OPEN.
        /// Fields belonging to interval branches that are not selected keep whatever the record
        /// already held.
        /// </summary>
        public void SaveMeasure(bool controlStateControlled)
        {
            // Edit mode looks the record up by MeasureObjectId. Create mode builds an unmanaged
            // object that is written only when realm.Add runs at the end of the transaction.
            Realm realm = DBManager.GetInstance();

            RMeasureDetail measureDetail = CurrentMode == Mode.Edit ? realm.Find<RMeasureDetail>(MeasureObjectId) : new RMeasureDetail();

            // All changes happen inside one Realm write transaction, so the record, its execution
            // and its control are committed together.
            realm.Write(() =>
            {
                // Only a new record gets its identity and the zero, "n" and "0000-00-00"
                // placeholder values. Id 0 and status OPEN mark it as a record that has not been
                // assigned a server id yet.
                if (CurrentMode == Mode.Create)
                {
                    measureDetail.ObjectId = MeasureObjectId;
                    measureDetail.id = 0;
                    measureDetail.parentId = 0;
                    measureDetail.areaId = MeasureManager.GetMeasureAreaId(MeasureArea);
                    measureDetail.area = MeasureArea;
                    measureDetail.areaId = MeasureAreaId;
                    measureDetail.dateComplete = "0000-00-00";
                    measureDetail.isAlreadyImplemented = "n";
                    measureDetail.ratingLikelihoodNo = 0;
                    measureDetail.ratingExposureNo = 0;
                    measureDetail.ratingImpactNo = 0;
                    measureDetail.reviewRequired = "n";
                    measureDetail.dateReview = "0000-00-00";
                    measureDetail.riskReducePlan = 0;
                    measureDetail.riskReduceActual = 0;
                    measureDetail.costPlan = 0;
                    measureDetail.costActual = 0;
                    measureDetail.autoCompleteSub = string.Empty;
                    measureDetail.lastExecutionDate = "0000-00-00";
                    measureDetail.status = "OPEN";
                    measureDetail.newStatus = "OPEN";
                    measureDetail.hasSubMeasures = false;
                    measureDetail.srcId = 0;
                }

                // The UI keeps the localized type string, and this line converts it back to the
                // stored type code.
                measureDetail.type = RMeasureDetail.GetTypeFromLocalization(Type);

                // The target date is stored only while its picker is visible, that is for every
                // interval type except CONTINUOUS. Otherwise the placeholder "0000-00-00" is
                // written.
                measureDetail.dateTarget = IsTargetDateVisible ? DateFormatter.ParseDateTimeToString(TargetDate, 1) : "0000-00-00";
                measureDetail.userOwner = PersonInitiator.Id;
                measureDetail.userOwnerName = PersonInitiator.Name;
                measureDetail.userResponsible = PersonResponsible.Id;
                measureDetail.userResponsibleName = PersonResponsible.Name;
                measureDetail.userResponsibleType = PersonResponsible.Type;

                // The executor columns are written only when the executor changed or the record is
                // new, so a stored external executor is not replaced by the in-memory copy.
                if (WasPersonExecutiveChanged)
                {
                    measureDetail.userExecution = PersonExecutive.Id;
                    measureDetail.userExecutionName = PersonExecutive.Name;
                    measureDetail.userExecutionType = PersonExecutive.Type;
                    measureDetail.userExecutionExternal = "n";
                }

                measureDetail.userControl = PersonControl.Id;
                measureDetail.userControlName = PersonControl.Name;
                measureDetail.userControlType = PersonControl.Type;

                measureDetail.title = Title;
                measureDetail.desc = Description;
                measureDetail.comment = Instructions;

                // A place id that is not numeric, including an empty id from a blank RPlace, makes
                // TryParse yield 0, and 0 is stored as placeId.
                int.TryParse(Place.pId, out int placeId);

                measureDetail.placeId = placeId;
                measureDetail.placeName = Place.pName;

                // The interval type code chosen here drives the branch below. For example, FIXED
                // writes the warning period and the interval, while CONTINUOUS writes only the
                // control interval.
                measureDetail.intervalType = RMeasureDetail.GetIntervalTypeFromLocalization(IntervalType);

                // Every non-continuous type stores the lead time. Only FIXED and REGULAR also
                // store the repeat interval, so SINGLE leaves interval and intervalUnit as they
                // were.
                if (measureDetail.intervalType != "CONTINUOUS")
                {
                    measureDetail.warningPeriod = LeadTime;
                    measureDetail.warningPeriodUnit = RMeasureDetail.GetIntervalUnitFromLocalization(LeadTimeUnit);

                    if (measureDetail.intervalType == "FIXED" || measureDetail.intervalType == "REGULAR")
                    {
                        measureDetail.interval = Interval;
                        measureDetail.intervalUnit = RMeasureDetail.GetIntervalUnitFromLocalization(IntervalUnit);
                    }
                }
                else
                {
                    // A continuous measure is described only by how often it is checked. Lead time
                    // and interval are left unchanged.
                    measureDetail.controlInterval = ControlInterval;
                    measureDetail.controlIntervalUnit = RMeasureDetail.GetIntervalUnitFromLocalization(ControlIntervalUnit);
                }

                // Completion depends only on the progress value. For example, 99 gives "n" and 100
                // gives "y".
                measureDetail.isComplete = Progress < 100 ? "n" : "y";

                // A fresh execution is attached for new records and for edited records that never
                // had one. Otherwise the existing execution is updated in place.
                if (CurrentMode == Mode.Create || measureDetail.execution == null)
                {
                    measureDetail.execution = new RMeasureDetail.RMeasureExecution
                    {
                        id = 0,
                        gmId = 0
                    };
                }

                // The execution points back to its parent through the parent's ObjectId, which in
                // Create mode is the GUID generated in the constructor.
                measureDetail.execution.parentObjectId = measureDetail.ObjectId;
                measureDetail.execution.date = DateFormatter.ParseDateTimeToString(ExecutionDate, 1);
                measureDetail.execution.comment = ExecutionComment;
                measureDetail.execution.progress = Progress;

                // Declining overrides progress. A declined measure is saved as DECLINED even at
                // 100 percent. Otherwise, for example, 40 gives OPEN and 100 gives DONE.
                if (ProgressStatus == RMeasureDetail.ProgressStatusDeclined)
                {
                    measureDetail.execution.status = "DECLINED";
                }
                else
                {
                    measureDetail.execution.status = Progress < 100 ? "OPEN" : "DONE";
                }

                // As with the execution, a control entry is created only when none exists, and its
                // id and gmeId start at 0.
                if (CurrentMode == Mode.Create || measureDetail.execution.control == null)
                {
                    measureDetail.execution.control = new RMeasureDetail.RMeasureExecution.RMeasureControl
                    {
                        parentObjectId = measureDetail.execution.ObjectId,
                        id = 0,
                        gmeId = 0
                    };
                }

                // These values are copied from the record after the executor block above, so in
                // Edit mode without an executor change they still carry the stored executor.
                measureDetail.execution.userId = measureDetail.userExecution;
                measureDetail.execution.userType = measureDetail.userExecutionType;

                // This is set again on every save, so an existing control is re-linked even when
                // it was not created in this call.
                measureDetail.execution.control.parentObjectId = measureDetail.execution.ObjectId;
                measureDetail.execution.control.type = "DUEDATE";
                measureDetail.execution.control.isOk = IsResultOk ? "y" : "n";
                measureDetail.execution.control.date = DateFormatter.ParseDateTimeToString(ProtocolControlDate, 1);
                measureDetail.execution.control.comment = ProtocolControlComment ?? string.Empty;
                // The caller's flag, not the form, decides the control status. IsResultOk only
                // fills isOk.
                measureDetail.execution.control.status = controlStateControlled ? "DONE" : "OPEN";
                measureDetail.execution.control.userId = measureDetail.userControl;
                measureDetail.execution.control.userType = measureDetail.userControlType;

                // The second argument makes Realm update an existing object with the same primary
                // key instead of failing, so the same call serves both Create and Edit.
                realm.Add(measureDetail, true);
            });
        }

        /// <summary>
        /// Runs in the constructor and again from SetDefaultValues, because SetValuesFromMeasure
        /// may change MeasureArea to the stored area in between.
        /// </summary>
        private void SetupUserSelectionProperties(string area)
        {
            UserFilter = area == "gbu" ? UserSelectionContentView.SelectionFilter.MeasureRiskAssessment : UserSelectionContentView.SelectionFilter.Measure;
            AllowRoleSelection = area == "gbu";
        }

        /// <summary>
        /// The place is pre-filled only when the chosen place is part of the measures module's
        /// place selection and can be resolved. Otherwise the empty RPlace from the constructor
        /// stays.
        /// </summary>
        private void SetDefaultPlace()
        {
            var placeManager = new PlaceManager();

            // No explicit place was passed, so the globally current place becomes the default. It
            // is also stored in DefaultPlaceObjectId.
            if (DefaultPlaceObjectId == null)
            {
                DefaultPlaceObjectId = GlobalSettings.Instance.CurrentPlaceObjectId;
            }

            if (placeManager.IsPlaceInModulePlaceSelection(DefaultPlaceObjectId, PlaceManager.PlaceModule.measures))
            {
                RPlace place = PlaceManager.GetPlaceByObjectId(DefaultPlaceObjectId);

                if (place != null)
                {
                    Place = place;
                }
            }
        }

        /// <summary>
        /// Pre-selects the signed-in user as initiator by matching their Id against the RUsers
        /// table. If there is no signed-in user or no matching row, the initiator stays as it was.
        /// </summary>
        private void SetDefaultUser()
        {
            IQueryable<quaveTix.Models.RUsers> users = DBManager.GetInstance().All<quaveTix.Models.RUsers>();

            var userManager = new UserManager();
            RUser currentUser = userManager.GetUser();

            if (currentUser != null)
            {
                quaveTix.Models.RUsers user = users.FirstOrDefault(u => u.Id == currentUser.Id);
                if (user != null)
                {
                    PersonInitiator = user;
                }
            }
        }

        /// <summary>
        /// Fills a blank form. SetValuesFromMeasure also calls it first, so every field has a value
        /// before stored data overwrites it.
        /// </summary>
        public void SetDefaultValues()
        {
            // The first localized unit serves as the default for all three unit pickers. If
            // IntervalUnits is empty this is null.
            string defaultIntervalUnit = RMeasureDetail.IntervalUnits.Values.FirstOrDefault();

            Type = RMeasureDetail.GetLocalizationFromType("T");
            // Setting IntervalType also runs UpdateIntervalGridsVisibility through its setter. A
            // new measure therefore starts with SINGLE's layout: target date and lead time shown,
            // interval and control interval hidden.
            IntervalType = RMeasureDetail.GetLocalizationFromIntervalType("SINGLE");
            TargetDate = DateTime.Today;
            LeadTime = 0;
            IntervalUnit = defaultIntervalUnit;
            LeadTimeUnit = defaultIntervalUnit;
            ControlIntervalUnit = defaultIntervalUnit;
            ProgressStatus = RMeasureDetail.ProgressStatusNotBegun;
            ExecutionDate = DateTime.Today;
            ProtocolControlDate = DateTime.Today;
            // A new record shows id 0 until it has a real id, for example "ID: 0" when LabelId
            // reads "ID".
            MeasureIdLabel = LabelId + ": 0";

            // The place and initiator defaults come before the read-only setup. The read-only
            // setup uses MeasureArea, so callers that change the area must do so before this
            // point.
            SetDefaultPlace();
            SetDefaultUser();
            SetupAreaReadOnlyFields(MeasureArea);
            SetupUserSelectionProperties(MeasureArea);
        }

        /// <summary>
        /// Loads the record identified by MeasureObjectId into the form, then loads its attachments
        /// when the area has an attachment relation type. IsBusy is cleared only at the end of a
        /// successful load.
        /// </summary>
        public async Task SetValuesFromMeasure()
        {
            RMeasureDetail measure = DBManager.GetInstance().Find<RMeasureDetail>(MeasureObjectId);

            // An ObjectId with no stored record leaves the form untouched, and IsBusy keeps the
            // value set in the constructor.
            if (measure == null)
            {
                return;
            }

            // The stored area replaces the constructor's area before defaults are applied, so
            // read-only rules and the user filter follow the record's own area.
            MeasureArea = string.IsNullOrWhiteSpace(measure.area) ? "common" : measure.area;
            SetDefaultValues();

            MeasureId = measure.id;
            MeasureIdLabel = $"{LabelId}: {measure.id}";

            Title = measure.title;
            Type = RMeasureDetail.GetLocalizationFromType(measure.type);
            Description = measure.desc;
            Instructions = measure.comment;

            RPlace place = PlaceManager.GetPlaceById(measure.placeId.ToString());

            if (place != null)
            {
                Place = place;
            }
            else
            {
                Place = new RPlace()
                {
                    pId = measure.placeId.ToString(),
                    pName = measure.placeName,
                    FullPath = measure.placeName
                };
            }

            var userManager = new UserManager();

            // The initiator is always resolved as an internal user. The other three persons are
            // resolved as a role when their stored type is "role".
            PersonInitiator = userManager.GetUserById(measure.userOwner, UserManager.UserType.Internal);

            PersonResponsible = userManager.GetUserById(measure.userResponsible, measure.userResponsibleType == "role" ? UserManager.UserType.Role : UserManager.UserType.Internal);

            // An external executor has no user row to resolve, so a minimal RUsers is built from
            // the stored id and name.
            if (measure.userExecutionExternal == "y")
            {
                PersonExecutive = new quaveTix.Models.RUsers()
                {
                    Id = measure.userExecution,
                    Name = measure.userExecutionName
                };
            }
            else
            {
                PersonExecutive = userManager.GetUserById(measure.userExecution, measure.userExecutionType == "role" ? UserManager.UserType.Role : UserManager.UserType.Internal);
            }

            PersonControl = userManager.GetUserById(measure.userControl, measure.userControlType == "role" ? UserManager.UserType.Role : UserManager.UserType.Internal);

            // The stored record status is mapped onto the four progress states. For example,
            // WARNING, OPEN and OVERDUE all map to in-work, and any other value, such as an empty
            // status, maps to not-begun.
            if (measure.status == "DECLINED")
            {
                ProgressStatus = RMeasureDetail.ProgressStatusDeclined;
            }
            else if (measure.status == "DONE")
            {
                ProgressStatus = RMeasureDetail.ProgressStatusDone;
            }
            else if (measure.status == "WARNING" || measure.status == "OPEN" ||
                measure.status == "OVERDUE")
            {
                ProgressStatus = RMeasureDetail.ProgressStatusInWork;
            }
            else
            {
                ProgressStatus = RMeasureDetail.ProgressStatusNotBegun;
            }

            // The units are localized before the interval branch, so the unit pickers show the
            // stored units even for fields that stay hidden.
            IntervalType = RMeasureDetail.GetLocalizationFromIntervalType(measure.intervalType);
            LeadTimeUnit = RMeasureDetail.GetLocalizationFromIntervalUnit(measure.warningPeriodUnit);
            IntervalUnit = RMeasureDetail.GetLocalizationFromIntervalUnit(measure.intervalUnit);
            ControlIntervalUnit = RMeasureDetail.GetLocalizationFromIntervalUnit(measure.controlIntervalUnit);

            // A record with no interval type keeps the defaults for target date, lead time and
            // intervals.
            if (!string.IsNullOrWhiteSpace(measure.intervalType))
            {
                if (measure.intervalType != "CONTINUOUS")
                {
                    if (!string.IsNullOrWhiteSpace(measure.dateTarget))
                    {
                        // The placeholder "#" from LocalizedDateTarget means there is no usable
                        // date, and today is shown instead. Parsing uses the current culture.
                        TargetDate = measure.LocalizedDateTarget != "#" ? DateTime.Parse(measure.LocalizedDateTarget) : DateTime.Today;
                    }

                    LeadTime = measure.warningPeriod;
                    Interval = measure.interval;
                }
                else
                {
                    ControlInterval = measure.controlInterval;
                }
            }

            // Progress, execution date, the decline switch and the execution comment come only
            // from an existing execution. Otherwise they keep their defaults.
            if (measure.execution != null)
            {
                Progress = measure.execution.progress;

                if (!string.IsNullOrWhiteSpace(measure.lastExecutionDate))
                {
                    ExecutionDate = measure.LocalizedExecutionDate != "#" ? DateTime.Parse(measure.LocalizedExecutionDate) : DateTime.Today;
                }

                // Switching on decline also makes IsExecutionProgressReadonly true through the
                // DeclineSwitchIsActive setter.
                if (measure.status == "DECLINED")
                {
                    DeclineSwitchIsActive = true;
                }

                ExecutionComment = measure.execution.comment;
            }

            // The control protocol is loaded only when progress is 100 or more. IsProgressComplete
            // reads the progress just assigned above.
            if (measure.execution != null && IsProgressComplete && measure.execution.control != null)
            {
                IsResultOk = measure.execution.control.isOk == "y";
                ProtocolControlDate = measure.LocalizedControlDate != "#" ? DateTime.Parse(measure.LocalizedControlDate) : DateTime.Today;
                ProtocolControlComment = measure.execution.control.comment;
            }

            // Attachments are loaded only for areas that have an entry in
            // MeasureAttachmentRelationTypes. The record's numeric id is passed alongside its
            // ObjectId.
            if (AttachmentManager.MeasureAttachmentRelationTypes.ContainsKey(MeasureArea))
            {
                await AttachmentManager.Instance.Load(MeasureObjectId, MeasureId.ToString(), AttachmentManager.MeasureAttachmentRelationTypes[MeasureArea], true);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Recomputes which interval inputs are shown. It compares localized strings, so it depends
        /// on IntervalType holding a value from IntervalTypeLocalizations. Called from the
        /// IntervalType setter.
        /// </summary>
        public void UpdateIntervalGridsVisibility()
        {
            bool isContState = IntervalType == RMeasureDetail.GetLocalizationFromIntervalType("CONTINUOUS");
            bool isFixedState = IntervalType == RMeasureDetail.GetLocalizationFromIntervalType("FIXED");
            bool isRegState = IntervalType == RMeasureDetail.GetLocalizationFromIntervalType("REGULAR");

            IsTargetDateVisible = !isContState;
            IsLeadTimeVisible = !isContState;
            // For example, REGULAR shows target date, lead time and interval. CONTINUOUS hides
            // those three and shows only the control interval.
            IsIntervalVisible = isFixedState || isRegState;
            IsControlIntervalVisible = isContState;
            // Setting an interval type always hides the lead-time message.
            IsLeadTimeMessageVisible = false;
        }

        /// <summary>
        /// Only sets flags to true and never resets them, so locks applied in the constructor or by
        /// earlier calls stay in place.
        /// </summary>
        private void SetupAreaReadOnlyFields(string area)
        {
            // A fully read-only record locks every field. Execution progress is governed
            // separately by IsExecutionProgressReadonly.
            if (IsReadOnly)
            {
                IsTitleReadOnly = true;
                IsTypeReadOnly = true;
                IsDescriptionReadOnly = true;
                IsInstructionsReadOnly = true;
                IsPlaceReadOnly = true;
                IsTagReadOnly = true;
                IsPersonInitiatorReadOnly = true;
                IsPersonResponsibleReadOnly = true;
                IsPersonExecutiveReadOnly = true;
                IsPersonControlReadOnly = true;
                IsIntervalTypeReadOnly = true;
                IsTargetDateReadOnly = true;
                IsIntervalReadOnly = true;
                IsLeadTimeReadOnly = true;
                IsControlIntervalReadOnly = true;
            }
            else if (IsLegalDbMeasure)
            {
                // The per-area rules come from the first stored RMeasureReadOnlyFields row. If
                // that table is empty, no area-specific lock is applied.
                RMeasureReadOnlyFields readOnlyFieldsRow = DBManager.GetInstance().All<RMeasureReadOnlyFields>().FirstOrDefault();

                if (readOnlyFieldsRow != null)
                {
                    // Only the legaldb, regulation and customerLegal areas have rule lists. Any
                    // other legal-db area gets no extra locks.
                    switch (area)
                    {
                        case "legaldb":
                            {
                                SetAreaReadOnlyFields(readOnlyFieldsRow.LegalDB);
                            }
                            break;
                        case "regulation":
                            {
                                SetAreaReadOnlyFields(readOnlyFieldsRow.Regulation);
                            }
                            break;
                        case "customerLegal":
                            {
                                SetAreaReadOnlyFields(readOnlyFieldsRow.CustomerLegal);
                            }
                            break;
                        default:
                            {
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps stored field names to the UI's read-only flags. Several names can lock the same
        /// control, for example userOwner or userOwnerName both lock the initiator. Duplicates are
        /// harmless.
        /// </summary>
        private void SetAreaReadOnlyFields(IList<string> readOnlyFields)
        {
            foreach (string item in readOnlyFields)
            {
                switch (item)
                {
                    case "title":
                        {
                            IsTitleReadOnly = true;
                        }
                        break;
                    case "type":
                        {
                            IsTypeReadOnly = true;
                        }
                        break;
                    case "desc":
                        {
                            // "desc" locks both Description and Instructions, because these are
                            // the only fields affected by that name in this mapping.
                            IsDescriptionReadOnly = true;
                            IsInstructionsReadOnly = true;
                        }
                        break;
                    case "placeId":
                    case "placeName":
                        {
                            IsPlaceReadOnly = true;
                        }
                        break;
                    case "tag":
                        {
                            IsTagReadOnly = true;
                        }
                        break;
                    case "userOwner":
                    case "userOwnerName":
                        {
                            IsPersonInitiatorReadOnly = true;
                        }
                        break;
                    case "userResponsible":
                    case "userResponsibleType":
                    case "userResponsibleName":
                        {
                            IsPersonResponsibleReadOnly = true;
                        }
                        break;
                    case "userExecution":
                    case "userExecutionType":
                    case "userExecutionName":
                        {
                            IsPersonExecutiveReadOnly = true;
                        }
                        break;
                    case "userControl":
                    case "userControlType":
                    case "userControlName":
                        {
                            IsPersonControlReadOnly = true;
                        }
                        break;
                    case "intervalType":
                        {
                            IsIntervalTypeReadOnly = true;
                        }
                        break;
                    case "dateTarget":
                        {
                            IsTargetDateReadOnly = true;
                        }
                        break;
                    case "interval":
                    case "intervalUnit":
                        {
                            IsIntervalReadOnly = true;
                        }
                        break;
                    case "warningPeriod":
                    case "warningPeriodUnit":
                        {
                            IsLeadTimeReadOnly = true;
                        }
                        break;
                    case "controlInterval":
                    case "controlIntervalUnit":
                        {
                            IsControlIntervalReadOnly = true;
                        }
                        break;
                    // Field names without a matching control are ignored.
                    default:
                        {
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the stored title onto the dashboard entry of type "measure" whose Id equals the
        /// record's numeric id as text. For example, record id 12 matches Id "12".
        /// </summary>
        public void UpdateDashboardItem()
        {
            try
            {
                Realm realm = DBManager.GetInstance();
                RMeasureDetail measureDetail = realm.Find<RMeasureDetail>(MeasureObjectId);

                IQueryable<RDashboard> dashboardItems = realm.All<RDashboard>();
                RDashboard dashboardItem = dashboardItems.FirstOrDefault(i => i.Type == "measure" && i.Id == measureDetail.id.ToString());
                // Without a matching entry nothing is written.
                if (dashboardItem != null)
                {
                    realm.Write(() =>
                    {
                        dashboardItem.Title = measureDetail.title;
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception during lookup or write is logged by message only and is not
                // rethrown to the caller.
                Logger.WriteLine(e.Message);
            }
        }

        #region Properties

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public bool IsTitleReadOnly
        {
            get { return isTitleReadOnly; }
            set { isTitleReadOnly = value; RaisePropertyChanged(nameof(IsTitleReadOnly)); }
        }

        public string Type
        {
            get { return type; }
            set { type = value; RaisePropertyChanged(nameof(Type)); }
        }

        public bool IsTypeReadOnly
        {
            get { return isTypeReadOnly; }
            set { isTypeReadOnly = value; RaisePropertyChanged(nameof(IsTypeReadOnly)); }
        }

        /// <summary>
        /// Returns an empty string instead of null, so bindings and SaveMeasure always see text.
        /// </summary>
        public string Description
        {
            get { return description ?? string.Empty; }
            set { description = value; RaisePropertyChanged(nameof(Description)); }
        }

        public bool IsDescriptionReadOnly
        {
            get { return isDescriptionReadOnly; }
            set { isDescriptionReadOnly = value; RaisePropertyChanged(nameof(IsDescriptionReadOnly)); }
        }

        /// <summary>
        /// A null assignment is replaced by an empty RPlace, so SaveMeasure and TryParse never see
        /// a null place.
        /// </summary>
        public RPlace Place
        {
            get { return place; }
            set { place = value ?? new RPlace(); RaisePropertyChanged(nameof(Place)); }
        }

        public bool IsPlaceReadOnly
        {
            get { return isPlaceReadOnly; }
            set { isPlaceReadOnly = value; RaisePropertyChanged(nameof(IsPlaceReadOnly)); }
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value; RaisePropertyChanged(nameof(Tag)); }
        }

        public bool IsTagReadOnly
        {
            get { return isTagReadOnly; }
            set { isTagReadOnly = value; RaisePropertyChanged(nameof(IsTagReadOnly)); }
        }

        public string Instructions
        {
            get { return instructions ?? string.Empty; }
            set { instructions = value; RaisePropertyChanged(nameof(Instructions)); }
        }

        public bool IsInstructionsReadOnly
        {
            get { return isInstructionsReadOnly; }
            set { isInstructionsReadOnly = value; RaisePropertyChanged(nameof(IsInstructionsReadOnly)); }
        }

        /// <summary>
        /// The four person setters replace null with an empty RUsers. This covers GetUserById
        /// lookups in SetValuesFromMeasure that may return nothing.
        /// </summary>
        public quaveTix.Models.RUsers PersonInitiator
        {
            get { return personInitiator; }
            set { personInitiator = value ?? new quaveTix.Models.RUsers(); RaisePropertyChanged(nameof(PersonInitiator)); }
        }

        public bool IsPersonInitiatorReadOnly
        {
            get { return isPersonInitiatorReadOnly; }
            set { isPersonInitiatorReadOnly = value; RaisePropertyChanged(nameof(IsPersonInitiatorReadOnly)); }
        }

        public quaveTix.Models.RUsers PersonResponsible
        {
            get { return personResponsible; }
            set { personResponsible = value ?? new quaveTix.Models.RUsers(); RaisePropertyChanged(nameof(PersonResponsible)); }
        }

        public bool IsPersonResponsibleReadOnly
        {
            get { return isPersonResponsibleReadOnly; }
            set { isPersonResponsibleReadOnly = value; RaisePropertyChanged(nameof(IsPersonResponsibleReadOnly)); }
        }

        public quaveTix.Models.RUsers PersonExecutive
        {
            get { return personExecutive; }
            set { personExecutive = value ?? new quaveTix.Models.RUsers(); RaisePropertyChanged(nameof(PersonExecutive)); }
        }

        public bool IsPersonExecutiveReadOnly
        {
            get { return isPersonExecutiveReadOnly; }
            set { isPersonExecutiveReadOnly = value; RaisePropertyChanged(nameof(IsPersonExecutiveReadOnly)); }
        }

        public quaveTix.Models.RUsers PersonControl
        {
            get { return personControl; }
            set { personControl = value ?? new quaveTix.Models.RUsers(); RaisePropertyChanged(nameof(PersonControl)); }
        }

        public bool IsPersonControlReadOnly
        {
            get { return isPersonControlReadOnly; }
            set { isPersonControlReadOnly = value; RaisePropertyChanged(nameof(IsPersonControlReadOnly)); }
        }

        /// <summary>
        /// Besides notifying, the setter recalculates interval visibility, so every assignment,
        /// including defaults and loaded values, updates the layout.
        /// </summary>
        public string IntervalType
        {
            get { return intervalType; }
            set { intervalType = value; RaisePropertyChanged(nameof(IntervalType)); UpdateIntervalGridsVisibility(); }
        }

        public bool IsIntervalTypeReadOnly
        {
            get { return isIntervalTypeReadOnly; }
            set { isIntervalTypeReadOnly = value; RaisePropertyChanged(nameof(IsIntervalTypeReadOnly)); }
        }

        public DateTime TargetDate
        {
            get { return targetDate; }
            set { targetDate = value; RaisePropertyChanged(nameof(TargetDate)); }
        }

        public bool IsTargetDateReadOnly
        {
            get { return isTargetDateReadOnly; }
            set { isTargetDateReadOnly = value; RaisePropertyChanged(nameof(IsTargetDateReadOnly)); }
        }

        public bool IsTargetDateVisible
        {
            get { return isTargetDateVisible; }
            set { isTargetDateVisible = value; RaisePropertyChanged(nameof(IsTargetDateVisible)); }
        }

        public int Interval
        {
            get { return interval; }
            set { interval = value; RaisePropertyChanged(nameof(Interval)); }
        }

        public string IntervalUnit
        {
            get { return intervalUnit; }
            set { intervalUnit = value; RaisePropertyChanged(nameof(IntervalUnit)); }
        }

        public bool IsIntervalReadOnly
        {
            get { return isIntervalReadOnly; }
            set { isIntervalReadOnly = value; RaisePropertyChanged(nameof(IsIntervalReadOnly)); }
        }

        public bool IsIntervalVisible
        {
            get { return isIntervalVisible; }
            set { isIntervalVisible = value; RaisePropertyChanged(nameof(IsIntervalVisible)); }
        }

        public int LeadTime
        {
            get { return leadTime; }
            set { leadTime = value; RaisePropertyChanged(nameof(LeadTime)); }
        }

        public string LeadTimeUnit
        {
            get { return leadTimeUnit; }
            set { leadTimeUnit = value; RaisePropertyChanged(nameof(LeadTimeUnit)); }
        }

        public bool IsLeadTimeReadOnly
        {
            get { return isLeadTimeReadOnly; }
            set { isLeadTimeReadOnly = value; RaisePropertyChanged(nameof(IsLeadTimeReadOnly)); }
        }

        public bool IsLeadTimeVisible
        {
            get { return isLeadTimeVisible; }
            set { isLeadTimeVisible = value; RaisePropertyChanged(nameof(IsLeadTimeVisible)); }
        }

        public bool IsLeadTimeMessageVisible
        {
            get { return isLeadTimeMessageVisible; }
            set { isLeadTimeMessageVisible = value; RaisePropertyChanged(nameof(IsLeadTimeMessageVisible)); }
        }

        public int ControlInterval
        {
            get { return controlInterval; }
            set { controlInterval = value; RaisePropertyChanged(nameof(ControlInterval)); }
        }

        public string ControlIntervalUnit
        {
            get { return controlIntervalUnit; }
            set { controlIntervalUnit = value; RaisePropertyChanged(nameof(ControlIntervalUnit)); }
        }

        public bool IsControlIntervalReadOnly
        {
            get { return isControlIntervalReadOnly; }
            set { isControlIntervalReadOnly = value; RaisePropertyChanged(nameof(IsControlIntervalReadOnly)); }
        }

        public bool IsControlIntervalVisible
        {
            get { return isControlIntervalVisible; }
            set { isControlIntervalVisible = value; RaisePropertyChanged(nameof(IsControlIntervalVisible)); }
        }

        /// <summary>
        /// Also notifies IsProgressComplete, because that flag is derived from progress.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set { progress = value; RaisePropertyChanged(nameof(Progress)); RaisePropertyChanged(nameof(IsProgressComplete)); }
        }

        /// <summary>
        /// Progress cannot be edited on a read-only record or while decline is switched on.
        /// </summary>
        public bool IsExecutionProgressReadonly
        {
            get { return IsReadOnly || DeclineSwitchIsActive; }
        }

        public string ProgressStatus
        {
            get { return progressStatus; }
            set { progressStatus = value; RaisePropertyChanged(nameof(ProgressStatus)); }
        }

        /// <summary>
        /// Reads the backing field. For example, 100 or more counts as complete and 99 does not.
        /// </summary>
        public bool IsProgressComplete
        {
            get { return progress >= 100; }
        }

        /// <summary>
        /// Also notifies IsExecutionProgressReadonly, because that flag depends on this switch.
        /// </summary>
        public bool DeclineSwitchIsActive
        {
            get { return isDeclineSwitchActive; }
            set { isDeclineSwitchActive = value; RaisePropertyChanged(nameof(DeclineSwitchIsActive)); RaisePropertyChanged(nameof(IsExecutionProgressReadonly)); }
        }

        public DateTime ExecutionDate
        {
            get { return executionDate; }
            set { executionDate = value; RaisePropertyChanged(nameof(ExecutionDate)); }
        }

        public string ExecutionComment
        {
            get { return executionComment ?? string.Empty; }
            set { executionComment = value; RaisePropertyChanged(nameof(ExecutionComment)); }
        }

        public bool IsResultOk
        {
            get { return isResultOk; }
            set { isResultOk = value; RaisePropertyChanged(nameof(IsResultOk)); }
        }

        public DateTime ProtocolControlDate
        {
            get { return protocolControlDate; }
            set { protocolControlDate = value; RaisePropertyChanged(nameof(ProtocolControlDate)); }
        }

        /// <summary>
        /// Unlike the other comment properties, this returns null as stored. SaveMeasure
        /// substitutes an empty string when writing.
        /// </summary>
        public string ProtocolControlComment
        {
            get { return protocolControlComment; }
            set { protocolControlComment = value; RaisePropertyChanged(nameof(ProtocolControlComment)); }
        }

        public string MeasureIdLabel
        {
            get { return measureIdLabel; }
            set { measureIdLabel = value; RaisePropertyChanged(nameof(MeasureIdLabel)); }
        }

        /// <summary>
        /// These fixed identifier strings are exposed for the view, one for each person picker and
        /// interval input.
        /// </summary>
        public string ClassIdPersonInitiator
        {
            get { return "person_initiator"; }
        }

        public string ClassIdPersonResponsible
        {
            get { return "person_responsible"; }
        }

        public string ClassIdPersonExecutive
        {
            get { return "person_executive"; }
        }

        public string ClassIdPersonControl
        {
            get { return "person_control"; }
        }

        public string ClassIdIntervalLeadTime
        {
            get { return "interval_lead_time"; }
        }

        public string ClassIdIntervalTime
        {
            get { return "interval_time"; }
        }

        public string ClassIdIntervalControlTime
        {
            get { return "control_interval_time"; }
        }

        #endregion Properties

        #region Labels

        /// <summary>
        /// Each label getter asks Localize for its key on every read, so the current language is
        /// used whenever the view reads it.
        /// </summary>
        public string BusyMessage
        {
            get { return Localize.GetString("common_message_please_wait"); }
        }

        public string LabelHeaderCommon
        {
            get { return Localize.GetString("common_label_common"); }
        }

        public string LabelDescription
        {
            get { return Localize.GetString("common_label_description"); }
        }

        public string LabelInstructions
        {
            get { return Localize.GetString("measure_instructions"); }
        }

        public string LabelPlace
        {
            get { return Localize.GetString("common_label_place"); }
        }

        public string LabelTag
        {
            get { return Localize.GetString("measures_tag"); }
        }

        public string LabelHeaderPerson
        {
            get { return Localize.GetString("measures_header_person"); }
        }

        public string LabelResponsiblePerson
        {
            get { return Localize.GetString("measures_person_responsible"); }
        }

        public string LabelExecutivePerson
        {
            get { return Localize.GetString("measures_person_executive"); }
        }

        public string LabelControllingPerson
        {
            get { return Localize.GetString("measures_person_controlling"); }
        }

        public string LabelHeaderInterval
        {
            get { return Localize.GetString("measures_interval_title"); }
        }

        public string LabelUnit
        {
            get { return Localize.GetString("measure_interval_unit"); }
        }

        public string LabelLeadTimeMessage
        {
            get { return Localize.GetString("measure_lead_time_message"); }
        }

        public string LabelControlInterval
        {
            get { return Localize.GetString("measure_interval_control_interval"); }
        }

        public string LabelHeaderProtocolExecution
        {
            get { return Localize.GetString("measures_protocol_execution_title"); }
        }

        public string LabelProtocolExecutionComment
        {
            get { return Localize.GetString("measures_comment"); }
        }

        public string LabelHeaderControlProtocol
        {
            get { return Localize.GetString("measure_control_protocol_header"); }
        }

        public string LabelControlProtocolControlBy
        {
            get { return Localize.GetString("measure_control_protocol_control_by"); }
        }

        public string LabelInfo
        {
            get { return Localize.GetString("common_label_info"); }
        }

        public string LabelTitle
        {
            get { return Localize.GetString("common_label_title"); }
        }

        public string LabelType
        {
            get { return Localize.GetString("common_label_type"); }
        }

        public string LabelId
        {
            get { return Localize.GetString("common_label_id"); }
        }

        public string LabelCreate
        {
            get { return Localize.GetString("measures_title_create"); }
        }

        public string LabelEdit
        {
            get { return Localize.GetString("measure_title_edit"); }
        }

        public string LabelInitiatorPerson
        {
            get { return Localize.GetString("measures_person_initiator"); }
        }

        public string LabelIntervalType
        {
            get { return Localize.GetString("common_label_type"); }
        }

        public string LabelTargetDate
        {
            get { return Localize.GetString("measure_interval_target_date"); }
        }

        public string LabelInterval
        {
            get { return Localize.GetString("measure_interval_interval"); }
        }

        public string LabelLeadTime
        {
            get { return Localize.GetString("measure_lead_time"); }
        }

        public string LabelProtocolExecutionProgress
        {
            get { return Localize.GetString("measures_progress_selection_list_title"); }
        }

        public string LabelProtocolExecutionDate
        {
            get { return Localize.GetString("measures_execution_date"); }
        }

        public string LabelControlProtocolResult
        {
            get { return Localize.GetString("measure_control_protocol_result_positive"); }
        }

        public string LabelControlProtocolDate
        {
            get { return Localize.GetString("measure_control_protocol_date"); }
        }

        public string LabelNoPermission
        {
            get { return Localize.GetString("common_label_no_permission"); }
        }

        public string LabelControlStatusAlertTitle
        {
            get { return Localize.GetString("measure_control_status_alert_title"); }
        }

        public string LabelExecutionAndControlMessage
        {
            get { return Localize.GetString("measure_execution_and_control_msg"); }
        }

        public string LabelRecordExecutionAndControl
        {
            get { return Localize.GetString("measure_record_exection_and_control"); }
        }

        public string LabelRecordExecution
        {
            get { return Localize.GetString("measure_record_execution"); }
        }

        public string LabelError
        {
            get { return Localize.GetString("Error"); }
        }

        public string LabelOk
        {
            get { return Localize.GetString("Ok"); }
        }

        public string LabelUploadError
        {
            get { return Localize.GetString("measure_upload_failed"); }
        }

        public string LabelAddedToQueue
        {
            get { return Localize.GetString("added_to_queue"); }
        }

        public string LabelUploadSuccess
        {
            get { return Localize.GetString("common_message_upload_success"); }
        }

        public string LabelDeclineSwitch
        {
            get { return Localize.GetString("measure_switch_decline"); }
        }

        #endregion Labels
    }
}
