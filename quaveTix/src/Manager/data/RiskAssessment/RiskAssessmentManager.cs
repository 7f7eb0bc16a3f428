/*
 * Keeps the risk assessment data in the local Realm database and answers queries over it through
 * one shared instance. Load deletes every risk assessment table, then downloads workplaces, then
 * configuration, then the risk matrix, and stops at the first failure. The node loaders forward to
 * the node manager with a node type and an optional activity id. The matrix queries pick the first
 * stored matrix whose model matches the area and type, then return its entries or resolve a class
 * from a probability and impact pair. The access and rating flags read the first stored
 * configuration record.
 */
using System.Collections.Generic;
using quaveTix.Core;
using System.Linq;
using System;
using System.Threading.Tasks;
using Realms;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.RiskAssessment;

namespace quaveTix.Manager.data.RiskAssessment
{
    public class RiskAssessmentManager : RealmDataManager
    {
        /// <summary>
        /// Both downloads in Load use this identifier; only the "action" request parameter tells
        /// the configuration request apart from the risk matrix request.
        /// </summary>
        public static readonly string API_CONFIGURATION_IDENTIFIER = "RiskAssessment_Configuration";

        public static readonly string REQUEST_GET_ALL = "getAll";
        public static readonly string REQUEST_GET_RISK_MATRIX = "getRiskMatrix";
        public static readonly string MATRIX_TYPE_NOHL = "nohl";
        /// <summary>
        /// IsMatrix3f compares the configured preferred rating type against this value.
        /// </summary>
        public static readonly string MATRIX_TYPE_3F = "3f";
        public static readonly string MATRIX_AREA_HAZARD = "hazard";
        public static readonly string MATRIX_AREA_MATERIAL = "material";

        /// <summary>
        /// Lock object that guards creation of the single instance.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Marked volatile so that a thread reading a non-null reference outside the lock sees a
        /// fully constructed object.
        /// </summary>
        private static volatile RiskAssessmentManager instance;

        /// <summary>
        /// Private so that callers can only reach the manager through Instance.
        /// </summary>
        private RiskAssessmentManager() { }

        public static RiskAssessmentManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops a
                // second thread that waited on the lock from creating another instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new RiskAssessmentManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// When loadRemote is false or a download is not permitted, nothing is cleared and a
        /// freshly constructed SamResponse is returned unchanged.
        /// </summary>
        public async Task<SamResponse> Load(bool loadRemote = true, bool initialDownload = false)
        {
            var response = new SamResponse();

            if (loadRemote && await this.IsDownloadPermitted())
            {
                // Clearing runs before any download. If a later step fails, the tables stay empty
                // or hold only what was downloaded before the failure.
                ClearDatabaseEntries();

                try
                {
                    // Workplaces load first, and a failed workplace load is returned as is, so
                    // configuration and matrix are not requested.
                    response = await RiskAssessmentWorkplaceManager.Instance.LoadWorkplaces(true);
                    if (!response.Success)
                    {
                        return response;
                    }

                    var requestParameters = new List<KeyValuePair<string, string>>
                        {new KeyValuePair<string, string>("action", REQUEST_GET_ALL)};
                    // Requests the configuration with the "getAll" action.
                    response = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(initialDownload)
                        .Download<RRiskAssessmentConfiguration>(API_CONFIGURATION_IDENTIFIER, requestParameters);
                    // The risk matrix is requested only after the configuration succeeds, and its
                    // response becomes the result of Load.
                    if (response.Success)
                    {
                        requestParameters = new List<KeyValuePair<string, string>>
                            {new KeyValuePair<string, string>("action", REQUEST_GET_RISK_MATRIX)};
                        response = await RequestFactory.Create(RequestType.Default)
                            .SetIsInitialDownload(initialDownload)
                            .Download<RRiskAssessmentRiskMatrix>(API_CONFIGURATION_IDENTIFIER, requestParameters);
                    }
                }
                catch (Exception e)
                {
                    // The message is written onto whichever response was assigned last, so an
                    // exception during the matrix download overwrites the configuration response.
                    response.Message = e.Message;
                    response.Success = false;
                }
            }

            return response;
        }

        /// <summary>
        /// Loads nodes of every type for the place, with no activity filter, and passes the node
        /// manager's response back to the caller.
        /// </summary>
        public async Task<SamResponse> LoadNodes(string placeId, Action<List<string>> onObjectIdsLoaded = null)
        {
            return await RiskAssessmentNodeManager.Instance.LoadNodes(RRiskAssessmentNode.TYPE_ALL, placeId, null,
                onObjectIdsLoaded);
        }

