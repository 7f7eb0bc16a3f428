/*
 * Sends user comments to the server and builds the context data that goes with them. UploadComment
 * posts a JSON string as a create action through the default request type. The
 * GetDetailsDictionary methods each return a list of small dictionaries, each holding one "key"
 * entry and one "value" entry, describing where a comment was written: before, during or after
 * execution, or for a survey. The survey variant also reads the current user and fails when none
 * exists. The class is a lazily created singleton reached through Instance.
 */
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quaveTix.Manager.data.comment
{
    public class CommentManager
    {
        private CommentManager() { }

        /// <summary>
        /// Volatile so that the unlocked read in Instance only sees a fully constructed object.
        /// </summary>
        private static volatile CommentManager _instance;
        private static readonly object SyncRoot = new Object();
        /// <summary>
        /// Endpoint identifier passed to Upload for comment creation.
        /// </summary>
        private const string API_IDENTIFIER = "Message_Message";
        
        public static CommentManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                // The second null check inside the lock stops two racing threads from each
                // creating an instance.
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new CommentManager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The json string is sent unchanged as the "object" form field next to action=create; the
        /// response from Upload is returned without any status check here.
        /// </summary>
        public async Task<SamResponse> UploadComment(string json)
        {
            List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", "create"),
                new KeyValuePair<string, string>("object", json)
            };

            SamResponse result = await RequestFactory.Create(RequestType.Default)
                .Upload<CommentUploadResponse>(API_IDENTIFIER, formData);

            return result;
        }
        
        public const string AREA_INSTRUCTION = "usertopic";
        public const string AREA_SURVEY = "survey";
        private const string INSTRUCTION_KEY_UT_ID = "utId";
        private const string INSTRUCTION_KEY_TOPIC_ID = "topicId";
        private const string INSTRUCTION_KEY_PAGE_ID = "pageId";
        private const string INSTRUCTION_KEY_PAGE = "page";
        private const string INSTRUCTION_KEY_UT_THREAD_STARTED = "utThreadStart";
        private const string INSTRUCTION_KEY_AREA = "area";
        /// <summary>
        /// Area values: general is used before execution, all during execution and test after
        /// execution.
        /// </summary>
        private const string INSTRUCTION_VALUE_AREA_GENERAL = "general";
        private const string INSTRUCTION_VALUE_AREA_ALL = "all";
        private const string INSTRUCTION_VALUE_AREA_TEST = "test";
        
        private const string SURVEY_KEY_SPT_ID = "sptId";
        private const string SURVEY_KEY_SUA_ASSIGN_U_ID = "suaAssignUid";

        /// <summary>
        /// Returns six entries in a fixed order; example: (3, 8, 12, 2) gives utId=3, topicId=8,
        /// pageId=12, page=2, area=all, utThreadStart=true.
        /// </summary>
        public List<Dictionary<string, object>> GetDetailsDictionary_TypeDuringExecution(int utId, int tId, int pageId, int currentPage)
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_UT_ID},
                    {"value", utId}
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_TOPIC_ID},
                    {"value", tId}
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_PAGE_ID},
                    {"value", pageId}
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_PAGE},
                    {"value", currentPage }
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_AREA},
                    {"value", INSTRUCTION_VALUE_AREA_ALL }
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_UT_THREAD_STARTED},
                    {"value", true }
                }
            };
        }

        /// <summary>
        /// Returns three entries; example: utId 7 gives utId=7, area=general, utThreadStart=true.
        /// </summary>
        public List<Dictionary<string, object>> GetDetailsDictionary_TypeBeforeExecution(int utId)
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_UT_ID},
                    {"value", utId}
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_AREA},
                    {"value", INSTRUCTION_VALUE_AREA_GENERAL }
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_UT_THREAD_STARTED},
                    {"value", true }
                }
            };
        }

        /// <summary>
        /// Returns four entries; example: (7, 4) gives utId=7, topicId=4, area=test,
        /// utThreadStart=true.
        /// </summary>
        public List<Dictionary<string, object>> GetDetailsDictionary_TypeAfterExecution(int utId, int tId)
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_UT_ID},
                    {"value", utId}
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_TOPIC_ID},
                    {"value", tId}
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_AREA},
                    {"value", INSTRUCTION_VALUE_AREA_TEST }
                },
                new Dictionary<string, object>{
                    {"key", INSTRUCTION_KEY_UT_THREAD_STARTED},
                    {"value", true }
                }
            };
        }

        /// <summary>
        /// Unlike the other builders this one reads the stored user, so it can throw; example:
        /// sptId 5 with user Id 42 gives sptId=5, suaAssignUid=42.
        /// </summary>
        public List<Dictionary<string, object>> GetDetailsDictionary_TypeSurvey(int sptId)
        {
            // A new UserManager is created on each call rather than kept in a field.
            Core.UserManager userManager = new Core.UserManager();
            Core.RUser user = userManager.GetUser();

            // A plain Exception with the message "User not found" is thrown, so callers must catch
            // the general type.
            if (user == null)
            {
                throw new Exception("User not found");
            }

            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>{
                    {"key", SURVEY_KEY_SPT_ID},
                    {"value", sptId}
                },
                new Dictionary<string, object>{
                    {"key", SURVEY_KEY_SUA_ASSIGN_U_ID},
                    {"value", user.Id}
                }
            };
        }
    }
}
