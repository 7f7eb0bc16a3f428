/*
 * Fetches Gatekeeper data (locations, their current attendees, attendee details and attendee
 * photos) from the server and keeps it in the local Realm database. Every request is gated by
 * IsDownloadPermitted, built as an "action" parameter list, and sent through RequestFactory under
 * one API configuration identifier; the downloader writes the returned records into Realm. Each
 * fetch catches exceptions, logs them and returns a failed SamResponse instead of throwing.
 * LoadAttendees wipes the attendee tables before downloading. LoadAttendeeDetails then merges
 * downloaded details into an attendee that is already stored, so it expects LoadAttendees to have
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Gatekeeper;
using quaveTix.UI.Helper;
namespace quaveTix.Manager.data.Gatekeeper
{
    public class GatekeeperManager : RealmDataManager
    {
        #region singleton

        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock in Instance sees a fully
        /// constructed object.
        /// </summary>
        private static volatile GatekeeperManager _instance;
        private static readonly object SyncRoot = new object();

        private GatekeeperManager()
        {
        }

        public static GatekeeperManager Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both passed the outer check from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new GatekeeperManager();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Passed to every download below; it selects which server configuration handles these
        /// requests.
        /// </summary>
        private const string API_CONFIGURATION_IDENTIFIER = "Gatekeeper_Gatekeeper";

        //REQUESTS
        private const string REQUEST_GET_ORGANISATIONS = "getLocations";
        /// <summary>
        /// These values are sent as the "action" parameter. Attendees are requested per location,
        /// using the locId and locType pair.
        /// </summary>
        private const string REQUEST_GET_ATTENDEES = "getCurrentVisitors";
        private const string REQUEST_GET_ATTENDEE_DETAILS = "getVisitorDetails";
        private const string REQUEST_GET_PHOTO = "getVisitorImage";

        /*
         * FETCH ORGANISATIONS
         */
        public async Task<SamResponse> LoadOrganisations()
        {
            // Success starts as true, so when downloading is not permitted the caller gets a
            // successful response and no data is written.
            var response = new SamResponse{Success = true};

            // Returns the unchanged response when this is false, so no request is made and Realm
            // is left untouched.
            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ORGANISATIONS)
                    };

                    // An exception is logged and reported as a failed response.
                    response = await RequestFactory
                        .Create(RequestType.Default)
                        .Download<RGatekeeperOrganisation>(API_CONFIGURATION_IDENTIFIER, parameters);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    response.Success = false;
                    response.Message = ex.Message;
                }
            }

            return response;
        }

        /*
         * FETCH Attendees
         */
        public async Task<SamResponse> LoadAttendees(int organisationId, string organisationType)
        {
            // Unlike the other loaders, Success is not preset here, so the "not permitted" result
            // depends on the SamResponse default.
            var response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ATTENDEES),
                        new KeyValuePair<string, string>("locId", organisationId.ToString()),
                        new KeyValuePair<string, string>("locType", organisationType)
                    };

                    var realm = DBManager.GetInstance();
                    // All three attendee tables are cleared in one write before the request. If
                    // the download then fails, the local attendee list stays empty rather than
                    // showing stale visitors.
                    realm.Write(() =>
                    {
                        realm.RemoveAll<RGatekeeperCurrentAttendees>();
                        realm.RemoveAll<RGatekeeperAttendee>();
                        realm.RemoveAll<RGatekeeperAttendeeTopicState>();
                    });
                    response = await RequestFactory
                        .Create(RequestType.Default)
                        .Download<RGatekeeperCurrentAttendees>(API_CONFIGURATION_IDENTIFIER, parameters);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    response.Success = false;
                    response.Message = ex.Message;
                }
            }

            return response;
        }

        //loads details of present attendee to his/hers RGatekeeperAttendee
        public async Task<SamResponse> LoadAttendeeDetails(int uId, int oId, int locId, string locType, int dId, int hId)
        {
            var response = new SamResponse{Success = true};

            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ATTENDEE_DETAILS),
                        new KeyValuePair<string, string>("uId", uId.ToString()),
                        new KeyValuePair<string, string>("oId", oId.ToString()),
                        new KeyValuePair<string, string>("locId", locId.ToString()),
                        new KeyValuePair<string, string>("locType", locType),
                        new KeyValuePair<string, string>("dId", dId.ToString()),
                        new KeyValuePair<string, string>("hId", hId.ToString())
                    };

                    var realm = DBManager.GetInstance();
                    // The existing attendee is found by uId now, but only its ObjectId string is
                    // kept for use after the await below.
                    var attendeeToUpdate = realm.All<RGatekeeperAttendee>().FirstOrDefault(a => a.uId == uId);
                    var attendeeObjectId = attendeeToUpdate?.ObjectId;
                    // all realm objects returned by downloader are replaced by their previous value so clear is not needed beforehand
                    var samResponse = await RequestFactory
                        .Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RGatekeeperAttendee>(API_CONFIGURATION_IDENTIFIER, parameters);
                    // The downloader reports the stored detail record's ObjectId in
                    // response.ObjectId, and that id is used below to find it.
                    response = samResponse;
                    //updates original attendee from the new one
                    if (response.Success && !string.IsNullOrWhiteSpace(attendeeObjectId))
                    {
                        // Realm instances and objects are bound to a thread, and the continuation
                        // after await may run elsewhere. So the realm is fetched again and both
                        // records are looked up again by ObjectId.
                        realm = DBManager.GetInstance();
                        attendeeToUpdate = realm.All<RGatekeeperAttendee>().FirstOrDefault(a => a.ObjectId == attendeeObjectId);
                        var attendeeDetails = realm.All<RGatekeeperAttendee>().FirstOrDefault(a => a.ObjectId == response.ObjectId);
                        if (attendeeToUpdate != null && attendeeDetails != null)
                        {
                            // The details are copied onto the original attendee, and the separate
                            // detail record is then deleted. If no attendee matched uId, this
                            // block is skipped and the detail record stays stored as its own
                            // attendee.
                            attendeeToUpdate.UpdateDetails(attendeeDetails);
                            realm.Write(() => realm.Remove(attendeeDetails));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    response.Success = false;
                    response.Message = ex.Message;
                }
            }

            return response;
        }

        // downloads present attendee image and stores it on the phone HD
        public async Task DownloadPhoto(int uId, string filePath, Action<SamResponse> onComplete)
        {
            // The result goes to onComplete rather than being returned. When downloading is not
            // permitted, onComplete is not called at all.
            var response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                            new KeyValuePair<string, string>("action", REQUEST_GET_PHOTO),
                            new KeyValuePair<string, string>("uId", uId.ToString())
                    };

                    // A File-type request saves the downloaded image at filePath instead of
                    // writing it to Realm.
                    response = await RequestFactory
                        .Create(RequestType.File)
                        .HandleFileDownload(API_CONFIGURATION_IDENTIFIER, filePath, parameters);

                    onComplete?.Invoke(response);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    response.Message = ex.Message;
                    onComplete?.Invoke(response);
                }
            }
        }

        #region public methods

        /// <summary>
        /// Requires the "urGatekeeperUse" user right.
        /// </summary>
        public bool IsGatekeeperAllowed() => UserRightManager.HasRight("urGatekeeperUse", false);
        /// <summary>
        /// ToList copies the current Realm results into a list, so the caller's list does not
        /// change when the table is later modified.
        /// </summary>
        public List<RGatekeeperOrganisation> GetOrganisations() => DBManager.GetInstance()
            .All<RGatekeeperOrganisation>().ToList();
        public List<RGatekeeperAttendee> GetAttendees() => DBManager.GetInstance()
            .All<RGatekeeperAttendee>().ToList();

        #endregion
    }
}
