/*
 * Keeps the incident-management reference data in the local Realm database and uploads quick
 * entries. Load empties the incident tables, downloads the configuration, flags the "other" body
 * parts and injury types, then fetches medics, chemicals and equipment in turn, stopping at the
 * first failed step. UploadQuickEntry either sends an entry at once or hands it to QueueManager.
 * The query methods read the same Realm with fixed filters and sort orders, and the id and label
 * properties give the UI the body-part keys and localized region names. All of this is reached
 * through one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.IncidentManagement;
using quaveTix.UI.Helper;

namespace quaveTix.Manager
{
    /// <summary>
    /// One instance is built lazily behind a lock and shared by every caller, so all methods act on
    /// the same Realm obtained from DBManager.GetInstance.
    /// </summary>
    public class IncidentManagementManager : RealmDataManager
    {
        /// <summary>
        /// Marked volatile so the unlocked null check in Instance sees either null or a fully
        /// constructed object, never a half-published one.
        /// </summary>
        private static volatile IncidentManagementManager instance;
        /// <summary>
        /// Lock object used only by the Instance getter to serialise first creation.
        /// </summary>
        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// Endpoint identifiers passed to RequestFactory for download and upload; the quick-entry
        /// one is public and is also the key stored with queued items.
        /// </summary>
        private const string API_CONFIGURATION_IDENTIFIER = "Accident_Configuration";
        public const string API_QUICK_ENTRY_IDENTIFIER = "Accident_FastEntry";
        private const string API_MEDIC_IDENTIFIER = "Accident_DoctorController";
        private const string API_CHEMICALS_IDENTIFIER = "RiskAssessment_HazardMaterialController";
        private const string API_EQUIPMENT_IDENTIFIER = "RiskAssessment_WorkEquipmentController";
        /// <summary>
        /// Values sent under the "action" key: getAll for every download, create for the
        /// quick-entry upload and for queued items.
        /// </summary>
        private const string REQUEST_GET_ALL = "getAll";
        private const string REQUEST_CREATE = "create";

        /// <summary>
        /// Private so that Instance is the only way to obtain the manager.
        /// </summary>
        private IncidentManagementManager() { }

        public static IncidentManagementManager Instance
        {
            get
            {
                // First check without locking keeps the common path, where the instance already
                // exists, free of lock contention.
                if (instance == null)
                {
                    lock (SyncRoot)
                    {
                        // Re-checked inside the lock because two threads can both pass the outer
                        // check; without it the second thread would replace the first instance.
                        if (instance == null)
                            instance = new IncidentManagementManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Runs the full refresh; with loadRemote false, or when IsDownloadPermitted says no,
        /// nothing is touched and a new, unfilled SamResponse is returned.
        /// </summary>
        public async Task<SamResponse> Load(bool loadRemote = true, bool initialDownload = false)
        {
            var response = new SamResponse();

            if (loadRemote && await IsDownloadPermitted())
            {
                // Clearing happens before the try and before any request, so if the configuration
                // download then fails or throws, the listed tables stay empty until the next
                // successful Load.
                ClearDatabaseEntries();

                try
                {
                    var keys = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ALL)
                    };

                    // The initialDownload flag is forwarded only to the configuration request; the
                    // medic, chemical and equipment requests do not receive it.
                    response = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(initialDownload)
                        .Download<RIncidentManagementConfiguration>(API_CONFIGURATION_IDENTIFIER, keys);

                    // Each later step runs only if the previous one succeeded, and response is
                    // overwritten each time, so the caller sees the result of the last step that
                    // ran; a failed medic download means chemicals and equipment are not
                    // requested.
                    if (response.Success)
                    {
                        // Flags are set right after the configuration lands, so the body-part and
                        // injury-type filters in the query methods work even if a later download
                        // fails.
                        AssignOtherBodyPartsAndInjuryTypes();

                        response = await LoadMedics();

                        if (response.Success)
                        {
                            response = await LoadChemicals();

                            if (response.Success)
                            {
                                response = await LoadEquipment();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are swallowed here; the caller receives the last assigned
                    // response with the exception text as its message.
                    Logger.WriteLine(e.Message);
                    response.Message = e.Message;
                }
            }
            return response;
        }

        /// <summary>
        /// Reads the first stored configuration and, in one write transaction, sets IsOtherBodyPart
        /// on every object in bodyPartOther and IsOtherInjury on every object in injuryTypeOther.
        /// These flags split the lists returned by GetBodyParts/GetOtherBodyParts and
        /// GetInjuryTypes/GetOtherInjuryTypes. Objects absent from those lists keep their existing
        /// flag value.
        /// </summary>
        private void AssignOtherBodyPartsAndInjuryTypes()
        {
            Realm realm = DBManager.GetInstance();

            var configuration = realm.All<RIncidentManagementConfiguration>().FirstOrDefault();

            // With no configuration stored, nothing is written and both flags keep their stored
            // values.
            if (configuration != null)
            {
                realm.Write(() =>
                {
                    if (configuration.bodyPartOther != null)
                    {
                        foreach (var bodyPart in configuration.bodyPartOther)
                        {
                            bodyPart.IsOtherBodyPart = true;
                        }
                    }

                    if (configuration.injuryTypeOther != null)
                    {
                        foreach (var injury in configuration.injuryTypeOther)
                        {
                            injury.IsOtherInjury = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Downloads the medic list on its own, with the same permission check and error handling
        /// as Load. It does not clear the medic table itself; only Load does that through
        /// ClearDatabaseEntries before the chain starts.
        /// </summary>
        public async Task<SamResponse> LoadMedics(bool loadRemote = true)
        {
            var response = new SamResponse();

            if (loadRemote && await IsDownloadPermitted())
            {
                try
                {
                    var keys = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ALL)
                    };

                    response = await RequestFactory.Create(RequestType.Default)
                        .Download<RIncidentManagementMedic>(API_MEDIC_IDENTIFIER, keys);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    response.Message = e.Message;
                }
            }

            return response;
        }

        /// <summary>
        /// Same pattern as LoadMedics for the chemicals endpoint. Chemicals are not among the types
        /// removed by ClearDatabaseEntries.
        /// </summary>
        public async Task<SamResponse> LoadChemicals(bool loadRemote = true)
        {
            var response = new SamResponse();

            if (loadRemote && await IsDownloadPermitted())
            {
                try
                {
                    var keys = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ALL)
                    };

                    response = await RequestFactory.Create(RequestType.Default)
                        .Download<RIncidentManagementChemical>(API_CHEMICALS_IDENTIFIER, keys);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    response.Message = e.Message;
                }
            }

            return response;
        }

        /// <summary>
        /// Same pattern as LoadMedics for the equipment endpoint. Equipment is not among the types
        /// removed by ClearDatabaseEntries.
        /// </summary>
        public async Task<SamResponse> LoadEquipment(bool loadRemote = true)
        {
            var response = new SamResponse();

            if (loadRemote && await IsDownloadPermitted())
            {
                try
                {
                    var keys = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ALL)
                    };

                    response = await RequestFactory.Create(RequestType.Default)
                        .Download<RIncidentManagementEquipment>(API_EQUIPMENT_IDENTIFIER, keys);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    response.Message = e.Message;
                }
            }

            return response;
        }

        /// <summary>
        /// Removes every stored object of each listed incident-management type inside one write
        /// transaction, so either all listed tables are emptied or, if the write throws, none are.
        /// </summary>
        private void ClearDatabaseEntries()
        {
            Realm realm = DBManager.GetInstance();

            realm.Write(() =>
            {
                realm.RemoveAll<RIncidentManagementBodyPart>();
                realm.RemoveAll<RIncidentManagementConfiguration>();
                realm.RemoveAll<RIncidentManagementDressingMaterial>();
                realm.RemoveAll<RIncidentManagementIncidentSubType>();
                realm.RemoveAll<RIncidentManagementIncidentType>();
                realm.RemoveAll<RIncidentManagementIncidentTypeClass>();
                realm.RemoveAll<RIncidentManagementInjury>();
                realm.RemoveAll<RIncidentManagementInjuryType>();
                realm.RemoveAll<RIncidentManagementMedic>();
                realm.RemoveAll<RIncidentManagementPlaceExtension>();
                realm.RemoveAll<RIncidentManagementPotential>();
                realm.RemoveAll<RIncidentManagementQuickEntryConfiguration>();
                realm.RemoveAll<RIncidentManagementQuickEntryExtension>();
                realm.RemoveAll<RIncidentManagementQuickEntryExtensionItem>();
                realm.RemoveAll<RIncidentManagementSystem>();
                realm.RemoveAll<RIncidentManagementSystemDefault>();
                realm.RemoveAll<RIncidentManagementSystemQuickEntry>();
                realm.RemoveAll<RIncidentManagementSystemShow>();
            });
        }

        /// <summary>
        /// Returns an unfilled response for a null entry. If IsUploadPermitted(queueRequest) allows
        /// it, the entry is sent at once; failures are rethrown, not returned. Otherwise the entry
        /// is queued when queueRequest is false, and left alone when it is true.
        /// </summary>
        public async Task<SamResponse> UploadQuickEntry(RIncidentManagementQuickEntry quickEntry, bool queueRequest = false)
        {
            var response = new SamResponse();

            if (quickEntry == null)
                return response;

            if (await IsUploadPermitted(queueRequest))
            {
                try
                {
                    // The entry is serialized through ToJsonObject and sent as the "object" value
                    // alongside action=create.
                    var keys = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_CREATE),
                        new KeyValuePair<string, string>("object", quickEntry.ToJsonObject())
                    };

                    // The entry's ObjectId is attached to the request so the request layer can
                    // associate the upload result with the local object.
                    response = await RequestFactory.Create(RequestType.Default)
                        .SetObjectIdFromCallingObject(quickEntry.ObjectId)
                        .Upload<QuickEntryUploadResponse>(API_QUICK_ENTRY_IDENTIFIER, keys);

                    if (response.Success)
                    {
                        response.Message = LocalizationPortableLib.Localize.GetString("common_message_upload_success");
                    }
                }
                catch (Exception e)
                {
                    // Unlike the download methods, the error is rethrown as a new Exception
                    // carrying only the original message, so callers must catch it.
                    Logger.WriteLine(e.Message);
                    throw new Exception(e.Message);
                }
            }
            else if (!queueRequest)
            {
                try
                {
                    // Queued under the same action and endpoint a direct upload would use; on
                    // success the caller is told the entry was added to the queue and Success is
                    // set.
                    QueueManager.AddItem(quickEntry, REQUEST_CREATE, API_QUICK_ENTRY_IDENTIFIER);
                    response.Message = LocalizationPortableLib.Localize.GetString("added_to_queue");
                    response.Success = true;
                }
                catch (Exception)
                {
                    // Success is not set on this path, so the caller gets the error text with
                    // whatever default Success holds.
                    response.Message = "Error - Could not store quick entry object";
                }
            }


            return response;
        }

        /// <summary>
        /// Only incident types with fastEntryPhantom set are offered for quick entry, sorted by
        /// label.
        /// </summary>
        public IQueryable<RIncidentManagementIncidentType> GetQuickEntryIncidentTypes()
        {
            return DBManager.GetInstance().All<RIncidentManagementIncidentType>().Where(t => t.fastEntryPhantom).OrderBy(t => t.label);
        }

        /// <summary>
        /// Returns all potentials sorted by id. It may also write to the database: the first
        /// potential Realm returns, taken before sorting, gets the colour "Black" if its colour is
        /// null, empty or whitespace.
        /// </summary>
        public IQueryable<RIncidentManagementPotential> GetPotentials()
        {
            Realm realm = DBManager.GetInstance();
            IQueryable<RIncidentManagementPotential> incidentManagementPotentials = realm.All<RIncidentManagementPotential>();
            RIncidentManagementPotential defaultPotential = incidentManagementPotentials.FirstOrDefault();

            // Only that one object is checked; other potentials with an empty colour are left
            // unchanged.
            if (defaultPotential != null && string.IsNullOrWhiteSpace(defaultPotential.color))
            {
                realm.Write(() => { defaultPotential.color = "Black"; });
            }

            return incidentManagementPotentials.OrderBy(p => p.id);
        }

        /// <summary>
        /// Builds an in-memory list rather than a live Realm query, so later database changes are
        /// not reflected in the returned sequence.
        /// </summary>
        public IQueryable<RIncidentManagementDressingMaterial> GetDressingMaterials()
        {
            List<RIncidentManagementDressingMaterial> query = DBManager.GetInstance().All<RIncidentManagementDressingMaterial>().OrderBy(m => m.LabelDefault).ToList();
            // A placeholder with the localized "not defined" label is put first; it is a new,
            // unmanaged object that is never written to the Realm. For stored materials "Gauze"
            // and "Bandage", the result is [not defined, Bandage, Gauze].
            query.Insert(0, new RIncidentManagementDressingMaterial { LabelDefault = LocalizationPortableLib.Localize.GetString("common_label_not_defined") });

            return query.AsQueryable();
        }

        /// <summary>
        /// Chemicals sorted by their Text value.
        /// </summary>
        public IQueryable<RIncidentManagementChemical> GetChemicals()
        {
            return DBManager.GetInstance().All<RIncidentManagementChemical>().OrderBy(m => m.Text);
        }

        /// <summary>
        /// Equipment sorted by its Text value.
        /// </summary>
        public IQueryable<RIncidentManagementEquipment> GetEquipment()
        {
            return DBManager.GetInstance().All<RIncidentManagementEquipment>().OrderBy(m => m.Text);
        }

        /// <summary>
        /// Place extensions sorted by labelDefault.
        /// </summary>
        public IQueryable<RIncidentManagementPlaceExtension> GetExtendedLocations()
        {
            return DBManager.GetInstance().All<RIncidentManagementPlaceExtension>().OrderBy(p => p.labelDefault);
        }

        /// <summary>
        /// Selectable body parts: those not flagged as "other", minus the eight ids declared as the
        /// middle toes of both feet and the back of both elbows, sorted by labelDefault.
        /// </summary>
        public IQueryable<RIncidentManagementBodyPart> GetBodyParts()
        {
            return DBManager.GetInstance().All<RIncidentManagementBodyPart>().Where(p => !p.IsOtherBodyPart && !p.id.Equals(SecondLeftToeId)
                                        && !p.id.Equals(ThirdLeftToeId) && !p.id.Equals(FourthLeftToeId)
                                        && !p.id.Equals(SecondRightToeId) && !p.id.Equals(ThirdRightToeId)
                                        && !p.id.Equals(FourthRightToeId) && !p.id.Equals(ElbowBackLeftId) && !p.id.Equals(ElbowBackRightId)).OrderBy(p => p.labelDefault);
        }

        /// <summary>
        /// The complement of the flag filter in GetBodyParts: only parts marked by
        /// AssignOtherBodyPartsAndInjuryTypes.
        /// </summary>
        public IQueryable<RIncidentManagementBodyPart> GetOtherBodyParts()
        {
            return DBManager.GetInstance().All<RIncidentManagementBodyPart>().Where(p => p.IsOtherBodyPart).OrderBy(p => p.labelDefault);
        }

        /// <summary>
        /// Returns null when no stored body part has this id, including for a null id.
        /// </summary>
        public RIncidentManagementBodyPart GetBodyPart(string id)
        {
            return DBManager.GetInstance().All<RIncidentManagementBodyPart>().FirstOrDefault(p => p.id == id);
        }

        /// <summary>
        /// Injury types not flagged as "other"; GetOtherInjuryTypes returns the rest and
        /// GetAllInjuryTypes returns both groups.
        /// </summary>
        public IQueryable<RIncidentManagementInjuryType> GetInjuryTypes()
        {
            return DBManager.GetInstance().All<RIncidentManagementInjuryType>().Where(t => !t.IsOtherInjury).OrderBy(t => t.labelDefault);
        }

        public IQueryable<RIncidentManagementInjuryType> GetOtherInjuryTypes()
        {
            return DBManager.GetInstance().All<RIncidentManagementInjuryType>().Where(t =>t.IsOtherInjury).OrderBy(t => t.labelDefault);
        }

        /// <summary>
        /// Every injury type regardless of the IsOtherInjury flag, sorted by labelDefault.
        /// </summary>
        public IQueryable<RIncidentManagementInjuryType> GetAllInjuryTypes()
        {
            return DBManager.GetInstance().All<RIncidentManagementInjuryType>().OrderBy(t => t.labelDefault);
        }

        /// <summary>
        /// Returns the first stored system object, or null if none is stored.
        /// </summary>
        public RIncidentManagementSystem GetSystemSettings()
        {
            return DBManager.GetInstance().All<RIncidentManagementSystem>().FirstOrDefault();
        }

        /// <summary>
        /// False unless a system object exists, it has quick-entry settings, and attachment is set
        /// on them.
        /// </summary>
        public bool AreQuickEntryAttachmentsAllowed()
        {
            var system = GetSystemSettings();
            return system != null && system.fastEntry != null && system.fastEntry.attachment;
        }

        /// <summary>
        /// Reads quick-entry settings through the stored configuration's system link, not through
        /// GetSystemSettings. Quick entry is allowed when both active and activeByOrg are true, or
        /// when the user has the "urAccidentShowAll" right, whatever the configuration says.
        /// </summary>
        public bool IsQuickEntryAllowed()
        {
            RIncidentManagementConfiguration config = DBManager.GetInstance()
                .All<RIncidentManagementConfiguration>()
                .FirstOrDefault();

            bool quickEntryAllowed = false;

            // Any missing link leaves quickEntryAllowed false, so without a downloaded
            // configuration only the user right can allow quick entry.
            if (config != null && config.system != null && config.system.fastEntry != null)
            {
                quickEntryAllowed = config.system.fastEntry.active && config.system.fastEntry.activeByOrg;
            }

            return UserRightManager.HasRight("urAccidentShowAll", false) || quickEntryAllowed;
        }

        /// <summary>
        /// Fixed string keys compared with RIncidentManagementBodyPart.id, for example
        /// GetBodyPart(LeftHandId) looks up "hand_lt". They are instance properties, so callers
        /// reach them through Instance.
        /// </summary>
        public string HeadId => "head";
        public string BackHeadId => "backhead";
        public string NeckId => "neckback";
        public string LeftShoulderId => "should_lt";
        public string LeftUpperArmId => "armup_lt";
        public string LeftElbowId => "ellb_lt";
        public string LeftForearmId => "armlow_lt";
        public string LeftBackhandId => "backhand_lt";
        public string LeftThighId => "thigh_lt";
        public string LeftBackThighId => "thigh_lt_back";
        public string LeftHollowOfTheKneeId => "kneehol_lt";
        public string LeftCalfId => "calf_lt";
        public string LeftAchillesId => "achill_lt";
        public string LeftHeelId => "heel_lt";
        public string RightShoulderId => "should_rt";
        public string RightUpperArmId => "armup_rt";
        public string RightElbowId => "ellb_rt";
        public string RightForearmId => "armlow_rt";
        public string RightBackhandId => "backhand_rt";
        public string RightThighId => "thigh_rt";
        public string RightBackThighId => "thigh_rt_back";
        public string RightHollowOfTheKneeId => "kneehol_rt";
        public string RightCalfId => "calf_rt";
        public string RightAchillesId => "achill_rt";
        public string RightHeelId => "heel_rt";
        public string RightBladeboneId => "bladebon_rt";
        public string LeftBladeboneId => "bladebon_lt";
        public string LowerBackboneId => "lowbackside";
        public string LeftFundamentId => "fundam_lt";
        public string RightFundamentId => "fundam_rt";
        public string ChinId => "chin";
        public string ForeheadId => "forehead";
        public string LeftEarId => "ear_lt";
        public string LeftEyeId => "eye_lt";
        public string LeftEyebrowId => "eyebrow_lt";
        public string LeftNeckId => "neck_lt";
        public string LeftCheekId => "cheek_lt";
        public string LeftTempleId => "temple_lt";
        public string MouthId => "mouth";
        public string NoseId => "nose";
        public string RightEarId => "ear_rt";
        public string RightEyeId => "eye_rt";
        public string RightEyebrowId => "eyebrow_rt";
        public string RightNeckId => "neck_rt";
        public string RightCheekId => "cheek_rt";
        public string RightTempleId => "temple_rt";
        public string SkullcapId => "tophead";
        public string ThroatId => "throat";
        public string LeftHandId => "hand_lt";
        public string LeftKneeId => "knee_lt";
        public string LeftShinboneId => "shin_lt";
        public string LeftFootId => "foot_lt";
        public string RightHandId => "hand_rt";
        public string RightKneeId => "knee_rt";
        public string RightShinboneId => "shin_rt";
        public string RightFootId => "foot_rt";
        public string RightBreastId => "breast_rt";
        public string LeftBreastId => "breast_lt";
        public string ChestId => "chest";
        public string RightChestId => "side_rt";
        public string LeftChestId => "side_lt";
        public string AbdomenId => "torax";
        public string PelvisId => "pelvis";
        public string GenitalsId => "sex";
        public string LeftAnkleId => "ankle_lt";
        public string LeftMetatarsusId => "metatarsus_lt";
        public string LeftLittleToeId => "littoe_lt";
        public string LeftBigToeId => "bigtoe_lt";
        public string LeftWristId => "wrist_lt";
        public string LeftPalmId => "palm_lt";
        public string LeftThumbId => "thumb_lt";
        public string LeftForefingerId => "ptfing_lt";
        public string LeftMiddleFingerId => "mdfing_lt";
        public string LeftRingFingerId => "ringfing_lt";
        public string LeftLittleFingerId => "litfing_lt";
        public string RightAnkleId => "ankle_rt";
        public string RightMetatarsusId => "metatarsus_rt";
        public string RightLittleToeId => "littoe_rt";
        public string RightBigToeId => "bigtoe_rt";
        public string RightWristId => "wrist_rt";
        public string RightPalmId => "palm_rt";
        public string RightThumbId => "thumb_rt";
        public string RightForefingerId => "ptfing_rt";
        public string RightMiddleFingerId => "mdfing_rt";
        public string RightRingFingerId => "ringfing_rt";
        public string RightLittleFingerId => "litfing_rt";
        /// <summary>
        /// These six toe ids and the two back-elbow ids below are excluded from GetBodyParts,
        /// though GetBodyPart can still return them by id.
        /// </summary>
        public string SecondLeftToeId => "2toe_lt";
        public string ThirdLeftToeId => "3toe_lt";
        public string FourthLeftToeId => "4toe_lt";
        public string SecondRightToeId => "2toe_rt";
        public string ThirdRightToeId => "3toe_rt";
        public string FourthRightToeId => "4toe_rt";
        public string ElbowBackLeftId => "ellb_back_lt";
        public string ElbowBackRightId => "ellb_back_rt";

        /// <summary>
        /// Region labels are localized on every read, so a language change shows on the next
        /// access. Sided labels put the part before the side with one space between them, for
        /// example "Arm" and "right" give "Arm right".
        /// </summary>
        public string Head => LocalizationPortableLib.Localize.GetString("incident_management_head");
        public string RightArm => $"{LocalizationPortableLib.Localize.GetString("incident_management_arm")} {LocalizationPortableLib.Localize.GetString("incident_management_right")}";
        public string Torso => LocalizationPortableLib.Localize.GetString("incident_management_torso");
        public string Waist => LocalizationPortableLib.Localize.GetString("incident_management_waist");
        public string LeftArm => $"{LocalizationPortableLib.Localize.GetString("incident_management_arm")} {LocalizationPortableLib.Localize.GetString("incident_management_left")}";
        public string LeftLeg => $"{LocalizationPortableLib.Localize.GetString("incident_management_leg")} {LocalizationPortableLib.Localize.GetString("incident_management_left")}";
        public string RightLeg => $"{LocalizationPortableLib.Localize.GetString("incident_management_leg")} {LocalizationPortableLib.Localize.GetString("incident_management_right")}";
        public string LeftFoot => $"{LocalizationPortableLib.Localize.GetString("incident_management_foot")} {LocalizationPortableLib.Localize.GetString("incident_management_left")}";
        public string RightFoot => $"{LocalizationPortableLib.Localize.GetString("incident_management_foot")} {LocalizationPortableLib.Localize.GetString("incident_management_right")}";
        public string LeftHand => $"{LocalizationPortableLib.Localize.GetString("incident_management_hand")} {LocalizationPortableLib.Localize.GetString("incident_management_left")}";
        public string RightHand => $"{LocalizationPortableLib.Localize.GetString("incident_management_hand")} {LocalizationPortableLib.Localize.GetString("incident_management_right")}";
        public string FrontBody => LocalizationPortableLib.Localize.GetString("incident_management_front_body");
        public string BackBody => LocalizationPortableLib.Localize.GetString("incident_management_back_body");
        public string Hands => LocalizationPortableLib.Localize.GetString("incident_management_hands");
        public string Feet => LocalizationPortableLib.Localize.GetString("incident_management_feet");
    }
}
