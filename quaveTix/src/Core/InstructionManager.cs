/*
 * Singleton manager that fetches training instructions, optional topic folders and topics, and
 * instruction documents through RequestFactory downloads, and reads or adjusts the matching
 * records in the Realm returned by DBManager.GetInstance(). Most download methods first await
 * IsDownloadPermitted. They report the outcome in a SamResponse, logging caught exceptions and
 * copying their message into it instead of rethrowing. Launch URLs for an instruction are built
 * from the first stored RUser's Url and Token plus a Base64-encoded JSON payload, but only after
 * ValidateInstructionForUrlGeneration passes. Documents take two calls in order:
 * LoadInstructionDocumentMetaData finds or fetches a RInstructionDocument record, and
 * LoadInstructionDocument uses that record's object id to pick a local path and download the file.
 * Optional topics whose FolderId is 0 or below count as unassigned: folder loads stamp them with
 * the folder id, and searches delete them first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using Realms.Exceptions;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Encoding = System.Text.Encoding;
using LocalizationPortableLib;
using static LocalizationPortableLib.Localize;
using quaveTix.UI.Views.Training.v2;

namespace quaveTix.Core
{
    public class InstructionManager : RealmDataManager
    {
        /// <summary>
        /// Lock object used only by Instance so that a single InstructionManager is created.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Volatile so that a thread reading _instance outside the lock sees either null or a fully
        /// constructed instance.
        /// </summary>
        private static volatile InstructionManager _instance;

        /// <summary>
        /// Endpoint identifier for the required instruction list. LoadForUI and LoadAll both pass
        /// it to Download&lt;RInstruction&gt;.
        /// </summary>
        private const string API_IDENTIFIER = "Training_Instruction";

        // optional training
        private const string API_IDENTIFIER_OPTIONAL = "Training_Optional";

        // instruction document
        private const string API_IDENTIFIER_DOCUMENT = "Document";

        #region api actions

        /// <summary>
        /// Values sent as the "action" parameter. LoadForUI sends no action, only "uId".
        /// </summary>
        private const string GET_ALL = "getTrainingList";
        
        private const string GET_ALL_RELEVANT_FOLDER_BY_USER = "getAllRelevantFolderByUser";
        
        private const string GET_OPTIONAL_TOPICS_BY_FOLDER = "getTopicsByFolder";
        
        private const string FIND_OPTIONAL_TOPICS = "search";
        
        private const string FIND_OPTIONAL_TOPICS_BY_ID = "searchByTopicIds";

        private const string ACTION_GET_DOCUMENT_META_DATA = "get";

        private const string ACTION_GET_DOCUMENT = "getContent";

        #endregion

        /// <summary>
        /// private constructor for singleton
        /// </summary>
        private InstructionManager()
        {

        }

        /// <summary>
        /// access the singleton instance of the manager
        /// </summary>
        public static InstructionManager Instance
        {
            get
            {
                // The first null check skips the lock on every call after creation. The second
                // check, inside the lock, stops two threads that both saw null from each building
                // an instance.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new InstructionManager();
                        }
                    }
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// load instructions for home ui
        /// </summary>
        /// <param name="objectIdsLoaded"></param>
        /// <param name="errorOccured"></param>
        /// <param name="loadRemote">specifies whether or not a request should be send to the server</param>
        public async Task LoadForUI(Action<IList<string>> objectIdsLoaded, Action<string> errorOccured, bool loadRemote = true)
        {
            // The remote step is skipped when loadRemote is false or downloading isn't permitted.
            // Either way control falls through to the local read below, so cached instructions
            // still reach the UI.
            if (loadRemote && await IsDownloadPermitted())
            {
                UserManager userManager = new UserManager();
                // This path takes the user from UserManager, while the URL builders below take the
                // first RUser in the realm.
                RUser user = userManager.GetUser();

                if (user == null)
                {
                    // This reports through OnErrorOccured, not the errorOccured callback passed
                    // in. In this case neither caller callback is invoked.
                    OnErrorOccured("No user found");
                    return;
                }

                // The request carries only the user id, with no "action" parameter.
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                {
                    new("uId", user.Id.ToString())
                };

                // start the request and wait for result
                SamResponse response = await RequestFactory.Create(RequestType.Default).Download<RInstruction>(API_IDENTIFIER, parameters);

                // A failed download returns before the local read. Cached data is shown offline,
                // but not when the server answers with an error.
                if (!response.Success)
                {
                    errorOccured?.Invoke(response.Message);
                    return;
                }
            }

            try
            {
                // ToList materialises every stored RInstruction before the emptiness check and
                // projection.
                IList<RInstruction> instructions = DBManager.GetInstance().All<RInstruction>().ToList();

                // no instructions available
                if (!instructions.Any())
                {
                    // An empty table is reported as an error with a localized message, not as an
                    // empty id list.
                    errorOccured?.Invoke(Localize.GetString("manager_load_for_ui_no_elements"));
                    return;
                }

                // Only ObjectIds are handed over, not live Realm objects. Callers can resolve them
                // again, for example through GetInstructionByObjectId.
                IList<string> objectIds = instructions.Select(instruction => instruction.ObjectId).ToList();

                objectIdsLoaded?.Invoke(objectIds);
            }
            catch (RealmException realmException)
            {
                Logger.WriteLine(" LoadInstructions from db: " + realmException, "InstructionManager.cs", "LoadForUI", 114);
                errorOccured?.Invoke(Localize.GetString("manager_load_for_ui_error"));
            }
            catch (Exception e)
            {
                Logger.WriteLine(" LoadInstructions from db: " + e, "InstructionManager.cs", "LoadForUI", 120);
                errorOccured?.Invoke(Localize.GetString("manager_load_for_ui_error"));
            }
        }
        
        public async Task<SamResponse> LoadAll()
        {
            // This freshly built response is returned untouched when downloading isn't permitted.
            SamResponse response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                    {
                        new("action", GET_ALL)
                    };

                    response = await RequestFactory.Create(RequestType.Default).Download<RInstruction>(API_IDENTIFIER, parameters);
                }
                catch (System.Exception e)
                {
                    // Exceptions become a failed response carrying the exception message, so
                    // callers only need to check Success.
                    response.Success = false;
                    response.Message = e.Message;
                    Logger.WriteLine(e.Message,"InstructionManager.cs", "LoadAll", 148);
                }            
            }
        
            return response;
        }





        /// <summary>
        /// Helper method to generate url
        /// </summary>
        /// <param name="instruction"></param>
        /// <param name="continueInstruction"></param>
        /// <param name="startGroup"></param>
        /// <returns>(valid,url)</returns>
        public (bool, string) GenerateInstructionUrl(RInstruction instruction, bool continueInstruction, bool startGroup)
        {
            // The user is simply the first RUser stored. If there is none, validation fails with
            // "No valid user found".
            RUser user = DBManager.GetInstance().All<RUser>().FirstOrDefault();
            
            // Validation runs before any field is read, because the payload below dereferences
            // instruction.utId or utTid.
            var (valid, msg) = ValidateInstructionForUrlGeneration(user, instruction);

            if (!valid) 
                return (false, msg);

            // startGroup switches both the path segment and the payload key, which becomes "tId"
            // carrying utTid instead of "utId".
            string method = startGroup ? "/app2/TopicExecution/view/startGroup/" : "/app2/TopicExecution/view/startExecution/";
            string baseUrl = user?.Url;
            string instructionToken = user?.Token;
            // restart is the inverse of continueInstruction: continuing sends "false", and a fresh
            // start sends "true".
            string restart = continueInstruction ? "false" : "true";
            // The JSON is assembled by interpolation, so values go in verbatim. With token "abc",
            // utId "42" and continueInstruction false, it reads
            // {"token":"abc","utId":"42","restart":"true"}.
            string json =
                $"{{\"token\":\"{instructionToken}\",\"utId\":\"{instruction.utId}\",\"restart\":\"{restart}\"}}";
            if (startGroup)
            {
                 json = $"{{\"token\":\"{instructionToken}\",\"tId\":\"{instruction.utTid}\",\"restart\":\"{restart}\"}}";
            }
            // UTF-8 bytes are Base64-encoded and the result is appended directly as the last URL
            // segment after the method path.
            byte[] binValue = Encoding.UTF8.GetBytes(json);
            string encJson = Convert.ToBase64String(binValue);

            string url = baseUrl + method + encJson;

            // The log line holds the base URL and method only; the encoded payload carrying the
            // token is not logged.
            Logger.WriteLine($"id:{instruction.utId}---> " + baseUrl + method, "InstructionManager.cs", "GenerateInstructionUrl", 185);

            return (true, url);
        }

        /// <summary>
        /// Helper method to generate url
        /// </summary>
        /// <param name="instruction"></param>
        /// <returns>url with params or optionally error if not valid</returns>
        private (bool, string) GenerateInstructionReadOnlyUrl(RInstruction instruction)
        {
            RUser user = DBManager.GetInstance().All<RUser>().FirstOrDefault();
          
            // Passing true requires utTid and utRevisiondate. On failure the second tuple item,
            // named url here, holds the validation message rather than a URL.
            var (valid, url) = ValidateInstructionForUrlGeneration(user, instruction, true);

            if (!valid) 
                return (false, url);

            string method = "/app2/TopicExecution/view/startOptional/";
            string? baseUrl = user?.Url;
            string? instructionToken = user?.Token;
            
            // The read-only payload holds only token and tId, with no restart flag.
            string json =
                $"{{\"token\":\"{instructionToken}\",\"tId\":\"{instruction.utTid}\"}}";

            byte[] binValue = Encoding.UTF8.GetBytes(json);
            string encodedJson = Convert.ToBase64String(binValue);

            string completeUrl = baseUrl + method + encodedJson;

            Logger.WriteLine($"id:{instruction.utId}---> " + baseUrl + method, "InstructionManager.cs", "GenerateInstructionReadOnlyUrl", 213);

            return (true, completeUrl);
        }

        /// <summary>
        /// validate all instruction relevant values
        /// </summary>
        /// <param name="user"></param>
        /// <param name="instruction"></param>
        /// <param name="checkAlreadyPassedInstruction">if true, this call will validate the status of an already passed instruction</param>
        private (bool, string) ValidateInstructionForUrlGeneration(RUser user,
            RInstruction instruction, bool checkAlreadyPassedInstruction = false)
        {
            // Realm objects report IsValid false once deleted or when their realm is closed. Such
            // objects are rejected before any property is read.
            if (instruction == null || !instruction.IsValid)
            {
                return (false, "Instruction null");
            }

            if (user == null || !user.IsValid)
            {
                return (false, "No valid user found");
            }

            // Each check returns its own message. HandleOptionalTrainingStart shows that message
            // to the user in an alert.
            if (string.IsNullOrWhiteSpace(user.Token))
            {
                return (false, "No user token found");
            }

            if (string.IsNullOrWhiteSpace(user.Url))
            {
                return (false, "No login url found");
            }

            // utId is required even for the read-only URL, which does not put it in the payload
            // but does write it to the log.
            if (string.IsNullOrWhiteSpace(instruction.utId))
            {
                return (false, "No instruction assignment id found");
            }

            if (checkAlreadyPassedInstruction)
            {
                // This applies only to the read-only path, whose payload needs utTid and whose
                // page receives the revision date.
                if (string.IsNullOrWhiteSpace(instruction.utRevisiondate) || string.IsNullOrWhiteSpace(instruction.utTid))
                {
                    return (false, "could not find revision date or utTid");
                }
            }

            // Document-type instructions need a revision date in every mode. For example, tType
            // "document" with an empty utRevisiondate fails even when
            // checkAlreadyPassedInstruction is false.
            if (!string.IsNullOrWhiteSpace(instruction.tType) && instruction.tType.Equals("document") && string.IsNullOrWhiteSpace(instruction.utRevisiondate))
            {
                return (false, "cant open document instruction -> revision date is empty");
            }

            // Success carries an empty message.
            return (true, string.Empty);
        }

        /// <summary>
        /// loads all for this user relevant topic folders
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public async Task<SamResponse> LoadRelevantFolders(int folderId = 1)
        {
            // The folder id is sent as "node" and defaults to 1. A failed or skipped request comes
            // back as this initial response.
            SamResponse response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                    {
                        new("action", GET_ALL_RELEVANT_FOLDER_BY_USER),
                        new("node", folderId.ToString())
                    };

                    // Results are typed as RInstructionFolder under the optional-training
                    // endpoint.
                    response = await RequestFactory.Create(RequestType.Default).Download<RInstructionFolder>(API_IDENTIFIER_OPTIONAL, parameters);

                }
                catch (Exception e)
                {
                    response.Success = false;
                    response.Message = e.Message;
                    Logger.WriteLine(e.Message, "InstructionManager.cs", "LoadRelevantFolders", 289);
                }
            }

            return response;
        }

        /// <summary>
        /// Load all topics that belongs to a specific topic folder
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public async Task<SamResponse> LoadOptionalTopicsByFolder(int folderId)
        {
            SamResponse response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                    {
                        new("action", GET_OPTIONAL_TOPICS_BY_FOLDER),
                        new("fId", folderId.ToString())
                    };
                
                    // start the request and wait for result
                    response = await RequestFactory.Create(RequestType.Default).Download<RInstructionOptional>(API_IDENTIFIER_OPTIONAL, parameters);

                    // After a successful download, every optional topic whose FolderId is still 0
                    // is stamped with this folderId inside one write transaction. Loading folder 7
                    // turns those records into FolderId 7, while topics of other folders keep
                    // their ids. Any records left at 0 are stamped too.
                    if (response.Success)
                    {
                        var realm = DBManager.GetInstance();
                        IQueryable<RInstructionOptional>
                            instructions = realm.All<RInstructionOptional>().Where(i => i.FolderId == 0);

                        // The Any check avoids opening a write transaction when there is nothing
                        // to stamp.
                        if (instructions.Any())
                        {
                            realm.Write(() =>
                            {
                                foreach (RInstructionOptional instruction in instructions)
                                {
                                    instruction.FolderId = folderId;
                                }
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    response.Success = false;
                    response.Message = e.Message;
                    Logger.WriteLine(e.Message, "InstructionManager.cs", "LoadOptionalTopicsByFolder", 342);
                }
            }

            return response;
        }

        /// <summary>
        /// find optional topic results by searchtext
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public async Task<SamResponse> FindOptionalTopics(string searchText)
        {
            SamResponse response = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    Realm realm = DBManager.GetInstance();
                    // Every unassigned optional topic (FolderId below 1), including earlier search
                    // results, is deleted before the new search. Topics already stamped with a
                    // folder survive.
                    IQueryable<RInstructionOptional> instructions = realm.All<RInstructionOptional>().Where(f => f.FolderId < 1);

                    if (instructions.Any())
                    {
                        realm.Write(() =>
                        {
                            // The cleanup is committed before the request. If the search then
                            // fails, the previous results are already gone.
                            realm.RemoveRange(instructions);
                        });
                    }

                    // searchText is passed through unchecked as the "query" value.
                    List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                    {
                        new("action", FIND_OPTIONAL_TOPICS),
                        new("query", searchText)
                    };

                    // SetShouldRemoveDataBeforeWrite(false) is set for this download, unlike the
                    // folder load above.
                    response = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RInstructionOptional>(API_IDENTIFIER_OPTIONAL, parameters);
                }
                catch (Exception e)
                {
                    response.Success = false;
                    response.Message = e.Message;
                    Logger.WriteLine(e.Message, "InstructionManager.cs", "FindOptionalTopics", 385);
                }
            }

            return response;
        }

        /// <summary>
        /// generate and push the optional training 
        /// </summary>
        /// <param name="navigation"></param>
        /// <param name="instruction"></param>
        public void HandleOptionalTrainingStart(INavigation navigation, RInstruction instruction)
        {
            // Only an exact tType of "document" selects the document dialog text; any other value
            // gets the standard text.
            var msg = instruction.tType == "document"
                ? GetString("topic_exe_v2_start_dialog_document")
                : GetString("topic_exe_v2_start_dialog_standard");
            
            // The alert callback does nothing unless pos is true. Only then is the read-only URL
            // generated and the page opened.
            DependencyService.Get<IMessageHelper>().DisplayAlert(instruction.utHeadline, msg, "Ok", GetString("Cancel"),
                async (s, pos) =>
                {
                    if (!pos) return;
                    // The read-only URL requires utTid and utRevisiondate, which are also passed
                    // to the execution page below.
                    var (valid, url) = Instance.GenerateInstructionReadOnlyUrl(instruction);
                    if (valid)
                    {
                        // The second argument marks document-type instructions for the page, using
                        // the same "document" comparison as the dialog text.
                        await navigation.PushModalAsync(
                            new InstructionExecutionPageV2(url, instruction.tType == "document",
                                false, instruction.utTid, instruction.utRevisiondate));
                    }
                    else
                    {
                        // On validation failure the message returned in url is shown as the alert
                        // body.
                        DependencyService.Get<IMessageHelper>().DisplayAlert(GetString("Error"), url, "Ok");
                    }
                });
        }

        /// <summary>
        /// download the meta data of an instruction document
        /// </summary>
        /// <param name="tId"></param>
        /// <param name="revisionDate"></param>
        /// <param name="loadRemote"></param>
        /// <returns></returns>
        public async Task<SamResponse> LoadInstructionDocumentMetaData(string tId, string revisionDate, bool loadRemote)
        {
            // try to load data from db first
            if (!loadRemote)
            {
                // Tid and Revision must both match. A hit returns success with the stored ObjectId
                // and Path without touching the network. With no hit, the method falls through to
                // the remote request even though loadRemote was false.
                RInstructionDocument? document = DBManager.GetInstance().All<RInstructionDocument>()
                    .FirstOrDefault(d => d.Tid == tId && d.Revision == revisionDate);

                if (document != null)
                {
                    return new SamResponse
                    {
                        Success = true,
                        ObjectId = document.ObjectId,
                        FilePath = document.Path
                    };
                }
            }
            
            // Success is preset to false so that each early return reports failure. The message
            // names tId first, then revisionDate, and is empty when both are set.
            SamResponse response = new SamResponse
            {
                Success = false,
                Message = string.IsNullOrWhiteSpace(tId) ? " tId not set" : string.IsNullOrWhiteSpace(revisionDate) ? " revisionDate not set" : string.Empty
            };

            if (string.IsNullOrWhiteSpace(tId) || string.IsNullOrWhiteSpace(revisionDate))
            {
                return response;
            }

            // Offline calls come back as a failure with the message "no connection".
            if (!await IsDownloadPermitted())
            {
                response.Message = "no connection";
                return response;
            }

            try
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                {
                    new ("action", ACTION_GET_DOCUMENT_META_DATA),
                    new ("tId", tId),
                    new ("revision", revisionDate)
                };

                // A successful download supplies response.ObjectId, which identifies the stored
                // metadata record.
                response = await RequestFactory.Create(RequestType.Default).Download<RInstructionDocument>(API_IDENTIFIER_DOCUMENT, parameters);

                if (response.Success)
                {
                    var realm = DBManager.GetInstance();
                    // A null ObjectId is replaced by an empty string for the lookup. If no record
                    // is found, nothing is tagged, but the response stays successful.
                    RInstructionDocument? metaObject = realm.Find<RInstructionDocument>(response.ObjectId ?? string.Empty);

                    if (metaObject != null)
                    {
                        // Writing Tid and Revision onto the record lets later calls with
                        // loadRemote false find it in the lookup above.
                        realm.Write(() =>
                        {
                          metaObject.Tid = tId;
                          metaObject.Revision = revisionDate;
                          
                        });
                    }
                }
            }
            catch (System.Exception e)
            {
                // The stack trace goes to the log and only the exception message goes into the
                // response.
                Logger.WriteLine("GetInstructionDocument: " + e.StackTrace, "InstructionManager.cs", "LoadInstructionDocumentMetaData", 501);
                response.Success = false;
                response.Message = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Downloads the document content for metadata already stored by
        /// LoadInstructionDocumentMetaData, whose response ObjectId is passed here as
        /// metaDataObjectId. The result's FilePath points to the local file.
        /// </summary>
        public async Task<SamResponse> LoadInstructionDocument(string tId, string revisionDate, string metaDataObjectId)
        {
            SamResponse response = new SamResponse()
            {
                Success = false,
                Message = string.IsNullOrWhiteSpace(tId) ? " tId not set" : string.IsNullOrWhiteSpace(revisionDate) ? " revisionDate not set" : string.Empty
            };

            if (string.IsNullOrWhiteSpace(tId) || string.IsNullOrWhiteSpace(revisionDate))
            {
                return response;
            }

            // Connectivity is checked before the local file, so even an already downloaded
            // document is not returned while downloading isn't permitted.
            if (!await IsDownloadPermitted())
            {
                response.Message = "no connection";
                return response;
            }
            
            try
            {
                var realm = DBManager.GetInstance();
                var metaData = realm.Find<RInstructionDocument>(metaDataObjectId);

                if (metaData == null)
                {
                    response.Message = "could not find document meta data";
                    return response;
                }

                // A recorded path whose file still exists is returned without a request. A
                // recorded path whose file is missing leads to a fresh download under a new name.
                if (!string.IsNullOrWhiteSpace(metaData.Path) && File.Exists(metaData.Path))
                {
                    response.Success = true;
                    response.FilePath = metaData.Path;
                    return response;
                }
                
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                {
                    new ("action", ACTION_GET_DOCUMENT),
                    new ("tId", tId),
                    new ("revision", revisionDate)
                };
                // Each download gets a fresh GUID name plus the stored extension, for example
                // "<guid>.pdf" when FileExtension is "pdf".
                string fileName = System.Guid.NewGuid().ToString() + "." + metaData.FileExtension;
                string path;

                // Android joins the folder and name by plain concatenation, so the file lands
                // inside that folder only if the returned path ends with a separator. Other
                // platforms use Path.Combine with the iOS documents path.
                if (Device.RuntimePlatform == Device.Android)
                {
                    path = CameraHelper.GetPictureFolderPath() + fileName;
                }
                else
                {
                    path = System.IO.Path.Combine(FilePathManager.GetiOSDocumentsPath(), fileName);
                }
                
                // The path is saved before the download starts. If the download fails, the record
                // points at a missing file, and the File.Exists check above triggers a new
                // download next time.
                realm.Write(() =>
                {
                    metaData.Path = path;
                });

                // The File request type writes the content to metaData.Path, and its response
                // replaces the preset one.
                response = await RequestFactory.Create(RequestType.File).HandleFileDownload(API_IDENTIFIER_DOCUMENT, metaData.Path, parameters);
            }
            catch (System.Exception e)
            {
                Logger.WriteLine("GetInstructionDocument: " + e.StackTrace, "InstructionManager.cs", "LoadInstructionDocument", 583);
                response.Success = false;
                response.Message = e.Message;
            }
            return response;
        }

        /// <summary>
        /// removes the document file and the db meta object
        /// </summary>
        /// <param name="objectId"></param>
        public void RemoveDocumentData(string objectId)
        {
            // The metadata record is removed only when its file existed and was deleted. A missing
            // file or an IOException leaves the record in place.
            bool filePathRemoved = false;
            
            var realm = DBManager.GetInstance();
            var metaObject = realm.Find<RInstructionDocument>(objectId);

            if (metaObject == null)
            {
                return;
            }
            
            try
            {
                // File.Exists returns false for a null or empty path, so a record without a path
                // is kept. Exceptions other than IOException, such as UnauthorizedAccessException,
                // are not caught here.
                if (File.Exists(metaObject.Path))
                {
                    File.Delete(metaObject.Path);
                    filePathRemoved = true;
                }
            }
            catch (IOException e)
            {
                Logger.WriteLine(e.Message, "InstructionManager.cs", "RemoveDocumentData", 615);
                filePathRemoved = false;
            }

            if (filePathRemoved)
            {
                // The removal is committed explicitly. Disposing a Realm transaction without
                // Commit rolls it back.
                using (var trans = realm.BeginWrite())
                {
                    realm.Remove(metaObject);
                    trans.Commit();
                }
            }
        }
        
        /// <summary>
        /// Search instruction by tId in the realm
        /// </summary>
        /// <param name="tId"></param>
        /// <param name="searchByUtId"></param>
        /// <returns>first result or null</returns>
        public RInstruction GetInstructionByTid(string tId, bool searchByUtId)
        {
            var realm = DBManager.GetInstance();

            // The single string argument is matched against utId when searchByUtId is true and
            // against utTid otherwise. The first match or null is returned.
            if (searchByUtId)
            {
                return realm.All<RInstruction>().FirstOrDefault(i => i.utId == tId);
            }
            
            return realm.All<RInstruction>().FirstOrDefault(i => i.utTid == tId);
        }

        /// <summary>
        /// search the local realm database by utTid
        /// </summary>
        /// <param name="utTid"></param>
        /// <returns></returns>
        public async Task<RInstructionOptional?> GetOptionalTopicById(string utTid)
        {
            var realm = DBManager.GetInstance();

            // RInstructionOptional.utTid is an int, so the string is parsed first. A non-numeric
            // id returns null without any request.
            if (int.TryParse(utTid, out int id))
            {
                // The local realm is checked first; the server is asked only on a miss.
                RInstructionOptional? searchedInstruction = realm.All<RInstructionOptional>().FirstOrDefault(i => i.utTid == id);

                if (searchedInstruction != null)
                {
                    return searchedInstruction;
                }

                // The id is sent as a one-element bracketed list, for example "[42]".
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
                {
                    new("action", FIND_OPTIONAL_TOPICS_BY_ID),
                    new("topicIds", $"[{id}]")
                };

                // This request is made without IsDownloadPermitted or a try block, so request
                // exceptions reach the caller.
                SamResponse response = await RequestFactory.Create(RequestType.Default)
                    .SetShouldRemoveDataBeforeWrite(false)
                    .Download<RInstructionOptional>(API_IDENTIFIER_OPTIONAL, parameters);

                if (response.Success)
                {
                    // After a successful download the realm is queried again. Null is still
                    // possible if the server returned no such topic.
                    return DBManager.GetInstance().All<RInstructionOptional>().FirstOrDefault(i => i.utTid == id);
                }
            }

            // Null covers an unparsable id, a failed request or a topic that is still absent.
            return null;
        }

        /// <summary>
        /// Looks up by primary key and returns null when no RInstruction has that ObjectId.
        /// </summary>
        public RInstruction? GetInstructionByObjectId(string objectId)
        {
            return DBManager.GetInstance().Find<RInstruction>(objectId);
        }
    }
}
