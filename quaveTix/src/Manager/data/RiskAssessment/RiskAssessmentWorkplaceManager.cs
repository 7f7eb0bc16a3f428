/*
 * Fetches the user's risk-assessment workplaces, and the file information attached to a workplace,
 * into the local Realm, and lists the stored workplace ids. LoadWorkplaces and LoadFileInfo
 * download only when IsDownloadPermitted allows it. LoadFileInfo first deletes the place's old
 * file rows, then downloads and tags each returned row with the requested place id. A single
 * shared instance is reached through Instance.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Helper;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quaveTix.Manager.data.RiskAssessment
{
    public class RiskAssessmentWorkplaceManager : RealmDataManager
    {
        /// <summary>
        /// Endpoint for file info; the workplaces themselves come from API_IDENTIFIER_USER.
        /// </summary>
        public static readonly string API_IDENTIFIER = "RiskAssessment_Workplace";
        public static readonly string API_IDENTIFIER_USER = "User_WorkPlaces";
        public static readonly string REQUEST_GET_FILE_INFO = "getFilesForWorkplace";

        private static volatile RiskAssessmentWorkplaceManager instance;
        private static object syncRoot = new object();

        private RiskAssessmentWorkplaceManager() { }

        public static RiskAssessmentWorkplaceManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new RiskAssessmentWorkplaceManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// With loadRemote false, or when download is not permitted, returns a blank response and
        /// the caller relies on what is already stored. A caught exception copies its message into
        /// the response without setting Success here.
        /// </summary>
        public async Task<SamResponse> LoadWorkplaces(bool loadRemote = true)
        {
            SamResponse response = new SamResponse();
            if (loadRemote && await IsDownloadPermitted())
            {
                try
                {
                    response = await RequestFactory.Create(RequestType.Default)
                                                   .SetIsInitialDownload(true)
                                                   .Download<RRiskAssessmentWorkplace>(API_IDENTIFIER_USER);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    response.Message = e.Message;
                }   
            }
            return response;
        }

        public async Task LoadFileInfo(int placeId)
        {
            if (await IsDownloadPermitted())
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    // The old rows are deleted in their own committed transaction before the
                    // request, so if the download then fails or throws, the place is left with no
                    // file info rows at all.
                    realm.Write(() =>
                    {
                        var previousFileInfo = realm.All<RRiskAssessmentWorkplaceFileInfo>().Where(p => p.placeId == placeId);
                        if (previousFileInfo.Any())
                        {
                            realm.RemoveRange(previousFileInfo);
                        }
                    });
                    var parameters = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_FILE_INFO),
                        new KeyValuePair<string, string>("placeId", placeId.ToString())
                    };
                    // SetShouldSaveSamIds asks for the ids of the written rows in response.SamIds,
                    // which drive the loop below.
                    var response = await RequestFactory.Create(RequestType.Default)
                                                       .SetShouldRemoveDataBeforeWrite(false)
                                                       .SetShouldSaveSamIds(true)
                                                       .Download<RRiskAssessmentWorkplaceFileInfo>(API_IDENTIFIER, parameters);
                    if (response.Success && response.SamIds != null)
                    {
                        // A fresh Realm instance is taken after the await, because Realm instances
                        // are tied to the thread that opened them and the continuation may run on
                        // another thread.
                        realm = DBManager.GetInstance();
                        realm.Write(() =>
                        {
                            foreach (var id in response.SamIds)
                            {
                                RRiskAssessmentWorkplaceFileInfo fileInfo = realm.All<RRiskAssessmentWorkplaceFileInfo>().FirstOrDefault(i => i.id == id);
                                if (fileInfo != null)
                                {
                                    // RootPlaceId records the place the request was made for,
                                    // whatever placeId the downloaded row carries; ids that are
                                    // not found locally are skipped.
                                    fileInfo.RootPlaceId = placeId;
                                }
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// ToList loads the workplaces first so the pId projection runs in memory; the result is an
        /// empty list when nothing is stored.
        /// </summary>
        public List<int> GetWorkplaceIds()
        {
            return DBManager.GetInstance()
                            .All<RRiskAssessmentWorkplace>()
                            .ToList()
                            .Select(p => p.pId)
                            .ToList();
        }
    }
}
