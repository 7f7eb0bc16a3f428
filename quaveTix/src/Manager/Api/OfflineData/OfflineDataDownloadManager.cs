/*
 * Collects the entry points for downloading offline data: each method checks for internet access
 * and then starts one data manager's load, or yields a failed SamResponse carrying the localized
 * no-connection message. Most data kinds come in two forms, an Async method that awaits and may
 * chain two loads, and a plain one that returns the manager's task so callers can await it
 * themselves. Some downloads first read ids or a count from the local Realm database. One
 * RDownloadInfo record holds the last download time, written on a background thread and compared
 * against a 24-hour window to tell whether a new download is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Manager.data.survey;
using quaveTix.Models.Inspection;
using Xamarin.Essentials;

namespace quaveTix.Manager.Api.OfflineData {
    /// <summary>
    /// Singleton with no fields of its own; connectivity is read anew on each call, so every result
    /// reflects the network at that moment.
    /// </summary>
    public class OfflineDataDownloadManager {
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Volatile so the unlocked read in Instance sees the object only after its construction
        /// has finished.
        /// </summary>
        private static volatile OfflineDataDownloadManager _instance;

        /// <summary>
        /// Private constructor, so Instance is the only way to get the object.
        /// </summary>
        private OfflineDataDownloadManager() { }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// null check keeps two threads from each creating one.
        /// </summary>
        public static OfflineDataDownloadManager Instance {
            get {
                if (_instance != null) return _instance;

                lock (SyncRoot) {
                    if (_instance == null)
                        _instance = new OfflineDataDownloadManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only full internet access counts; constrained or local-only network access is treated as
        /// offline.
        /// </summary>
        private bool isConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// An already completed failure task, so the plain methods can return it without being
        /// async.
        /// </summary>
        private Task<SamResponse> GetNoConnectionTask() {
            return Task.FromResult(new SamResponse {Success = false, Message = MessageNoConnection});
        }

        /// <summary>
        /// Async form: starts from the no-connection failure and replaces it with the manager's
        /// result only when online.
        /// </summary>
        public async Task<SamResponse> DownloadLabelsAsync() {
            var labelResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected) labelResponse = await LabelManager.Instance.Load(true);

            return labelResponse;
        }

        /// <summary>
        /// Plain form: hands back the manager's task unawaited, so the caller decides when to await
        /// it and sees its exceptions at that point.
        /// </summary>
        public Task<SamResponse> DownloadLabels() {
            if (!isConnected) return GetNoConnectionTask();

            return LabelManager.Instance.Load(true);
        }

        /// <summary>
        /// Places, users and suggestion categories are loaded through a new manager object per
        /// call, unlike the shared instances used for other data.
        /// </summary>
        public async Task<SamResponse> DownloadPlacesAsync() {
            var placeResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected) placeResponse = await new PlaceManager().HandlePreDownload();

            return placeResponse;
        }

        public Task<SamResponse> DownloadPlaces() {
            if (!isConnected) return GetNoConnectionTask();

            return new PlaceManager().HandlePreDownload();
        }

        public async Task<SamResponse> DownloadOrganisationsAsync() {
            var organisationResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected)
                organisationResponse = await OrganisationTreeManager.Instance.Load(true, true);

            return organisationResponse;
        }

        public Task<SamResponse> DownloadOrganisations() {
            if (!isConnected) return GetNoConnectionTask();

            return OrganisationTreeManager.Instance.Load(true, true);
        }

        /// <summary>
        /// Roles load only after users succeed; a successful run returns the role response, while a
        /// failed user download is returned as it is.
        /// </summary>
        public async Task<SamResponse> DownloadUsersAsync() {
            var userResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected) {
                userResponse = await new UsersManager().HandlePreDownload();

                if (userResponse.Success)
                    userResponse = await RoleManager.Instance.Load(true);
            }

            return userResponse;
        }

        /// <summary>
        /// Loads users only; roles come from DownloadUserRoles.
        /// </summary>
        public Task<SamResponse> DownloadUsers() {
            if (!isConnected) return GetNoConnectionTask();

            return new UsersManager().HandlePreDownload();
        }

        public Task<SamResponse> DownloadUserRoles() {
            if (!isConnected) return GetNoConnectionTask();

            return RoleManager.Instance.Load(true);
        }

        public async Task<SamResponse> DownloadMeasureInformationAsync() {
            var measureResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected) measureResponse = await MeasureManager.Instance.LoadReadOnlyFields(true);

            return measureResponse;
        }

        public Task<SamResponse> DownloadMeasureInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return MeasureManager.Instance.LoadReadOnlyFields(true);
        }

        public async Task<SamResponse> DownloadIncidentManagementInformationAsync() {
            var incidentManageResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected)
                incidentManageResponse = await IncidentManagementManager.Instance.Load(true, true);

            return incidentManageResponse;
        }

        public Task<SamResponse> DownloadIncidentManagementInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return IncidentManagementManager.Instance.Load(true, true);
        }

        public async Task<SamResponse> DownloadSurveyInformationAsync() {
            var surveyResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected)
                surveyResponse = await SurveyManagementManager.Instance.LoadConfig(true);

            return surveyResponse;
        }

        public Task<SamResponse> DownloadSurveyInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return SurveyManagementManager.Instance.LoadConfig(true);
        }

        /// <summary>
        /// Categories load first and the configuration only if they succeeded; the last response
        /// reached is returned.
        /// </summary>
        public async Task<SamResponse> DownloadSuggestionInformationAsync() {
            var suggestionResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected) {
                suggestionResponse = await new SuggestionCategoryManager().Load(true);

                if (suggestionResponse.Success)
                    suggestionResponse = await SuggestionManager.Instance.LoadConfiguration(true);
            }

            return suggestionResponse;
        }

        /// <summary>
        /// Categories alone, without the configuration step that the Async form chains after them.
        /// </summary>
        public Task<SamResponse> DownloadSuggestionCategories() {
            if (!isConnected) return GetNoConnectionTask();

            return new SuggestionCategoryManager().Load(true);
        }

        public Task<SamResponse> DownloadSuggestionInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return SuggestionManager.Instance.LoadConfiguration(true);
        }

        public async Task<SamResponse> DownloadRiskAssessmentInformationAsync() {
            var riskAssessmentResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected)
                riskAssessmentResponse =
                    await RiskAssessmentManager.Instance.Load(true, true);

            return riskAssessmentResponse;
        }

        public Task<SamResponse> DownloadRiskAssessmentInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return RiskAssessmentManager.Instance.Load(true, true);
        }

        public async Task<SamResponse> DownloadTrainingInformationAsync() {
            var trainingResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected)
                trainingResponse = await InstructionConfigManager.Instance.LoadConfig();

            return trainingResponse;
        }

        public Task<SamResponse> DownloadTrainingInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return InstructionConfigManager.Instance.LoadConfig();
        }

        public async Task<SamResponse> DownloadQRCodesAsync() {
            var qrCodesResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected) qrCodesResponse = await QRCodeManager.Instance.LoadQrRelations(true);

            return qrCodesResponse;
        }

        public Task<SamResponse> DownloadQRCodes() {
            if (!isConnected) return GetNoConnectionTask();

            return QRCodeManager.Instance.LoadQrRelations(true);
        }

        public async Task<SamResponse> DownloadBeaconInformationAsync() {
            var beaconResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected) beaconResponse = await BeaconManager.Instance.GetAll();

            return beaconResponse;
        }

        public Task<SamResponse> DownloadBeaconInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return BeaconManager.Instance.GetAll();
        }

        public async Task<SamResponse> DownloadInspectionInformationAsync() {
            var inspectConfigResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected)
                inspectConfigResponse = await InspectionConfigurationManager.Instance.Load(true, true);

            return inspectConfigResponse;
        }

        public Task<SamResponse> DownloadInspectionInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return InspectionConfigurationManager.Instance.Load(true, true);
        }

        /// <summary>
        /// Has no plain counterpart and loads inspections for a fixed place argument.
        /// </summary>
        public async Task<SamResponse> DownloadInspectionsAsync() {
            var inspectionResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected)
                inspectionResponse = await InspectionManager.Instance.LoadByPlace("1");

            return inspectionResponse;
        }

        public async Task<SamResponse> DownloadInspectionObjectCategoriesAsync() {
            var inspectionCategoriesResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected)
                inspectionCategoriesResponse =
                    await InspectionObjectCategoryManager.Instance.Load();

            return inspectionCategoriesResponse;
        }

        public Task<SamResponse> DownloadInspectionObjectCategories() {
            if (!isConnected) return GetNoConnectionTask();

            return InspectionObjectCategoryManager.Instance.Load();
        }

        /// <summary>
        /// Uses the same fixed load arguments as DownloadInspectionObjects.
        /// </summary>
        public async Task<SamResponse> DownloadInspectionObjectsAsync() {
            var inspectionObjectResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected)
                inspectionObjectResponse =
                    await InspectionObjectManager.Instance.Load<RInspectionObject>(1, 0, true, true);

            return inspectionObjectResponse;
        }

        public Task<SamResponse> DownloadInspectionObjects() {
            if (!isConnected) return GetNoConnectionTask();

            return InspectionObjectManager.Instance
                .Load<RInspectionObject>(1, 0, true, true);
        }

        /// <summary>
        /// Requests checklists for the ids of inspection details already in the local database, so
        /// its scope depends on what is stored at call time; there is no plain counterpart.
        /// </summary>
        public async Task<SamResponse> DownloadInspectionChecklistDetailsAsync() {
            var checklistDetailsResponse = new SamResponse {Success = false, Message = MessageNoConnection};

            if (isConnected) {
                // ToList loads the stored records before Select projects the ids in memory; with
                // no stored details the id list is empty.
                var checkListIdList = DBManager.GetInstance().All<RInspectionDetails>().ToList()
                    .Select(c => c.Id).ToList();

                checklistDetailsResponse = await InspectionChecklistsManager.Instance.Load(checkListIdList);
            }

            return checklistDetailsResponse;
        }

        /// <summary>
        /// Plain form only, like DownloadInspectionMaintenanceLogs; neither has an Async wrapper.
        /// </summary>
        public Task<SamResponse> DownloadInspectionMaintenanceLogInformation() {
            if (!isConnected) return GetNoConnectionTask();

            return InspectionMaintenanceLogManager.Instance.GetCount();
        }

        public Task<SamResponse> DownloadInspectionMaintenanceLogs() {
            // Starts as the no-connection failure, which is also what comes back when online but
            // no count record is stored.
            Task<SamResponse> measureMaintenanceLogResponse = GetNoConnectionTask();

            if (isConnected) {
                var response =
                    DBManager.GetInstance().All<RInspectionMaintenanceLogsCount>()
                        .FirstOrDefault();

                if (response != null) {
                    var totalCount = response.TotalCount;
                    // One request sized to the stored total, e.g. a TotalCount of 250 gives
                    // LoadPaged(0, 250).
                    measureMaintenanceLogResponse =
                        InspectionMaintenanceLogManager.Instance.LoadPaged(0, totalCount);
                }
            }

            return measureMaintenanceLogResponse;
        }

        public async Task<SamResponse> DownloadRiskAssessmentRiskFactorsAsync() {
            var hazardResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected)
                hazardResponse = await RiskAssessmentHazardManager.Instance.LoadAll();

            return hazardResponse;
        }

        public Task<SamResponse> DownloadRiskAssessmentRiskFactors() {
            if (!isConnected) return GetNoConnectionTask();

            return RiskAssessmentHazardManager.Instance.LoadAll();
        }

        /// <summary>
        /// Expects exactly one parameter, a collection id; a null, empty or longer array returns
        /// the no-connection failure just as being offline does.
        /// </summary>
        public async Task<SamResponse> DownloadRiskAssessmentAssessmentsAsync(object[] parameters) {
            var riskAssessmentResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected && parameters != null && parameters.Length == 1) {
                // A non-string element becomes null through the as cast and is still passed to
                // LoadNodes.
                var collectionId = parameters[0] as string;
                riskAssessmentResponse =
                    await RiskAssessmentManager.Instance.LoadNodes(collectionId);
            }

            return riskAssessmentResponse;
        }

        /// <summary>
        /// Same parameter rules as the Async form, with the offline check and the parameter check
        /// sharing one branch.
        /// </summary>
        public Task<SamResponse> DownloadRiskAssessmentAssessments(object[] parameters) {
            if (isConnected && parameters != null && parameters.Length == 1) {
                var collectionId = parameters[0] as string;
                return RiskAssessmentManager.Instance.LoadNodes(collectionId);
            }

            return GetNoConnectionTask();
        }

        public async Task<SamResponse> DownloadRiskAssessmentMeasuresAsync(object[] parameters) {
            var riskAssessmentResponse = new SamResponse {Success = false, Message = MessageNoConnection};
            if (isConnected && parameters != null && parameters.Length == 1) {
                // Expects a List<int> of measure ids; an element of any other type is passed on as
                // null.
                var measureIds = parameters[0] as List<int>;
                riskAssessmentResponse = await MeasureManager.Instance.GetByIds(measureIds);
            }

            return riskAssessmentResponse;
        }

        /// <summary>
        /// Same as the Async form, returning the manager's task directly once the single-parameter
        /// check passes.
        /// </summary>
        public Task<SamResponse> DownloadRiskAssessmentMeasures(object[] parameters) {
            if (isConnected && parameters != null && parameters.Length == 1) {
                var measureIds = parameters[0] as List<int>;
                return MeasureManager.Instance.GetByIds(measureIds);
            }

            return GetNoConnectionTask();
        }

        /// <summary>
        /// Plain form only; the group instruction list has no Async wrapper.
        /// </summary>
        public Task<SamResponse> DownloadGroupInstructionList() {
            if (!isConnected) return GetNoConnectionTask();

            return InstructionGroupConfirmationManager.Instance.LoadTopicData();
        }

        /// <summary>
        /// Fire-and-forget: returns before the write happens, so a GetLastDownloadTime call right
        /// afterwards may still see the old value.
        /// </summary>
        public void SaveLastDownloadTime() {
            new Thread(() => {
                // The database handle is fetched inside the new thread, as Realm objects are bound
                // to the thread that opened them.
                var realm = DBManager.GetInstance();
                var downloadInfo = realm.All<RDownloadInfo>().FirstOrDefault();

                // Keeps a single RDownloadInfo row: updates the first one found, or creates it
                // with a new GUID id.
                if (downloadInfo != null) {
                    realm.Write(() => { downloadInfo.lastDownload = DateFormatter.GetPtaEffectiveTime(); });
                }
                else {
                    realm.Write(() => {
                        var dI = new RDownloadInfo {
                            objectId = Guid.NewGuid().ToString(),
                            lastDownload = DateFormatter.GetPtaEffectiveTime()
                        };
                        // The true flag makes Add update an existing object with the same primary
                        // key instead of throwing.
                        realm.Add(dI, true);
                    });
                }
            }).Start();
        }

        /// <summary>
        /// Returns the stored timestamp string, or an empty string when no download has been
        /// recorded.
        /// </summary>
        public string GetLastDownloadTime() {
            // Dev mode also dumps the stored download record through DBHelper.
            if (GlobalSettings.CurrentMode == GlobalSettings.MODE_DEV) DBHelper.Instance().PrintRDownloadInfo();

            var lastDownloadTime = string.Empty;

            var downloadInfo = DBManager.GetInstance().All<RDownloadInfo>().FirstOrDefault();
            if (downloadInfo != null) lastDownloadTime = downloadInfo.lastDownload;

            return lastDownloadTime;
        }

        /// <summary>
        /// True when a new download is due: nothing recorded yet, or more than 24 hours since the
        /// last one as measured by GetPtaEffectiveTime.
        /// </summary>
        public bool CheckLastDownloadTime() {
            var lastDownloadTime = Instance.GetLastDownloadTime();
            // A whitespace-only value counts as never downloaded.
            if (string.IsNullOrWhiteSpace(lastDownloadTime)) return true;

            // The stored and current times are parsed with the same pattern, so the format that
            // SaveLastDownloadTime writes from GetPtaEffectiveTime must match it.
            var lastDownload =
                DateFormatter.ParseStringToDateTime(lastDownloadTime, "yyyy-MM-dd HH:mm:ss");
            var ptaEffectiveTime = DateFormatter
                .ParseStringToDateTime(DateFormatter.GetPtaEffectiveTime(),
                    "yyyy-MM-dd HH:mm:ss");

            // Strictly later: a last download at 10:00 with now at 10:00 the next day gives false,
            // while 10:01 gives true.
            return lastDownload.AddHours(24) < ptaEffectiveTime;
        }

        /// <summary>
        /// Fetched from the localization resources on every access rather than cached.
        /// </summary>
        public string MessageNoConnection =>
            LocalizationPortableLib.Localize.GetString("dl_manager_no_connection_to_network");
    }
}
