/*
 * Holds the state of a tabbed entry form for one incident record and writes it into the local
 * Realm database as a single RIncidentManagementQuickEntry. The constructor fills defaults and
 * loads the pick lists. SetupSystemConfiguration turns system settings into visibility flags,
 * LoadDefaultType picks a type, and SetupFieldsConfiguration derives the categories and optional
 * fields for that type. UpdateTabItems then shows or hides the tab objects from those flags, so
 * its result is only current after the other three have run. NewStoreQuickEntryToDatabase copies
 * the form values into the one entry object this view model owns and replaces its child rows on
 * each save, and RemoveObjectsFromDatabase deletes the entry together with those rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.IncidentManagement;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Incident quick entry (first-aid book): wizard fields, their configuration, storing for upload.
    /// </summary>
    public class IncidentManagementQuickEntryViewModel : BaseViewModel
    {
        /// <summary>
        /// One wizard tab; its scroll view is shown while the tab is active.
        /// </summary>
        public class TabItem : BaseViewModel
        {
            /// <summary>
            /// The scroll view whose IsVisible mirrors IsActive; while it is null, UpdateScrollView
            /// does nothing.
            /// </summary>
            private ScrollView _scrollView;
            private bool _isActive;
            private bool _isVisible;

            public ScrollView ScrollView
            {
                get => _scrollView;
                // Syncing on assignment means a view attached after the tab was activated still
                // gets the right visibility.
                set
                {
                    _scrollView = value;
                    UpdateScrollView();
                }
            }

            public bool IsActive
            {
                get => _isActive;
                // The scroll view is shown or hidden first. Color and IconColor are then
                // re-announced because both are derived from IsActive and have no setter of their
                // own.
                set
                {
                    _isActive = value;
                    UpdateScrollView();
                    RaisePropertyChanged(nameof(IsActive));
                    RaisePropertyChanged(nameof(Color));
                    RaisePropertyChanged(nameof(IconColor));

                    // The bottom bar callback runs only when a tab becomes active, not when it is
                    // deactivated; with no callback set, nothing happens.
                    if (value)
                    {
                        OnUpdateBottomBar?.Invoke();
                    }
                }
            }

            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    _isVisible = value;
                    RaisePropertyChanged(nameof(IsVisible));
                }
            }

            public string Icon { get; set; }

            /// <summary>
            /// Example: IsActive true gives the SAM_CDC background and a white icon, while an
            /// inactive tab gets the tab bar background and text colors.
            /// </summary>
            public Color Color => IsActive ? Colors.SAM_CDC : Colors.TabbarBackgroundColor;

            public Color IconColor => IsActive ? Color.White : Colors.TabbarTextColor;

            /// <summary>
            /// Links to the neighbouring tabs; this class only stores them and never sets them
            /// itself.
            /// </summary>
            public TabItem PreviousTabItem { get; set; }

            public TabItem NextTabItem { get; set; }

            public Action OnUpdateBottomBar { get; set; }

            /// <summary>
            /// Called from both setters so visibility stays correct whichever of ScrollView and
            /// IsActive is set last.
            /// </summary>
            private void UpdateScrollView()
            {
                if (_scrollView != null)
                {
                    _scrollView.IsVisible = _isActive;
                }
            }
        }

        /// <summary>
        /// A first-aid giver: first aider (Type 1), doctor or hospital (Type 2) or another person (Type 3).
        /// </summary>
        public class FirstAidUser
        {
            /// <summary>
            /// Id of the chosen person, copied unchanged into the stored first-aid row along with
            /// Type, the names and both flags.
            /// </summary>
            public int UId { get; set; }

            public int Type { get; set; }

            public string Name { get; set; }

            public string FirstName { get; set; }

            public bool IsExtern { get; set; }

            public bool IsFirstAttendingDoctor { get; set; }

            /// <summary>
            /// Example: Name "A" with FirstName "B" gives "A, B"; a blank FirstName gives just "A";
            /// a null Name with a blank FirstName gives an empty string.
            /// </summary>
            public string FormattedFullName => string.IsNullOrWhiteSpace(FirstName) ? Name ?? string.Empty : $"{Name}, {FirstName}";

            public override string ToString() => FormattedFullName;
        }

        /// <summary>
        /// Used for every date written to the entry and for parsing DateOfBirth, so stored dates
        /// and parsed birthdays share one four-digit-year, two-digit month and day format.
        /// </summary>
        private const string DATE_PATTERN = "yyyy-MM-dd";

        /// <summary>
        /// The one entry this view model fills. Because the field is readonly and the object is
        /// reused, a second save updates the same object instead of creating another.
        /// </summary>
        private readonly RIncidentManagementQuickEntry _quickEntry;
        private RIncidentManagementSystemQuickEntry _fastEntryConfiguration;
        private RIncidentManagementSystemShow _showConfiguration;
        /// <summary>
        /// Set by the first SetupSystemConfiguration call so the anonymity and recording-user
        /// defaults are applied once, and later calls don't overwrite choices made in the form.
        /// </summary>
        private bool _areDefaultsApplied;

        private ObservableCollection<TabItem> _tabItems;
        private RIncidentManagementIncidentType _type;
        private DateTime _date;
        private TimeSpan _time;
        private RPlace _place;
        private RIncidentManagementPlaceExtension _extendedLocation;
        private RIncidentManagementPotential _potential;
        private string _description;
        private RIncidentManagementIncidentTypeClass _classification;
        private RIncidentManagementIncidentSubType _category;
        private IEnumerable<RIncidentManagementIncidentTypeClass> _classifications;
        private IEnumerable<RIncidentManagementIncidentSubType> _categories;
        private RUsers _recordedUser;
        private bool _isAnonymous;
        private RUsers _personConcerned;
        private ROrganisation _department;
        private DateTime? _birthday;
        private DateTime? _employedAsDate;
        private DateTime? _stoppedWorkingDate;
        private DateTime? _restartedWorkingDate;
        private FormattedString _injuries;
        private ColoredText _firstAidUserInfo;
        private List<FirstAidUser> _firstAidUsers;
        private List<RUsers> _additionalUsers;
        private string _additionalUsersInfo;
        private List<RIncidentManagementWitness> _witnesses;
        private string _witnessesInfo;
        private string _witnessName;
        private string _witnessFirstName;
        private string _witnessPhoneNumber;
        private string _witnessMobileNumber;
        private bool _wasEyewitness;
        private string _witnessRemark;
        private bool _isWitnessDialogVisible;
        private bool _isPersonMissingVisible;
        private bool _areOtherBodyPartsVisible;
        private string _otherBodyPart;

        /// <summary>
        /// These flags all start false and are filled only by SetupSystemConfiguration and
        /// SetupFieldsConfiguration.
        /// </summary>
        private bool _isTypeRequired;
        private bool _isRecordedUserVisible;
        private bool _isAnonymousVisible;
        private bool _isAffectedPersonVisible;
        private bool _isAffectedPersonOptional;
        private bool _isInjuryVisible;
        private bool _isFirstAidVisible;
        private bool _isWitnessVisible;
        private bool _isStoppedWorkingVisible;
        private bool _isRestartedWorkingVisible;
        private bool _usePersonalDisclosures;
        private bool _areAttachmentsAllowed;
        private bool _isPotentialVisible;
        private bool _isClassificationVisible;
        private bool _isCategoryVisible;
        private bool _isExtendedLocationVisible;

        public ICommand OnShowOtherBodyParts { get; }
        public ICommand OnShowBodyParts { get; }

        public IncidentManagementQuickEntryViewModel(Action showOtherBodyParts, Action showBodyParts)
        {
            // Each action is wrapped in a command the view can bind to; a null action makes its
            // command do nothing.
            OnShowOtherBodyParts = new Command(() => showOtherBodyParts?.Invoke());
            OnShowBodyParts = new Command(() => showBodyParts?.Invoke());

            _quickEntry = new RIncidentManagementQuickEntry();

            // Seconds are dropped: a clock reading of 14:37:52 gives a Time of 14:37:00, and Date
            // keeps only the day part.
            DateTime now = DateTime.Now;
            Date = now.Date;
            Time = new TimeSpan(now.Hour, now.Minute, 0);
            // Every reference field starts as an empty object rather than null, so bindings have
            // an object to show. When saved, these placeholders store whatever ids and names the
            // empty objects hold.
            Place = new RPlace();
            ExtendedLocation = new RIncidentManagementPlaceExtension();
            Potential = new RIncidentManagementPotential();
            Classification = new RIncidentManagementIncidentTypeClass();
            Category = new RIncidentManagementIncidentSubType();
            RecordedUser = new RUsers();
            PersonConcerned = new RUsers();
            Department = new ROrganisation();
            Injuries = new FormattedString();
            FirstAidUserInfo = new ColoredText();
            FirstAidUsers = new List<FirstAidUser>();
            AdditionalUsers = new List<RUsers>();
            AdditionalUsersInfo = string.Empty;
            Witnesses = new List<RIncidentManagementWitness>();
            WitnessesInfo = string.Empty;
            // Blanks the witness entry fields so the dialog starts empty.
            ResetCustomWitnessData();

            // Types, extended locations, potentials and medics are kept as deferred queries and
            // run again on each enumeration. Classifications are materialised once into a list
            // sorted by labelDefault and are never reloaded. Categories stay empty until
            // SetupFieldsConfiguration runs for a type.
            IncidentTypes = IncidentManagementManager.Instance.GetQuickEntryIncidentTypes();
            ExtendedLocations = IncidentManagementManager.Instance.GetExtendedLocations();
            Potentials = IncidentManagementManager.Instance.GetPotentials();
            Medics = DBManager.GetInstance().All<RIncidentManagementMedic>().OrderBy(m => m.Company);
            Classifications = DBManager.GetInstance().All<RIncidentManagementIncidentTypeClass>().OrderBy(c => c.labelDefault).ToList();
            Categories = new List<RIncidentManagementIncidentSubType>();
        }

        #region Configuration

        /// <summary>
        /// Reads the system settings into visibility flags. A missing settings object or fastEntry
        /// section hides every fast-entry field, because each flag needs a non-null section. The
        /// same case makes the type required, since IsTypeRequired is true unless withoutType is
        /// set.
        /// </summary>
        public void SetupSystemConfiguration()
        {
            RIncidentManagementSystem system = IncidentManagementManager.Instance.GetSystemSettings();
            _fastEntryConfiguration = system?.fastEntry;
            _showConfiguration = system?.show;

            IsTypeRequired = _fastEntryConfiguration == null || !_fastEntryConfiguration.withoutType;
            IsRecordedUserVisible = _fastEntryConfiguration != null && _fastEntryConfiguration.recordUserName;
            IsAnonymousVisible = _fastEntryConfiguration != null && _fastEntryConfiguration.anonym;
            IsAffectedPersonVisible = _fastEntryConfiguration != null && _fastEntryConfiguration.affectedPerson;
            IsAffectedPersonOptional = _fastEntryConfiguration != null && _fastEntryConfiguration.userOptional;
            IsInjuryVisible = _fastEntryConfiguration != null && _fastEntryConfiguration.injury;
            // The classification and potential pickers appear only when they are configured and
            // their lists are non-empty; the extended location depends on data alone.
            IsClassificationVisible = _fastEntryConfiguration != null && _fastEntryConfiguration.classCategory && Classifications.Any();
            AreAttachmentsAllowed = IncidentManagementManager.Instance.AreQuickEntryAttachmentsAllowed();
            IsPotentialVisible = _showConfiguration != null && _showConfiguration.potential && Potentials.Any();
            IsExtendedLocationVisible = ExtendedLocations.Any();

            // Defaults apply only on the first call. IsAnonymous reads _fastEntryConfiguration
            // only after IsAnonymousVisible is true, which already means the section is non-null,
            // so the short-circuit prevents a null dereference.
            if (!_areDefaultsApplied)
            {
                _areDefaultsApplied = true;
                IsAnonymous = IsAnonymousVisible && _fastEntryConfiguration.anonymisationDefault;

                // The logged-in user is looked up again as an RUsers by Id. If either lookup
                // returns null, RecordedUser keeps the empty placeholder set in the constructor.
                RUser user = new UserManager().GetUser();
                RUsers recordingUser = user != null ? new UserManager().GetUserById(user.Id) : null;
                if (recordingUser != null)
                {
                    RecordedUser = recordingUser;
                }
            }
        }

        /// <summary>
        /// Falls back in steps: missing settings give id 0, an id with no matching type gives the
        /// first type, and an empty type list leaves Type null. Example: a default id missing from
        /// IncidentTypes selects the first type. Setting Type here doesn't refresh categories, so
        /// SetupFieldsConfiguration must run afterwards.
        /// </summary>
        public void LoadDefaultType()
        {
            RIncidentManagementSystem system = IncidentManagementManager.Instance.GetSystemSettings();
            int defaultTypeId = system?.@default?.type ?? 0;

            Type = IncidentTypes.FirstOrDefault(t => t.id == defaultTypeId) ?? IncidentTypes.FirstOrDefault();
        }

        /// <summary>
        /// Must run after every Type change, because the Type setter updates neither categories nor
        /// extension flags. It must also run after SetupSystemConfiguration, whose sections decide
        /// whether categories are shown.
        /// </summary>
        public void SetupFieldsConfiguration()
        {
            // With no Type the id is 0, so only categories and extensions stored with type 0
            // match.
            int typeId = Type?.id ?? 0;

            Categories = DBManager.GetInstance().All<RIncidentManagementIncidentSubType>()
                .Where(c => c.typeId == typeId)
                .OrderBy(c => c.labelDefault)
                .ToList();
            // The previous category belonged to the old type, so it is replaced by an empty one
            // rather than kept.
            Category = new RIncidentManagementIncidentSubType();

            // Either the fast-entry or the show section can enable categories, but the picker
            // stays hidden when the type has none.
            bool typesCategory = (_fastEntryConfiguration != null && _fastEntryConfiguration.typesCategory)
                || (_showConfiguration != null && _showConfiguration.typesCategory);
            IsCategoryVisible = typesCategory && Categories.Any();

            // Extension rows switch optional fields on per type; a field with no row, or with only
            // inactive rows, stays hidden.
            List<RIncidentManagementQuickEntryExtension> extensions = DBManager.GetInstance()
                .All<RIncidentManagementQuickEntryExtension>()
                .Where(e => e.type == typeId)
                .ToList();

            IsWitnessVisible = IsFieldActive(extensions, RIncidentManagementQuickEntryExtension.FIELD_WITNESS);
            IsFirstAidVisible = IsFieldActive(extensions, RIncidentManagementQuickEntryExtension.FIELD_FIRST_AID);
            IsStoppedWorkingVisible = IsFieldActive(extensions, RIncidentManagementQuickEntryExtension.FIELD_STOPPED_WORKING);
            IsRestartedWorkingVisible = IsFieldActive(extensions, RIncidentManagementQuickEntryExtension.FIELD_RESTARTED_WORKING);
            UsePersonalDisclosures = IsFieldActive(extensions, RIncidentManagementQuickEntryExtension.FIELD_PERSONAL);
        }

        /// <summary>
        /// True if any row for the field is active, so one active row wins over inactive
        /// duplicates.
        /// </summary>
        private static bool IsFieldActive(IEnumerable<RIncidentManagementQuickEntryExtension> extensions, string field)
        {
            return extensions.Any(e => e.field == field && IsActiveValue(e.active));
        }

        /// <summary>
        /// Accepts a small set of spellings after trimming and lower-casing. Example: " Yes "
        /// becomes "yes" and counts as active, while "0", "no", "on", blank or null do not.
        /// </summary>
        private static bool IsActiveValue(string active)
        {
            if (string.IsNullOrWhiteSpace(active))
            {
                return false;
            }

            string value = active.Trim().ToLowerInvariant();
            return value == "1" || value == "y" || value == "yes" || value == "true";
        }

        /// <summary>
        /// Tabs that have not been assigned are skipped. Details and misc are always shown, and the
        /// others follow flags from the two setup methods. Example: with only the injury field
        /// enabled, the injuries tab shows and the profile tab hides.
        /// </summary>
        public void UpdateTabItems()
        {
            if (TabItemDetails != null)
            {
                TabItemDetails.IsVisible = true;
            }

            if (TabItemPerson != null)
            {
                // The person tab shows if any one of its four sections is enabled.
                TabItemPerson.IsVisible = IsRecordedUserVisible || IsAnonymousVisible || IsAffectedPersonVisible || UsePersonalDisclosures;
            }

            if (TabItemInjuries != null)
            {
                TabItemInjuries.IsVisible = IsInjuryVisible || IsFirstAidVisible;
            }

            if (TabItemProfile != null)
            {
                TabItemProfile.IsVisible = IsStoppedWorkingVisible || IsRestartedWorkingVisible;
            }

            if (TabItemMisc != null)
            {
                TabItemMisc.IsVisible = true;
            }

            if (TabItemAttachments != null)
            {
                TabItemAttachments.IsVisible = AreAttachmentsAllowed;
            }
        }

        #endregion

        #region Witness dialog

        /// <summary>
        /// Only the entry fields are blanked; IsWitnessDialogVisible and the Witnesses list are
        /// left untouched.
        /// </summary>
        public void ResetCustomWitnessData()
        {
            WitnessName = string.Empty;
            WitnessFirstName = string.Empty;
            WitnessPhoneNumber = string.Empty;
            WitnessMobileNumber = string.Empty;
            WasEyewitness = false;
            WitnessRemark = string.Empty;
        }

        #endregion

        #region Database

        /// <summary>
        /// All steps run inside one Realm write transaction, so an exception inside it leaves the
        /// stored entry unchanged. Old child rows are deleted first, so repeated saves replace the
        /// injuries, users, first-aid givers and witnesses rather than appending to them.
        /// </summary>
        public void NewStoreQuickEntryToDatabase()
        {
            var realm = DBManager.GetInstance();

            realm.Write(() =>
            {
                RemoveDetailObjects(realm);

                // Each missing reference maps to 0 or null instead of throwing.
                _quickEntry.TypeId = Type?.id ?? 0;
                _quickEntry.Date = Date.ToString(DATE_PATTERN);
                _quickEntry.Time = DateFormatter.To24hTimeString(Time);
                // Place ids are strings: "42" stores 42, while null or "abc" stores 0.
                _quickEntry.LocationId = int.TryParse(Place?.pId, out int placeId) ? placeId : 0;
                _quickEntry.Location = Place?.pName;
                _quickEntry.PlaceExtension = ExtendedLocation?.id ?? 0;
                _quickEntry.Potential = Potential?.id ?? 0;
                _quickEntry.Description = Description;
                _quickEntry.ClassCategory = Classification?.id ?? 0;
                _quickEntry.TypeCategory = Category?.id ?? 0;
                _quickEntry.RecordUserId = RecordedUser?.Id ?? 0;
                _quickEntry.RecordUserName = RecordedUser?.FormattedFullName;
                _quickEntry.RecordUserExternal = IsExternal(RecordedUser);
                _quickEntry.Anonymous = IsAnonymous;
                _quickEntry.UserOptional = IsAffectedPersonOptional;
                // AffectedPerson is true only when a person with a nonzero Id is set, whether or
                // not IsAffectedPersonVisible is on.
                _quickEntry.AffectedPerson = PersonConcerned != null && PersonConcerned.Id != 0;
                _quickEntry.ConcernedUserId = PersonConcerned?.Id ?? 0;
                _quickEntry.ConcernedUserName = PersonConcerned?.FormattedFullName;
                _quickEntry.ConcernedUserExtern = IsExternal(PersonConcerned);
                // Same parsing as the place id: a missing or non-numeric oId stores 0.
                _quickEntry.OrganisationId = int.TryParse(Department?.oId, out int organisationId) ? organisationId : 0;
                _quickEntry.Organisation = Department?.oName;
                // The stopped and restarted dates are kept only while their fields are visible for
                // the current type. A date entered before switching to a type that hides the field
                // is saved as null.
                _quickEntry.EmployeeStoppedWorking = IsStoppedWorkingVisible ? StoppedWorkingDate?.ToString(DATE_PATTERN) : null;
                _quickEntry.EmployeeRestartedWorking = IsRestartedWorkingVisible ? RestartedWorkingDate?.ToString(DATE_PATTERN) : null;
                // Every save sets the status back to open and stamps a new report-created time.
                _quickEntry.Status = RIncidentManagementQuickEntry.STATUS_OPEN;
                _quickEntry.ReportCreated = DateFormatter.GetPtaEffectiveTime();

                // A new person-details object replaces the one RemoveDetailObjects deleted. The
                // birthday is always kept; the employment date is kept only when personal
                // disclosures are enabled.
                _quickEntry.PersonDetails = new RIncidentManagementPersonDetails
                {
                    birthday = Birthday?.ToString(DATE_PATTERN),
                    employedAsDate = UsePersonalDisclosures ? EmployedAsDate?.ToString(DATE_PATTERN) : null
                };

                // Injuries come from the shared injury manager, not from this view model. Each
                // group carries one body part and yields one row per injury type; for example, a
                // group with two items produces two rows with the same body part.
                foreach (InjuryTypeGroup group in IncidentManagementInjuryManager.Instance.Injuries)
                {
                    foreach (InjuryTypeItem item in group)
                    {
                        _quickEntry.Injury.Add(new RIncidentManagementInjury
                        {
                            bodyPartId = group.BodyPart?.id,
                            bodyPart = group.BodyPart?.labelDefault,
                            injuryTypeId = item.InjuryType?.id,
                            injuryType = item.InjuryType?.labelDefault
                        });
                    }
                }

                // Additional users are stored only as their id, turned into a string, plus the
                // external flag.
                foreach (RUsers user in AdditionalUsers)
                {
                    _quickEntry.AdditionalUserInfo.Add(new RIncidentManagementUserInfo
                    {
                        uId = user.Id.ToString(),
                        uExternal = IsExternal(user)
                    });
                }

                foreach (FirstAidUser user in FirstAidUsers)
                {
                    _quickEntry.FirstAidUser.Add(new RIncidentManagementFirstAidUser
                    {
                        Type = user.Type,
                        UId = user.UId,
                        External = user.IsExtern,
                        UName = user.Name,
                        UFirstname = user.FirstName,
                        FirstAttendingDoctor = user.IsFirstAttendingDoctor
                    });
                }

                // Witnesses are copied into new objects, so the items held in Witnesses are not
                // the ones stored and later deleted by RemoveDetailObjects.
                foreach (RIncidentManagementWitness witness in Witnesses)
                {
                    _quickEntry.Witness.Add(new RIncidentManagementWitness
                    {
                        awUid = witness.awUid,
                        awName = witness.awName,
                        awFirstname = witness.awFirstname,
                        awPhone = witness.awPhone,
                        awMobil = witness.awMobil,
                        awComment = witness.awComment,
                        awEyeWitness = witness.awEyeWitness
                    });
                }

                // Adding with update set to true inserts the entry on the first save and updates
                // the existing object by its primary key on later saves.
                realm.Add(_quickEntry, true);
            });
        }

        /// <summary>
        /// Removes the child rows and the entry in one write. Any exception raised there, such as
        /// one from removing an entry that was never added, is logged by its message and not
        /// rethrown.
        /// </summary>
        public void RemoveObjectsFromDatabase()
        {
            var realm = DBManager.GetInstance();

            try
            {
                realm.Write(() =>
                {
                    RemoveDetailObjects(realm);
                    realm.Remove(_quickEntry);
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Child objects are collected before the lists are cleared, because clearing a Realm list
        /// only unlinks its objects and would leave them in the database. Only objects that belong
        /// to a Realm and are still valid are removed; objects that were never added have a null
        /// Realm and are only unlinked.
        /// </summary>
        private void RemoveDetailObjects(Realms.Realm realm)
        {
            var details = new List<Realms.RealmObjectBase>();
            details.AddRange(_quickEntry.Injury);
            details.AddRange(_quickEntry.AdditionalUserInfo);
            details.AddRange(_quickEntry.FirstAidUser);
            details.AddRange(_quickEntry.Witness);

            if (_quickEntry.PersonDetails != null)
            {
                details.Add(_quickEntry.PersonDetails);
            }

            _quickEntry.Injury.Clear();
            _quickEntry.AdditionalUserInfo.Clear();
            _quickEntry.FirstAidUser.Clear();
            _quickEntry.Witness.Clear();
            _quickEntry.PersonDetails = null;

            foreach (var detail in details.Where(d => d.Realm != null && d.IsValid))
            {
                realm.Remove(detail);
            }
        }

        /// <summary>
        /// A null user counts as internal; only a TypeNumber equal to the External user type counts
        /// as external.
        /// </summary>
        private static bool IsExternal(RUsers user)
        {
            return user != null && user.TypeNumber == (int)UserManager.UserType.External;
        }

        #endregion

        #region Tabs

        public ObservableCollection<TabItem> TabItems
        {
            get => _tabItems;
            set
            {
                _tabItems = value;
                RaisePropertyChanged(nameof(TabItems));
            }
        }

        /// <summary>
        /// Assigned from outside and possibly null, which UpdateTabItems tolerates.
        /// </summary>
        public TabItem TabItemDetails { get; set; }
        public TabItem TabItemPerson { get; set; }
        public TabItem TabItemInjuries { get; set; }
        public TabItem TabItemProfile { get; set; }
        public TabItem TabItemMisc { get; set; }
        public TabItem TabItemAttachments { get; set; }

        #endregion

        #region Data

        /// <summary>
        /// Exposes the same object that the save and remove methods work on.
        /// </summary>
        public RIncidentManagementQuickEntry QuickEntry => _quickEntry;

        /// <summary>
        /// Deferred queries built in the constructor; they can't be replaced afterwards.
        /// </summary>
        public IQueryable<RIncidentManagementIncidentType> IncidentTypes { get; }
        public IQueryable<RIncidentManagementPlaceExtension> ExtendedLocations { get; }
        public IQueryable<RIncidentManagementPotential> Potentials { get; }
        public IQueryable<RIncidentManagementMedic> Medics { get; }

        /// <summary>
        /// Changing Type only raises a notification; categories and type-specific fields follow
        /// only when SetupFieldsConfiguration is called.
        /// </summary>
        public RIncidentManagementIncidentType Type
        {
            get => _type;
            set
            {
                _type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                RaisePropertyChanged(nameof(Date));
            }
        }

        public TimeSpan Time
        {
            get => _time;
            set
            {
                _time = value;
                RaisePropertyChanged(nameof(Time));
            }
        }

        public RPlace Place
        {
            get => _place;
            set
            {
                _place = value;
                RaisePropertyChanged(nameof(Place));
            }
        }

        public RIncidentManagementPlaceExtension ExtendedLocation
        {
            get => _extendedLocation;
            set
            {
                _extendedLocation = value;
                RaisePropertyChanged(nameof(ExtendedLocation));
            }
        }

        public RIncidentManagementPotential Potential
        {
            get => _potential;
            set
            {
                _potential = value;
                RaisePropertyChanged(nameof(Potential));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Private setter: loaded once in the constructor and used by SetupSystemConfiguration to
        /// decide whether the picker is shown.
        /// </summary>
        public IEnumerable<RIncidentManagementIncidentTypeClass> Classifications
        {
            get => _classifications;
            private set
            {
                _classifications = value;
                RaisePropertyChanged(nameof(Classifications));
            }
        }

        public RIncidentManagementIncidentTypeClass Classification
        {
            get => _classification;
            set
            {
                _classification = value;
                RaisePropertyChanged(nameof(Classification));
            }
        }

        /// <summary>
        /// Replaced by SetupFieldsConfiguration with the sorted categories of the current type.
        /// </summary>
        public IEnumerable<RIncidentManagementIncidentSubType> Categories
        {
            get => _categories;
            private set
            {
                _categories = value;
                RaisePropertyChanged(nameof(Categories));
            }
        }

        public RIncidentManagementIncidentSubType Category
        {
            get => _category;
            set
            {
                _category = value;
                RaisePropertyChanged(nameof(Category));
            }
        }

        public RUsers RecordedUser
        {
            get => _recordedUser;
            set
            {
                _recordedUser = value;
                RaisePropertyChanged(nameof(RecordedUser));
            }
        }

        public bool IsAnonymous
        {
            get => _isAnonymous;
            set
            {
                _isAnonymous = value;
                RaisePropertyChanged(nameof(IsAnonymous));
            }
        }

        /// <summary>
        /// Besides notifying, fills Birthday from the person's DateOfBirth when it parses exactly
        /// as DATE_PATTERN in the invariant culture. An empty or differently formatted value leaves
        /// the previous Birthday in place rather than clearing it.
        /// </summary>
        public RUsers PersonConcerned
        {
            get => _personConcerned;
            set
            {
                _personConcerned = value;
                RaisePropertyChanged(nameof(PersonConcerned));

                if (!string.IsNullOrWhiteSpace(value?.DateOfBirth)
                    && DateTime.TryParseExact(value.DateOfBirth, DATE_PATTERN, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out DateTime dateOfBirth))
                {
                    Birthday = dateOfBirth;
                }
            }
        }

        public ROrganisation Department
        {
            get => _department;
            set
            {
                _department = value;
                RaisePropertyChanged(nameof(Department));
            }
        }

        public DateTime? Birthday
        {
            get => _birthday;
            set
            {
                _birthday = value;
                RaisePropertyChanged(nameof(Birthday));
            }
        }

        public DateTime? EmployedAsDate
        {
            get => _employedAsDate;
            set
            {
                _employedAsDate = value;
                RaisePropertyChanged(nameof(EmployedAsDate));
            }
        }

        public DateTime? StoppedWorkingDate
        {
            get => _stoppedWorkingDate;
            set
            {
                _stoppedWorkingDate = value;
                RaisePropertyChanged(nameof(StoppedWorkingDate));
            }
        }

        public DateTime? RestartedWorkingDate
        {
            get => _restartedWorkingDate;
            set
            {
                _restartedWorkingDate = value;
                RaisePropertyChanged(nameof(RestartedWorkingDate));
            }
        }

        public FormattedString Injuries
        {
            get => _injuries;
            set
            {
                _injuries = value;
                RaisePropertyChanged(nameof(Injuries));
            }
        }

        public ColoredText FirstAidUserInfo
        {
            get => _firstAidUserInfo;
            set
            {
                _firstAidUserInfo = value;
                RaisePropertyChanged(nameof(FirstAidUserInfo));
            }
        }

        /// <summary>
        /// Replacing the list raises a notification, but adding to it in place doesn't; the save
        /// reads whatever the list holds at that moment.
        /// </summary>
        public List<FirstAidUser> FirstAidUsers
        {
            get => _firstAidUsers;
            set
            {
                _firstAidUsers = value;
                RaisePropertyChanged(nameof(FirstAidUsers));
            }
        }

        public List<RUsers> AdditionalUsers
        {
            get => _additionalUsers;
            set
            {
                _additionalUsers = value;
                RaisePropertyChanged(nameof(AdditionalUsers));
            }
        }

        public string AdditionalUsersInfo
        {
            get => _additionalUsersInfo;
            set
            {
                _additionalUsersInfo = value;
                RaisePropertyChanged(nameof(AdditionalUsersInfo));
            }
        }

        /// <summary>
        /// Like FirstAidUsers, only replacing the list is announced; each item is copied into a new
        /// stored witness on save.
        /// </summary>
        public List<RIncidentManagementWitness> Witnesses
        {
            get => _witnesses;
            set
            {
                _witnesses = value;
                RaisePropertyChanged(nameof(Witnesses));
            }
        }

        public string WitnessesInfo
        {
            get => _witnessesInfo;
            set
            {
                _witnessesInfo = value;
                RaisePropertyChanged(nameof(WitnessesInfo));
            }
        }

        /// <summary>
        /// Entry fields for one witness in the dialog; ResetCustomWitnessData blanks all six.
        /// </summary>
        public string WitnessName
        {
            get => _witnessName;
            set
            {
                _witnessName = value;
                RaisePropertyChanged(nameof(WitnessName));
            }
        }

        public string WitnessFirstName
        {
            get => _witnessFirstName;
            set
            {
                _witnessFirstName = value;
                RaisePropertyChanged(nameof(WitnessFirstName));
            }
        }

        public string WitnessPhoneNumber
        {
            get => _witnessPhoneNumber;
            set
            {
                _witnessPhoneNumber = value;
                RaisePropertyChanged(nameof(WitnessPhoneNumber));
            }
        }

        public string WitnessMobileNumber
        {
            get => _witnessMobileNumber;
            set
            {
                _witnessMobileNumber = value;
                RaisePropertyChanged(nameof(WitnessMobileNumber));
            }
        }

        public bool WasEyewitness
        {
            get => _wasEyewitness;
            set
            {
                _wasEyewitness = value;
                RaisePropertyChanged(nameof(WasEyewitness));
            }
        }

        public string WitnessRemark
        {
            get => _witnessRemark;
            set
            {
                _witnessRemark = value;
                RaisePropertyChanged(nameof(WitnessRemark));
            }
        }

        public bool IsWitnessDialogVisible
        {
            get => _isWitnessDialogVisible;
            set
            {
                _isWitnessDialogVisible = value;
                RaisePropertyChanged(nameof(IsWitnessDialogVisible));
            }
        }

        public bool IsPersonMissingVisible
        {
            get => _isPersonMissingVisible;
            set
            {
                _isPersonMissingVisible = value;
                RaisePropertyChanged(nameof(IsPersonMissingVisible));
            }
        }

        public bool AreOtherBodyPartsVisible
        {
            get => _areOtherBodyPartsVisible;
            set
            {
                _areOtherBodyPartsVisible = value;
                RaisePropertyChanged(nameof(AreOtherBodyPartsVisible));
            }
        }

        public string OtherBodyPart
        {
            get => _otherBodyPart;
            set
            {
                _otherBodyPart = value;
                RaisePropertyChanged(nameof(OtherBodyPart));
            }
        }

        #endregion

        #region Field configuration

        /// <summary>
        /// Field-configuration flags have private setters and change only through the setup
        /// methods.
        /// </summary>
        public bool IsTypeRequired
        {
            get => _isTypeRequired;
            private set
            {
                _isTypeRequired = value;
                RaisePropertyChanged(nameof(IsTypeRequired));
            }
        }

        public bool IsRecordedUserVisible
        {
            get => _isRecordedUserVisible;
            private set
            {
                _isRecordedUserVisible = value;
                RaisePropertyChanged(nameof(IsRecordedUserVisible));
            }
        }

        public bool IsAnonymousVisible
        {
            get => _isAnonymousVisible;
            private set
            {
                _isAnonymousVisible = value;
                RaisePropertyChanged(nameof(IsAnonymousVisible));
            }
        }

        /// <summary>
        /// Also re-announces IsAffectedPersonRequired, which is derived from this flag and
        /// IsAffectedPersonOptional.
        /// </summary>
        public bool IsAffectedPersonVisible
        {
            get => _isAffectedPersonVisible;
            private set
            {
                _isAffectedPersonVisible = value;
                RaisePropertyChanged(nameof(IsAffectedPersonVisible));
                RaisePropertyChanged(nameof(IsAffectedPersonRequired));
            }
        }

        public bool IsAffectedPersonOptional
        {
            get => _isAffectedPersonOptional;
            private set
            {
                _isAffectedPersonOptional = value;
                RaisePropertyChanged(nameof(IsAffectedPersonOptional));
                RaisePropertyChanged(nameof(IsAffectedPersonRequired));
            }
        }

        /// <summary>
        /// Example: visible and not optional gives true; visible and optional, or hidden, gives
        /// false.
        /// </summary>
        public bool IsAffectedPersonRequired => IsAffectedPersonVisible && !IsAffectedPersonOptional;

        public bool IsInjuryVisible
        {
            get => _isInjuryVisible;
            private set
            {
                _isInjuryVisible = value;
                RaisePropertyChanged(nameof(IsInjuryVisible));
            }
        }

        public bool IsFirstAidVisible
        {
            get => _isFirstAidVisible;
            private set
            {
                _isFirstAidVisible = value;
                RaisePropertyChanged(nameof(IsFirstAidVisible));
            }
        }

        public bool IsWitnessVisible
        {
            get => _isWitnessVisible;
            private set
            {
                _isWitnessVisible = value;
                RaisePropertyChanged(nameof(IsWitnessVisible));
            }
        }

        public bool IsStoppedWorkingVisible
        {
            get => _isStoppedWorkingVisible;
            private set
            {
                _isStoppedWorkingVisible = value;
                RaisePropertyChanged(nameof(IsStoppedWorkingVisible));
            }
        }

        public bool IsRestartedWorkingVisible
        {
            get => _isRestartedWorkingVisible;
            private set
            {
                _isRestartedWorkingVisible = value;
                RaisePropertyChanged(nameof(IsRestartedWorkingVisible));
            }
        }

        /// <summary>
        /// Turns on personal disclosures, which makes the person tab visible and lets the
        /// employment date be saved.
        /// </summary>
        public bool UsePersonalDisclosures
        {
            get => _usePersonalDisclosures;
            private set
            {
                _usePersonalDisclosures = value;
                RaisePropertyChanged(nameof(UsePersonalDisclosures));
            }
        }

        public bool AreAttachmentsAllowed
        {
            get => _areAttachmentsAllowed;
            private set
            {
                _areAttachmentsAllowed = value;
                RaisePropertyChanged(nameof(AreAttachmentsAllowed));
            }
        }

        public bool IsPotentialVisible
        {
            get => _isPotentialVisible;
            private set
            {
                _isPotentialVisible = value;
                RaisePropertyChanged(nameof(IsPotentialVisible));
            }
        }

        public bool IsClassificationVisible
        {
            get => _isClassificationVisible;
            private set
            {
                _isClassificationVisible = value;
                RaisePropertyChanged(nameof(IsClassificationVisible));
            }
        }

        public bool IsCategoryVisible
        {
            get => _isCategoryVisible;
            private set
            {
                _isCategoryVisible = value;
                RaisePropertyChanged(nameof(IsCategoryVisible));
            }
        }

        public bool IsExtendedLocationVisible
        {
            get => _isExtendedLocationVisible;
            private set
            {
                _isExtendedLocationVisible = value;
                RaisePropertyChanged(nameof(IsExtendedLocationVisible));
            }
        }

        /// <summary>
        /// Read straight from the show settings with no change notification, so a binding picks up
        /// a new value only when it reads the property again after SetupSystemConfiguration.
        /// </summary>
        public bool ShowAllAdditionalUsers => _showConfiguration != null && _showConfiguration.infoAllEmployee;
        public bool ShowAllWitnessUsers => _showConfiguration != null && _showConfiguration.witnessAllEmployee;
        public bool ShowAllFirstAidUsers => _showConfiguration != null && _showConfiguration.firstAiderAllEmployee;

        #endregion

        #region Texts

        /// <summary>
        /// Texts are looked up on every read: incident-specific ones through IncidentLabel and
        /// common ones through Localize. LabelType and SelectIncidentType use the same key, as do
        /// LabelExtendedLocation and SelectExtendedLocation.
        /// </summary>
        public string Title => IncidentLabel("accFastEntryWindowTitle");
        public string LabelType => Localize.GetString("common_label_type");
        public string SelectIncidentType => Localize.GetString("common_label_type");
        public string LabelDate => IncidentLabel("accAccidentDate");
        public string LabelTime => IncidentLabel("accAccidentTime");
        public string LabelPlace => IncidentLabel("accAccidentPlace");
        public string LabelExtendedLocation => IncidentLabel("accAccidentPlaceDesc");
        public string SelectExtendedLocation => IncidentLabel("accAccidentPlaceDesc");
        public string PotentialLabel => IncidentLabel("accAccidentPotential");
        public string LabelDescription => IncidentLabel("accAccidentDesc");
        public string ClassificationLabel => IncidentLabel("accAccidentClassCategory");
        public string CategoryLabel => IncidentLabel("accAccidentTypeCategory");
        public string LabelAffectedPerson => IncidentLabel("accAccidentPersonTitle");
        public string LabelAnonymous => IncidentLabel("accAccidentSendIncidentAnonym");
        public string LabelRecordedUser => Localize.GetString("measures_person_initiator");
        public string LabelDepartment => Localize.GetString("gatekeeper_organisation");
        public string LabelBirthday => Localize.GetString("safety_pass_pdf_header_birthday");
        public string LabelEmployedAsDate => Localize.GetString("incident_management_employed_since");
        public string LabelStoppedWorking => Localize.GetString("incident_management_stopped_working");
        public string LabelRestartedWorking => Localize.GetString("incident_management_restarted_working");
        public string LabelInjuries => Localize.GetString("incident_management_injuries");
        public string LabelPersonMissing => Localize.GetString("incident_management_person_missing");
        public string LabelFirstAid => Localize.GetString("incident_management_first_aid");
        public string FirstAiderLabel => Localize.GetString("incident_management_first_aider");
        public string MedicHospitalLabel => Localize.GetString("incident_management_medic_hospital");
        public string OtherLabel => Localize.GetString("incident_management_other");
        public string FirstDoctorLabel => Localize.GetString("incident_management_first_attending_doctor");
        public string WitnessesLabel => Localize.GetString("incident_management_witnesses");
        public string IsWitnessFromUsersLabel => Localize.GetString("incident_management_witness_from_users");
        public string LabelWitnessName => Localize.GetString("safety_pass_pdf_header_name");
        public string LabelWitnessFirstName => Localize.GetString("common_label_first_name");
        public string LabelWitnessPhoneNumber => Localize.GetString("common_label_phone");
        public string LabelWitnessMobileNumber => Localize.GetString("common_label_mobile");
        public string LabelEyewitness => Localize.GetString("incident_management_eyewitness");
        public string LabelWitnessRemark => Localize.GetString("common_label_comment");
        public string AdditionalUsersLabel => Localize.GetString("incident_management_additional_users");
        public string LabelAttachments => Localize.GetString("common_label_attachments");
        public string SelectBodyPart => Localize.GetString("incident_management_select_body_part");
        public string LabelSelectFromList => Localize.GetString("incident_management_select_from_list");
        public string LabelSelectOnPicture => Localize.GetString("incident_management_select_on_picture");
        public string LabelOtherBodyParts => Localize.GetString("incident_management_other_body_parts");
        public string LabelAddOtherBodyPart => Localize.GetString("incident_management_add_other_body_part");
        public string SelectLabel => Localize.GetString("common_label_select");
        public string YesLabel => Localize.GetString("Yes");
        public string NoLabel => Localize.GetString("No");
        public string LabelOk => Localize.GetString("Ok");
        public string LabelCancel => Localize.GetString("Cancel");
        public string InfoLabel => Localize.GetString("common_label_info");
        public string Error => Localize.GetString("Error");
        public string AddedToQueue => Localize.GetString("added_to_queue");
        public string BusyMessage => Localize.GetString("common_message_please_wait");

        /// <summary>
        /// Looks up a label by name in the RIncidentLabels set held by LabelManager.
        /// </summary>
        private static string IncidentLabel(string name)
        {
            return LabelManager.Instance.GetLabel<RIncidentLabels>(name);
        }

        #endregion
    }
}
