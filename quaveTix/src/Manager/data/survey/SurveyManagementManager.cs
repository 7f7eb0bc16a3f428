/*
 * Drives survey handling on the device. It downloads survey configuration, assignment lists and
 * survey details from the survey API into the local Realm store, starts and ends surveys on the
 * server, and builds the execution page for a chosen survey. InitSurveyStart is the entry point
 * for opening a survey: it checks dates, sends the start request, makes sure the detail tree is
 * loaded through CheckSurveyDetailsData and LoadSurveyDetails, and only then reads the detail
 * root. The packet tree helpers walk trees by their lft and pid values so the execution UI can
 * page through packets, and the Update methods record user responses, measure links and
 * attachments as Realm objects that HandleSurveyAttachments and SendSurveyResultByPacketTreeId
 * later send per packet tree. Every network call is gated by IsDownloadPermitted, and all state
 * lives in the Realm instance from DBManager.GetInstance rather than in fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Measures;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.Survey;
using quaveTix.UI.Views;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Survey;
using Xamarin.Forms;

namespace quaveTix.Manager.data.survey
{
    /// <summary>
    /// One shared instance, reached through Instance; the private constructor keeps other code from
    /// creating more. The store holds detail data for one survey at a time, because loading details
    /// first clears every detail table.
    /// </summary>
    public class SurveyManagementManager : RealmDataManager
    {
        /// <summary>
        /// Endpoint identifier shared by the overview, detail, start, end, save and PDF requests;
        /// configuration and confirmation use their own identifiers. The action constants travel as
        /// the "action" parameter, so several calls reach the same endpoint and differ only by
        /// action.
        /// </summary>
        public const string API_SURVEY_IDENTIFIER = "Survey";
        private const string API_CONFIGURATION_IDENTIFIER = "Survey_Configuration";

        private const string API_SURVEY_CONFIRMATION_IDENTIFIER = "Survey_ThreesixtyConfirmation";

        /// <summary>
        /// Holds the same value as REQUEST_SURVEY_GET_ALL but is sent to the configuration endpoint
        /// instead of the survey endpoint.
        /// </summary>
        private const string REQUEST_CONFIG_GET_ALL = "getAll";

        private const string REQUEST_SURVEY_GET_ALL = "getAll";
        private const string REQUEST_SURVEY_GET_DETAIL = "get";

        private const string REQUEST_SURVEY_START = "start";
        private const string REQUEST_SURVEY_END = "end";

        private const string REQUEST_GET_PDF = "getPdfOfDoneSurvey";

        /// <summary>
        /// Action for uploading the selected user responses of one packet tree; unlike most action
        /// names here it is public.
        /// </summary>
        public const string REQUEST_SAVE_USER_RESPOND = "saveUserRespond";

        private const string REQUEST_CONFIRM = "confirm";
        private const string REQUEST_NOT_CONFIRM = "nonconfirm";

        /// <summary>
        /// Lock taken only while the single instance is first created.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// volatile so a thread reading the field outside the lock in Instance sees a fully
        /// constructed object.
        /// </summary>
        private static volatile SurveyManagementManager _instance;

        private SurveyManagementManager()
        {
        }

        public static SurveyManagementManager Instance
        {
            get
            {
                // Fast path without locking once created; the second null check inside the lock
                // stops two threads that both saw null from each creating an instance.
                if (_instance != null) return _instance;
                lock (SyncRoot)
                {
                    if (_instance == null) _instance = new SurveyManagementManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns either a NavigationPage around the execution page with an empty message, or a
        /// null page with a message for the caller to show. T must be RSurveyAssignment or
        /// RSurveyAdhocCreated; any other type fails the date check. surveyId is the server id used
        /// in requests and for the detail root, while surveyObjectId is the Realm primary key of
        /// the local record. The two reload actions are handed unchanged to the page.
        /// </summary>
        public async Task<(Page page, string errorMessage)> InitSurveyStart<T>(int surveyId,
            string surveyObjectId, Action<bool> reloadAction = null, Action<bool> adhocReloadAction = null) where T : RealmObject
        {
            var realm = DBManager.GetInstance();
            var survey = realm.Find<T>(surveyObjectId);

            if (survey == null)
            {
                return (null, "Could not find Survey in db");
            }

            // Returns before any network call, so a survey outside its start and end dates is
            // never started on the server.
            if (!CheckSurveyDateValid(survey))
            {
                return (null, Localize.GetString("survey_overview_date_not_valid"));
            }

            var startSurvey = false;
            var surveyStarted = false;

            var isReadonlySurvey = false;

            // Because && binds tighter than ||, this reads as: an assignment whose status is not
            // done, or any adhoc survey. Those are started on the server; a done assignment goes
            // to the else branch, where it can only be opened read-only.
            if (typeof(T) == typeof(RSurveyAssignment) &&
                (survey as RSurveyAssignment)?.status != "done" ||
                typeof(T) == typeof(RSurveyAdhocCreated))
            {
                startSurvey = true;
            }
            else
            {
                // A done assignment opens read-only only when its cuId equals the current user's
                // id. With no user or another owner both flags stay false, and the method returns
                // the "Cannot start.." message below without contacting the server.
                var user = new UserManager().GetUser();

                if (user != null)
                {
                    if (typeof(T) == typeof(RSurveyAssignment))
                    {
                        if ((survey as RSurveyAssignment)?.status == "done")
                        {
                            if ((survey as RSurveyAssignment)?.cuId == user.Id)
                            {
                                surveyStarted = true;
                                isReadonlySurvey = true;
                            }
                        }
                    }
                }
            }

            if (startSurvey)
            {
                // The start request goes out before details are checked, so the server has already
                // recorded the start even if loading the details fails afterwards.
                var surveyStartResponse = await Instance.SendStartSurvey(surveyId);
                surveyStarted = surveyStartResponse.Success;

                if (!surveyStarted)
                {
                    return (null, Localize.GetString("survey_overview_could_not_start_survey") + " " +
                                       surveyStartResponse.Message);
                }
            }

            // Can still be false here only when the read-only check above did not match; a failed
            // start request has already returned with its own message.
            if (!surveyStarted)
            {
                return (null, "Cannot start..");
            }

            // Downloads details when the local root is missing or the record's
            // DetailsLoadedFromSam flag is false; that download clears all detail tables, so
            // detail objects read before this point could no longer be valid.
            var checkResult = await Instance.CheckSurveyDetailsData(survey);

            var success = checkResult.success;
            var message = checkResult.message;

            if (!success)
            {
                return (null, message);
            }

            // Read only after the check, since the check may have replaced the stored detail root.
            var surveyDetail = GetSurveyDetail(surveyId);

            if (surveyDetail == null)
            {
                return (null, Localize.GetString("survey_overview_could_not_get_survey_detail_data"));
            }

            // Defaults kept when the cast fails; both survey kinds carry these two values, which
            // are passed on to the view model and the page.
            var adhocParentId = 0;
            var anonymous = false;

            if (typeof(T) == typeof(RSurveyAssignment))
            {
                var assignment = survey as RSurveyAssignment;

                if (assignment != null)
                {
                    adhocParentId = assignment.adhocParentId;
                    anonymous = assignment.anonymous;
                }
            }

            if (typeof(T) == typeof(RSurveyAdhocCreated))
            {
                var adhoc = survey as RSurveyAdhocCreated;

                if (adhoc != null)
                {
                    adhocParentId = adhoc.adhocParentId;
                    anonymous = adhoc.anonymous;
                }
            }

            var executionViewModel =
                new SurveyExecutionViewModel(surveyDetail, adhocParentId, isReadonlySurvey);

            var startPage = new SurveyExecutionPage(executionViewModel,
                reloadAction, adhocReloadAction, anonymous);

            // Wrapping gives the execution page its own navigation stack and bar.
            var navigationPage = new NavigationPage(startPage);

            return (navigationPage, string.Empty);
        }

        /// <summary>
        /// The start is compared against the current time and the end against today's midnight. Any end time later on the current day
        /// is not before midnight, so the survey stays valid through that day. Types other than the
        /// two survey kinds are always invalid.
        /// </summary>
        private bool CheckSurveyDateValid<T>(T survey) where T : RealmObject
        {
            // today is midnight at the start of the current day and now the current time, both
            // from the local clock.
            var today = DateTime.Today;
            var now = DateTime.Now;

            var result = true;

            if (typeof(T) == typeof(RSurveyAssignment))
            {
                //check date start and date ready (Date Format => yyyy-MM-dd HH:mm:ss)

                var startDate = DateFormatter.ParseStringToDateTime(
                    (survey as RSurveyAssignment)?.start, "yyyy-MM-dd HH:mm:ss");
                var endDate = DateFormatter.ParseStringToDateTime((survey as RSurveyAssignment)?.end,
                    "yyyy-MM-dd HH:mm:ss");

                // Example: a start of tomorrow 08:00 fails the first test, and an end of yesterday
                // 23:59 fails the second.
                if (startDate > now || endDate < today)
                {
                    result = false;
                }
            }
            else if (typeof(T) == typeof(RSurveyAdhocCreated))
            {
                var startDate = DateFormatter.ParseStringToDateTime(
                    (survey as RSurveyAdhocCreated)?.start, "yyyy-MM-dd HH:mm:ss");
                var endDate = DateFormatter.ParseStringToDateTime((survey as RSurveyAdhocCreated)?.end,
                    "yyyy-MM-dd HH:mm:ss");

                if (startDate > now || endDate < today)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Removes only the first stored configuration, inside one write transaction. LoadConfig
        /// calls this before downloading, so after a failed download no configuration is left in
        /// the store.
        /// </summary>
        private void ClearConfigDatabaseEntries()
        {
            var realm = DBManager.GetInstance();

            using (var transaction = realm.BeginWrite())
            {
                var config = realm.All<RSurveyManagementConfiguration>().FirstOrDefault();

                DBManager.Remove(realm, config);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns the download response, or an unsent SamResponse when downloads are not
        /// permitted. initialDownload is forwarded to the request. Exceptions from the request are
        /// logged and their message is put into the response rather than rethrown; the clearing
        /// step runs outside the try block.
        /// </summary>
        public async Task<SamResponse> LoadConfig(bool initialDownload = false)
        {
            var samResponse = new SamResponse();

            if (await IsDownloadPermitted())
            {
                ClearConfigDatabaseEntries();

                try
                {
                    var parameterList = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_CONFIG_GET_ALL)
                    };

                    samResponse =
                        await RequestFactory.Create(RequestType.Default).SetIsInitialDownload(initialDownload)
                            .Download<RSurveyManagementConfiguration>(API_CONFIGURATION_IDENTIFIER, parameterList);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    samResponse.Message = e.Message;
                }
            }

            return samResponse;
        }

        /// <summary>
        /// Reports through onLoaded rather than a return value: the ObjectIds of all assignments in
        /// the local store, a flag, and the response message. The list is read from the store even
        /// when the download fails or is skipped, so cached assignments are still offered.
        /// </summary>
        public async Task LoadSurveyOverview(Action<List<string>, bool, string> onLoaded)
        {
            var samResponse = new SamResponse();

            if (await IsDownloadPermitted())
            {
                var parameterList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_SURVEY_GET_ALL)
                };

                samResponse = await RequestFactory.Create(RequestType.Default)
                    .Download<RSurveyAssignment>(API_SURVEY_IDENTIFIER, parameterList);
            }

            var all = DBManager.GetInstance().All<RSurveyAssignment>().ToList();

            var objectIds = new List<string>();

            if (all.Any())
            {
                objectIds = all.Select(s => s.ObjectId).ToList();
            }

            // The flag is true only when the response is not successful and the store holds no
            // assignments, so the caller can tell an empty failure apart from a stale but usable
            // list.
            onLoaded?.Invoke(objectIds, !samResponse.Success && !all.Any(),samResponse.Message);
        }

        /// <summary>
        /// With downloads permitted, all detail tables are cleared before the request, so the store
        /// holds details only for the survey just requested. Without permission the method only
        /// checks that a local root with this id exists and reports success or a localized failure.
        /// </summary>
        private async Task<SamResponse> LoadSurveyDetails(int surveyId)
        {
            var response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                // Clearing first also drops every stored user response, including those of other
                // surveys that have not been uploaded yet.
                ClearDetailsDatabaseEntries();

                var parameterList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_SURVEY_GET_DETAIL),
                    new KeyValuePair<string, string>("groupId", surveyId.ToString())
                };

                response = await RequestFactory.Create(RequestType.Default)
                    .Download<RSurveyDetailRoot>(API_SURVEY_IDENTIFIER, parameterList);
            }
            else
            {
                var surveyDetail = DBManager.GetInstance()
                    .All<RSurveyDetailRoot>().FirstOrDefault(s => s.id == surveyId);

                if (surveyDetail != null)
                {
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                    response.Message = Localize.GetString("survey_execution_init_load_survey_root_object_failed");
                }
            }

            return response;
        }

        /// <summary>
        /// Uploads the start action for this group id and returns the server response;
        /// InitSurveyStart treats an unsuccessful response as a failed start and appends its
        /// message.
        /// </summary>
        private async Task<SamResponse> SendStartSurvey(int surveyId)
        {
            var surveyStartResponse = new SamResponse();

            if (await IsDownloadPermitted())
            {
                var parameterList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_SURVEY_START),
                    new KeyValuePair<string, string>("groupId", surveyId.ToString())
                };

                surveyStartResponse = await RequestFactory.Create(RequestType.Default)
                    .Upload<SurveyCommonResponse>(API_SURVEY_IDENTIFIER, parameterList);
            }

            return surveyStartResponse;
        }

        /// <summary>
        /// Removes every object of each survey detail type in one Realm write, not only those of
        /// one survey; LoadSurveyDetails relies on this to replace the tree wholesale.
        /// </summary>
        private void ClearDetailsDatabaseEntries()
        {
            var realm = DBManager.GetInstance();

            Logger.WriteLine(" ############### Clear all entries ###############");
            realm.Write(() =>
            {
                realm.RemoveAll<RSurveyAnswer>();
                realm.RemoveAll<RSurveyDetailRoot>();
                realm.RemoveAll<RSurveyPacket>();
                realm.RemoveAll<RSurveyPacketTree>();
                realm.RemoveAll<RSurveyQuestion>();
                realm.RemoveAll<RSurveyQuestionPacketRelation>();
                realm.RemoveAll<RSurveyUserResponse>();
                realm.RemoveAll<RSurveyAdhocPreQuestion>();
            });
        }

        /// <summary>
        /// Clears an adhoc survey in one write: relations of type oneToOne are removed while other
        /// adhoc relations stay, then the adhoc record with this ObjectId if it still exists, then
        /// every object of all detail types, as in ClearDetailsDatabaseEntries.
        /// </summary>
        public void ClearAdhocDatabaseEntries(string adhocCreatedObjectId)
        {
            var realm = DBManager.GetInstance();

            Logger.WriteLine("############### Clear all adhoc entries ###############");
            realm.Write(() =>
            {
                var oneToOneRelations =
                    realm.All<RSurveyAdhocRelation>().Where(relation => relation.type == "oneToOne");

                realm.RemoveRange(oneToOneRelations);

                var adhocCreated = realm.Find<RSurveyAdhocCreated>(adhocCreatedObjectId);

                // Find returns null for an unknown key, so a record that is already gone is
                // skipped instead of being passed to Remove.
                if (adhocCreated != null)
                {
                    realm.Remove(adhocCreated);
                }
                
                realm.RemoveAll<RSurveyAdhocPreQuestion>();
                realm.RemoveAll<RSurveyAnswer>();
                realm.RemoveAll<RSurveyDetailRoot>();
                realm.RemoveAll<RSurveyPacket>();
                realm.RemoveAll<RSurveyPacketTree>();
                realm.RemoveAll<RSurveyQuestion>();
                realm.RemoveAll<RSurveyQuestionPacketRelation>();
                realm.RemoveAll<RSurveyUserResponse>();
            });
        }

        /// <summary>
        /// Returns the first detail root with this server id, or null when none is stored.
        /// </summary>
        public RSurveyDetailRoot GetSurveyDetail(int surveyId)
        {
            return DBManager.GetInstance().All<RSurveyDetailRoot>().FirstOrDefault(arg => arg.id == surveyId);
        }

        /// <summary>
        /// Returns the trees whose pid equals the given id, i.e. the direct children; the query is
        /// lazy and runs against the live store.
        /// </summary>
        public IQueryable<RSurveyPacketTree> GetSurveyPacketTrees(int packetTreeId)
        {
            return DBManager.GetInstance().All<RSurveyPacketTree>().Where(arg => arg.pid == packetTreeId);
        }

        /// <summary>
        /// SingleOrDefault returns null when no tree has this id and throws when more than one
        /// does; the catch passes that exception on to the caller.
        /// </summary>
        public RSurveyPacketTree GetPacketTree(int pId)
        {
            RSurveyPacketTree packetTree = null;

            var realm = DBManager.GetInstance();

            try
            {
                packetTree = realm.All<RSurveyPacketTree>().SingleOrDefault(t => t.id == pId);
            }
            catch (Exception e)
            {
                throw e;
            }

            return packetTree;
        }

        /// <summary>
        /// Walks lft values upward from left + 1 and returns the first tree found, stepping over
        /// gaps. The walk returns null once left reaches rootRight - 1, so that value and any above
        /// it are never queried. Example: left 3 and rootRight 8 query lft 4, 5 and 6, then return
        /// null without querying 7.
        /// </summary>
        public RSurveyPacketTree GetNextPacketTree(int left, int rootRight)
        {
            // No position strictly inside the bounds remains, e.g. left 7 with rootRight 8, or
            // left at or past rootRight.
            if (left + 1 == rootRight || left == rootRight || left > rootRight)
            {
                return null;
            }

            var realm = DBManager.GetInstance();

            RSurveyPacketTree nextPacketTree = null;

            do
            {
                left = left + 1;
                if (left == rootRight - 1)
                {
                    return null;
                }

                // Each step runs a fresh query on the live store, one query per lft value.
                nextPacketTree = realm.All<RSurveyPacketTree>().FirstOrDefault(pt => pt.lft == left);
            } while (nextPacketTree == null);

            return nextPacketTree;
        }

        /// <summary>
        /// Walks lft values downward, the mirror of GetNextPacketTree. rootLeft itself is still
        /// queried, so the root tree can be returned; null comes only once left drops below
        /// rootLeft. Example: left 5 and rootLeft 1 query lft 4, 3, 2 and 1 in turn.
        /// </summary>
        public RSurveyPacketTree GetPreviousPacketTree(int left, int rootLeft)
        {
            var realm = DBManager.GetInstance();

            RSurveyPacketTree previousPacketTree = null;

            do
            {
                left = left - 1;
                if (left < rootLeft)
                {
                    return null;
                }

                previousPacketTree = realm.All<RSurveyPacketTree>().FirstOrDefault(pt => pt.lft == left);
            } while (previousPacketTree == null);

            return previousPacketTree;
        }

        /// <summary>
        /// Counts the pages of a survey as the packet trees that have at least one question
        /// relation: the root if it has any, plus each tree whose lft lies from rootLeft + 1 to
        /// rootRight - 2, the same range GetNextPacketTree walks. When the bounds leave no inner
        /// position it returns 1 without looking at the root. Example: rootLeft 1 and rootRight 6
        /// check lft 2, 3 and 4 and break at 5.
        /// </summary>
        public int GetPacketsWithQuestionsCount(int rootLeft, int rootRight, RSurveyPacketTree rootPacketTree)
        {
            if (rootLeft + 1 == rootRight || rootLeft == rootRight || rootLeft > rootRight)
            {
                return 1;
            }

            var count = 0;

            // The root counts as a page of its own when questions hang directly on it.
            if (rootPacketTree != null)
            {
                var hasRelations = HasQuestionPacketRelations(rootPacketTree.id);

                if (hasRelations)
                {
                    count++;
                }
            }

            var realm = DBManager.GetInstance();

            RSurveyPacketTree nextPacketTree = null;

            do
            {
                rootLeft = rootLeft + 1;
                if (rootLeft == rootRight - 1)
                {
                    break;
                }

                nextPacketTree = realm.All<RSurveyPacketTree>().FirstOrDefault(pt => pt.lft == rootLeft);

                if (nextPacketTree != null)
                {
                    var hasRelations = HasQuestionPacketRelations(nextPacketTree.id);

                    if (hasRelations)
                    {
                        count++;
                    }
                }
            } while (true);

            Logger.WriteLine("Total pages: " + count);

            return count;
        }

        /// <summary>
        /// True when a tree whose parent is this tree has an lft exactly one above this tree's lft,
        /// i.e. a child that starts right after it. Also false when no tree has this ObjectId.
        /// </summary>
        public bool HasPacketTreeLeftChild(string objectId)
        {
            var hasLeftChild = false;
            var realm = DBManager.GetInstance();

            var packetTree = realm.Find<RSurveyPacketTree>(objectId);

            if (packetTree == null)
            {
                return false;
            }

            if (realm.All<RSurveyPacketTree>().FirstOrDefault(t => t.pid == packetTree.id &&
                                                                   t.lft == packetTree.lft + 1) != null)
            {
                hasLeftChild = true;
            }

            return hasLeftChild;
        }

        /// <summary>
        /// Looks at the tree's own packetTrees list rather than querying by pid, so the result
        /// reflects only what that list holds.
        /// </summary>
        public bool HasSubPacketTree(RSurveyPacketTree packetTree)
        {
            return packetTree.packetTrees != null && packetTree.packetTrees.Any();
        }

        /// <summary>
        /// Packets are linked to trees by sptId, so this returns the packets stored for one tree.
        /// </summary>
        public IQueryable<RSurveyPacket> GetSurveyPacketInTree(int packetTreeId)
        {
            return DBManager.GetInstance().All<RSurveyPacket>().Where(arg => arg.sptId == packetTreeId);
        }

        public bool HasQuestionPacketRelations(int packetTreeId)
        {
            return DBManager.GetInstance().All<RSurveyQuestionPacketRelation>()
                .Any(arg => arg.sptId == packetTreeId);
        }

        /// <summary>
        /// Relations for one tree, sorted by the text of each relation's question.
        /// </summary>
        public IQueryable<RSurveyQuestionPacketRelation> GetQuestionPacketRelations(int packetTreeId)
        {
            return DBManager.GetInstance().All<RSurveyQuestionPacketRelation>()
                .Where(arg => arg.sptId == packetTreeId).OrderBy(arg => arg.question.text);
        }

        /// <summary>
        /// Falls back to "not found" when no packet has this sptId, and also when SingleOrDefault
        /// throws because several do; in that case the exception is only logged.
        /// </summary>
        public string GetSurveyPacketName(int sptId)
        {
            var packetName = "not found";

            var realm = DBManager.GetInstance();

            try
            {
                var packet = realm.All<RSurveyPacket>().SingleOrDefault(p => p.sptId == sptId);

                if (packet != null)
                {
                    packetName = packet.name;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                return packetName;
            }

            return packetName;
        }

        /// <summary>
        /// Builds the chain of packet names from just below rootId down to sptId by following pid
        /// links upward and inserting each parent's name at the front. The root's own name is never
        /// included, and null is returned when sptId is the root itself. -1 ends the walk; it is
        /// set when the parent is the root or when a tree or its parent is missing.
        /// </summary>
        public List<string> GetAllParentPacketNames(int sptId, int rootId)
        {
            if (sptId == rootId)
            {
                return null;
            }

            var result = new List<string>
            {
                GetSurveyPacketName(sptId)
            };

            var realm = DBManager.GetInstance();

            var id = sptId;

            // Example with rootId 1 and the chain 1, 5, 9: for sptId 9 the list starts as [name of
            // 9]; tree 9 has pid 5, so the name of 5 is inserted in front and id becomes 5; tree 5
            // has pid 1, the root, so the walk ends with [name of 5, name of 9].
            while (id != -1 && id != rootId)
            {
                var packetTree = realm.All<RSurveyPacketTree>().FirstOrDefault(t => t.id == id);

                if (packetTree != null)
                {
                    var parentId = packetTree.pid;

                    if (parentId == rootId)
                    {
                        id = -1;
                        continue;
                    }

                    var parentPacketTree = realm.All<RSurveyPacketTree>().FirstOrDefault(t => t.id == parentId);

                    if (parentPacketTree != null)
                    {
                        result.Insert(0, GetSurveyPacketName(parentPacketTree.id));
                        id = parentId;
                    }
                    else
                    {
                        id = -1;
                    }
                }
                else
                {
                    id = -1;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when the question has no packet relation; a question related to several
        /// packets yields the first relation found.
        /// </summary>
        public int GetPacketTreeIdByQuestionId(int questionId)
        {
            var packetId = 0;
            var packetRelation = DBManager.GetInstance().All<RSurveyQuestionPacketRelation>()
                .FirstOrDefault(arg => arg.sqId == questionId);

            if (packetRelation != null)
            {
                packetId = packetRelation.sptId;
            }

            return packetId;
        }

        /// <summary>
        /// Checks the single question named by questionId: false when the id does not parse as an
        /// int or no such question is stored, true for an optional question, and for a mandatory
        /// one true only when a selected response exists for it within this suagId.
        /// </summary>
        public static bool CheckMandatoryQuestions(string questionId, int suagId)
        {
            var qId = 0;

            var allMandatoryQuestionsAnswered = false;

            if (int.TryParse(questionId, out qId))
            {
                var realm = DBManager.GetInstance();

                var question = realm.All<RSurveyQuestion>().FirstOrDefault(q => q.id == qId);

                if (question != null)
                {
                    if (!question.optional)
                    {
                        var answers = realm.All<RSurveyUserResponse>()
                            .Where(arg => arg.sqId == qId && arg.suagId == suagId && arg.saSelected);

                        if (answers != null && answers.Any())
                        {
                            allMandatoryQuestionsAnswered = true;
                        }
                    }
                    else
                    {
                        allMandatoryQuestionsAnswered = true;
                    }
                }
            }

            return allMandatoryQuestionsAnswered;
        }

        /// <summary>
        /// Chooses the saId for a response that has no concrete answer, as UpdateQuestionComment
        /// uses it: -2 for std or mc questions whose answerField is duty or y, -1 for free
        /// questions whose answerField is n, and 0 in every other case, including unknown types.
        /// </summary>
        public int GetMagicNumberQuestionAnswerId(RSurveyQuestion question)
        {
            var magicAnswerNumber = 0;

            if (question.type == "std" || question.type == "mc")
            {
                if (question.answerField == "duty" || question.answerField == "y")
                {
                    magicAnswerNumber = -2;
                }
            }
            else if (question.type == "free")
            {
                if (question.answerField == "n")
                {
                    magicAnswerNumber = -1;
                }
            }

            return magicAnswerNumber;
        }

        /// <summary>
        /// Stores a comment on a question as its userRespond, creating the response on first use
        /// and afterwards updating text, selection and ptaEffective. Returns without writing for a
        /// null question or one no longer valid in Realm, since writing to a removed object would
        /// throw.
        /// </summary>
        public void UpdateQuestionComment(RSurveyQuestion question, string text, bool selected, int suagId)
        {
            if (question == null) return;

            if (!question.IsValid) return;

            var realm = DBManager.GetInstance();

            // The packet tree id is 0 when the question has no relation, and is stored as it is.
            var packetTreeId = GetPacketTreeIdByQuestionId(question.id);
            var magicAnswerNumber = GetMagicNumberQuestionAnswerId(question);

            realm.Write(() =>
            {
                if (question.userRespond == null)
                {
                    // The new response gets id 0 and a random GUID as ObjectId, its Realm key;
                    // realm.Add returns the managed object, which is then linked to the question.
                    question.userRespond = realm.Add(new RSurveyUserResponse
                    {
                        ObjectId = Guid.NewGuid().ToString(),
                        id = 0,
                        suaId = question.suaId,
                        sqId = question.id,
                        sptId = packetTreeId,
                        suagId = suagId,
                        uid = question.ptaUserid,
                        saSelected = selected,
                        saId = magicAnswerNumber,
                        saAnswerText = text,
                        ptaEffective = DateFormatter.GetPtaEffectiveTime()
                    });
                }
                else
                {
                    // An existing response is changed in place, so its ObjectId and ids stay the
                    // same across edits.
                    question.userRespond.saSelected = selected;
                    question.userRespond.saAnswerText = text;
                    question.userRespond.ptaEffective = DateFormatter.GetPtaEffectiveTime();
                }
            });
        }

        /// <summary>
        /// Creates or updates the response attached to one answer and returns that response's
        /// ObjectId. Nothing is written and an empty string is returned when no question has the
        /// answer's sqId or that question has no packet relation, since the response needs the
        /// packet tree id. UpdateMeasureAnswer and UpdateAttachmentAnswer use the returned id to
        /// find the response again.
        /// </summary>
        public string UpdateAnswer(RSurveyAnswer rSurveyAnswer, string userResponseText, bool answerSelected,
            int suagId)
        {
            var userResponseObjectId = "";
            var realm = DBManager.GetInstance();

            var question = realm.All<RSurveyQuestion>().FirstOrDefault(q => q.id == rSurveyAnswer.sqId);

            if (question != null)
            {
                RSurveyQuestionPacketRelation packetRelation = null;

                packetRelation = realm.All<RSurveyQuestionPacketRelation>()
                    .FirstOrDefault(p => p.sqId == question.id);

                if (packetRelation != null)
                {
                    realm.Write(() =>
                    {
                        if (rSurveyAnswer.userRespond == null)
                        {
                            // Captured inside the write so the caller can look the new response up
                            // later by its key.
                            userResponseObjectId = Guid.NewGuid().ToString();
                            rSurveyAnswer.userRespond = realm.Add(new RSurveyUserResponse
                            {
                                ObjectId = userResponseObjectId,
                                id = 0,
                                suagId = suagId,
                                saId = rSurveyAnswer.id,
                                suaId = question.suaId,
                                sqId = rSurveyAnswer.sqId,
                                sptId = packetRelation.sptId,
                                uid = question.ptaUserid,
                                saAnswerText = userResponseText,
                                saSelected = answerSelected,
                                ptaEffective = DateFormatter.GetPtaEffectiveTime()
                            });
                        }
                        else
                        {
                            rSurveyAnswer.userRespond.saSelected = answerSelected;
                            rSurveyAnswer.userRespond.saAnswerText = userResponseText;
                            rSurveyAnswer.userRespond.ptaEffective = DateFormatter.GetPtaEffectiveTime();

                            userResponseObjectId = rSurveyAnswer.userRespond.ObjectId;
                        }
                    });
                }
            }

            return userResponseObjectId;
        }

        /// <summary>
        /// Marks the answer selected with empty text, then links the measure with this ObjectId to
        /// the resulting response through a new RSurveyMeasureRelation. Returns true only when both
        /// the measure and the response are found and the relation is written; otherwise the answer
        /// stays selected but no measure is linked.
        /// </summary>
        public bool UpdateMeasureAnswer(RSurveyAnswer answer, string measureObjectId, int suagId)
        {
            var success = false;

            var userResponseObjectId = UpdateAnswer(answer, string.Empty, true, suagId);
            var realm = DBManager.GetInstance();
            var measure = realm.Find<RMeasureDetail>(measureObjectId);

            if (measure != null)
            {
                var userResponse = realm.Find<RSurveyUserResponse>(userResponseObjectId);

                if (userResponse != null)
                {
                    realm.Write(() =>
                    {
                        var surMeasureObjectId = Guid.NewGuid().ToString();

                        // The relation copies the measure's id, title and status and keeps
                        // measureObjectId; DeleteMeasureRelation later matches relations by that
                        // gmId.
                        var measureRelation = new RSurveyMeasureRelation
                        {
                            ObjectId = surMeasureObjectId,
                            id = measure.areaId,
                            gmId = measure.id,
                            gmTitle = measure.title,
                            gmStatus = measure.status,
                            surId = 0,
                            surTable = "surUserResponse",
                            ptaCreated = DateFormatter.GetPtaEffectiveTime(),
                            ptaEffective = DateFormatter.GetPtaEffectiveTime(),
                            ptaEnd = null,
                            MeasureObjectId = measureObjectId
                        };

                        realm.Add(measureRelation);
                        // Adding to the response's list as well as to the store is what ties the
                        // relation to this response.
                        userResponse.measureRelations.Add(measureRelation);
                        success = true;
                    });
                }
            }

            return success;
        }

        /// <summary>
        /// Removes only the first relation whose gmId matches, in its own transaction, and returns
        /// true; returns false when none matches. Other relations with the same gmId are kept.
        /// </summary>
        public bool DeleteMeasureRelation(int gmId, IEnumerable<RSurveyMeasureRelation> relations)
        {
            foreach (var relation in relations)
            {
                if (relation.gmId == gmId)
                {
                    Logger.WriteLine("Deleting measure relation .. " + relation.gmTitle);

                    var realm = DBManager.GetInstance();

                    using (var transaction = realm.BeginWrite())
                    {
                        realm.Remove(relation);

                        transaction.Commit();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks the answer selected with empty text, then adds the attachment to, or removes it
        /// from, that answer's response. Removing also deletes the attachment object from the
        /// store; this method does not touch its local file. Returns true once the write is done,
        /// false when the attachment or response is not found.
        /// </summary>
        public bool UpdateAttachmentAnswer(RSurveyAnswer answer, string surveyAttachmentObjectId, int suagId,
            bool added)
        {
            var success = false;

            var userResponseObjectId = UpdateAnswer(answer, string.Empty, true, suagId);
            var realm = DBManager.GetInstance();

            var surveyAttachment = realm.Find<RAttachment>(surveyAttachmentObjectId);

            if (surveyAttachment != null)
            {
                var userResponse = realm.Find<RSurveyUserResponse>(userResponseObjectId);

                if (userResponse != null)
                {
                    realm.Write(() =>
                    {
                        if (added)
                        {
                            Console.WriteLine("SurveyManager ADD");
                            userResponse.attachments.Add(surveyAttachment);
                        }
                        else
                        {
                            Console.WriteLine("SurveyManager DELETE");
                            userResponse.attachments.Remove(surveyAttachment);
                            realm.Remove(surveyAttachment);
                        }
                    });

                    success = true;

                    Console.WriteLine("UserRespond attachment count: " + userResponse.attachments.Count);
                }
            }

            return success;
        }

        /// <summary>
        /// Uploads the end action for this group id and returns the server response unchanged.
        /// </summary>
        public async Task<SamResponse> SendSurveyEnd(int surveyId)
        {
            var response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                var parameterList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_SURVEY_END),
                    new KeyValuePair<string, string>("groupId", surveyId.ToString())
                };

                response = await RequestFactory.Create(RequestType.Default)
                    .Upload<SurveyCommonResponse>(API_SURVEY_IDENTIFIER, parameterList);
            }

            return response;
        }

        /// <summary>
        /// Undoes the link of an attachment whose upload failed: it is removed from the first
        /// response that holds it, then from the matching attachment view's model. When no response
        /// holds it, or no SurveyAttachmentView is found for the response's saId and sqId, the
        /// method returns early and the attachment object stays in the store.
        /// </summary>
        private void HandleAttachmentDeleteAfterFailedUpload(RAttachment attachment,
            List<RSurveyUserResponse> userResponses, SurveyViewHelper viewHelper)
        {
            var userResponse = userResponses.FirstOrDefault(arg => arg.attachments.Contains(attachment));

            if (userResponse == null)
            {
                return;
            }

            var realm = DBManager.GetInstance();

            realm.Write(() => { userResponse.attachments.Remove(attachment); });

            var surveyAttachmentView = viewHelper.FindSurveyAttachmentViewByAnswerId(userResponse.saId,
                userResponse.sqId);

            if (!(surveyAttachmentView is SurveyAttachmentView))
            {
                return;
            }

            (surveyAttachmentView as SurveyAttachmentView).RemoveAttachmentFromViewModel(attachment);

            // The file is removed first; if that fails, the Realm object is kept, so its LocalPath
            // stays recorded.
            if (AttachmentManager.Instance.TryToDeleteFile(attachment.LocalPath))
            {
                using (var transaction = realm.BeginWrite())
                {
                    realm.Remove(attachment);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Uploads the attachments of the selected responses in one suagId and packet tree that are
        /// not yet marked AlreadyHandled, then invokes callback. On a failed upload each failed
        /// attachment is unlinked through HandleAttachmentDeleteAfterFailedUpload. Every branch
        /// here passes true to callback, so a caller learns of failures only through the
        /// attachments that were removed.
        /// </summary>
        public async Task HandleSurveyAttachments(int suagId, int packetTreeId, Layout<View> loadingView,
            SurveyViewHelper viewHelper, Func<bool, Task> callback)
        {
            var realm = DBManager.GetInstance();
            // The query is lazy; each ToList below takes a snapshot of its current results.
            var userResponses = realm
                .All<RSurveyUserResponse>()
                .Where(arg =>
                    arg.suagId == suagId && arg.saSelected == true && arg.sptId == packetTreeId);

            if (userResponses.Any())
            {
                // Also sets RelatedObjectType on every attachment found, one write each, before
                // filtering.
                var attachments = GetAttachmentsInUserResponse(userResponses.ToList());

                if (attachments != null && attachments.Any())
                {
                    var notHandledAttachments = GetNotHandledAttachments(attachments);

                    if (notHandledAttachments.Any())
                    {
                        await AttachmentManager.Instance.UploadAttachments(notHandledAttachments, loadingView,
                            (success, failedAttachments) =>
                            {
                                if (!success)
                                {
                                    foreach (var attachment in failedAttachments)
                                    {
                                        HandleAttachmentDeleteAfterFailedUpload(attachment,
                                            userResponses.ToList(), viewHelper);
                                    }

                                    callback?.Invoke(true);
                                }
                                else
                                {
                                    callback?.Invoke(true);
                                }
                            });
                    }
                    else
                    {
                        callback?.Invoke(true);
                    }
                }
                else
                {
                    callback?.Invoke(true);
                }
            }
            else
            {
                callback?.Invoke(true);
            }
        }

        /// <summary>
        /// Sends the selected responses of one suagId and packet tree as a JSON array in the object
        /// parameter of the save action. Each response's ptaEffective is set to now first, in its
        /// own write, so the uploaded value matches the store. With no matching responses nothing
        /// is sent and success is reported; when downloads are not permitted an unsent SamResponse
        /// is returned.
        /// </summary>
        public async Task<SamResponse> SendSurveyResultByPacketTreeId(int suagId, int packetTreeId, ContentView infoView)
        {
            var response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                var realm = DBManager.GetInstance();
                var userResponses = realm
                    .All<RSurveyUserResponse>()
                    .Where(arg =>
                        arg.suagId == suagId && arg.saSelected == true && arg.sptId == packetTreeId);

                if (userResponses.Any())
                {
                    // Built by concatenation: each ToJson result is followed by a comma, then the
                    // last comma is cut and the bracket closed. Example: two responses a and b
                    // give "[a,b," then "[a,b" then "[a,b]".
                    var sendObject = "[";

                    foreach (var userResponse in userResponses)
                    {
                        realm.Write(() =>
                        {
                            userResponse.ptaEffective = DateFormatter.GetPtaEffectiveTime();
                        });


                        sendObject += userResponse.ToJson();
                        sendObject += ",";
                    }

                    if (sendObject.Length > 1)
                    {
                        //Remove last comma
                        sendObject = sendObject.Remove(sendObject.Length - 1);
                    }

                    sendObject += "]";

                    Console.WriteLine(sendObject);

                    var parameterList = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_SAVE_USER_RESPOND),
                        new KeyValuePair<string, string>("object", sendObject)
                    };

                    // The overlay, when given, shows a saving message during the upload; any other
                    // view type is ignored.
                    var infoOverlayView = infoView as InfoOverlayView;

                    if (infoOverlayView != null)
                    {
                        infoOverlayView.ViewModel.InfoText = Localize.GetString("survey_info_text_saving_answers");
                    }

                    response = await RequestFactory.Create(RequestType.Default)
                        .Upload<SurveyCommonResponse>(API_SURVEY_IDENTIFIER,
                            parameterList);
                }
                else
                {
                    response.Success = true;
                }
            }

            return response;
        }

        /// <summary>
        /// Returns, for each response that has attachments, that response's attachment list, after
        /// setting RelatedObjectType on every attachment in a write per attachment. The result is a
        /// deferred LINQ query over the given list, so it is evaluated again each time it is
        /// enumerated, as GetNotHandledAttachments does.
        /// </summary>
        private IEnumerable<IList<RAttachment>> GetAttachmentsInUserResponse(
            List<RSurveyUserResponse> userResponses)
        {
            var attachments = userResponses.Where(userResponse =>
                userResponse.attachments != null && userResponse.attachments.Any()).Select(
                userResponse => userResponse.attachments);

            foreach (var attachmentList in attachments)
            {
                foreach (var attachment in attachmentList)
                {
                    DBManager.GetInstance().Write(() =>
                    {
                        attachment.RelatedObjectType = "RSurveyUserResponse";
                    });
                }
            }

            return attachments;
        }

        /// <summary>
        /// Flattens the lists and keeps the attachments not yet marked AlreadyHandled, in their
        /// original order; an empty result means nothing needs uploading.
        /// </summary>
        private List<RAttachment> GetNotHandledAttachments(IEnumerable<IList<RAttachment>> attachments)
        {
            var notHandledList = new List<RAttachment>();

            foreach (var attachmentList in attachments)
            {
                foreach (var attachment in attachmentList)
                {
                    if (!attachment.AlreadyHandled)
                    {
                        notHandledList.Add(attachment);
                    }
                }
            }

            return notHandledList;
        }

        /// <summary>
        /// Makes sure the detail tree for an assignment or adhoc survey is in the store. Details
        /// are downloaded when no root with the survey's id exists or the record's
        /// DetailsLoadedFromSam flag is false, and the flag is set after a successful download.
        /// Because LoadSurveyDetails clears all detail tables, another survey's flag can stay true
        /// while its root is gone, which the missing-root test catches. Any other type fails with a
        /// message.
        /// </summary>
        private async Task<(bool success, string message)> CheckSurveyDetailsData<T>(T survey)
        {
            var realm = DBManager.GetInstance();
            var surveyId = 0;

            if (typeof(T) == typeof(RSurveyAssignment))
            {
                var assignment = survey as RSurveyAssignment;

                if (assignment == null)
                {
                    return (false, "no survey assignment object");
                }

                var detailsLoadedFromSam = false;

                surveyId = assignment.id;
                detailsLoadedFromSam = assignment.DetailsLoadedFromSam;

                var rootObject = realm.All<RSurveyDetailRoot>().FirstOrDefault(r => r.id == surveyId);

                // Equivalent to: root missing, or flag not set.
                if (rootObject == null || rootObject != null && !detailsLoadedFromSam)
                {
                    Logger.WriteLine("No details available -> load from sam");

                    var responseSurveyDetail = await Instance.LoadSurveyDetails(surveyId);

                    if (!responseSurveyDetail.Success)
                    {
                        return (false, responseSurveyDetail.Message);
                    }

                    Logger.WriteLine("details load from sam->success");
                    // The flag is written only after success, so a failed download is tried again
                    // the next time the survey is opened.
                    realm.Write(() => { assignment.DetailsLoadedFromSam = true; });

                    return (true, "");
                }

                return (true, "");
            }

            if (typeof(T) == typeof(RSurveyAdhocCreated))
            {
                var adhoc = survey as RSurveyAdhocCreated;

                if (adhoc == null)
                {
                    return (false, "no survey adhoc created object");
                }


                var detailsLoadedFromSam = false;

                surveyId = adhoc.id;
                detailsLoadedFromSam = adhoc.DetailsLoadedFromSam;

                Logger.WriteLine("try to find survey details from rSurveyAdhocCreated with id: " +
                                 surveyId);

                var rootObject = realm.All<RSurveyDetailRoot>().FirstOrDefault(r => r.id == surveyId);

                if (rootObject == null || rootObject != null && !detailsLoadedFromSam)
                {
                    Logger.WriteLine("No details available -> load from sam");
                    var responseSurveyDetail = await Instance.LoadSurveyDetails(surveyId);

                    if (!responseSurveyDetail.Success)
                    {
                        return (false, responseSurveyDetail.Message);
                    }

                    Logger.WriteLine("details load from sam->success");
                    realm.Write(() => { adhoc.DetailsLoadedFromSam = true; });

                    return (true, "");
                }

                Logger.WriteLine("already downloaded details -> return true");

                return (true, "");
            }

            return (false, "no survey assignment object or no survey created object");
        }

        /// <summary>
        /// confirm selects the confirm or nonconfirm action; both go to the confirmation endpoint
        /// with the same group id parameter.
        /// </summary>
        public async Task<SamResponse> HandleSurveyConfirmation(bool confirm, int surveyId)
        {
            var response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                var parameterList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", confirm ? REQUEST_CONFIRM : REQUEST_NOT_CONFIRM),
                    new KeyValuePair<string, string>("groupId", surveyId.ToString())
                };

                response = await RequestFactory.Create(RequestType.Default)
                    .Upload<SurveyCommonResponse>(API_SURVEY_CONFIRMATION_IDENTIFIER, parameterList);
            }

            return response;
        }

        /// <summary>
        /// Downloads the PDF of a finished survey into the attachment folder. On success the
        /// response's Message is replaced by the saved file path, so callers read the path from
        /// Message; on failure Message keeps whatever the request returned.
        /// </summary>
        public async Task<SamResponse> DownloadPdf(int surveyId)
        {
            var samResponse = new SamResponse();

            if (await IsDownloadPermitted())
            {
                var parameterList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_GET_PDF),
                    new KeyValuePair<string, string>("groupId", surveyId.ToString())
                };

                // Each download gets a file name from the current sortable time rather than one
                // fixed name per survey.
                var path = FilePathManager.GetAttachmentPath() + "survey_" + DateFormatter.GetTimeNowSortable() +
                           ".pdf";

                samResponse = await RequestFactory.Create(RequestType.File)
                    .HandleFileDownload(API_SURVEY_IDENTIFIER, path, parameterList);

                if (samResponse.Success)
                {
                    samResponse.Message = path;
                }
            }

            return samResponse;
        }
    }
}
