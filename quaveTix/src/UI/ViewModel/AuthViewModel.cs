/*
 * Handles sign-in and the first data download behind an authentication screen. Three entry points
 * (stored user token, login and password, QR code) each log out a different stored user,
 * authenticate through LoginManager and, once a token is received, load user rights; the result
 * goes to OnAuthentificationComplete as a success flag plus message. PrepareDownload then builds
 * download lists from license flags in settings: a regular set in DownloadTasks, or, when
 * userForced, an offline-mode set in OfflineModeTaskContainer whose completion handlers append
 * follow-up tasks to DownloadTasks. FinishDownload ends the run and invokes OnDownloadComplete,
 * while the bindable properties raise change notifications for the view.
 */
using System;
using System.Threading.Tasks;
using quaveTix.Manager.Api;
using quaveTix.Manager.Api.Helper;
using quaveTix.Manager.Api.OfflineData;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Core;
using System.Linq;
using Realms;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.Labels;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Models;
using System.Collections.Generic;
using LocalizationPortableLib;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace quaveTix.UI.ViewModel
{
    public class AuthViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties further down; each setter stores the value
        /// and then raises PropertyChanged.
        /// </summary>
        private string status;
        private double progress;
        private bool isDownloading;
        private bool isErrorMessageVisible;
        private bool isLoadingProgressFrameVisible;
        private string errorTitle;
        private string errorMessage;
        /// <summary>
        /// Rebuilt by GetLicenses at the start of every PrepareDownload call, so both download
        /// branches read license flags as they stand at that moment.
        /// </summary>
        private List<KeyValuePair<string, string>> licenses;
        private int additionalItems;
        private double fixedMinProgress;
        private int fixedItemIndex;

        #region auth
        /// <summary>
        /// Receives the outcome of every authentication path: true with an empty message on
        /// success, otherwise false with a localized text, a status name or an exception message.
        /// </summary>
        public Action<bool, string> OnAuthentificationComplete;

        public AuthViewModel()
        {
            // Starts with the generic loading text and zero progress, so the view shows something
            // meaningful before any authentication or download begins.
            Status = LabelLoadingData;
            Progress = 0;
        }

		/// <summary>
		/// Reads each license flag from settings with "" as the default, so a missing setting
		/// counts as not licensed, because callers compare against the exact string "true". The
		/// "sysLicense" entry takes its value from the "hasAccessToSysConfig" setting.
		/// </summary>
		private void GetLicenses()
		{
            licenses = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("surveyLicense", SettingManager.GetValue("surveyLicense", "")),
                new KeyValuePair<string, string>("accidentLicense", SettingManager.GetValue("accidentLicense", "")),
                new KeyValuePair<string, string>("trainingLicense", SettingManager.GetValue("trainingLicense", "")),
                new KeyValuePair<string, string>("medicalLicense", SettingManager.GetValue("medicalLicense", "")),
                new KeyValuePair<string, string>("inspectionLicense", SettingManager.GetValue("inspectionLicense", "")),
                new KeyValuePair<string, string>("suggestionLicense", SettingManager.GetValue("suggestionLicense", "")),
                new KeyValuePair<string, string>("legaldbLicense", SettingManager.GetValue("legaldbLicense", "")),
                new KeyValuePair<string, string>("gatekeeperLicense", SettingManager.GetValue("gatekeeperLicense", "")),
                new KeyValuePair<string, string>("gbuLicense", SettingManager.GetValue("gbuLicense", "")),
                new KeyValuePair<string, string>("sysLicense", SettingManager.GetValue("hasAccessToSysConfig", ""))
            };
		}

        /// <summary>
        /// Re-authenticates a stored user with the token and server URL saved in the MUser.
        /// </summary>
        public async Task AuthenticateByUser(MUser user)
        {
            IsBusy = true;
            // Runs before any network call, so switching accounts clears the previous user's data
            // even if the new login later fails.
            LogoutUserIfRequired(user.LoginName);
            Status = LabelCheckingData;
            
            // Without network access, the stored session is accepted as is and success is reported
            // without contacting the server or reloading rights.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                OnAuthentificationComplete?.Invoke(true, string.Empty);
            }
            else
            {
                try
                {
                    // The repeatLogin callback lets the certificate validation helper restart this
                    // same login. RetryLogin is cleared first so the retry cannot set off itself
                    // again, and the call runs on a thread-pool task that re-enters this method
                    // with the same user.
                    LoginManager.AuthStatus status = await LoginManager.Instance.AuthByToken(user.Token, new Uri(user.Url), repeatLogin: () =>
                    {
                        ServerCertificateValidationHelper.Instance.RetryLogin = null;
                        return Task.Run(async () => await AuthenticateByUser(user));
                    });

                    if (status.Equals(LoginManager.AuthStatus.UserTokenReceived))
                    {
                        Status = LabelLoadingSettings;
                        // User rights must load after the token is issued, and success is reported
                        // only when that also succeeds; otherwise the settings-load error text is
                        // returned.
                        bool didLoadSuccessfully = await RequestFactory
                            .Create(RequestType.UserRightRequest)
                            .HandleUserRightsRequest();

                        OnAuthentificationComplete?.Invoke(didLoadSuccessfully, didLoadSuccessfully ? string.Empty : LabelLoadingSettingsError);
                    }
                    else
                    {
                        // Any other status is passed on as its enum name, not as a localized
                        // message.
                        OnAuthentificationComplete?.Invoke(false, status.ToString());
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions from URI parsing, authentication or the rights request all end up
                    // here, so the callback fires exactly once per call.
                    OnAuthentificationComplete?.Invoke(false, exception.Message);
                }
            }

            // Reached on every path because the try/catch swallows exceptions; IsBusy is therefore
            // always reset, unless the callback itself throws.
            IsBusy = false;
        }

        /// <summary>
        /// Unlike AuthenticateByUser, this path has no offline shortcut, and it maps every known
        /// AuthStatus to its own user-facing message.
        /// </summary>
        public async Task AuthenticateByLogin(string url, string login, string password)
        {
            IsBusy = true;
            LogoutUserIfRequired(login);
            Status = LabelCheckingData;

            try
            {
                LoginManager.AuthStatus status = await LoginManager.Instance.AuthByLoginData(login, password, url);

                // Only UserTokenReceived goes on to load user rights. Every other case reports
                // failure, and statuses not listed fall to the unknown-error text.
                switch (status)
                {
                    case LoginManager.AuthStatus.UserTokenReceived:
                        Status = LabelLoadingSettings;
                        bool didLoadSuccessfully = await RequestFactory
                            .Create(RequestType.UserRightRequest)
                            .HandleUserRightsRequest();

                        OnAuthentificationComplete?.Invoke(didLoadSuccessfully, didLoadSuccessfully ? string.Empty : LabelLoadingSettingsError);
                        break;
                    case LoginManager.AuthStatus.NoUserTokenReceived:
                        OnAuthentificationComplete?.Invoke(false, LabelInvalidUsernameOrPassword);
                        break;

                    case LoginManager.AuthStatus.Licence:
                        OnAuthentificationComplete?.Invoke(false, LoginErrorLicence);
                        break;

                    case LoginManager.AuthStatus.Locked:
                        OnAuthentificationComplete?.Invoke(false, LoginErrorLocked);
                        break;

                    case LoginManager.AuthStatus.NoAccess:
                        OnAuthentificationComplete?.Invoke(false, LoginErrorNoAccess);
                        break;

                    case LoginManager.AuthStatus.SystemOffline:
                        OnAuthentificationComplete?.Invoke(false, LoginErrorSystemOffline);
                        break;

                    case LoginManager.AuthStatus.MaxLoginAttempts:
                        OnAuthentificationComplete?.Invoke(false, LoginErrorMaxAttempts);
                        break;

                    case LoginManager.AuthStatus.SystemNotActivated:
                        OnAuthentificationComplete?.Invoke(false, LabelSystemNotActivated);
                        break;

                    case LoginManager.AuthStatus.TimeOut:
                        OnAuthentificationComplete?.Invoke(false, LabelTimeout);
                        break;

                    case LoginManager.AuthStatus.ServerError:
                        OnAuthentificationComplete?.Invoke(false, LabelServerError);
                        break;

                    case LoginManager.AuthStatus.TrustFailure:
                        // Certificate trust failures and request exceptions report fixed English
                        // strings instead of localized labels.
                        OnAuthentificationComplete?.Invoke(false, "invalid response uri");
                        break;

                    case LoginManager.AuthStatus.RequestException:
                        OnAuthentificationComplete?.Invoke(false, "request failed");
                        break;

                    default:
                        OnAuthentificationComplete?.Invoke(false, LabelUnknownError);
                        break;
                }
            }
            catch (Exception exception)
            {
                OnAuthentificationComplete?.Invoke(false, exception.Message);
            }

			IsBusy = false;
		}

		/// <summary>
		/// Signs in with the token, host and SSL flag taken from a scanned QR code; the success
		/// path matches AuthenticateByUser's online branch.
		/// </summary>
		public async Task AuthenticateByQRCode(QRCodeLogin qrCodeLogin)
		{
			IsBusy = true;
			LogoutUserIfRequired(qrCodeLogin.Username);
			Status = LabelCheckingData;

			try
			{
                var uri = new UriBuilder
                {
                    Scheme = qrCodeLogin.Ssl == 1 ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                    Host = qrCodeLogin.Url
                }.Uri;

                // No repeatLogin callback is passed here, so a certificate prompt cannot re-run
                // this QR login.
                LoginManager.AuthStatus status = await LoginManager.Instance.AuthByToken(qrCodeLogin.Token, uri);

				if (status == LoginManager.AuthStatus.UserTokenReceived)
				{
					Status = LabelLoadingSettings;
					bool didLoadSuccessfully = await RequestFactory
						.Create(RequestType.UserRightRequest)
						.HandleUserRightsRequest();

					OnAuthentificationComplete?.Invoke(didLoadSuccessfully, didLoadSuccessfully ? string.Empty : LabelLoadingSettingsError);
				}
				else
				{
					OnAuthentificationComplete?.Invoke(false, status.ToString());
				}
			}
			catch (Exception exception)
			{
				OnAuthentificationComplete?.Invoke(false, exception.Message);
			}

			IsBusy = false;
		}

		/// <summary>
		/// Acts only when a user is stored and their login name differs from the incoming one.
		/// Logging in again as the same user, or with nobody stored, keeps all local data.
		/// </summary>
		private void LogoutUserIfRequired(string username)
		{
			RUser currentUser = new UserManager().GetUser();
			if (currentUser != null && currentUser.LoginName != username)
			{
				Realm realm = DBManager.GetInstance();

				// Backup the deviceinfo of the user because we are logging out with deleteData
				RDeviceInfo deviceInfoBackup = null;
				// The last stored RDeviceInfo is cloned before logout, because a managed Realm
				// object cannot be read once it has been deleted.
				RDeviceInfo deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
				if (deviceInfo != null)
				{
					deviceInfoBackup = deviceInfo.Clone();
				}

				SAM.Logout(false);

				if (deviceInfoBackup != null)
				{
					// The copy is written back with update set to true, so it replaces any object
					// with the same primary key rather than failing on a duplicate.
					realm.Write(() =>
					{
						realm.Add(deviceInfoBackup, true);
					});
				}
			}
		}
        #endregion auth
        #region tasks
        /// <summary>
        /// Filled only by PrepareDownload(true) and left as it was otherwise, so it may still hold
        /// the set from an earlier forced run.
        /// </summary>
        public OfflineModeDownloadTask OfflineModeTaskContainer
		{
			get;
			private set;
		}

        /// <summary>
        /// Reassigned to a fresh list on each PrepareDownload. The offline-mode completion handlers
        /// also append to it, so it can grow after the offline container's tasks finish.
        /// </summary>
        public IList<Tuple<Task<SamResponse>, DownloadItem>> DownloadTasks
        {
            get;
            private set;
        } = new List<Tuple<Task<SamResponse>, DownloadItem>>();

        /// <summary>
        /// Holds factory delegates instead of running tasks, so checklist-detail downloads begin
        /// only when a consumer invokes them. PrepareDownload never clears this list.
        /// </summary>
        public IList<Tuple<Func<Task<SamResponse>>, DownloadItem>> InspectionSeparateTasks
        {
            get;
        } = new List<Tuple<Func<Task<SamResponse>>, DownloadItem>>();

        /// <summary>
        /// Pairs each offline-mode download task with an optional Action that queues follow-up
        /// downloads after it.
        /// </summary>
        public class OfflineModeDownloadTask
		{
			public OfflineModeDownloadTask()
			{
				DownloadTasks = new List<Tuple<Tuple<Task<SamResponse>, DownloadItem>, Action>>();
			}

			public IList<Tuple<Tuple<Task<SamResponse>, DownloadItem>, Action>> DownloadTasks
			{
				get;
			}

			/// <summary>
			/// A null completionHandler means the task has no follow-up work.
			/// </summary>
			public void AddTask(Tuple<Task<SamResponse>, DownloadItem> task, Action completionHandler = null)
			{
				DownloadTasks.Add(new Tuple<Tuple<Task<SamResponse>, DownloadItem>, Action>(task, completionHandler));
			}
		}

		/// <summary>
		/// userForced false builds the regular data download; true builds the offline-mode set.
		/// Each download method is called while the list is built, so the Task objects exist before
		/// any caller awaits them.
		/// </summary>
		public void PrepareDownload(bool userForced)
        {
            GetLicenses();
            Progress = 0;
            DownloadTasks = new List<Tuple<Task<SamResponse>, DownloadItem>>();

            if (!userForced)
            {
                // The base downloads are added in a fixed order, with labels first, and consumers
                // that walk the list in order see that sequence.
                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadLabels(), new DownloadItem() { Description = LabelLabels }));
                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadPlaces(), new DownloadItem() { Description = LabelPlaceTree }));
                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadOrganisations(), new DownloadItem() { Description = LabelOrganisationTree }));
                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadUsers(), new DownloadItem() { Description = LabelUsers }));
                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadUserRoles(), new DownloadItem() { Description = "Settings" + ": " + LabelUsers }));

                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadMeasureInformation(), new DownloadItem() { Description = LabelMeasureInformation }));
                
                // In terminal mode, survey and training downloads are skipped even when licensed.
                bool isTcoMode = GlobalSettings.Instance.IsTerminalModeOn;
                foreach (var kvp in licenses)
                {
                    // The accident check is a separate if and the other keys form an else-if
                    // chain; since each entry has one key, at most one branch adds downloads per
                    // license.
                    if (kvp.Key.Equals("accidentLicense") && kvp.Value == "true")
                    {
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadIncidentManagementInformation(), new DownloadItem() { Description = LabelManager.Instance.GetLabel<RCommonLabels>(nameof(RCommonLabels.UserAccident), false) }));
                    }
                    if (kvp.Key.Equals("surveyLicense") && kvp.Value == "true" && !isTcoMode)
                    {
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadSurveyInformation(), new DownloadItem() { Description = LabelSurveyInformation }));
                    }
                    else if (kvp.Key.Equals("suggestionLicense") && kvp.Value == "true")
                    {
                        // A suggestion license adds two downloads, categories then information,
                        // both described with the same localized module name.
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadSuggestionCategories(), new DownloadItem() { Description = LabelManager.Instance.GetLabel<RCommonLabels>(nameof(RCommonLabels.UserKvp), false) + " " + "categories" }));
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadSuggestionInformation(), new DownloadItem() { Description = LabelManager.Instance.GetLabel<RCommonLabels>(nameof(RCommonLabels.UserKvp), false) }));
                    }
                    else if (kvp.Key.Equals("gbuLicense") && kvp.Value == "true")
                    {
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadRiskAssessmentInformation(), new DownloadItem() { Description = LabelManager.Instance.GetLabel<RCommonLabels>(nameof(RCommonLabels.UserGbu), false) }));
                    }
                    else if (kvp.Key.Equals("trainingLicense") && kvp.Value == "true" && !isTcoMode)
                    {
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadTrainingInformation(), new DownloadItem() { Description = LabelTrainingInformation }));
                    }
                    else if (kvp.Key.Equals("inspectionLicense") && kvp.Value == "true")
                    {
                        DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionInformation(), new DownloadItem() { Description = LabelManager.Instance.GetLabel<RCommonLabels>(nameof(RCommonLabels.UserInspection), false) }));
                    }
                }
            }
            else
            {
                OfflineModeTaskContainer = new OfflineModeDownloadTask();
                OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadQRCodes(), new DownloadItem() { Description = LabelQRCodes }));
                OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadBeaconInformation(), new DownloadItem() { Description = LabelBeaconInformation }));
                // Here the training flag defaults to "false", not "", but either default fails the
                // "true" comparison, so the result is the same.
                bool trainingLicense = SettingManager.GetValue("trainingLicense", "false") == "true";
				// Group instruction lists need both the "urUsrGrpUw" right and a training license.
				if (UserRightManager.HasRight("urUsrGrpUw", false) && trainingLicense)
				{
					OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadGroupInstructionList(), new DownloadItem() { Description = LabelGroupInstruction }));
				}

                foreach (var kvp in licenses)
                {
                    // Inspection data needs the license, the show right and the offline logbook
                    // setting. Objects and maintenance logs carry handlers that queue inspections
                    // and the logs themselves into DownloadTasks, and checklist details go into
                    // InspectionSeparateTasks as a deferred delegate.
                    if (kvp.Key.Equals("inspectionLicense") && kvp.Value == "true" && UserRightManager.HasRight("urInspectionShow", false) && OfflineSettingsManager.Instance.IsInspectionLogbookEnabled)
                    {
                        // Inspection Object Categories
                        OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionObjectCategories(), new DownloadItem
                        {
                            Description = LabelInspectionObjectCategories
                        }));

                        // Inspection Objects
                        OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionObjects(), new DownloadItem
                        {
                            Description = LabelInspectionObjects
                        }), OnAddInspectionDownloadSubTask);

                        // Checklist Details
                        InspectionSeparateTasks.Add(new Tuple<Func<Task<SamResponse>>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionChecklistDetailsAsync, new DownloadItem
                        {
                            Description = LabelInspectionChecklistDetails
                        }));

                        // Inspection Maintenance Logs
                        OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionMaintenanceLogInformation(), new DownloadItem
                        {
                            Description = $"{LabelInfo} {LabelInspectionMaintenanceLog}"
                        }), OnAddInspectionMaintenanceLogsDownloadSubTask);
                    }
                    // Risk assessment data needs the license, user access and the offline setting,
                    // plus at least one configured place, checked below.
                    if (kvp.Key.Equals("gbuLicense") && kvp.Value == "true" && RiskAssessmentManager.Instance.HasUserRiskAssessmentAccess() && OfflineSettingsManager.Instance.IsRiskAssessmentEnabled)
                    {
                        var placeIds = OfflineSettingsManager.Instance.RiskAssessmentPlaceIds;
                        if (placeIds.Any())
                        {
                            OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadRiskAssessmentRiskFactors(), new DownloadItem
                            {
                                Description = LabelRiskAssessmentRiskFactors
                            }));

                            // One assessment download is added per place. Only the last place's
                            // task carries OnAddRiskAssessmentMeasureDownloadItems, so measures
                            // are gathered once, after all assessments, instead of once per place.
                            for (int i = 0; i < placeIds.Count; i++)
                            {
                                string placeId = placeIds[i];
                                // placeName is null when the place is not in the local database,
                                // and the description then ends in "()".
                                string placeName = DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.pId == placeId)?.pName;
                                OfflineModeTaskContainer.AddTask(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadRiskAssessmentAssessments(new object[] { placeId }), new DownloadItem
                                {
                                    Description = $"{LabelRiskAssessmentAssessments} ({placeName})"
                                }), i == placeIds.Count - 1 ? OnAddRiskAssessmentMeasureDownloadItems : (Action) null);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Shows 100% and the loading text, and records the last download time before the delays.
		/// OnDownloadComplete is invoked without a null check, so it must be assigned first.
		/// </summary>
		public async Task FinishDownload()
        {
            Progress = 100;
            Status = LabelLoadingData;
            OfflineDataDownloadManager.Instance.SaveLastDownloadTime();
            // The two-second pause keeps the finished state on screen before IsDownloading turns
            // false, and the short second delay lets that change take effect before the completion
            // callback runs.
            await Task.Delay(2000);
            IsDownloading = false;
            await Task.Delay(100);
            OnDownloadComplete(true);
        }

        public Action<bool> OnDownloadComplete;

        /// <summary>
        /// Completion handler for the inspection-objects download; it adds the inspections download
        /// to DownloadTasks.
        /// </summary>
        private void OnAddInspectionDownloadSubTask()
        {
            DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionsAsync(), new DownloadItem() { Description = LabelInspections }));
        }

		private void OnAddInspectionMaintenanceLogsDownloadSubTask()
		{
			DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadInspectionMaintenanceLogs(), new DownloadItem() { Description = LabelInspectionMaintenanceLog }));
		}

        /// <summary>
        /// Collects the IDs of every measure on every stored RRiskAssessmentNode, so it depends on
        /// the assessment downloads having already written those nodes locally.
        /// </summary>
        private void OnAddRiskAssessmentMeasureDownloadItems()
        {
            var rootNodes = DBManager.GetInstance().All<RRiskAssessmentNode>();
            var measureIds = new List<int>();
            foreach (var node in rootNodes)
            {
                foreach (var measure in node.measures)
                {
                    measureIds.Add(measure.id);
                }
            }

            int totalDownloadedMeasures = 0;
            // Splits the IDs into batches of at most 50, one download each. For 120 IDs: i=0 takes
            // 50 (1-50), i=50 takes 50 (51-100), i=100 takes the remaining 20 (101-120). With no
            // IDs, nothing is added.
            for (int i = 0; i < measureIds.Count; i += 50)
            {
                // If we are in the last part of the loop, only take the remaining ones
                int take = measureIds.Count - i > 50 ? 50 : measureIds.Count - i;
                totalDownloadedMeasures += take;
                var idsAtIndex = measureIds.GetRange(i, take);

                int itemIndex = i / 50;
                // The description range is 1-based and inclusive, and the end is capped at the
                // total count, so the last batch shows its true end, e.g. 101-120.
                int downloadStartIndex = (itemIndex * 50) + 1;
                int downloadEndIndex = Math.Min((itemIndex + 1) * 50, measureIds.Count);

                DownloadTasks.Add(new Tuple<Task<SamResponse>, DownloadItem>(OfflineDataDownloadManager.Instance.DownloadRiskAssessmentMeasures(new object[] { idsAtIndex }), new DownloadItem
                {
                    Description = $"{LabelMeasures} ({downloadStartIndex}-{downloadEndIndex})"
                }));
            }
        }

        #endregion tasks

        /// <summary>
        /// Bound text of the current step, set by the authentication methods and by FinishDownload.
        /// </summary>
        public string Status
        {
            get { return status; }
            set { status = value; RaisePropertyChanged("Status"); }
        }

        /// <summary>
        /// Reset to 0 by PrepareDownload and set to 100 by FinishDownload; values in between are
        /// set elsewhere.
        /// </summary>
        public double Progress
        {
            get { return progress; }
            set { progress = value; RaisePropertyChanged("Progress"); }
        }

        public bool IsDownloading
        {
            get { return isDownloading; }
            set { isDownloading = value; RaisePropertyChanged("IsDownloading"); }
        }

        public bool IsErrorMessageVisible
        {
            get { return isErrorMessageVisible; }
            set { isErrorMessageVisible = value; RaisePropertyChanged(nameof(IsErrorMessageVisible)); }
        }

        public string ErrorTitle
        {
            get { return errorTitle; }
            set { errorTitle = value; RaisePropertyChanged(nameof(ErrorTitle)); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; RaisePropertyChanged(nameof(ErrorMessage)); }
        }

        public bool IsLoadingProgressFrameVisible
        {
            get { return isLoadingProgressFrameVisible; }
            set { isLoadingProgressFrameVisible = value; RaisePropertyChanged(nameof(IsLoadingProgressFrameVisible)); }
        }

        /// <summary>
        /// The activity indicator is 100 units on iOS and 40 on every other platform.
        /// </summary>
        public double ActivityIndicatorSize => Device.RuntimePlatform == Device.iOS ? 100 : 40;

        /// <summary>
        /// Each label is looked up on every read, so it follows the current localization instead of
        /// caching the first value.
        /// </summary>
        public string LabelCheckingData => Localize.GetString("auth_page_checking_data");
        public string LabelLoadingSettings => Localize.GetString("auth_page_loading_settings");
        public string LabelLoadingSettingsError => Localize.GetString("login_could_not_load_usersettings");
        public string LabelInvalidUsernameOrPassword => Localize.GetString("login_username_or_pw_invalid");
        public string LabelSystemNotActivated => Localize.GetString("login_system_not_activated");
        /// <summary>
        /// The timeout text is a fixed English string, not a localized lookup.
        /// </summary>
        public string LabelTimeout => "Timeout";
        public string LabelServerError => Localize.GetString("login_server_error");
        public string LabelUnknownError => Localize.GetString("login_unknown_error");
        public string LabelLabels => Localize.GetString("common_label_labels");
        public string LabelPlaceTree => Localize.GetString("auth_page_dl_indicator_place_tree");
        public string LabelOrganisationTree => Localize.GetString("auth_page_dl_indicator_organisations_tree");
        public string LabelUsers => Localize.GetString("auth_page_dl_indicator_users");
        public string LabelMeasureInformation => Localize.GetString("measure_information");
        public string LabelSurveyInformation => Localize.GetString("survey_settings_label");
        public string LabelTrainingInformation => Localize.GetString("auth_page_dl_indicator_training_config");
        public string LabelQRCodes => Localize.GetString("auth_page_dl_indicator_qr_codes");
        public string LabelBeaconInformation => Localize.GetString("auth_page_dl_indicator_beacon");
        public string LabelInspections => Localize.GetString("auth_page_dl_indicator_inspection_overview");
        public string LabelInspectionObjectCategories => Localize.GetString("auth_page_dl_indicator_inspection_categories");
        public string LabelInspectionObjects => Localize.GetString("auth_page_dl_indicator_inspection_object");
        public string LabelInspectionChecklists => Localize.GetString("auth_page_dl_indicator_inspection_object_overview");
        public string LabelInspectionChecklistDetails => Localize.GetString("auth_page_dl_indicator_checklist_task");
        public string LabelInspectionDetails => Localize.GetString("auth_page_dl_indicator_inspection_details");
        public string LabelInspectionMaintenanceLog => Localize.GetString("inspection_maintenance_log");
        public string LabelRiskAssessmentRiskFactors => Localize.GetString("risk_assessment_risk_factors");
        public string LabelRiskAssessmentAssessments => Localize.GetString("risk_assessment_assessments");
        public string LabelMeasures => Localize.GetString("dashboard_headline_measure");
        public string LabelGroupInstruction => Localize.GetString("common_label_group_training");
        public string LabelLoadingData => Localize.GetString("common_message_loading_data");
        public string LabelError => Localize.GetString("Error");
        public string LabelDownloadError => Localize.GetString("auth_page_download_error_try_again_label_text");
        public string LabelConnectivityTest => Localize.GetString("auth_page_download_error_start_connection_test_button");
        public string LabelErrorWhileLoadingData => Localize.GetString("common_label_error_while_loading_data");
        public string LabelOk => Localize.GetString("Ok");
        public string LoginErrorNoAccess => Localize.GetString("login_error_no_access");
        public string LoginErrorLocked => Localize.GetString("login_error_locked");
        public string LoginErrorLicence => Localize.GetString("login_error_licence");
        public string LoginErrorSystemOffline => Localize.GetString("login_error_system_offline");
        public string LoginErrorMaxAttempts => Localize.GetString("login_error_max_attempts");
        public string LabelInfo => Localize.GetString("common_label_info");
    }
}