        /// <summary>
        /// Loads only activity nodes for the place. The response from the node manager is
        /// discarded, so callers learn the loaded ids only through the callback.
        /// </summary>
        public async Task LoadActivities(string placeId, Action<List<string>> onObjectIdsLoaded,
            bool removeExistendNodes = true)
        {
            await RiskAssessmentNodeManager.Instance.LoadNodes(RRiskAssessmentNode.TYPE_ACTIVITY, placeId, null,
                onObjectIdsLoaded);
        }

        /// <summary>
        /// Same as LoadActivities, but for hazard nodes, and limited to the given activity.
        /// </summary>
        public async Task LoadHazards(string placeId, string activityId, Action<List<string>> onObjectIdsLoaded)
        {
            await RiskAssessmentNodeManager.Instance.LoadNodes(RRiskAssessmentNode.TYPE_HAZARD, placeId, activityId,
                onObjectIdsLoaded);
        }

        /// <summary>
        /// Loads equipment nodes for the place and activity, and discards the response.
        /// </summary>
        public async Task LoadEquipment(string placeId, string activityId, Action<List<string>> onObjectIdsLoaded)
        {
            await RiskAssessmentNodeManager.Instance.LoadNodes(RRiskAssessmentNode.TYPE_EQUIPMENT, placeId, activityId,
                onObjectIdsLoaded);
        }

        /// <summary>
        /// Loads hazardous material nodes for the place and activity, and discards the response.
        /// </summary>
        public async Task LoadHazardousMaterials(string placeId, string activityId,
            Action<List<string>> onObjectIdsLoaded)
        {
            await RiskAssessmentNodeManager.Instance.LoadNodes(RRiskAssessmentNode.TYPE_MATERIAL, placeId, activityId,
                onObjectIdsLoaded);
        }

        /// <summary>
        /// Every deletion runs inside one write transaction, so the removals are committed
        /// together.
        /// </summary>
        private void ClearDatabaseEntries()
        {
            var realm = DBManager.GetInstance();
            realm.Write(() =>
            {
                realm.RemoveAll<RRiskAssessmentWorkplace>();
                realm.RemoveAll<RRiskAssessmentConfiguration>();
                realm.RemoveAll<RRiskAssessmentConfigurationSystem>();
                realm.RemoveAll<RRiskAssessmentConfigurationSystemReleaseNeeded>();
                realm.RemoveAll<RRiskAssessmentConfigurationSystemReport>();
                realm.RemoveAll<RRiskAssessmentDirective>();
                realm.RemoveAll<RRiskAssessmentMaterialDetails>();
                realm.RemoveAll<RRiskAssessmentMaterialSubstance>();
                realm.RemoveAll<RRiskAssessmentMeasure>();
                realm.RemoveAll<RRiskAssessmentNode>();
                realm.RemoveAll<RRiskAssessmentRiskMatrix>();
                realm.RemoveAll<RRiskAssessmentRiskMatrixClass>();
                realm.RemoveAll<RRiskAssessmentRiskMatrixConfiguration>();
                realm.RemoveAll<RRiskAssessmentRiskMatrixFrequency>();
                realm.RemoveAll<RRiskAssessmentRiskMatrixImpact>();
                realm.RemoveAll<RRiskAssessmentRiskMatrixModel>();
                realm.RemoveAll<RRiskAssessmentRiskMatrixProbability>();
                realm.RemoveAll<RRiskAssessmentRiskRating>();
                realm.RemoveAll<RRiskAssessmentSafetyDataSheet>();
            });
        }

        public IEnumerable<RRiskAssessmentRiskMatrixProbability> GetMatrixProbabilities(string area, string type)
        {
            // AsEnumerable makes the predicate run in memory over every stored matrix, following
            // each matrix's model link. The first match wins, and matrices without a model are
            // skipped.
            var riskMatrixToUse = DBManager.GetInstance().All<RRiskAssessmentRiskMatrix>().AsEnumerable().FirstOrDefault(riskMatrix =>
            {
                var model = riskMatrix.model;
                return model != null && model.area == area && model.type == type;
            });
            if (riskMatrixToUse != null)
            {
                // Entries with null, empty or whitespace-only text are dropped. The rest are
                // sorted as strings, so the texts "2" and "10" come out as "10", then "2".
                return riskMatrixToUse.probability
                    .Where(p => p.text != null && !p.text.Trim().Equals(string.Empty))
                    .OrderBy(p => p.text);
            }

            // Returned when no stored matrix matches, so callers never get null.
            return Enumerable.Empty<RRiskAssessmentRiskMatrixProbability>();
        }

