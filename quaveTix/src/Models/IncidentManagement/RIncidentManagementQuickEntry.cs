/*
 * Stores one quick incident entry as a Realm object that can also be written out as JSON through
 * Newtonsoft. Each stored property reads and writes either a private backing field, while the
 * object is not yet in a realm, or the realm itself once IsManaged is true. The nested
 * RealmHelper, tied to the class by the Woven attribute, creates instances and copies the
 * backing-field values into the realm when the object becomes managed. It copies scalar fields
 * first, then the linked person details, then the child lists. The key comes from a new GUID or a
 * supplied string, and the helper reports it to Realm.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Realms;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using Realms.Weaving;

namespace quaveTix.Models.IncidentManagement
{
	/// <summary>
	/// Opt-in serialization means only members marked JsonProperty reach the JSON, so the Ignored
	/// queue helpers and the base class state stay out of ToJsonObject's output.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[Preserve(true, false)]
	[Woven(typeof(RealmHelper))]
	public class RIncidentManagementQuickEntry : RealmObject
	{
		/// <summary>
		/// These are the values the Status string is compared against elsewhere; nothing in this
		/// class checks that Status holds one of them, so any string can be stored.
		/// </summary>
		public const string STATUS_OPEN = "open";
		public const string STATUS_IN_WORK = "inwork";
		public const string STATUS_DONE = "done";

		/// <summary>
		/// The scalar backing fields are authoritative only while the object is unmanaged; after it
		/// is added to a realm the getters read the store instead, and these fields keep their old
		/// values, which CopyToRealm reads as its source.
		/// </summary>
		private string objectId;
		private int id;
		private int typeId;
		private string entryType;
		private string entryBy;
		private bool affectedPerson;
		private bool anonymous;
		private int recordUserId;
		private bool recordUserExternal;
		private string date;
		private string time;
		private bool timeUndefined;
		private int locationId;
		private int placeExtension;
		private bool needMeasure;
		private int typeCategory;
		private int typeInjury;
		private int classCategory;
		private bool userOptional;
		private bool useMaterial;
		private int concernedUserId;
		private bool concernedUserExtern;
		private int organisationId;
		private int reportContactUserId;
		private bool reportContactUserExtern;
		private string reportContactUserName;
		private string reportContactUserPhone;
		/// <summary>
		/// This is the only long field, so CopyToRealm compares it with 0L rather than 0.
		/// </summary>
		private long temporaryId;
		private int daysMissing;
		private int daysMissingCalculated;
		private int statusDoneUser;
		private string statusDoneDate;
		private string reportCreated;
		private bool isHospitalised;
		private bool isEmergencyRoom;
		private bool isDead;
		private string deathDate;
		private string formatedReportCreated;
		private string status;
		private int potential;
		/// <summary>
		/// Unlike the scalar fields, the list fields act as caches: each list getter fills its
		/// field once through GetListValue and then keeps returning that same instance.
		/// </summary>
		private IList<RIncidentManagementInjury> injury;
		private bool majorIncident;
		private string location;
		private string organisation;
		private string employeeStoppedWorking;
		private string employeeRestartedWorking;
		private IList<RIncidentManagementUserInfo> additionalUserInfo;
		private IList<RIncidentManagementFirstAidUser> firstAidUser;
		private IList<RIncidentManagementWitness> witness;
		private IList<RIncidentManagementChemical> hazardMaterialList;
		private IList<RIncidentManagementEquipment> workEquipmentList;
		private string recordUserName;
		private string concernedUserName;
		private string locationDesc;
		private string description;
		private RIncidentManagementPersonDetails personDetails;
		private IList<RIncidentManagementDressingMaterial> dressingMaterial;

		/// <summary>
		/// ObjectId is the Realm primary key and, having no PropertyName, is serialized under the
		/// name ObjectId. Once managed its setter goes through SetValueUnique rather than SetValue,
		/// the path every other setter uses.
		/// </summary>
		[JsonProperty] [PrimaryKey] [Preserve] [WovenProperty] public string ObjectId
		{
			get
			{
				return IsManaged ? (string) this.GetValue("ObjectId") : objectId;
			}
			set
			{
				if (!IsManaged)
				{
					objectId = value;
					RaisePropertyChanged("ObjectId");
				}
				else
					SetValueUnique("ObjectId", value);
			}
		}

		/// <summary>
		/// Id is a separate numeric value from the string primary key ObjectId; GetId turns it into
		/// text, and two entries may share an Id without clashing in the realm.
		/// </summary>
		[JsonProperty(PropertyName = "id")] [Preserve] [WovenProperty] public int Id
		{
			get
			{
				return IsManaged ? (int) this.GetValue("Id") : id;
			}
			set
			{
				if (!IsManaged)
				{
					id = value;
					RaisePropertyChanged("Id");
				}
				else
					SetValue("Id", value);
			}
		}

		[JsonProperty(PropertyName = "typeId")] [Preserve] [WovenProperty] public int TypeId
		{
			get
			{
				return IsManaged ? (int) this.GetValue("TypeId") : typeId;
			}
			set
			{
				if (!IsManaged)
				{
					typeId = value;
					RaisePropertyChanged("TypeId");
				}
				else
					SetValue("TypeId", value);
			}
		}


		/// <summary>
		/// The setters follow one pattern: when unmanaged they set the field and raise
		/// PropertyChanged themselves, and when managed they hand the value to SetValue under the
		/// property's own name, which must match the name given to GetValue.
		/// </summary>
		[JsonProperty(PropertyName = "entryType")] [Preserve] [WovenProperty] public string EntryType
		{
			get
			{
				return IsManaged ? (string) this.GetValue("EntryType") : entryType;
			}
			set
			{
				if (!IsManaged)
				{
					entryType = value;
					RaisePropertyChanged("EntryType");
				}
				else
					SetValue("EntryType", value);
			}
		}

		[JsonProperty(PropertyName = "entryBy")] [Preserve] [WovenProperty] public string EntryBy
		{
			get
			{
				return IsManaged ? (string) this.GetValue("EntryBy") : entryBy;
			}
			set
			{
				if (!IsManaged)
				{
					entryBy = value;
					RaisePropertyChanged("EntryBy");
				}
				else
					SetValue("EntryBy", value);
			}
		}

		[JsonProperty(PropertyName = "affectedPerson")] [Preserve] [WovenProperty] public bool AffectedPerson
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("AffectedPerson") : affectedPerson;
			}
			set
			{
				if (!IsManaged)
				{
					affectedPerson = value;
					RaisePropertyChanged("AffectedPerson");
				}
				else
					SetValue("AffectedPerson", value);
			}
		}

		[JsonProperty(PropertyName = "anonymous")] [Preserve] [WovenProperty] public bool Anonymous
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("Anonymous") : anonymous;
			}
			set
			{
				if (!IsManaged)
				{
					anonymous = value;
					RaisePropertyChanged("Anonymous");
				}
				else
					SetValue("Anonymous", value);
			}
		}

		[JsonProperty(PropertyName = "recordUserId")] [Preserve] [WovenProperty] public int RecordUserId
		{
			get
			{
				return IsManaged ? (int) this.GetValue("RecordUserId") : recordUserId;
			}
			set
			{
				if (!IsManaged)
				{
					recordUserId = value;
					RaisePropertyChanged("RecordUserId");
				}
				else
					SetValue("RecordUserId", value);
			}
		}

		[JsonProperty(PropertyName = "recordUserExternal")] [Preserve] [WovenProperty] public bool RecordUserExternal
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("RecordUserExternal") : recordUserExternal;
			}
			set
			{
				if (!IsManaged)
				{
					recordUserExternal = value;
					RaisePropertyChanged("RecordUserExternal");
				}
				else
					SetValue("RecordUserExternal", value);
			}
		}

		/// <summary>
		/// Date and Time are kept as raw strings with no parsing or format check here, and
		/// TimeUndefined is stored on its own, so setting it leaves Time unchanged.
		/// </summary>
		[JsonProperty(PropertyName = "date")] [Preserve] [WovenProperty] public string Date
		{
			get
			{
				return IsManaged ? (string) this.GetValue("Date") : date;
			}
			set
			{
				if (!IsManaged)
				{
					date = value;
					RaisePropertyChanged("Date");
				}
				else
					SetValue("Date", value);
			}
		}

		[JsonProperty(PropertyName = "time")] [Preserve] [WovenProperty] public string Time
		{
			get
			{
				return IsManaged ? (string) this.GetValue("Time") : time;
			}
			set
			{
				if (!IsManaged)
				{
					time = value;
					RaisePropertyChanged("Time");
				}
				else
					SetValue("Time", value);
			}
		}

		[JsonProperty(PropertyName = "timeUndefined")] [Preserve] [WovenProperty] public bool TimeUndefined
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("TimeUndefined") : timeUndefined;
			}
			set
			{
				if (!IsManaged)
				{
					timeUndefined = value;
					RaisePropertyChanged("TimeUndefined");
				}
				else
					SetValue("TimeUndefined", value);
			}
		}

		[JsonProperty(PropertyName = "locationId")] [Preserve] [WovenProperty] public int LocationId
		{
			get
			{
				return IsManaged ? (int) this.GetValue("LocationId") : locationId;
			}
			set
			{
				if (!IsManaged)
				{
					locationId = value;
					RaisePropertyChanged("LocationId");
				}
				else
					SetValue("LocationId", value);
			}
		}

		[JsonProperty(PropertyName = "placeExtension")] [Preserve] [WovenProperty] public int PlaceExtension
		{
			get
			{
				return IsManaged ? (int) this.GetValue("PlaceExtension") : placeExtension;
			}
			set
			{
				if (!IsManaged)
				{
					placeExtension = value;
					RaisePropertyChanged("PlaceExtension");
				}
				else
					SetValue("PlaceExtension", value);
			}
		}

		[JsonProperty(PropertyName = "needMeasure")] [Preserve] [WovenProperty] public bool NeedMeasure
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("NeedMeasure") : needMeasure;
			}
			set
			{
				if (!IsManaged)
				{
					needMeasure = value;
					RaisePropertyChanged("NeedMeasure");
				}
				else
					SetValue("NeedMeasure", value);
			}
		}

		[JsonProperty(PropertyName = "typeCategory")] [Preserve] [WovenProperty] public int TypeCategory
		{
			get
			{
				return IsManaged ? (int) this.GetValue("TypeCategory") : typeCategory;
			}
			set
			{
				if (!IsManaged)
				{
					typeCategory = value;
					RaisePropertyChanged("TypeCategory");
				}
				else
					SetValue("TypeCategory", value);
			}
		}

		[JsonProperty(PropertyName = "typeInjury")] [Preserve] [WovenProperty] public int TypeInjury
		{
			get
			{
				return IsManaged ? (int) this.GetValue("TypeInjury") : typeInjury;
			}
			set
			{
				if (!IsManaged)
				{
					typeInjury = value;
					RaisePropertyChanged("TypeInjury");
				}
				else
					SetValue("TypeInjury", value);
			}
		}

		[JsonProperty(PropertyName = "classCategory")] [Preserve] [WovenProperty] public int ClassCategory
		{
			get
			{
				return IsManaged ? (int) this.GetValue("ClassCategory") : classCategory;
			}
			set
			{
				if (!IsManaged)
				{
					classCategory = value;
					RaisePropertyChanged("ClassCategory");
				}
				else
					SetValue("ClassCategory", value);
			}
		}

		[JsonProperty(PropertyName = "userOptional")] [Preserve] [WovenProperty] public bool UserOptional
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("UserOptional") : userOptional;
			}
			set
			{
				if (!IsManaged)
				{
					userOptional = value;
					RaisePropertyChanged("UserOptional");
				}
				else
					SetValue("UserOptional", value);
			}
		}


		[JsonProperty(PropertyName = "useMaterial")] [Preserve] [WovenProperty] public bool UseMaterial
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("UseMaterial") : useMaterial;
			}
			set
			{
				if (!IsManaged)
				{
					useMaterial = value;
					RaisePropertyChanged("UseMaterial");
				}
				else
					SetValue("UseMaterial", value);
			}
		}

		[JsonProperty(PropertyName = "concernedUserId")] [Preserve] [WovenProperty] public int ConcernedUserId
		{
			get
			{
				return IsManaged ? (int) this.GetValue("ConcernedUserId") : concernedUserId;
			}
			set
			{
				if (!IsManaged)
				{
					concernedUserId = value;
					RaisePropertyChanged("ConcernedUserId");
				}
				else
					SetValue("ConcernedUserId", value);
			}
		}


		[JsonProperty(PropertyName = "concernedUserExtern")] [Preserve] [WovenProperty] public bool ConcernedUserExtern
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("ConcernedUserExtern") : concernedUserExtern;
			}
			set
			{
				if (!IsManaged)
				{
					concernedUserExtern = value;
					RaisePropertyChanged("ConcernedUserExtern");
				}
				else
					SetValue("ConcernedUserExtern", value);
			}
		}

		[JsonProperty(PropertyName = "organisationId")] [Preserve] [WovenProperty] public int OrganisationId
		{
			get
			{
				return IsManaged ? (int) this.GetValue("OrganisationId") : organisationId;
			}
			set
			{
				if (!IsManaged)
				{
					organisationId = value;
					RaisePropertyChanged("OrganisationId");
				}
				else
					SetValue("OrganisationId", value);
			}
		}

		[JsonProperty(PropertyName = "reportContactUserId")] [Preserve] [WovenProperty] public int ReportContactUserId
		{
			get
			{
				return IsManaged ? (int) this.GetValue("ReportContactUserId") : reportContactUserId;
			}
			set
			{
				if (!IsManaged)
				{
					reportContactUserId = value;
					RaisePropertyChanged("ReportContactUserId");
				}
				else
					SetValue("ReportContactUserId", value);
			}
		}

		[JsonProperty(PropertyName = "reportContactUserExtern")] [Preserve] [WovenProperty] public bool ReportContactUserExtern
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("ReportContactUserExtern") : reportContactUserExtern;
			}
			set
			{
				if (!IsManaged)
				{
					reportContactUserExtern = value;
					RaisePropertyChanged("ReportContactUserExtern");
				}
				else
					SetValue("ReportContactUserExtern", value);
			}
		}

		[JsonProperty(PropertyName = "reportContactUserName")] [Preserve] [WovenProperty] public string ReportContactUserName
		{
			get
			{
				return IsManaged ? (string) this.GetValue("ReportContactUserName") : reportContactUserName;
			}
			set
			{
				if (!IsManaged)
				{
					reportContactUserName = value;
					RaisePropertyChanged("ReportContactUserName");
				}
				else
					SetValue("ReportContactUserName", value);
			}
		}

		[JsonProperty(PropertyName = "reportContactUserPhone")] [Preserve] [WovenProperty] public string ReportContactUserPhone
		{
			get
			{
				return IsManaged ? (string) this.GetValue("ReportContactUserPhone") : reportContactUserPhone;
			}
			set
			{
				if (!IsManaged)
				{
					reportContactUserPhone = value;
					RaisePropertyChanged("ReportContactUserPhone");
				}
				else
					SetValue("ReportContactUserPhone", value);
			}
		}

		/// <summary>
		/// The long TemporaryId is kept next to the int Id and the string ObjectId; this class
		/// never assigns it apart from the copy in CopyToRealm.
		/// </summary>
		[JsonProperty(PropertyName = "temporaryId")] [Preserve] [WovenProperty] public long TemporaryId
		{
			get
			{
				return IsManaged ? (long) this.GetValue("TemporaryId") : temporaryId;
			}
			set
			{
				if (!IsManaged)
				{
					temporaryId = value;
					RaisePropertyChanged("TemporaryId");
				}
				else
					SetValue("TemporaryId", value);
			}
		}

		[JsonProperty(PropertyName = "daysMissing")] [Preserve] [WovenProperty] public int DaysMissing
		{
			get
			{
				return IsManaged ? (int) this.GetValue("DaysMissing") : daysMissing;
			}
			set
			{
				if (!IsManaged)
				{
					daysMissing = value;
					RaisePropertyChanged("DaysMissing");
				}
				else
					SetValue("DaysMissing", value);
			}
		}

		/// <summary>
		/// DaysMissing and DaysMissingCalculated are independent stored ints; this class does not
		/// derive one from the other.
		/// </summary>
		[JsonProperty(PropertyName = "daysMissingCalculated")] [Preserve] [WovenProperty] public int DaysMissingCalculated
		{
			get
			{
				return IsManaged ? (int) this.GetValue("DaysMissingCalculated") : daysMissingCalculated;
			}
			set
			{
				if (!IsManaged)
				{
					daysMissingCalculated = value;
					RaisePropertyChanged("DaysMissingCalculated");
				}
				else
					SetValue("DaysMissingCalculated", value);
			}
		}

		[JsonProperty(PropertyName = "statusDoneUser")] [Preserve] [WovenProperty] public int StatusDoneUser
		{
			get
			{
				return IsManaged ? (int) this.GetValue("StatusDoneUser") : statusDoneUser;
			}
			set
			{
				if (!IsManaged)
				{
					statusDoneUser = value;
					RaisePropertyChanged("StatusDoneUser");
				}
				else
					SetValue("StatusDoneUser", value);
			}
		}

		[JsonProperty(PropertyName = "statusDoneDate")] [Preserve] [WovenProperty] public string StatusDoneDate
		{
			get
			{
				return IsManaged ? (string) this.GetValue("StatusDoneDate") : statusDoneDate;
			}
			set
			{
				if (!IsManaged)
				{
					statusDoneDate = value;
					RaisePropertyChanged("StatusDoneDate");
				}
				else
					SetValue("StatusDoneDate", value);
			}
		}

		[JsonProperty(PropertyName = "reportCreated")] [Preserve] [WovenProperty] public string ReportCreated
		{
			get
			{
				return IsManaged ? (string) this.GetValue("ReportCreated") : reportCreated;
			}
			set
			{
				if (!IsManaged)
				{
					reportCreated = value;
					RaisePropertyChanged("ReportCreated");
				}
				else
					SetValue("ReportCreated", value);
			}
		}

		[JsonProperty(PropertyName = "isHospitalised")] [Preserve] [WovenProperty] public bool IsHospitalised
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("IsHospitalised") : isHospitalised;
			}
			set
			{
				if (!IsManaged)
				{
					isHospitalised = value;
					RaisePropertyChanged("IsHospitalised");
				}
				else
					SetValue("IsHospitalised", value);
			}
		}


		[JsonProperty(PropertyName = "isEmergencyRoom")] [Preserve] [WovenProperty] public bool IsEmergencyRoom
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("IsEmergencyRoom") : isEmergencyRoom;
			}
			set
			{
				if (!IsManaged)
				{
					isEmergencyRoom = value;
					RaisePropertyChanged("IsEmergencyRoom");
				}
				else
					SetValue("IsEmergencyRoom", value);
			}
		}

		[JsonProperty(PropertyName = "isDead")] [Preserve] [WovenProperty] public bool IsDead
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("IsDead") : isDead;
			}
			set
			{
				if (!IsManaged)
				{
					isDead = value;
					RaisePropertyChanged("IsDead");
				}
				else
					SetValue("IsDead", value);
			}
		}

		[JsonProperty(PropertyName = "deathDate")] [Preserve] [WovenProperty] public string DeathDate
		{
			get
			{
				return IsManaged ? (string) this.GetValue("DeathDate") : deathDate;
			}
			set
			{
				if (!IsManaged)
				{
					deathDate = value;
					RaisePropertyChanged("DeathDate");
				}
				else
					SetValue("DeathDate", value);
			}
		}

		/// <summary>
		/// The JSON name formatedReportCreated is spelled with one t, while the property and realm
		/// name FormattedReportCreated has two. Renaming either side breaks the match with existing
		/// JSON or with the stored schema.
		/// </summary>
		[JsonProperty(PropertyName = "formatedReportCreated")] [Preserve] [WovenProperty] public string FormattedReportCreated
		{
			get
			{
				return IsManaged ? (string) this.GetValue("FormattedReportCreated") : formatedReportCreated;
			}
			set
			{
				if (!IsManaged)
				{
					formatedReportCreated = value;
					RaisePropertyChanged("FormattedReportCreated");
				}
				else
					SetValue("FormattedReportCreated", value);
			}
		}

		/// <summary>
		/// Status is a free string. The STATUS_ constants above give the expected values, but an
		/// unmanaged assignment of any other text is accepted and raises PropertyChanged as usual.
		/// </summary>
		[JsonProperty(PropertyName = "status")] [Preserve] [WovenProperty] public string Status
		{
			get
			{
				return IsManaged ? (string) this.GetValue("Status") : status;
			}
			set
			{
				if (!IsManaged)
				{
					status = value;
					RaisePropertyChanged("Status");
				}
				else
					SetValue("Status", value);
			}
		}

		[JsonProperty(PropertyName = "potential")] [Preserve] [WovenProperty] public int Potential
		{
			get
			{
				return IsManaged ? (int) this.GetValue("Potential") : potential;
			}
			set
			{
				if (!IsManaged)
				{
					potential = value;
					RaisePropertyChanged("Potential");
				}
				else
					SetValue("Potential", value);
			}
		}

		/// <summary>
		/// Injury has no setter, so callers change the list's contents and never replace it.
		/// Newtonsoft by default adds deserialized items into the collection returned by a
		/// getter-only property. The cached list is the one CopyToRealm later moves into the realm.
		/// </summary>
		[JsonProperty(PropertyName = "injury")] [Preserve] [WovenProperty] public IList<RIncidentManagementInjury> Injury
		{
			get
			{
				if (injury == null)
				{
					injury = GetListValue<RIncidentManagementInjury>("Injury");
				}
				return injury;
			}
		}


		/// <summary>
		/// MajorIncident is stored apart from Potential; this class never combines the two.
		/// </summary>
		[JsonProperty(PropertyName = "majorIncident")] [Preserve] [WovenProperty] public bool MajorIncident
		{
			get
			{
				return IsManaged ? (bool) this.GetValue("MajorIncident") : majorIncident;
			}
			set
			{
				if (!IsManaged)
				{
					majorIncident = value;
					RaisePropertyChanged("MajorIncident");
				}
				else
					SetValue("MajorIncident", value);
			}
		}

		[JsonProperty(PropertyName = "location")] [Preserve] [WovenProperty] public string Location
		{
			get
			{
				return IsManaged ? (string) this.GetValue("Location") : location;
			}
			set
			{
				if (!IsManaged)
				{
					location = value;
					RaisePropertyChanged("Location");
				}
				else
					SetValue("Location", value);
			}
		}

		[JsonProperty(PropertyName = "organisation")] [Preserve] [WovenProperty] public string Organisation
		{
			get
			{
				return IsManaged ? (string) this.GetValue("Organisation") : organisation;
			}
			set
			{
				if (!IsManaged)
				{
					organisation = value;
					RaisePropertyChanged("Organisation");
				}
				else
					SetValue("Organisation", value);
			}
		}


		[JsonProperty(PropertyName = "employeeStoppedWorking")] [Preserve] [WovenProperty] public string EmployeeStoppedWorking
		{
			get
			{
				return IsManaged ? (string) this.GetValue("EmployeeStoppedWorking") : employeeStoppedWorking;
			}
			set
			{
				if (!IsManaged)
				{
					employeeStoppedWorking = value;
					RaisePropertyChanged("EmployeeStoppedWorking");
				}
				else
					SetValue("EmployeeStoppedWorking", value);
			}
		}

		[JsonProperty(PropertyName = "employeeRestartedWorking")] [Preserve] [WovenProperty] public string EmployeeRestartedWorking
		{
			get
			{
				return IsManaged ? (string) this.GetValue("EmployeeRestartedWorking") : employeeRestartedWorking;
			}
			set
			{
				if (!IsManaged)
				{
					employeeRestartedWorking = value;
					RaisePropertyChanged("EmployeeRestartedWorking");
				}
				else
					SetValue("EmployeeRestartedWorking", value);
			}
		}

		/// <summary>
		/// The same cache-once getter is repeated for each child list, and CopyToRealm clears each
		/// cache so the next read fetches the realm-backed list.
		/// </summary>
		[JsonProperty(PropertyName = "additionalUserInfo")] [Preserve] [WovenProperty] public IList<RIncidentManagementUserInfo> AdditionalUserInfo
		{
			get
			{
				if (additionalUserInfo == null)
				{
					additionalUserInfo = GetListValue<RIncidentManagementUserInfo>("AdditionalUserInfo");
				}
				return additionalUserInfo;
			}
		}


		[JsonProperty(PropertyName = "firstAidUser")] [Preserve] [WovenProperty] public IList<RIncidentManagementFirstAidUser> FirstAidUser
		{
			get
			{
				if (firstAidUser == null)
				{
					firstAidUser = GetListValue<RIncidentManagementFirstAidUser>("FirstAidUser");
				}
				return firstAidUser;
			}
		}

		[JsonProperty(PropertyName = "witness")] [Preserve] [WovenProperty] public IList<RIncidentManagementWitness> Witness
		{
			get
			{
				if (witness == null)
				{
					witness = GetListValue<RIncidentManagementWitness>("Witness");
				}
				return witness;
			}
		}

		[JsonProperty(PropertyName = "hazardMaterialList")] [Preserve] [WovenProperty] public IList<RIncidentManagementChemical> HazardMaterialList
		{
			get
			{
				if (hazardMaterialList == null)
				{
					hazardMaterialList = GetListValue<RIncidentManagementChemical>("HazardMaterialList");
				}
				return hazardMaterialList;
			}
		}

		[JsonProperty(PropertyName = "workEquipmentList")] [Preserve] [WovenProperty] public IList<RIncidentManagementEquipment> WorkEquipmentList
		{
			get
			{
				if (workEquipmentList == null)
				{
					workEquipmentList = GetListValue<RIncidentManagementEquipment>("WorkEquipmentList");
				}
				return workEquipmentList;
			}
		}


		[JsonProperty(PropertyName = "recordUserName")] [Preserve] [WovenProperty] public string RecordUserName
		{
			get
			{
				return IsManaged ? (string) this.GetValue("RecordUserName") : recordUserName;
			}
			set
			{
				if (!IsManaged)
				{
					recordUserName = value;
					RaisePropertyChanged("RecordUserName");
				}
				else
					SetValue("RecordUserName", value);
			}
		}

		[JsonProperty(PropertyName = "concernedUserName")] [Preserve] [WovenProperty] public string ConcernedUserName
		{
			get
			{
				return IsManaged ? (string) this.GetValue("ConcernedUserName") : concernedUserName;
			}
			set
			{
				if (!IsManaged)
				{
					concernedUserName = value;
					RaisePropertyChanged("ConcernedUserName");
				}
				else
					SetValue("ConcernedUserName", value);
			}
		}

		[JsonProperty(PropertyName = "locationDesc")] [Preserve] [WovenProperty] public string LocationDesc
		{
			get
			{
				return IsManaged ? (string) this.GetValue("LocationDesc") : locationDesc;
			}
			set
			{
				if (!IsManaged)
				{
					locationDesc = value;
					RaisePropertyChanged("LocationDesc");
				}
				else
					SetValue("LocationDesc", value);
			}
		}

		[JsonProperty(PropertyName = "description")] [Preserve] [WovenProperty] public string Description
		{
			get
			{
				return IsManaged ? (string) this.GetValue("Description") : description;
			}
			set
			{
				if (!IsManaged)
				{
					description = value;
					RaisePropertyChanged("Description");
				}
				else
					SetValue("Description", value);
			}
		}

		/// <summary>
		/// PersonDetails is a link to another Realm object rather than a list, so the managed
		/// getter and setter cast through RealmObjectBase, the type that GetValue and SetValue work
		/// with for object links.
		/// </summary>
		[JsonProperty(PropertyName = "personDetails")] [Preserve] [WovenProperty] public RIncidentManagementPersonDetails PersonDetails
		{
			get
			{
				return IsManaged ? (RIncidentManagementPersonDetails) (RealmObjectBase) this.GetValue("PersonDetails") : personDetails;
			}
			set
			{
				if (!IsManaged)
				{
					personDetails = value;
					RaisePropertyChanged("PersonDetails");
				}
				else
					SetValue("PersonDetails", (RealmObjectBase) value);
			}
		}


		/// <summary>
		/// DressingMaterial is the last child list, and CopyToRealm copies it last.
		/// </summary>
		[JsonProperty(PropertyName = "dressingMaterial")] [Preserve] [WovenProperty] public IList<RIncidentManagementDressingMaterial> DressingMaterial
		{
			get
			{
				if (dressingMaterial == null)
				{
					dressingMaterial = GetListValue<RIncidentManagementDressingMaterial>("DressingMaterial");
				}
				return dressingMaterial;
			}
		}


		/// <summary>
		/// Ignored keeps this out of the realm, and having no JsonProperty keeps it out of the JSON
		/// too. It simply mirrors Description, so it is null whenever Description is unset.
		/// </summary>
		[Ignored] public string QueueItemTitle
		{
			get
			{
				return this.Description;
			}
		}


		/// <summary>
		/// The title is looked up again from LabelManager on every read and is never stored, so it
		/// follows whatever labels are loaded at the time; the key and the false argument are
		/// passed on as they are.
		/// </summary>
		[Ignored] public string QueueItemType
		{
			get
			{
				return LabelManager.Instance.GetLabel<RIncidentLabels>(
					"accFastEntryWindowTitle", false);
			}
		}
		
		/// <summary>
		/// Every object built this way gets a fresh GUID string as its primary key, including those
		/// made by RealmHelper.CreateInstance and by a JSON deserializer, which then overwrites
		/// ObjectId only if the JSON carries one. Preserve keeps this constructor from being
		/// stripped by the linker.
		/// </summary>
		[Preserve]
		public RIncidentManagementQuickEntry()
		{
			ObjectId = System.Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Rebuilds an entry with a known key. The string is taken as it is, without checking that
		/// it is a GUID, and assigning it through the setter also raises PropertyChanged for
		/// ObjectId.
		/// </summary>
		public RIncidentManagementQuickEntry(string guid) {
			ObjectId = guid;
		}

		/// <summary>
		/// Serializes through the public properties, so a managed entry's JSON reflects the stored
		/// values, and an unmanaged one reflects its backing fields and cached lists.
		/// </summary>
		public string ToJsonObject()
		{
			return JsonConvert.SerializeObject(this);
		}


		/// <summary>
		/// Concatenating with the empty string turns the int into text, so an Id of 42 gives "42"
		/// and an entry whose Id was never set gives "0".
		/// </summary>
		public string GetId()
		{
			return "" + this.Id;
		}

		/// <summary>
		/// Realm uses this helper, through the Woven attribute, to create instances and to copy an
		/// unmanaged entry's field values into storage.
		/// </summary>
		class RealmHelper : IRealmObjectHelper
		{
			[Preserve]
			public RealmHelper()
			{
			}

			/// <summary>
			/// The default constructor is used here, so each instance made this way starts with a
			/// new GUID as its ObjectId.
			/// </summary>
			public RealmObjectBase CreateInstance()
			{
				return new RIncidentManagementQuickEntry();
			}

			/// <summary>
			/// By the time this runs, the instance is managed, so each property assignment below
			/// writes to the realm while reading the unmanaged value still held in its backing
			/// field. ObjectId is not copied here, because its value comes from
			/// TryGetPrimaryKeyValue. When skipDefaults is true, a field holding its type's default
			/// (0, false or null) is not written, and the stored value stays as it was.
			/// </summary>
			[Preserve]
			public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
			{
				var typedInstance = (RIncidentManagementQuickEntry) instance;

				// For example, with skipDefaults true and id 0 the stored Id is left untouched,
				// while with skipDefaults false it is overwritten with 0; an id of 7 is written in
				// both cases.
				if (!skipDefaults || typedInstance.id != 0) {
					typedInstance.Id = typedInstance.id;
				}

				if (!skipDefaults || typedInstance.typeId != 0) {
					typedInstance.TypeId = typedInstance.typeId;
				}

				// For string fields the default is null, so an empty string still counts as a
				// value and is written even when skipDefaults is true.
				if (!skipDefaults || typedInstance.entryType != default(string)) {
					typedInstance.EntryType = typedInstance.entryType;
				}

				if (!skipDefaults || typedInstance.entryBy != default(string)) {
					typedInstance.EntryBy = typedInstance.entryBy;
				}

				// For bool fields only true is a non-default value, so with skipDefaults true a
				// false in the unmanaged object never clears a stored true.
				if (!skipDefaults || typedInstance.affectedPerson != default(bool)) {
					typedInstance.AffectedPerson = typedInstance.affectedPerson;
				}

				if (!skipDefaults || typedInstance.anonymous != default(bool)) {
					typedInstance.Anonymous = typedInstance.anonymous;
				}

				if (!skipDefaults || typedInstance.recordUserId != 0) {
					typedInstance.RecordUserId = typedInstance.recordUserId;
				}

				if (!skipDefaults || typedInstance.recordUserExternal != default(bool)) {
					typedInstance.RecordUserExternal = typedInstance.recordUserExternal;
				}

				if (!skipDefaults || typedInstance.date != default(string)) {
					typedInstance.Date = typedInstance.date;
				}

				if (!skipDefaults || typedInstance.time != default(string)) {
					typedInstance.Time = typedInstance.time;
				}

				if (!skipDefaults || typedInstance.timeUndefined != default(bool)) {
					typedInstance.TimeUndefined = typedInstance.timeUndefined;
				}

				if (!skipDefaults || typedInstance.locationId != 0) {
					typedInstance.LocationId = typedInstance.locationId;
				}

				if (!skipDefaults || typedInstance.placeExtension != 0) {
					typedInstance.PlaceExtension = typedInstance.placeExtension;
				}

				if (!skipDefaults || typedInstance.needMeasure != default(bool)) {
					typedInstance.NeedMeasure = typedInstance.needMeasure;
				}

				if (!skipDefaults || typedInstance.typeCategory != 0) {
					typedInstance.TypeCategory = typedInstance.typeCategory;
				}

				if (!skipDefaults || typedInstance.typeInjury != 0) {
					typedInstance.TypeInjury = typedInstance.typeInjury;
				}

				if (!skipDefaults || typedInstance.classCategory != 0) {
					typedInstance.ClassCategory = typedInstance.classCategory;
				}

				if (!skipDefaults || typedInstance.userOptional != default(bool)) {
					typedInstance.UserOptional = typedInstance.userOptional;
				}

				if (!skipDefaults || typedInstance.useMaterial != default(bool)) {
					typedInstance.UseMaterial = typedInstance.useMaterial;
				}

				if (!skipDefaults || typedInstance.concernedUserId != 0) {
					typedInstance.ConcernedUserId = typedInstance.concernedUserId;
				}

				if (!skipDefaults || typedInstance.concernedUserExtern != default(bool)) {
					typedInstance.ConcernedUserExtern = typedInstance.concernedUserExtern;
				}

				if (!skipDefaults || typedInstance.organisationId != 0) {
					typedInstance.OrganisationId = typedInstance.organisationId;
				}

				if (!skipDefaults || typedInstance.reportContactUserId != 0) {
					typedInstance.ReportContactUserId = typedInstance.reportContactUserId;
				}

				if (!skipDefaults || typedInstance.reportContactUserExtern != default(bool)) {
					typedInstance.ReportContactUserExtern = typedInstance.reportContactUserExtern;
				}

				if (!skipDefaults || typedInstance.reportContactUserName != default(string)) {
					typedInstance.ReportContactUserName = typedInstance.reportContactUserName;
				}

				if (!skipDefaults || typedInstance.reportContactUserPhone != default(string)) {
					typedInstance.ReportContactUserPhone = typedInstance.reportContactUserPhone;
				}

				// TemporaryId is a long, so its default check compares against 0L.
				if (!skipDefaults || typedInstance.temporaryId != 0L) {
					typedInstance.TemporaryId = typedInstance.temporaryId;
				}

				if (!skipDefaults || typedInstance.daysMissing != 0) {
					typedInstance.DaysMissing = typedInstance.daysMissing;
				}

				if (!skipDefaults || typedInstance.daysMissingCalculated != 0) {
					typedInstance.DaysMissingCalculated = typedInstance.daysMissingCalculated;
				}

				if (!skipDefaults || typedInstance.statusDoneUser != 0) {
					typedInstance.StatusDoneUser = typedInstance.statusDoneUser;
				}

				if (!skipDefaults || typedInstance.statusDoneDate != default(string)) {
					typedInstance.StatusDoneDate = typedInstance.statusDoneDate;
				}

				if (!skipDefaults || typedInstance.reportCreated != default(string)) {
					typedInstance.ReportCreated = typedInstance.reportCreated;
				}

				if (!skipDefaults || typedInstance.isHospitalised != default(bool)) {
					typedInstance.IsHospitalised = typedInstance.isHospitalised;
				}

				if (!skipDefaults || typedInstance.isEmergencyRoom != default(bool)) {
					typedInstance.IsEmergencyRoom = typedInstance.isEmergencyRoom;
				}

				if (!skipDefaults || typedInstance.isDead != default(bool)) {
					typedInstance.IsDead = typedInstance.isDead;
				}

				if (!skipDefaults || typedInstance.deathDate != default(string)) {
					typedInstance.DeathDate = typedInstance.deathDate;
				}

				if (!skipDefaults || typedInstance.formatedReportCreated != default(string)) {
					typedInstance.FormattedReportCreated = typedInstance.formatedReportCreated;
				}

				// Status follows the same null-only check, so an unmanaged entry whose status was
				// never set keeps the stored Status when skipDefaults is true.
				if (!skipDefaults || typedInstance.status != default(string)) {
					typedInstance.Status = typedInstance.status;
				}

				if (!skipDefaults || typedInstance.potential != 0) {
					typedInstance.Potential = typedInstance.potential;
				}

				if (!skipDefaults || typedInstance.majorIncident != default(bool)) {
					typedInstance.MajorIncident = typedInstance.majorIncident;
				}

				if (!skipDefaults || typedInstance.location != default(string)) {
					typedInstance.Location = typedInstance.location;
				}

				if (!skipDefaults || typedInstance.organisation != default(string)) {
					typedInstance.Organisation = typedInstance.organisation;
				}

				if (!skipDefaults || typedInstance.employeeStoppedWorking != default(string)) {
					typedInstance.EmployeeStoppedWorking = typedInstance.employeeStoppedWorking;
				}

				if (!skipDefaults || typedInstance.employeeRestartedWorking != default(string)) {
					typedInstance.EmployeeRestartedWorking = typedInstance.employeeRestartedWorking;
				}

				if (!skipDefaults || typedInstance.recordUserName != default(string)) {
					typedInstance.RecordUserName = typedInstance.recordUserName;
				}

				if (!skipDefaults || typedInstance.concernedUserName != default(string)) {
					typedInstance.ConcernedUserName = typedInstance.concernedUserName;
				}

				if (!skipDefaults || typedInstance.locationDesc != default(string)) {
					typedInstance.LocationDesc = typedInstance.locationDesc;
				}

				if (!skipDefaults || typedInstance.description != default(string)) {
					typedInstance.Description = typedInstance.description;
				}

				// A linked person-details object is added to the same realm first, with the same
				// update flag, so that the assignment below links to a managed object.
				if (typedInstance.personDetails != null)
				{
					typedInstance.Realm.Add(typedInstance.personDetails, update);
				}
				// This assignment happens even when personDetails is null and skipDefaults is
				// true, so copying an entry without person details clears any stored link.
				typedInstance.PersonDetails = typedInstance.personDetails;


				// The unmanaged list is taken out of the cache and the cache is set to null. The
				// Injury getter then calls GetListValue again, on a now managed object, and
				// returns the realm-backed list that PopulateCollection fills from the old one.
				// Without the reset, the getter would return the old list as both source and
				// target.
				var tempListOfInjury = typedInstance.injury;
				typedInstance.injury = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfInjury, typedInstance.Injury, update, skipDefaults);
				// Each child list below repeats the same take, clear and repopulate steps, passing
				// on the update and skipDefaults flags.
				var tempListOfAdditionalUserInfo = typedInstance.additionalUserInfo;
				typedInstance.additionalUserInfo = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfAdditionalUserInfo, typedInstance.AdditionalUserInfo, update, skipDefaults);
				var tempListOfFirstAidUser = typedInstance.firstAidUser;
				typedInstance.firstAidUser = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfFirstAidUser, typedInstance.FirstAidUser, update, skipDefaults);
				var tempListOfWitness = typedInstance.witness;
				typedInstance.witness = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfWitness, typedInstance.Witness, update, skipDefaults);
				var tempListOfHazardMaterialList = typedInstance.hazardMaterialList;
				typedInstance.hazardMaterialList = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfHazardMaterialList, typedInstance.HazardMaterialList, update, skipDefaults);
				var tempListOfWorkEquipmentList = typedInstance.workEquipmentList;
				typedInstance.workEquipmentList = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfWorkEquipmentList, typedInstance.WorkEquipmentList, update, skipDefaults);
				// DressingMaterial is copied last, in the same way, which completes the move of
				// every child list into the realm.
				var tempListOfDressingMaterial = typedInstance.dressingMaterial;
				typedInstance.dressingMaterial = null;

				// Collection property
				CollectionExtensions.PopulateCollection(
					tempListOfDressingMaterial, typedInstance.DressingMaterial, update, skipDefaults);
			}

			/// <summary>
			/// Gives Realm the key to file the instance under by returning ObjectId. The result is
			/// always true, so a null ObjectId, for example one set to null through the setter, is
			/// still reported as the key.
			/// </summary>
			[Preserve]
			public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
			{
				var typedInstance = (RIncidentManagementQuickEntry) instance;
				value = typedInstance.ObjectId;
				return true;
			}
		}
	}
}
