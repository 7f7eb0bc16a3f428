/*
 * Loads hazard-review nodes for a place from the RiskAssessment_HazardReview endpoint into the
 * local Realm, and saves a node's risk rating and description back to that endpoint. LoadNodes
 * downloads when allowed, then always reads the local copy, marks the measures of non-activity
 * nodes and reports the matching object ids through a callback. It also remembers its arguments so
 * ReloadLastNodes can repeat the same query. The save methods upload directly when upload is
 * permitted; otherwise they put the locally stored node into QueueManager under the matching
 * action name. All reads and writes go through DBManager.GetInstance(), and a single shared
 * instance is reached through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Helper;
using Realms;

namespace quaveTix.Manager.data.RiskAssessment
{
    public class RiskAssessmentNodeManager : RealmDataManager
    {
        /// <summary>
        /// Endpoint name sent with every request and stored with every queued item; the action
        /// strings below select the operation within it.
        /// </summary>
        public const string API_IDENTIFIER = "RiskAssessment_HazardReview";
        public static readonly string REQUEST_SAVE_DESCRIPTION = "saveDescription";
        public static readonly string REQUEST_SAVE_RISK_RATING = "saveRiskRating";
        private static readonly string REQUEST_GET_ALL_NODES = "getAllNodes";
        private static readonly string REQUEST_SAVE_RISK_RATING_AND_DESCRIPTION = "saveRiskRatingAndDescription";

        /// <summary>
        /// Double-checked locking: volatile makes the published reference visible to all threads,
        /// and the second null check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        private static volatile RiskAssessmentNodeManager instance;
        private static object syncRoot = new object();

        /// <summary>
        /// Arguments of the most recent LoadNodes call, replayed by ReloadLastNodes; they stay null
        /// until LoadNodes has run once.
        /// </summary>
        private string lastType;
        private string lastPlaceId;
        private string lastNodeId;

        private RiskAssessmentNodeManager() { }

        public static RiskAssessmentNodeManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new RiskAssessmentNodeManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the download response, or a blank SamResponse when no download was tried. The
        /// local Realm is read and onObjectIdsLoaded is invoked whether the download ran, was
        /// skipped or failed, so callers still see cached nodes. An empty placeId skips the
        /// download, and the local query then matches plId 0.
        /// </summary>
        public async Task<SamResponse> LoadNodes(string type, string placeId, string nodeId, Action<List<string>> onObjectIdsLoaded)
        {
            SamResponse response = new SamResponse();
            if (await IsDownloadPermitted() && !string.IsNullOrEmpty(placeId))
            {
                try
                {
                    ReadNodes(placeId, type == RRiskAssessmentNode.TYPE_HAZARD ? null : nodeId, type);
                    var realm = DBManager.GetInstance();
                    List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>() {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ALL_NODES),
                        new KeyValuePair<string, string>("plId", placeId),
                        new KeyValuePair<string, string>("node", nodeId)
                    };
                    if (type != RRiskAssessmentNode.TYPE_ALL)
                    {
                        parameters.Add(new KeyValuePair<string, string>("filter", "{\"type\":\"" + type + "\"}"));
                    }
                    // Existing rows are not cleared before writing and matching entries are
                    // overridden, as set on the builder, so nodes of other places stay in Realm.
                    response = await RequestFactory.Create(RequestType.Default)
                                                    .SetShouldRemoveDataBeforeWrite(false)
                                                    .SetShouldOverrideEntries(true)
                                                    .Download<RRiskAssessmentNode>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    // The exception becomes a failed response instead of propagating, and the
                    // method still goes on to read the local data.
                    Logger.WriteLine(e.Message);
                    response.Message = e.Message;
                    response.Success = false;
                }
            }

            var localRealm = DBManager.GetInstance();
            var localNodes = localRealm.All<RRiskAssessmentNode>();
            // Runs over every stored node, not only those of placeId, in one write transaction;
            // measures of activity nodes keep whatever HasNode value they already had.
            localRealm.Write(() =>
            {
                // Set the HasNode flag on the measures of all nodes that are not activities
                foreach (var node in localNodes)
                {
                    if (node.IsActivity)
                    {
                        continue;
                    }
                    foreach (RRiskAssessmentMeasure measure in node.measures)
                    {
                        measure.HasNode = true;
                    }
                }
            });

            // ToList materializes the Realm query so the Select projection runs in memory; the ids
            // are those of the nodes now stored locally, including freshly downloaded ones.
            List<string> objectIds = ReadNodes(placeId, nodeId, type).ToList()
                                                                     .Select(n => n.ObjectId)
                                                                     .ToList();
            onObjectIdsLoaded?.Invoke(objectIds);

            // These are stored only after the load finishes, so a ReloadLastNodes started while a
            // load is still running repeats the previous arguments.
            lastType = type;
            lastPlaceId = placeId;
            lastNodeId = nodeId;

            return response;
        }

        /// <summary>
        /// Before any LoadNodes call all three arguments are null, so no download happens and the
        /// local query runs with plId 0. No callback is passed, so only the response reaches the
        /// caller.
        /// </summary>
        public async Task<SamResponse> ReloadLastNodes()
        {
            return await LoadNodes(lastType, lastPlaceId, lastNodeId, null);
        }

        /// <summary>
        /// plId must equal placeId parsed as an int, which is 0 when parsing fails because TryParse
        /// leaves the value 0. parentId must equal nodeId unless nodeId is null or whitespace, and
        /// reviewType must equal type unless type is TYPE_ALL. Example: ("12", "", TYPE_ALL)
        /// returns every node of place 12.
        /// </summary>
        private IQueryable<RRiskAssessmentNode> ReadNodes(string placeId, string nodeId, string type)
        {
            int placeIdNumber;
            int.TryParse(placeId, out placeIdNumber);
            if (type == RRiskAssessmentNode.TYPE_ALL)
            {
                if (string.IsNullOrWhiteSpace(nodeId))
                {
                    return DBManager.GetInstance()
                                    .All<RRiskAssessmentNode>()
                                    .Where(n => n.plId == placeIdNumber);
                }
                return DBManager.GetInstance()
                                .All<RRiskAssessmentNode>()
                                .Where(n => n.plId == placeIdNumber && n.parentId == nodeId);
            }

            if (string.IsNullOrWhiteSpace(nodeId))
            {
                return DBManager.GetInstance()
                                .All<RRiskAssessmentNode>()
                                .Where(n => n.reviewType == type && 
                                            n.plId == placeIdNumber);
            }
            return DBManager.GetInstance()
                            .All<RRiskAssessmentNode>()
                            .Where(n => n.reviewType == type && 
                                        n.plId == placeIdNumber &&
                                        n.parentId == nodeId);
        }

        /// <summary>
        /// Uploads the description when upload is permitted; otherwise, unless isQueueRequest is
        /// true, it queues the locally stored node under REQUEST_SAVE_DESCRIPTION. With
        /// isQueueRequest true and no permission, nothing is sent or queued and the blank response
        /// is returned. The queued item holds the node, not the description argument.
        /// </summary>
        public async Task<SamResponse> SaveDescription(string nodeId, string description, bool isQueueRequest = false)
        {
            SamResponse response = new SamResponse();
            if (await IsUploadPermitted(isQueueRequest))
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("action", REQUEST_SAVE_DESCRIPTION),
                    new KeyValuePair<string, string>("node", nodeId.ToString()),
                    new KeyValuePair<string, string>("description", description)
                };
                response = await RequestFactory.Create(RequestType.Default)
                                               .Upload(API_IDENTIFIER, parameters);
            }
            else if (!isQueueRequest)
            {
                try
                {
                    // The node is looked up by its string id; a missing node yields the queue
                    // error message, and Success is not set.
                    var node = DBManager.GetInstance()
                                        .All<RRiskAssessmentNode>()
                                        .FirstOrDefault(n => n.id == nodeId.ToString());
                    if (node != null)
                    {
                        QueueManager.AddItem(node, REQUEST_SAVE_DESCRIPTION, API_IDENTIFIER);
                        response.Message = Localize.GetString("added_to_queue");
                        response.Success = true;
                    }
                    else
                    {
                        response.Message = Localize.GetString("queue_create_item_error");
                    }
                }
                catch (Exception)
                {
                    response.Message = Localize.GetString("queue_create_item_error");
                }
            }
            return response;
        }

        /// <summary>
        /// Follows the same flow as SaveDescription, sending probability, impact and frequency as
        /// decimal strings. nodeId is an int here and is compared with the stored id in its string
        /// form, e.g. 42 matches id "42".
        /// </summary>
        public async Task<SamResponse> SaveRiskRating(int nodeId, int probability, int impact, int frequency, bool isQueueRequest = false)
        {
            SamResponse response = new SamResponse();
            if (await IsUploadPermitted(isQueueRequest))
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("action", REQUEST_SAVE_RISK_RATING),
                    new KeyValuePair<string, string>("node", nodeId.ToString()),
                    new KeyValuePair<string, string>("probability", probability.ToString()),
                    new KeyValuePair<string, string>("impact", impact.ToString()),
                    new KeyValuePair<string, string>("frequency", frequency.ToString())
                };
                response = await RequestFactory.Create(RequestType.Default)
                                               .Upload(API_IDENTIFIER, parameters);
            }
            else if (!isQueueRequest)
            {
                try
                {
                    var node = DBManager.GetInstance()
                                        .All<RRiskAssessmentNode>()
                                        .FirstOrDefault(n => n.id == nodeId.ToString());
                    if (node != null)
                    {
                        QueueManager.AddItem(node, REQUEST_SAVE_RISK_RATING, API_IDENTIFIER);
                        response.Message = Localize.GetString("added_to_queue");
                        response.Success = true;
                    }
                    else
                    {
                        response.Message = Localize.GetString("queue_create_item_error");
                    }
                }
                catch (Exception)
                {
                    response.Message = Localize.GetString("queue_create_item_error");
                }
            }
            return response;
        }

        public async Task<SamResponse> SaveRiskRatingAndDescription(
            string type, string nodeId, int probability, int impact, int frequency, string description
        )
        {
            // For activity nodes the rating arguments are ignored, and only SaveDescription runs,
            // with isQueueRequest false.
            if (type == RRiskAssessmentNode.TYPE_ACTIVITY)
            {
                return await SaveDescription(nodeId, description, false);
            }
            SamResponse response = new SamResponse();
            // Checks upload permission, as the single saves do.
            if (await IsUploadPermitted(false))
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("action", REQUEST_SAVE_RISK_RATING_AND_DESCRIPTION),
                    new KeyValuePair<string, string>("node", nodeId.ToString()),
                    new KeyValuePair<string, string>("probability", probability.ToString()),
                    new KeyValuePair<string, string>("impact", impact.ToString()),
                    new KeyValuePair<string, string>("frequency", frequency.ToString()),
                    new KeyValuePair<string, string>("description", description)
                };
                // One request carries both the rating and the description under the combined
                // action.
                response = await RequestFactory.Create(RequestType.Default)
                                               .Upload(API_IDENTIFIER, parameters);
            }
            else
            {
                // Queuing happens whenever upload is not permitted, because this method takes no
                // isQueueRequest flag.
                try
                {
                    var node = DBManager.GetInstance()
                                        .All<RRiskAssessmentNode>()
                                        .FirstOrDefault(n => n.id == nodeId.ToString());
                    // Queues the rating and the description as two single-field saves.
                    if (node != null)
                    {
                        // If the first AddItem succeeds and the second throws, the rating stays
                        // queued while the response reports the queue error.
                        QueueManager.AddItem(node, REQUEST_SAVE_RISK_RATING, API_IDENTIFIER);
                        QueueManager.AddItem(node, REQUEST_SAVE_DESCRIPTION, API_IDENTIFIER);
                        response.Message = Localize.GetString("added_to_queue");
                        response.Success = true;
                    }
                    else
                    {
                        response.Message = Localize.GetString("queue_create_item_error");
                    }
                }
                catch (Exception)
                {
                    response.Message = Localize.GetString("queue_create_item_error");
                }
            }
            return response;
        }
    }
}
