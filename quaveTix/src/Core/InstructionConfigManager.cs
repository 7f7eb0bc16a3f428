/*
 * Downloads the training configuration from the server and answers yes/no questions about it from
 * the local Realm database. LoadConfig requests every configuration record as
 * RInstructionConfigSystem. The query methods read the first stored RInstructionConfigSystem,
 * RInstructionConfigTopic or RInstructionConfigConfirmGroup record, so their answers depend only
 * on what is in the database at call time. When nothing is stored, each query falls back to a
 * fixed default: false for every query except confirmation, which defaults to true. The class is
 * reached through one lazily created shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Training;
using quaveTix.Models.Training.Config;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public class InstructionConfigManager : RealmDataManager

    {
        private const string API_TRAINING_CONFIG_IDENTIFIER = "Training_Configuration";
        private const string REQUEST_TRAINING_CONFIG_GET_ALL = "getAll";

        private static InstructionConfigManager _instance;
        private static readonly object SyncRoot = new object();

        private InstructionConfigManager()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock once the instance exists, and
        /// the second check inside the lock stops two threads that both saw null from each creating
        /// an instance.
        /// </summary>
        public static InstructionConfigManager Instance
        {
            get
            {
                if (_instance != null) return _instance;

                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new InstructionConfigManager();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// When download is not permitted, an empty SamResponse is returned and no request is made.
        /// Exceptions from the request are logged and their message is copied into the response, so
        /// this method reports failures instead of throwing.
        /// </summary>
        public async Task<SamResponse> LoadConfig()
        {
            var samResponse = new SamResponse();

            if (!await IsDownloadPermitted()) return samResponse;

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", REQUEST_TRAINING_CONFIG_GET_ALL)
            };

            try
            {
                // The request is flagged as an initial download and sends only action=getAll.
                samResponse = await RequestFactory.Create(RequestType.Default).SetIsInitialDownload(true)
                    .Download<RInstructionConfigSystem>(API_TRAINING_CONFIG_IDENTIFIER, parameters);
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                samResponse.Message = e.Message;
            }

            return samResponse;
        }

        /// <summary>
        /// Yields true only when a record exists, its Config and Comment sections are non-null, and
        /// Comment.Active is set. With no stored record, it yields false.
        /// </summary>
        public bool IsCommentEnabled()
        {
            var commentEnabled = false;

            var instructionConfig = DBManager.GetInstance().All<RInstructionConfigSystem>().FirstOrDefault();

            if (instructionConfig?.Config?.Comment != null && instructionConfig.Config.Comment.Active)
            {
                commentEnabled = true;
            }

            return commentEnabled;
        }

        /// <summary>
        /// Requires both the master comment switch and Comment.Anonymous. For example, Active=false
        /// with Anonymous=true still returns false, because of the early exit.
        /// </summary>
        public bool UserMaySendAnonymousComment()
        {
            if (!IsCommentEnabled()) return false;

            var userMaySendAnonymousComment = false;

            var instructionConfig = DBManager.GetInstance().All<RInstructionConfigSystem>().FirstOrDefault();

            if (instructionConfig?.Config?.Comment != null && instructionConfig.Config.Comment.Anonymous)
            {
                userMaySendAnonymousComment = true;
            }

            return userMaySendAnonymousComment;
        }

        /// <summary>
        /// No separate setting exists for this case: it follows the master comment switch alone.
        /// </summary>
        public bool UserMayWriteCommentBeforeTrainingStart()
        {
            return IsCommentEnabled();
        }

        /// <summary>
        /// Same gate as the anonymous check, but reads Comment.AfterTopic. A stored AfterTopic=true
        /// with Active=false returns false.
        /// </summary>
        public bool UserMayWriteCommentAfterTraining()
        {
            if (!IsCommentEnabled()) return false;

            var userMayWriteCommentAfterTraining = false;

            var instructionConfig = DBManager.GetInstance().All<RInstructionConfigSystem>().FirstOrDefault();

            if (instructionConfig?.Config?.Comment != null && instructionConfig.Config.Comment.AfterTopic)
            {
                userMayWriteCommentAfterTraining = true;
            }

            return userMayWriteCommentAfterTraining;
        }

        /// <summary>
        /// The operands are plain values, so the non-short-circuit | gives the same result as ||.
        /// For example, utLastPage=0 returns false regardless of configuration. Otherwise the
        /// result is Config.Continue, or false when there is no Config.
        /// </summary>
        public bool UserMayContinueTraining(int utLastPage, bool isDocumentInstruction, bool instructionIsDone = false)
        {
            if (utLastPage < 1 | isDocumentInstruction | instructionIsDone)
            {
                return false;
            }

            var userMayContinue = false;

            var instructionConfig = DBManager.GetInstance().All<RInstructionConfigSystem>().FirstOrDefault();

            if (instructionConfig?.Config != null)
            {
                userMayContinue = instructionConfig.Config.Continue;
            }

            return userMayContinue;
        }

        public bool UserNeedToConfirmInstruction()
        {
            var config = DBManager.GetInstance().All<RInstructionConfigSystem>().FirstOrDefault();
            /*
             *Someone did not install Realm. Assuming he has the needed update, the update to confirm is active
             */
            var needConf = true;
            // Only a stored Confirm section overrides the default. A record whose Config exists
            // but whose Confirm is null still yields true.
            if (config?.Config?.Confirm != null)
            {
                needConf = config.Config.Confirm.Active;
            }

            return needConf;
        }

        public bool IsOptionalTopicPermissionsEnabled()
        {
            var config = DBManager.GetInstance().All<RInstructionConfigTopic>().FirstOrDefault();
            // Reads a separate topic configuration record. When none is stored, the result is
            // false.
            return config != null && config.OptionalTopicPermissionsEnabled;
        }

        public bool AcceptGroupConfirmationFutureDate()
        {
            // Returns ForFuture from the first stored group-confirmation configuration, or false
            // when none exists.
            var groupConfirmConfourationTmp = DBManager.GetInstance().All<RInstructionConfigConfirmGroup>().FirstOrDefault();
            return groupConfirmConfourationTmp != null && groupConfirmConfourationTmp.ForFuture;
        }
    }
}
