/*
 * Manages improvement suggestions. It downloads suggestion configuration and the user's
 * suggestions, answers configuration questions from the stored RSuggestionConfiguration, and
 * uploads new or edited suggestions. Loading configuration first clears every configuration table,
 * so the query methods see either the latest download or nothing. Uploads go out directly when
 * permitted and otherwise are handed to QueueManager. After a successful upload, attachments are
 * linked to the id the server returned. LoadSuggestionsInWorkFromDb reads back the downloaded
 * suggestions that have in-work status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.suggestion;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public class SuggestionManager : RealmDataManager
    {
        public const string API_IDENTIFIER = "Suggestion_Suggestion";
        private const string API_CONFIGURATION_IDENTIFIER = "Suggestion_Configuration";

        /// <summary>
        /// volatile ensures that a thread taking the unlocked fast path in Instance sees a fully
        /// constructed object.
        /// </summary>
        private static volatile SuggestionManager _instance;
        private static readonly object SyncRoot = new object();

        private const string ACTION_CREATE = "create";
        private const string ACTION_UPDATE = "update";
        private const string ACTION_GET = "get";
        private const string ACTION_CONFIGURATION_GET_ALL = "getAll";

        /// <summary>
        /// Status values stored in usStatus. LoadSuggestionsInWorkFromDb filters on STATE_IN_WORK.
        /// </summary>
        public const string STATE_IN_WORK = "INWORK";
        public const string STATE_OPEN = "OPEN";

        private SuggestionManager()
        {
        }

        public static SuggestionManager Instance
        {
            get
            {
                if (_instance != null) return _instance;

                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new SuggestionManager();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// The order is: permission check, clear tables, download. Because clearing comes before
        /// the request, a failed download leaves no configuration, and the query methods then
        /// return false or empty lists. When download is not permitted, the stored configuration is
        /// kept.
        /// </summary>
        public async Task<SamResponse> LoadConfiguration(bool initialDownload = false)
        {
            var samResponse = new SamResponse();

            if (!await IsDownloadPermitted()) return samResponse;

            // This call sits outside the try, so a failing Realm write propagates instead of
            // becoming a response message.
            ClearDatabaseEntries();

            try
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", ACTION_CONFIGURATION_GET_ALL)
                };

                samResponse = await RequestFactory.Create(RequestType.Default)
                    .SetIsInitialDownload(initialDownload).Download<RSuggestionConfiguration>(
                        API_CONFIGURATION_IDENTIFIER, parameters);
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                samResponse.Message = e.Message;
            }

            return samResponse;
        }

        private void ClearDatabaseEntries()
        {
            var realm = DBManager.GetInstance();
            // All six configuration types are removed inside one write transaction, so either they
            // are all cleared or none is.
            realm.Write(() =>
            {
                realm.RemoveAll<RSuggestionConfiguration>();
                realm.RemoveAll<RSuggestionConfigurationAssessment>();
                realm.RemoveAll<RSuggestionConfigurationEffortType>();
                realm.RemoveAll<RSuggestionConfigurationSavingType>();
                realm.RemoveAll<RSuggestionConfigurationShow>();
                realm.RemoveAll<RSuggestionConfigurationSystem>();
            });
        }

        public bool IsSuggestionAccessEnabled()
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();
            // The ?? false covers both a missing configuration record and a missing system
            // section.
            return suggestionConfig?.system?.accessViaOrg ?? false;
        }

        public bool IsCostSavingEnabled()
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();
            // Requires both the system section and its show section. If either is absent, the
            // result is false.
            return suggestionConfig?.system?.show != null && suggestionConfig.system.show.costSaving;
        }

        public bool IsEstimatedCostsEnabled()
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();
            // Same checks as IsCostSavingEnabled, but reads the estimatedCosts flag.
            return suggestionConfig?.system?.show != null && suggestionConfig.system.show.estimatedCosts;
        }

        public List<RSuggestionConfigurationEffortType> GetEffortTypes()
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();
            // Returns an empty list rather than null when no configuration is stored, so callers
            // can iterate without a null check.
            return suggestionConfig == null
                ? new List<RSuggestionConfigurationEffortType>()
                : suggestionConfig.effortType.ToList();
        }

        public List<RSuggestionConfigurationSavingType> GetSavingTypes()
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();
            return suggestionConfig == null
                ? new List<RSuggestionConfigurationSavingType>()
                : suggestionConfig.savingType.ToList();
        }

        public RSuggestionConfigurationEffortType GetEffortType(string id)
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();

            // Returns the first entry with a matching id. It returns null when no configuration is
            // stored or no entry matches.
            return suggestionConfig?.effortType.FirstOrDefault(t => t.id == id);
        }

        public RSuggestionConfigurationSavingType GetSavingType(string id)
        {
            var suggestionConfig = DBManager.GetInstance().All<RSuggestionConfiguration>().FirstOrDefault();
            // Same lookup as GetEffortType, but over saving types.
            return suggestionConfig?.savingType.FirstOrDefault(t => t.id == id);
        }

        /// <summary>
        /// The suggestion must already be stored in Realm under objectId. If it is not found, an
        /// empty response comes back, Success keeps its default, and nothing is sent or queued.
        /// </summary>
        public async Task<SamResponse> Upload(string objectId, IEnumerable<RAttachment> attachments, bool queueRequest = false)
        {
            var response = new SamResponse();
            var realm = DBManager.GetInstance();

            var suggestion = realm.Find<RSuggestion>(objectId);
            if (suggestion == null) return response;

            // A suggestion without a server id (usId null) has never been uploaded, so it is
            // created. Otherwise it is updated.
            var action = suggestion.usId == null ? ACTION_CREATE : ACTION_UPDATE;

            if (await IsUploadPermitted(queueRequest))
            {
                try
                {
                    // Parameters come from the static RSuggestion.GetRequestParameters, not from
                    // this class's GetRequestParameters.
                    var parameters = RSuggestion.GetRequestParameters(suggestion, action);

                    response = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false).SetShouldRemoveSingleObjectBeforeWrite(objectId)
                        .Upload<SuggestionUploadResponse>(API_IDENTIFIER, parameters);

                    if (response.Success)
                    {
                        response.Message = Localize.GetString("common_message_upload_success");

                        // Attachments are enumerated only after a successful upload, then assigned
                        // the server's ObjectId from the response as their related object.
                        var attachmentsList = attachments.ToList();
                        if (attachmentsList.Any())
                        {
                            AttachmentManager.Instance.AssignRelatedObjectIdToAttachments(attachmentsList,
                                response.ObjectId, typeof(RSuggestion), "kvp_user");
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // Unlike the download methods, failures here are thrown. The caller receives a
                    // plain Exception carrying only the original message.
                    throw new Exception(e.Message);
                }
            }
            else if (!queueRequest)
            {
                try
                {
                    // No Realm write is needed before queuing, because the suggestion was just
                    // read from the database.
                    QueueManager.AddItem(suggestion, action, API_IDENTIFIER);
                    response.Message = Localize.GetString("added_to_queue");
                    response.Success = true;
                }
                catch (Exception)
                {
                    response.Message = "Error - Could not store suggestion object";
                }
            }

            return response;
        }

        /// <summary>
        /// Builds the create/update parameter list: action first, then numeric fields converted
        /// with ToString and text fields as stored. The full object is also serialized into
        /// "object" via ToJsonObject.
        /// </summary>
        public List<KeyValuePair<string, string>> GetRequestParameters(RSuggestion suggestion, string action)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", action),
                new KeyValuePair<string, string>("usAreaId", suggestion.usAreaId.ToString()),
                new KeyValuePair<string, string>("usTitle", suggestion.usTitle),
                new KeyValuePair<string, string>("usActualSitu", suggestion.usActualSitu),
                new KeyValuePair<string, string>("usIdea", suggestion.usIdea),
                new KeyValuePair<string, string>("usCategorie", suggestion.usCategorie.ToString()),
                new KeyValuePair<string, string>("usTargetSitu", suggestion.usTargetSitu),
                new KeyValuePair<string, string>("usEstCostOfImpl", suggestion.usEstCostOfImpl),
                new KeyValuePair<string, string>("usEstCosts", suggestion.usEstCosts),
                new KeyValuePair<string, string>("usStatus", suggestion.usStatus),
                new KeyValuePair<string, string>("object", suggestion.ToJsonObject())
            };

            return parameters;
        }

        /// <summary>
        /// Builds attachment upload parameters. Title is sent as both fileLinkName and title, and
        /// gaFile is always the literal "file". contentMD5 is computed from the attachment by
        /// GetMD5.
        /// </summary>
        public List<KeyValuePair<string, string>> GetAttachmentRequestParameters(RAttachment suggestionAttachment, string action)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", action),
                new KeyValuePair<string, string>("listType", suggestionAttachment.RelatedType),
                new KeyValuePair<string, string>("listId", suggestionAttachment.RelatedId.ToString()),
                new KeyValuePair<string, string>("localPath", suggestionAttachment.LocalPath),
                new KeyValuePair<string, string>("contentMD5", suggestionAttachment.GetMD5()),
                new KeyValuePair<string, string>("fileLinkName", suggestionAttachment.Title),
                new KeyValuePair<string, string>("title", suggestionAttachment.Title),
                new KeyValuePair<string, string>("gaFile", "file")
            };

            return parameters;
        }

        public async Task<SamResponse> LoadSuggestionsInWork(bool loadRemote = true)
        {
            var samResponse = new SamResponse();

            // With loadRemote false, when download is not permitted, or while a suggestion waits
            // in the queue (the download replaces every stored suggestion, the queued one too), an
            // empty response is returned and nothing is changed locally.
            if (loadRemote && !QueueManager.GetQueuedObjectIds(nameof(RSuggestion)).Any() && await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET)
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .Download<RSuggestion>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    // Request exceptions are logged and returned as Success=false with the
                    // exception message instead of being thrown.
                    Logger.WriteLine(e.Message);
                    samResponse.Success = false;
                    samResponse.Message = e.Message;
                }
            }

            return samResponse;
        }

        public IQueryable<RSuggestion> LoadSuggestionsInWorkFromDb()
        {
            // Returns a Realm query rather than a list. It runs when enumerated, so it reflects
            // later writes, and it lists in-work suggestions newest first by ptaCreated.
            return DBManager.GetInstance().All<RSuggestion>().Where(s => s.usStatus.Equals(STATE_IN_WORK))
                .OrderByDescending(s => s.ptaCreated);
        }
    }
}
