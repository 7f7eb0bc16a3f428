/*
 * Sends group confirmations, each assigning a topic to a list of user ids, to the server, and
 * downloads the group topic list. UploadData posts at once when upload is permitted. Otherwise,
 * unless the call is a queue replay, it stores the record in Realm and registers it with
 * QueueManager under the assign action so it can be sent later. LoadTopicData skips the network in
 * forced offline mode and reports whether stored RGroupTopic records exist. The class also maps
 * duration unit codes to localized labels and back, for form input.
 */
using LocalizationPortableLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public class InstructionGroupConfirmationManager : RealmDataManager
    {
        public const string API_IDENTIFIER = "Training_TopicGroup";
        private const string ACTION_ASSIGN = "assign";
        private const string ACTION_GET_GROUP_TOPIC_LIST = "getGroupTopicList";

        public const string DURATION_UNIT_MINUTES = "i";
        public const string DURATION_UNIT_DAYS = "d";
        public const string DURATION_UNIT_HOURS = "h";

        /// <summary>
        /// Maps a unit code to its localized label. Both dictionaries are built once when the type
        /// is initialized, so the labels follow the language active at that moment.
        /// </summary>
        public static Dictionary<string, string> DurationLocalizeUnits { get; } = new Dictionary<string, string>
        {
            {DURATION_UNIT_MINUTES, Localize.GetString("group_confirm_form_unit_minutes")},
            {DURATION_UNIT_HOURS, Localize.GetString("group_confirm_form_unit_hours")},
            {DURATION_UNIT_DAYS, Localize.GetString("group_confirm_form_unit_days")}
        };

        /// <summary>
        /// This is the reverse of DurationLocalizeUnits, turning a chosen label back into its code.
        /// Adding duplicate keys throws, so the three localized labels must differ.
        /// </summary>
        public static Dictionary<string, string> DurationUnits { get; } = new Dictionary<string, string>
        {
            {Localize.GetString("group_confirm_form_unit_minutes"), DURATION_UNIT_MINUTES},
            {Localize.GetString("group_confirm_form_unit_hours"), DURATION_UNIT_HOURS},
            {Localize.GetString("group_confirm_form_unit_days"), DURATION_UNIT_DAYS}
        };

        private static InstructionGroupConfirmationManager _instance;
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Double-checked locking: the second null check inside the lock stops two racing threads
        /// from each creating an instance.
        /// </summary>
        public static InstructionGroupConfirmationManager Instance
        {
            get
            {
                if (_instance != null) return _instance;

                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new InstructionGroupConfirmationManager();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// When isQueueRequest is true, the queue is replaying the item. If upload is still not
        /// permitted in that case, neither branch runs and an empty response comes back, so the
        /// record is neither stored nor queued a second time.
        /// </summary>
        public async Task<SamResponse> UploadData(RGroupConfirmationTmp groupConfirmationTmpData, bool isQueueRequest = false)
        {
            var response = new SamResponse();

            if (await IsUploadPermitted(isQueueRequest))
            {
                var serializedIdArray = "["; //part of workaround
                // Each id is appended followed by a comma. For UserIds {4, 7}, the string grows
                // "[" → "[4," → "[4,7,". The following lines then make it "[4,7]".
                foreach (var uid in groupConfirmationTmpData.UserIds)
                {
                    serializedIdArray = $"{serializedIdArray}{uid},";
                }

                if (serializedIdArray.Length <= 1) // clips first cut off <= 1  is with out brackets
                {
                    // With no ids the string is still just "[", so the method stops here. The
                    // request is never sent and Success keeps its default.
                    return new SamResponse { Message = "no user ids found" };
                }
                // Drops the trailing comma left by the loop before the bracket is closed.
                serializedIdArray = serializedIdArray.Substring(0, serializedIdArray.Length - 1);
                serializedIdArray += "]";// part of workaround

                // UgCostFactor uses the invariant culture so the decimal separator is always '.',
                // and TgroupAffirm is written as lowercase "true"/"false" rather than
                // bool.ToString's "True"/"False". The userIds value is the bracketed list built
                // above.
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", ACTION_ASSIGN),
                    new KeyValuePair<string, string>("ugId", groupConfirmationTmpData.UgId.ToString()),
                    new KeyValuePair<string, string>("tId", groupConfirmationTmpData.UtTid),

                    new KeyValuePair<string, string>("ugLast", groupConfirmationTmpData.UgLast),

                    new KeyValuePair<string, string>("ugInstructor", groupConfirmationTmpData.UgInstructor),
                    new KeyValuePair<string, string>("ugInstructorOptOrgName", groupConfirmationTmpData.UgInstructorOptOrgName),
                    new KeyValuePair<string, string>("ugOrganizer", groupConfirmationTmpData.UgOrganizer),

                    new KeyValuePair<string, string>("ugTargettime", groupConfirmationTmpData.UgTargetTime.ToString()),
                    new KeyValuePair<string, string>("ugTargetTimeUnit", groupConfirmationTmpData.UgTargetTimeUnit),
                    new KeyValuePair<string, string>("ugCostfactor", groupConfirmationTmpData.UgCostFactor.ToString(CultureInfo.InvariantCulture)),

                    new KeyValuePair<string, string>("ugInfo1", groupConfirmationTmpData.UgInfo1),
                    new KeyValuePair<string, string>("tGroupAffirm", groupConfirmationTmpData.TgroupAffirm ? "true" : "false"),

                    new KeyValuePair<string, string>("userIds", serializedIdArray)
                };

                response = new SamResponse();
                try
                {
                    // Any exception is turned into a response with Success=false and the exception
                    // message, so this path does not throw.
                    response = await RequestFactory.Create(RequestType.Default)
                            .Upload(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    response.Success = false;
                    response.Message = e.Message;
                }
            }
            else if (!isQueueRequest)
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    // The record is written with update: false before it is queued. If the write
                    // throws, for example on an existing primary key, QueueManager is never called
                    // and the fixed error message is returned.
                    realm.Write(() =>
                    {
                        realm.Add(groupConfirmationTmpData, update: false);
                    });

                    QueueManager.AddItem(groupConfirmationTmpData, ACTION_ASSIGN, API_IDENTIFIER);
                    // Success is true here even though nothing has reached the server yet. The
                    // message tells the user the item was queued.
                    response.Message = Localize.GetString("added_to_queue");
                    response.Success = true;
                }
                catch (Exception)
                {
                    response.Message = "Error - Could not store group confirmation data object";
                }
            }

            return response;
        }


        /// <summary>
        /// The request is not wrapped in try/catch, so exceptions reach the caller. No
        /// download-permission check is made either.
        /// </summary>
        public async Task<SamResponse> LoadTopicData()
        {

            if (QueueManager.IsForcedOfflineModeOn())
            {
                // In forced offline mode, success simply means that at least one RGroupTopic is
                // already stored.
                var any = DBManager.GetInstance().All<RGroupTopic>().Any();
                return new SamResponse { Success = any, Message = any ? string.Empty : "no offline data available" };
            }

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_GET_GROUP_TOPIC_LIST)
            };

            return await RequestFactory.Create(RequestType.Default).Download<RGroupTopic>(API_IDENTIFIER, parameters);
        }
    }
}
