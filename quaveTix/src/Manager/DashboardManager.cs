/*
 * Keeps the local Realm copy of the dashboard in step with the server and reads it back for
 * display. Load empties every dashboard-related table in one write transaction through
 * ClearDashboardData, and only sends the request for RDashboard records if that clear succeeds.
 * GetDashboardItemsFromDb reads the stored RDashboard rows and returns their ObjectIds, either in
 * store order or sorted by date and optionally capped per type. InitTestDownload sends the same
 * load request to a given URL without clearing anything. One shared instance is handed out through
 * Instance.
 */
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using LocalizationPortableLib;
using Realms;
using Realms.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace quaveTix.Manager
{
    public class DashboardManager : Core.RealmDataManager
    {
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock in Instance sees a fully
        /// constructed object, as double-checked locking requires.
        /// </summary>
        private static volatile DashboardManager _instance;
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// The unlocked check keeps later reads cheap, and the second check inside the lock stops
        /// two threads that both saw null from creating two instances.
        /// </summary>
        public static DashboardManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (SyncRoot)
                {
                    if (_instance == null)
                        _instance = new DashboardManager();
                }

                return _instance;
            }
        }

        #region Types

        /// <summary>
        /// These values are matched against RDashboard.Type in GetDashboardItemsFromDb.
        /// </summary>
        public const string TYPE_TRAINING = "training";
        public const string TYPE_INSPECTION = "inspection";
        public const string TYPE_MEASURE = "measure";
        public const string TYPE_SURVEY = "survey";

        #endregion

        #region API Identifiers

        private const string API_IDENTIFIER  = "Dashboard_Dashboard";

        #endregion

        #region API Actions

        private const string ACTION_GET_ALL  = "loadAll";

        #endregion

        /// <summary>
        /// Private so that Instance is the only way to obtain the manager.
        /// </summary>
        private DashboardManager()
        {
            
        }

        /// <summary>
        /// Returns the response preset with the no-connection message unless IsDownloadPermitted
        /// allows the download. A limit of 0 is sent as the string "0".
        /// </summary>
        public async Task<SamResponse> Load(int limit = 0)
        {
            SamResponse response = new SamResponse
            {
                Message = Localize.GetString("dl_manager_no_connection_to_network")
            };

			if (await IsDownloadPermitted())
			{
                // The local dashboard tables are emptied before the request is sent. If that
                // fails, the preset response is returned with Success false, and its message is
                // still the no-connection text.
                if (ClearDashboardData() == false)
                {
                    response.Success = false;
                    return response;
                }

				List<KeyValuePair<string, string>> param = new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("action", ACTION_GET_ALL),
					new KeyValuePair<string, string>("limit", limit.ToString())
				};

				// The download response replaces the preset one, so its Success and Message are
				// what the caller sees.
				response = await RequestFactory.Create().Download<RDashboard>(API_IDENTIFIER, param);
			}

			return response;
        }

		/// <summary>
		/// With customDisplayModeOn false, the ObjectIds of every stored RDashboard come back in
		/// the order Realm yields them, and descending and limit are ignored. With it on and limit
		/// above 0, each of the four types is sorted by Date and cut to limit items. The groups are
		/// then joined as training, inspection, measure, survey, not merged by date. Example: limit
		/// 2 with 3 trainings, 1 inspection and 5 surveys gives 2 + 1 + 0 + 2 = 5 ids.
		/// </summary>
		public IList<string> GetDashboardItemsFromDb(bool customDisplayModeOn, bool descending, int limit)
		{
            List <RDashboard> items = DBManager.GetInstance().All<RDashboard>().ToList();

			if (customDisplayModeOn)
			{
                List<RDashboard> interleavedItems = new List<RDashboard>();

				if (descending)
				{
                    // Items whose Type is not one of the four constants never reach
                    // interleavedItems, so they drop out here. They are kept when limit is 0 or
                    // less.
                    if (limit > 0)
                    {
                        var trainingItems = items
                            .Where(arg => arg.Type == TYPE_TRAINING)
                            .OrderByDescending(arg => arg.Date)
                            .Take(limit).ToList();

                        var inspectionItems = items
                            .Where(arg => arg.Type == TYPE_INSPECTION)
                            .OrderByDescending(arg => arg.Date)
                            .Take(limit).ToList();

                        var measureItems = items
                            .Where(arg => arg.Type == TYPE_MEASURE)
                            .OrderByDescending(arg => arg.Date)
                            .Take(limit).ToList();

                        var surveyItems = items
                            .Where(arg => arg.Type == TYPE_SURVEY)
                            .OrderByDescending(arg => arg.Date)
                            .Take(limit).ToList();

                        interleavedItems.AddRange(trainingItems);
                        interleavedItems.AddRange(inspectionItems);
                        interleavedItems.AddRange(measureItems);
                        interleavedItems.AddRange(surveyItems);

                        items = interleavedItems;
                        
                    }
                    else
                    {
                        // Without a limit, items of all types are sorted together by Date.
                        items = items.OrderByDescending(arg => arg.Date).ToList();
                    }
				}
				else
				{
                    // Mirrors the descending branch, but OrderBy keeps the oldest limit items per
                    // type instead of the newest.
                    if (limit > 0)
                    {
                        var trainingItems = items
                            .Where(arg => arg.Type == TYPE_TRAINING)
                            .OrderBy(arg => arg.Date)
                            .Take(limit).ToList();

                        var inspectionItems = items
                            .Where(arg => arg.Type == TYPE_INSPECTION)
                            .OrderBy(arg => arg.Date)
                            .Take(limit).ToList();

                        var measureItems = items
                            .Where(arg => arg.Type == TYPE_MEASURE)
                            .OrderBy(arg => arg.Date)
                            .Take(limit).ToList();

                        var surveyItems = items
                            .Where(arg => arg.Type == TYPE_SURVEY)
                            .OrderBy(arg => arg.Date)
                            .Take(limit).ToList();

                        interleavedItems.AddRange(trainingItems);
                        interleavedItems.AddRange(inspectionItems);
                        interleavedItems.AddRange(measureItems);
                        interleavedItems.AddRange(surveyItems);

                        items = interleavedItems;
                    }
                    else
                    {
                        items = items.OrderBy(arg => arg.Date).ToList();
                    }
				}
			}

			return items.Select(arg => arg.ObjectId).ToList();
		}

        /// <summary>
        /// Delete all data from dashboard and all tables used by dashboard-objects
        /// </summary>
        private bool ClearDashboardData()
        {
            quaveTix.UI.Helper.Logger.WriteLine("...Deleting dashboard data...");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Only RealmInvalidTransactionException and ArgumentException become a false result;
            // any other exception propagates to Load.
            try
            {
                // The queries below are built outside the transaction. Realm queries are live, so
                // they are evaluated against the stored data when RemoveRange runs.
                Realm realm = DBManager.GetInstance();

                // dashboard items
                var dashboardItems = realm.All<RDashboard>();

                // inspection plan items
                var inspectionInstructions = realm.All<Models.Training.RInstruction>();
                var inspectionObjects = realm.All<RInspectionObject>();
                var inspectionStandardObjects = realm.All<RInspectionStandardObject>();
                var checks = realm.All<RInspectionDetails>();
                var categories = realm.All<RInspectionCategory>();
                var inspectionImages = realm.All<RInspectionObjectImage>();
                var details = realm.All<RInspectionChecklistDetail>();
                var dashboardDetailInspection = realm.All<Models.RDashboardDetailsInspection>();

                // training schedule items
                var instructions = realm.All<Models.RDashboardDetailsTraining>();

                // measures data
                var measurePlans = realm.All<Models.Measures.RMeasureDetail>();
                var measureExecutions = realm.All<Models.Measures.RMeasureDetail.RMeasureExecution>();
                var measureControls = realm.All<Models.Measures.RMeasureDetail.RMeasureExecution.RMeasureControl>();

                // survey data
                var surveyAssignments = realm.All<Models.survey.RSurveyAssignment>();
                var surveyAnswers = realm.All<Models.survey.RSurveyAnswer>();
                var surveyPackets = realm.All<Models.survey.RSurveyPacket>();
                var surveyQuestions = realm.All<Models.survey.RSurveyQuestion>();
                var surveyRootObject = realm.All<Models.survey.RSurveyDetailRoot>();
                var surveyPacketTree = realm.All<Models.survey.RSurveyPacketTree>();
                var surveyUserResponse = realm.All<Models.survey.RSurveyUserResponse>();
                var surveyMeasureRelation = realm.All<Models.survey.RSurveyMeasureRelation>();
                var surveyQuestionPacketRelation = realm.All<Models.survey.RSurveyQuestionPacketRelation>();

                // dashboard attachments
                var dashboardAttachments = realm.All<RAttachment>()
                                              .Where(a => !(a.RelatedId == 0 && a.RelatedType == "app_common_temp"));

                // All removals share one transaction. Either every table is emptied on Commit, or,
                // if an exception leaves the using block first, disposing the uncommitted
                // transaction discards the removals.
                using (var transaction = realm.BeginWrite())
                {
                    // remove measures before inspections because of their relation

                    // delete measures
                    realm.RemoveRange(measureControls);
                    realm.RemoveRange(measureExecutions);
                    realm.RemoveRange(measurePlans);

                    // delete all inspection data
                    realm.RemoveRange(inspectionObjects);
                    realm.RemoveRange(inspectionStandardObjects);
                    realm.RemoveRange(checks);
                    realm.RemoveRange(categories);
                    realm.RemoveRange(inspectionImages);
                    realm.RemoveRange(details);
                    realm.RemoveRange(dashboardDetailInspection);

                    // delete all trainings
                    realm.RemoveRange(instructions);
                    realm.RemoveRange(inspectionInstructions);

                    // delete dashboard items
                    realm.RemoveRange(dashboardItems);

                    // delete surveys
                    realm.RemoveRange(surveyAssignments);
                    realm.RemoveRange(surveyAnswers);
                    realm.RemoveRange(surveyPackets);
                    realm.RemoveRange(surveyQuestions);
                    realm.RemoveRange(surveyRootObject);
                    realm.RemoveRange(surveyPacketTree);
                    realm.RemoveRange(surveyUserResponse);
                    realm.RemoveRange(surveyMeasureRelation);
                    realm.RemoveRange(surveyQuestionPacketRelation);

                    // delete all attachments
                    realm.RemoveRange(dashboardAttachments);

                    transaction.Commit();

                    // The elapsed time is logged only on success; the error paths log just the
                    // exception message.
                    stopWatch.Stop();
                    quaveTix.UI.Helper.Logger.WriteLine("Finished deleting dashboard data ... " + stopWatch.Elapsed);

                }
            }
            catch (RealmInvalidTransactionException ite)
            {
                quaveTix.UI.Helper.Logger.WriteLine($"{ite.Message}");
                return false;
            }
            catch (ArgumentException ae)
            {
                quaveTix.UI.Helper.Logger.WriteLine($"{ae.Message}");
                return false;
            }

            return true;
        }

		/// <summary>
		/// Sends the same loadAll request with limit "0" to the given URL. It skips the permission
		/// check and the local clear that Load performs.
		/// </summary>
		public async Task<SamResponse> InitTestDownload(string url)
		{
			List<KeyValuePair<string, string>> param = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("action", ACTION_GET_ALL),
				new KeyValuePair<string, string>("limit", "0")
			};

			return await RequestFactory.Create().SetCustomUrl(url).Download<RDashboard>(API_IDENTIFIER, param);
		}
	}
}