        /// <summary>
        /// Uses the same matrix lookup, the same text filter and the same string ordering as
        /// GetMatrixProbabilities, applied to the impact entries.
        /// </summary>
        public IEnumerable<RRiskAssessmentRiskMatrixImpact> GetMatrixImpacts(string area, string type)
        {
            var riskMatrixToUse = DBManager.GetInstance().All<RRiskAssessmentRiskMatrix>().AsEnumerable().FirstOrDefault(riskMatrix =>
            {
                var model = riskMatrix.model;
                return model != null && model.area == area && model.type == type;
            });
            if (riskMatrixToUse != null)
            {
                return riskMatrixToUse.impact
                    .Where(i => i.text != null && !i.text.Trim().Equals(string.Empty))
                    .OrderBy(i => i.text);
            }

            return Enumerable.Empty<RRiskAssessmentRiskMatrixImpact>();
        }

        /// <summary>
        /// Uses the same matrix lookup, the same text filter and the same string ordering, applied
        /// to the frequency entries.
        /// </summary>
        public IEnumerable<RRiskAssessmentRiskMatrixFrequency> GetMatrixFrequencies(string area, string type)
        {
            var riskMatrixToUse = DBManager.GetInstance().All<RRiskAssessmentRiskMatrix>().AsEnumerable().FirstOrDefault(riskMatrix =>
            {
                var model = riskMatrix.model;
                return model != null && model.area == area && model.type == type;
            });
            if (riskMatrixToUse != null)
            {
                return riskMatrixToUse.frequency
                    .Where(i => i.text != null && !i.text.Trim().Equals(string.Empty))
                    .OrderBy(i => i.text);
            }

            return Enumerable.Empty<RRiskAssessmentRiskMatrixFrequency>();
        }

        public IEnumerable<RRiskAssessmentRiskMatrixClass> GetMatrixClasses(string area, string type)
        {
            var riskMatrixToUse = DBManager.GetInstance().All<RRiskAssessmentRiskMatrix>().AsEnumerable().FirstOrDefault(riskMatrix =>
            {
                var model = riskMatrix.model;
                return model != null && model.area == area && model.type == type;
            });
            if (riskMatrixToUse != null)
            {
                // Unlike the other matrix queries, the classes are returned without filtering or
                // sorting.
                return riskMatrixToUse.@class;
            }

            return Enumerable.Empty<RRiskAssessmentRiskMatrixClass>();
        }

        /// <summary>
        /// Takes the matching matrix, finds the cell whose probabilityId and impactId equal the
        /// arguments, and resolves that cell's classId. For example, probability 2 and impact 3 hit
        /// the cell with those ids, and if its classId is 5 the class with id 5 is returned. The
        /// result is null when no matrix, no cell or no class matches.
        /// </summary>
        public RRiskAssessmentRiskMatrixClass GetMatrixClass(string area, string type, int probabilityNumber,
            int impactNumber)
        {
            var realm = DBManager.GetInstance();
            var riskMatrixToUse = realm.All<RRiskAssessmentRiskMatrix>().AsEnumerable().FirstOrDefault(riskMatrix =>
            {
                var model = riskMatrix.model;
                return model != null && model.area == area && model.type == type;
            });
            if (riskMatrixToUse != null)
            {
                var matrixConfiguration = riskMatrixToUse.matrix
                    .AsEnumerable()
                    .FirstOrDefault(c => c.probabilityId == probabilityNumber && c.impactId == impactNumber);
                if (matrixConfiguration != null)
                {
                    // The class is searched among all stored classes, not only among the classes
                    // linked to this matrix.
                    return realm.All<RRiskAssessmentRiskMatrixClass>()
                        .FirstOrDefault(c => c.id == matrixConfiguration.classId);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first stored configuration, or null when none has been downloaded.
        /// </summary>
        private RRiskAssessmentConfiguration GetConfiguration()
        {
            var realm = DBManager.GetInstance();
            return realm.All<RRiskAssessmentConfiguration>().FirstOrDefault();
        }

        public bool HasUserRiskAssessmentAccess()
        {
            var config = GetConfiguration();
            // Returns false when the configuration or its system section is missing.
            return config != null && config.system != null && config.system.userGbuAccess;
        }

        public bool IsMatrix3f()
        {
            var config = GetConfiguration();
            // Only the value "3f" gives true. Any other rating type, or a missing configuration,
            // gives false.
            return config != null && config.system != null && config.system.preferredRatingType == MATRIX_TYPE_3F;
        }

        public bool IsCreateMeasuresWithoutRiskRatingEnabled()
        {
            var config = GetConfiguration();
            // Returns false when no configuration or no system section is stored.
            return config != null && config.system != null && config.system.createMeasuresWithoutRiskRating;
        }
    }
}
