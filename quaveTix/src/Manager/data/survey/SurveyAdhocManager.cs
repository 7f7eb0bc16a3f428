/*
 * Manages ad hoc surveys stored in Realm. It downloads the survey list, asks the server to create
 * a survey for a group after clearing local created copies, and stores the place, organisation and
 * date pre-answers before uploading them as a JSON array. It also works out which places and
 * organisations a survey may use. The private constructor and Instance give one shared object.
 * Most lookups filter RSurveyAdhocCreated records by executed type and parent id, and several
 * methods throw when more than one such record exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.data.survey
{
    public class SurveyAdhocManager : RealmDataManager
    {
        /// <summary>
        /// Endpoint name used for both the download in LoadAdhocSurveyOverview and the upload in
        /// CreateAdhocSurvey.
        /// </summary>
        public const string API_SURVEY_ADHOC_IDENTIFIER = "Survey_Adhoc";
        private const string REQUEST_ADHOC_GET_ALL = "getAll";
        private const string REQUEST_ADHOC_CREATE = "create";
        /// <summary>
        /// Target area names written into new relations by UpdateAdhocPreAnswer and later used as
        /// filters in GetSurveyAdhocRelationsById, so the write and read sides must use the same
        /// strings.
        /// </summary>
        private const string ADHOC_RELATION_PLACE = "plcPlace";
        private const string ADHOC_RELATION_ORGANISATION = "usrOrganisation";

        /// <summary>
        /// Marked volatile so a thread that reads the field outside the lock sees a fully
        /// constructed instance.
        /// </summary>
        private static volatile SurveyAdhocManager _instance;
        private static readonly object SyncRoot = new object();

        private SurveyAdhocManager()
        {
        }

        public static SurveyAdhocManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new SurveyAdhocManager();
                    }
                }

                return _instance;
            }
        }


        /// <summary>
        ///     Load every AdhocSurvey (no filters applied yet)
        /// </summary>
        public async Task LoadAdhocSurveyOverview(Func<List<string>, bool, string, Task> onLoaded)
        {
            // If downloading is not permitted, this default response is what reaches the callback,
            // together with whatever roots are already stored.
            var response = new SamResponse();
            if (await IsDownloadPermitted())
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_ADHOC_GET_ALL)
                };


                // The remove-before-write flag is set to false for this download. The stored roots
                // are then read below whatever the outcome.
                response = await RequestFactory.Create().SetShouldRemoveDataBeforeWrite(false)
                    .Download<RSurveyAdhocRoot>(API_SURVEY_ADHOC_IDENTIFIER, parameters);
            }

            // Reads the local store even when the download failed or was skipped, so cached
            // surveys can still be listed.
            var results = DBManager.GetInstance().All<RSurveyAdhocRoot>().ToList();

            var objectIds = new List<string>();
            if (results.Any())
                objectIds = results.Select(s => s.ObjectId).ToList();

            // The second argument is true only when the request did not succeed and nothing is
            // stored. For example, offline with three cached roots it is false and the three ids
            // are passed. The message is passed in every case.
            onLoaded?.Invoke(objectIds, !response.Success && !objectIds.Any(), response.Message);
        }


        public async Task<SamResponse> CreateAdhocSurvey(int groupId)
        {
            var response = new SamResponse();
            if (await IsDownloadPermitted())
            {
                // Executed records already stored for this group are deleted before the server is
                // asked for a new one. This keeps the lookups below, which throw on more than one
                // match, from finding stale duplicates.
                var allCreated = GetAdhocCreatedByParentId(groupId);
                if (allCreated.Any())
                {
                    Logger.WriteLine(string.Format("CreateAdhocSurvey.. Found already created {0}", allCreated.Count()));
                    var realm2 = DBManager.GetInstance();
                    using (var transaction = realm2.BeginWrite())
                    {
                        realm2.RemoveRange(allCreated);
                        transaction.Commit();
                    }

                    Logger.WriteLine(string.Format("CreateAdhocSurvey.. Deleted {0}", allCreated.Count()));
                }

                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_ADHOC_CREATE),
                    new KeyValuePair<string, string>("groupId", groupId.ToString())
                };
                response = await RequestFactory.Create().Upload<SurveyCreateResponse>(API_SURVEY_ADHOC_IDENTIFIER, parameters);
            }
            else
            {
                // Offline case: only the message is set. No request is made and no local records
                // are touched.
                response.Message = "No internet connection!";
            }

            return response;
        }
        public List<RSurveyAdhocRelation> GetSurveyAdhocRelationsById(string targetArea, int rootId)
        {
            // A non-positive root id or a blank area returns an empty list without querying.
            // Relations match when their sourceAreaId equals the root id.
            if (rootId <= 0 || string.IsNullOrWhiteSpace(targetArea))
                return new List<RSurveyAdhocRelation>();

            return DBManager.GetInstance().All<RSurveyAdhocRelation>().Where(relation => relation.sourceAreaId == rootId && relation.targetArea == targetArea).ToList();
        }

        /// <summary>
        /// Up to three pre-answers are stored, each in its own write transaction, and each is
        /// skipped when its input is zero or blank. Fixed negative ids mark them: question -1 with
        /// answer -5 for place, -2 with -6 for organisation, and -3 with -7 for date.
        /// GetAdhocPreQuestionPlaceIdValue and DeletePlaceRelation look for the -5/-1 pair. The new
        /// responses are serialised into one array and uploaded to the Survey endpoint.
        /// </summary>
        public async Task<SamResponse> UpdateAdhocPreAnswer(IList<RSurveyAdhocPreQuestion> preQuestions, int suagId, int placeId, int orgId, string date)
        {
            var jsonElements = new List<string>();
            var realm = DBManager.GetInstance();
            if (placeId > 0)
                realm.Write(() =>
                {
                    // The place id is kept in a one-to-one relation object that the user response
                    // points to. Later reads use relation.targetAreaId.
                    var relation = new RSurveyAdhocRelation
                    {
                        targetArea = ADHOC_RELATION_PLACE,
                        sourceArea = "surUserResponds",
                        targetAreaId = placeId,
                        type = "oneToOne"
                    };
                    // Added with update set to true, as are the other objects written here.
                    realm.Add(relation, true);
                    var userResponse = new RSurveyUserResponse
                    {
                        sqId = -1,
                        sptId = -1,
                        suagId = suagId,
                        saId = -5,
                        saSelected = true,
                        relation = relation,
                        ptaEffective = DateFormatter.GetPtaEffectiveTime()
                    };
                    realm.Add(userResponse, true);
                    // Links the response to the first answer of the pre-question with id -1. If
                    // that question or its answers are missing, this is only logged, and the
                    // response is still stored and uploaded.
                    var question = preQuestions.FirstOrDefault(p => p.id == -1);
                    if (question != null && question.answers != null && question.answers.Any())
                        question.answers.ElementAt(0).userRespond = userResponse;
                    else
                        Logger.WriteLine("Could not write user response to place answer");


                    jsonElements.Add(userResponse.ToJson());
                });
            if (orgId > 0)
                realm.Write(() =>
                {
                    // Same as the place block, but it uses the organisation relation name and ids
                    // -2 and -6.
                    var relation = new RSurveyAdhocRelation
                    {
                        targetArea = ADHOC_RELATION_ORGANISATION,
                        sourceArea = "surUserResponds",
                        targetAreaId = orgId,
                        type = "oneToOne"
                    };
                    realm.Add(relation, true);
                    var userResponse = new RSurveyUserResponse
                    {
                        sqId = -2,
                        sptId = -1,
                        suagId = suagId,
                        saId = -6,
                        saSelected = true,
                        relation = relation,
                        ptaEffective = DateFormatter.GetPtaEffectiveTime()
                    };
                    realm.Add(userResponse, true);
                    var question = preQuestions.FirstOrDefault(p => p.id == -2);
                    if (question != null && question.answers != null && question.answers.Any())
                        question.answers.ElementAt(0).userRespond = userResponse;
                    else
                        Logger.WriteLine("Could not write user response to org answer");


                    jsonElements.Add(userResponse.ToJson());
                });
            if (!string.IsNullOrWhiteSpace(date))
                realm.Write(() =>
                {
                    // The date needs no relation. Its value is carried in saAnswerText instead.
                    var userResponse = new RSurveyUserResponse
                    {
                        sqId = -3,
                        sptId = -1,
                        suagId = suagId,
                        saId = -7,
                        saSelected = true,
                        saAnswerText = date,
                        ptaEffective = DateFormatter.GetPtaEffectiveTime()
                    };
                    realm.Add(userResponse, true);
                    var question = preQuestions.FirstOrDefault(p => p.id == -3);
                    if (question?.answers != null && question.answers.Any())
                        question.answers.ElementAt(0).userRespond = userResponse;
                    else
                        Logger.WriteLine("Could not write user response to date answer");


                    jsonElements.Add(userResponse.ToJson());
                });
            // Joins the collected JSON strings into an array. Two elements a and b give "[a,b,"
            // and then "[a,b]" once the trailing comma is removed. With no elements the string
            // stays "[" (length 1), nothing is removed, and the result is "[]".
            var objectString = "[";
            foreach (var json in jsonElements)
            {
                objectString += json;
                objectString += ",";
            }

            if (objectString.Length > 1)
                objectString = objectString.Remove(objectString.Length - 1);
            objectString += "]";

            Logger.WriteLine(objectString);

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", "saveUserRespond"),
                new KeyValuePair<string, string>("object", objectString)
            };

            // The upload runs even when the array is empty.
            return await RequestFactory.Create().Upload("Survey", parameters);
        }

        public List<int> GetPlaceByAdhocPlaceRelation(List<RSurveyAdhocRelation> placeRelations)
        {
            var manager = new PlaceManager();
            // With no relation list, the root places for the none module are used instead of
            // linked places.
            if (placeRelations == null)
                return manager
                    .GetIdsByPlaces(PlaceManager.GetRootPlacesPerModule(PlaceManager.PlaceModule.none));
            var places =
                DBManager.GetInstance().All<RPlace>().ToList();
            var linkedPlaces = new List<RPlace>();
            foreach (var rel in placeRelations)
            {
                // Place ids are stored as strings, so relation 42 matches a place whose pId is
                // "42". Relations with no matching place are skipped.
                var linkedPlace = places.Find(x =>
                    x.pId == rel.targetAreaId.ToString());
                if (linkedPlace != null)
                    linkedPlaces.Add(linkedPlace);
            }

            return manager.GetIdsByPlaces(linkedPlaces);
        }

        private IQueryable<RSurveyAdhocCreated> GetAdhocCreatedByParentId(int adhocParentId)
        {
            // Returns a query rather than a list, so each Count() or enumeration by callers reads
            // the current database contents.
            return DBManager.GetInstance().All<RSurveyAdhocCreated>().Where(survey =>
                survey.type == RSurveyAdhocRoot.TYPE_ADHOC_EXECUTED && survey.adhocParentId == adhocParentId);
        }


        public RSurveyAdhocCreated GetSurveyAdhocCreatedByParentId(int adhocParentId)
        {
            return DBManager.GetInstance().All<RSurveyAdhocCreated>().FirstOrDefault(survey =>
                survey.type == RSurveyAdhocRoot.TYPE_ADHOC_EXECUTED && survey.adhocParentId == adhocParentId);
        }


        /// <summary>
        /// Returns the single executed record for the parent, or null when there is none. It throws
        /// when two or more exist.
        /// </summary>
        public RSurveyAdhocCreated IsAdhocSurveyAlreadyCreated(int adhocParentId)
        {
            var adhocCreatedObjects = GetAdhocCreatedByParentId(adhocParentId);
            if (adhocCreatedObjects.Count() > 1)
                throw new Exception("More than one created survey with parentId: " + adhocParentId);
            return GetSurveyAdhocCreatedByParentId(adhocParentId);
        }


        /// <summary>
        /// Does nothing when no record exists, but throws when more than one does.
        /// </summary>
        public void SetAdhocPreQuestionStatus(int adhocParentId, bool preQuestionsDone)
        {
            var adhocCreatedObjects = GetAdhocCreatedByParentId(adhocParentId);
            if (adhocCreatedObjects.Count() > 1)
                throw new Exception("More than one created survey with parentId: " + adhocParentId);
            var adhocCreatedObject = GetSurveyAdhocCreatedByParentId(adhocParentId);
            if (adhocCreatedObject != null)
                DBManager.GetInstance().Write(() => { adhocCreatedObject.PreQuestionsDone = preQuestionsDone; });
        }

        /// <summary>
        /// Unlike the setter, this throws when no record exists, so callers need a created survey
        /// before asking.
        /// </summary>
        public bool GetAdhocPreQuestionStatus(int adhocParentId)
        {
            var adhocCreatedObjects = GetAdhocCreatedByParentId(adhocParentId);
            if (adhocCreatedObjects.Count() > 1)
                throw new Exception("More than one created survey with parentId: " + adhocParentId);
            var adhocCreatedObject = GetSurveyAdhocCreatedByParentId(adhocParentId);
            if (adhocCreatedObject == null)
                throw new Exception("Could not find adhocCreated object with parentId: " + adhocParentId);
            return adhocCreatedObject.PreQuestionsDone;
        }


        public int GetAdhocPlacePacketRelationId(int adhocRootId, int sourcePlaceId)
        {
            // Finds the root by id, then the relation whose source is the given place, and returns
            // its target id. It throws if either lookup finds nothing.
            var adhocRoot =
                DBManager.GetInstance().All<RSurveyAdhocRoot>().FirstOrDefault(x => x.id == adhocRootId);
            if (adhocRoot == null) throw new Exception("Could not get adhoc root object in placePacketRelation Method");
            var packetSourceToPlaceId =
                adhocRoot.placePacketRelation.FirstOrDefault(r => r.sourceAreaId == sourcePlaceId);
            if (packetSourceToPlaceId == null)
                throw new Exception($"No relation found with place id: {sourcePlaceId}");
            return packetSourceToPlaceId.targetAreaId;
        }

        public int GetAdhocPreQuestionPlaceIdValue(IList<RSurveyAdhocPreQuestion> preQuestions)
        {
            int placeId = 0;
            // Every pre-question is scanned, so if several carry the place answer the last one
            // wins. The result is 0 when none has a place relation.
            foreach (var preQuestion in preQuestions)
            {
                var preQuestionAnswer = preQuestion.answers.FirstOrDefault();
                if (preQuestionAnswer != null && (preQuestionAnswer.id == -5 && preQuestionAnswer.sqId == -1))
                    if (preQuestionAnswer.userRespond?.relation != null)
                    {
                        placeId = preQuestionAnswer.userRespond.relation.targetAreaId;
                        Logger.WriteLine("Found placeId " + placeId);
                    }
            }

            return placeId;
        }
        public void DeletePlaceRelation(IList<RSurveyAdhocPreQuestion> preQuestions)
        {
            foreach (var preQuestion in preQuestions)
            {
                var answer = preQuestion.answers.FirstOrDefault();
                // Only the relation object is removed. The user response that referred to it stays
                // in the store. Each removal runs in its own write transaction.
                if (answer != null && answer.id == -5 && answer.sqId == -1)
                    if (answer.userRespond?.relation != null)
                    {
                        Logger.WriteLine("Deleted relation with targetAreaId: " + answer.userRespond.relation.targetAreaId);
                        var realm = DBManager.GetInstance();
                        realm.Write(() =>
                        {
                            realm.Remove(answer.userRespond.relation);
                        });
                        Logger.WriteLine("Deleted relation with");
                    }
            }
        }








        /// <summary>
        /// Keeps each place relation's target id that also appears as a source id among the
        /// place/packet relations, without duplicates. For example, targets 3, 5 and 3 with packet
        /// sources 3 and 9 give [3].
        /// </summary>
        private IList<int> GetPlacesForPlacePacketRelationAndPlaceRelation(IList<RSurveyAdhocRelation> placePacketRelation, List<RSurveyAdhocRelation> placeRelations)
        {
            IList<int> placesIds = new List<int>();
            foreach (var placeRelation in placeRelations)
            {
                var res = placePacketRelation.FirstOrDefault(ppr =>
                    ppr.sourceAreaId == placeRelation.targetAreaId);
                if (res != null && !placesIds.Contains(placeRelation.targetAreaId))
                    placesIds.Add(placeRelation.targetAreaId);
            }

            return placesIds;
        }

        /// <summary>
        /// The root's flags decide the place ids. With both relations enabled, the result is the
        /// overlap of place relations and packet sources. With packet relations only, it is every
        /// packet source. With place relations only, it is the linked places. With neither, it is
        /// the root places. Each enabled source that yields nothing throws.
        /// </summary>
        public List<int> InitPlaceSelection(RSurveyAdhocRoot adhocRoot, int adhocParentId)
        {

            List<RSurveyAdhocRelation> relations = null;
            IList<int> placeIds = null;

            if (adhocRoot.useSuagPlaceRelation)
            {
                // When place relations are enabled, at least one must be stored for the parent,
                // otherwise selection stops with an exception.
                relations = Instance.GetSurveyAdhocRelationsById(ADHOC_RELATION_PLACE, adhocParentId);
                if (!relations.Any())
                    throw new Exception("Place relations are enabled but no relation was found");
            }

            // The relations != null check always holds here, because the previous block either set
            // the list or threw.
            if (adhocRoot.usePlacePacketRelation && adhocRoot.useSuagPlaceRelation && relations != null)
            {
                if (adhocRoot.placePacketRelation == null)
                    throw new Exception("No place/packet relations found (null)");
                if (!adhocRoot.placePacketRelation.Any())
                    throw new Exception("No place/packet relations found (!any())");
                placeIds = Instance.GetPlacesForPlacePacketRelationAndPlaceRelation(adhocRoot.placePacketRelation, relations);
                if (!placeIds.Any())
                    throw new Exception("No places found by placePacketRelation");
            }

            if (adhocRoot.usePlacePacketRelation && !adhocRoot.useSuagPlaceRelation)
            {
                if (adhocRoot.placePacketRelation == null)
                    throw new Exception("No place/packet relations found (null)");
                if (!adhocRoot.placePacketRelation.Any())
                    throw new Exception("No place/packet relations found (!any())");
                placeIds = adhocRoot.placePacketRelation.Select(ppr => ppr.sourceAreaId).ToList();
                if (!placeIds.Any())
                    throw new Exception("No places found by placePacketRelation");
            }

            // Reached only when no packet relations are used. Here relations is null when place
            // relations are off, which yields the root places, and the stored list otherwise.
            if (placeIds == null)
                placeIds = Instance.GetPlaceByAdhocPlaceRelation(relations);

            if (placeIds == null)
                throw new Exception("Could not handle place selection");

            return placeIds.ToList();
        }



        /// <summary>
        /// When organisation relations are off, the result is a null list with false, so callers
        /// must check the flag before using the list. When they are on, at least one relation must
        /// be stored, or this throws.
        /// </summary>
        public (List<ROrganisation> orgs, bool useRelation) InitOrgSelection(RSurveyAdhocRoot adhocRoot, int adhocParentId)
        {

            if (adhocRoot.useSuagOrgRelation)
            {
                var relations = Instance.GetSurveyAdhocRelationsById(ADHOC_RELATION_ORGANISATION, adhocParentId);
                if (!relations.Any())
                    throw new Exception("Organisation relations are enabled but no relation was found");
                return ((OrganisationTreeManager.Instance.GetOrganisationsByRelation(relations)).ToList(), true);
            }

            return (null, false);
        }


    }
}
