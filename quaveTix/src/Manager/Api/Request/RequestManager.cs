using quaveTix.Manager.Api.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using LocalizationPortableLib;
using RestSharp;
using quaveTix.Core;
using quaveTix.Manager.Api.Helper;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using Realms;

namespace quaveTix.Manager.Api.Request
{
    /// <summary>
    /// The base SaM request.
    /// </summary>
    public abstract class SamRequest
    {
        /// <summary>
        /// The test type enumeration.
        /// </summary>
        public enum TestType : ushort
        {
            /// <summary>
            /// Standard test (no-op actually)
            /// </summary>
            Standard,

            /// <summary>
            /// Test for a null response
            /// </summary>
            NullResponse,

            /// <summary>
            /// Test for invalid response message
            /// </summary>
            EmptyResponse,

            /// <summary>
            /// Test for an unsuccessful response message
            /// </summary>
            InvalidJsonResponse
        }
        
        /// <summary>
        /// When testing, set to true
        /// </summary>
        public static bool IsTestCase = false;

        /// <summary>
        /// Which test should be run? 
        /// </summary>
        public static TestType CurrentTestType = TestType.Standard;

        /// <summary>
        /// Constant to indicate what the initial download request timeout should be
        /// </summary>
        private const int INITIAL_DOWNLOAD_TIMEOUT = 45000;

        /// <summary>
        /// Used to indicate whether <see cref="ServicePointManager.ServerCertificateValidationCallback"/> has been registered.
        /// </summary>
        private static bool _serverCertificateValidationRegistered;

        /// <summary>
        /// Whether existing database entries should be overridden when writing; otherwise TypeIds of existing entries will be ignored
        /// </summary>
        protected bool ShouldOverrideEntries;
        /// <summary>
        /// The connection timeout
        /// </summary>
        protected int Timeout = 30000;
        /// <summary>
        /// TypeId of object that should be removed from the Realm before write happens
        /// </summary>
        protected string ObjectIdToRemoveFromRealm;
        /// <summary>
        /// Different than above, this method removes object and all references with similar TypeId
        /// </summary>
        protected string ObjectIdFromCallingObject;
        /// <summary>
        /// Whether the SAM response should be analyzed for '@type' attribute; otherwise <see cref="SamRequest" />.<see cref="ReturnSamIds"/> should be called
        /// </summary>
        protected bool ShouldSaveSamIds;
        /// <summary>
        /// Whether JSON parse errors concerning null values should be ignored. See also: Realm error handling
        /// </summary>
        protected bool ShouldIgnoreJsonParseNullValues;
        /// <summary>
        /// Returns found SAM ids; is only called if <see cref="SamRequest" />.<see cref="ShouldSaveSamIds"/> indicates that no other action shall be taken
        /// </summary>
        protected Action<IEnumerable<string>> ReturnSamIds;
        /// <summary>
        /// Indicate whether existing database entries should be deleted before writing
        /// </summary>
        protected bool ShouldRemoveDataBeforeWrite = true;
        /// <summary>
        /// Specify custom url for which this request should be made
        /// </summary>
        protected string CustomUrl;
        
        /// <inheritdoc />
        protected SamRequest()
        {
            // The callback is added to the process-wide ServicePointManager once for all requests,
            // so later instances return here and the handler is never attached twice.
            if (_serverCertificateValidationRegistered)
            {
                return;
            }

            // The flag is set before the handler is added. The flag is a plain static field with
            // no lock.
            _serverCertificateValidationRegistered = true;
            // This affects every HTTPS call in the process, not just calls made through this
            // class.
            ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationHelper.Instance.ServicePointManager_ServerCertificateValidationCallback;
        }

        /// <summary>
        /// Default REST Client with <see cref="SamRequest"/>.<see cref="CustomUrl"/> if it is not <see langword="null"/>; 
        /// otherwise it will try to resolve the url from <see cref="UserManager.GetUrl"/>.
        /// If no url can be resolved, a client without base url is returned.
        /// </summary>
        protected RestClient RestClient
        {
            get
            {
                // A non-blank CustomUrl always wins over the signed-in user's URL. A CustomUrl of
                // only whitespace counts as unset and falls through to UserManager.GetUrl.
                var url = !string.IsNullOrWhiteSpace(CustomUrl) ? DataConverter.ConvertUrl(CustomUrl) : UserManager.GetUrl();

                // If no URL can be resolved, a client without a base URL is returned rather than
                // an exception thrown.
                if (string.IsNullOrWhiteSpace(url))
                {
                    return new RestClient();
                }

                // A new RestClient is built on every read of this property, so settings placed on
                // one instance do not carry over to the next read.
                return new RestClient(url);
            }
        }

        /// <summary>
        /// Every request built here is a POST to the same auth.php resource. The caller's
        /// parameters are added in the order given, and duplicate keys are added twice.
        /// </summary>
        public static RestRequest CreateRestRequest(IReadOnlyCollection<KeyValuePair<string, string>>? parameter = null)
        {
            var request = new RestRequest { Method = Method.POST, Resource = "libs/sam/mobile/auth.php" };

            // A null parameter list is allowed and gives a request with no parameters.
            if (parameter == null)
            {
                return request;
            }

            foreach (var (key, value) in parameter)
            {
                request.AddParameter(key, value);
            }

            return request;
        }

        /// <summary>
        /// <para>
        /// Sets the timeout to 45 seconds if <paramref name="isInitialDownload"/> equals <see langword="true"/>.
        /// </para>
        /// <para>
        /// When <paramref name="isInitialDownload"/> equals <see langword="false"/>, 
        /// the timeout will not be affected and will remain as specified in <see cref="Timeout"/> property.
        /// </para>
        /// </summary>
        /// <param name="isInitialDownload"></param>
        /// <returns><see cref="SamRequest"/> for additional functions</returns>
        public SamRequest SetIsInitialDownload(bool isInitialDownload)
        {
            // When false, this passes 0, which SetTimeout ignores, so the current Timeout stays as
            // it is. When true, the timeout becomes 45000 ms, for example up from the default
            // 30000.
            return SetTimeout(isInitialDownload ? INITIAL_DOWNLOAD_TIMEOUT : 0);
        }

        /// <summary>
        /// Set the <see cref="ShouldRemoveDataBeforeWrite"/> property
        /// </summary>
        /// <param name="shouldRemove">Default true</param>
        /// <returns></returns>
        public SamRequest SetShouldRemoveDataBeforeWrite(bool shouldRemove = true)
        {
            ShouldRemoveDataBeforeWrite = shouldRemove;
            return this;
        }

        /// <summary>
        /// Should existing database entries should be overridden when writing
        /// </summary>
        /// <param name="shouldOverride"></param>
        /// <returns></returns>
        public SamRequest SetShouldOverrideEntries(bool shouldOverride)
        {
            ShouldOverrideEntries = shouldOverride;
            return this;
        }

        /// <summary>
        /// TypeId of object that should be removed from the Realm before write happens
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public SamRequest SetShouldRemoveSingleObjectBeforeWrite(string objectId)
        {
            ObjectIdToRemoveFromRealm = objectId;
            return this;
        }

        /// <summary>
        /// Sets the TypeId of the calling object
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public SamRequest SetObjectIdFromCallingObject(string objectId)
        {
            ObjectIdFromCallingObject = objectId;
            return this;
        }

        /// <summary>
        /// Returns found SAM ids; is only called if "SaveSamIds" indicates that no other action shall be taken
        /// </summary>
        /// <param name="saveSamIds"></param>
        /// <returns></returns>
        public SamRequest SetShouldSaveSamIds(bool saveSamIds)
        {
            ShouldSaveSamIds = saveSamIds;
            return this;
        }

        /// <summary>
        /// Set http connection timeout
        /// </summary>
        /// <param name="t">timeout in ms</param>
        /// <returns></returns>
        public SamRequest SetTimeout(int t)
        {
            // Zero and negative values are ignored, so Timeout always stays positive.
            if (t > 0)
            {
                Timeout = t;
            }

            return this;
        }

        /// <summary>
        /// Whether JSON parse errors concerning null values should be ignored
        /// </summary>
        /// <param name="ignore"></param>
        /// <returns></returns>
        public SamRequest SetShouldIgnoreJsonParseNullValues(bool ignore)
        {
            ShouldIgnoreJsonParseNullValues = ignore;
            return this;
        }

        /// <summary>
        /// Set custom url for which request should be made.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public SamRequest SetCustomUrl(string url)
        {
            CustomUrl = url;
            return this;
        }

        /// <summary>
        /// Returns the current test responses
        /// </summary>
        /// <returns></returns>
        protected string GetTestCaseString()
        {
            string testString;
            // Both EmptyResponse and any unlisted test type return an empty string. Only
            // NullResponse returns null.
            switch (CurrentTestType)
            {
                case TestType.NullResponse:
                    testString = null;
                    break;

                case TestType.EmptyResponse:
                    testString = string.Empty;
                    break;

                case TestType.InvalidJsonResponse:
                    // This is truncated JSON, so a parse through a serializer must raise a syntax
                    // error.
                    testString = "{data: [";
                    break;

                default:
                    testString = string.Empty;
                    break;
            }

            return testString;
        }

        /// <summary>
        /// Validate the url for better user experience
        /// </summary>
        /// <param name="certCallback">is called when validation related SSL Errors occur and retry is necessary</param>
        /// <param name="url"></param>
        /// <returns></returns>
        public virtual Task<SamResponse?> HandleUrlValidation(Func<Task> certCallback, string url)
        {
            return null;
        }

        /// <summary>
        /// Transforms authenticate string parameters to the required methods dependent on set test case (if any!)
        /// </summary>
        /// <param name="restClient"></param>
        /// <param name="request"></param>
        /// <param name="certCallback">is called when login related SSL Errors occur and retry is necessary</param>
        /// <returns></returns>
        public virtual Task<(IRestResponse, bool)> HandleAuthenticateRequest(RestClient restClient, RestRequest request, Func<Task> certCallback)
        {
            return null;
        }

        /// <summary>
        /// Makes a GET Request for User_Userrights 
        /// </summary>
        /// <returns></returns>
        public virtual Task<bool> HandleUserRightsRequest()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Download the data from the server
        /// </summary>
        /// <param name="apiIdent">The sam api request identifier</param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual Task<SamResponse> Download<T>(string apiIdent, List<KeyValuePair<string, string>>? parameter = null) where T : RealmObject
        {
            return Task.FromResult(new SamResponse());
        }

        /// <summary>
        /// Writes modified local data to server
        /// </summary>
        /// <param name="apiIdent">The sam api request identifier</param>
        /// <param name="parameter"></param>
        /// <returns>Indicates success/fail</returns>
        public virtual Task<SamResponse> Upload(string apiIdent, List<KeyValuePair<string, string>>? parameter = null)
        {
            return Task.FromResult(new SamResponse());
        }
        
        /// <summary>
        /// Writes modified local data to server
        /// </summary>
        /// <param name="apiIdent">The sam api request identifier</param>
        /// <param name="parameter"></param>
        /// <returns>Indicates success/fail</returns>
        public virtual Task<SamResponse> Upload<T>(string apiIdent, List<KeyValuePair<string, string>> parameter)
        {
            return Task.FromResult(new SamResponse());
        }

        /// <summary>
        /// Downloads file from the server
        /// </summary>
        /// <param name="apiIdent">The sam api request identifier</param>
        /// <param name="filePath">Where the downloaded file gets saved to.</param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual Task<SamResponse> HandleFileDownload(string apiIdent, string filePath, List<KeyValuePair<string, string>>? parameter)
        {
            return Task.FromResult(new SamResponse());
        }

        /// <summary>
        /// Uploads a file to the server
        /// </summary>
        /// <param name="apiIdent">The sam api request identifier</param>
        /// <param name="data">The payload that should be sent</param>
        /// <param name="filePath">The path to file that should be uploaded</param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual Task<SamResponse> HandleFileUpload(string apiIdent, byte[] data, string filePath, List<KeyValuePair<string, string>>? parameter)
        {
            return Task.FromResult(new SamResponse());
        }

        /// <summary>
        /// Evaluates an non completed rest request.
        /// </summary>
        /// <param name="restResponse">The request response</param>
        /// <param name="req"></param>
        /// <param name="logError">Whether error should be logged or not</param>
        /// <returns>The response message</returns>
        protected string HandleNonCompletedResponse(IRestResponse restResponse, RestRequest req, bool logError = true)
        {
            string message = null;

            // This runs before the null check below.
            Logger.WriteLine($"{restResponse.StatusDescription} StatusCode:{(int)restResponse.StatusCode}");

            if (restResponse != null)
            {
                if (restResponse.ResponseStatus == ResponseStatus.Completed)
                {
                    restResponse.ResponseStatus = ResponseStatus.Error;
                }

                switch (restResponse.ResponseStatus)
                {
                    case ResponseStatus.Aborted:
                        message = Localize.GetString("api_response_aborted");
                        break;
                    case ResponseStatus.Error:
                        if (!string.IsNullOrWhiteSpace(restResponse.ErrorMessage))
                        {
                            message = restResponse.ErrorMessage;
                        }
                        Sentry.SentryLevel logLevel = Sentry.SentryLevel.Error;
                        
                        // For a WebException, the four statuses below replace any ErrorMessage
                        // already stored with a localized text and are not reported to Sentry.
                        // Other statuses keep the ErrorMessage and are reported.
                        if ((restResponse.ErrorException as WebException) is WebException webException)
                        {
                            switch (webException.Status)
                            {
                                case WebExceptionStatus.TrustFailure:
                                    message = Localize.GetString("api_response_error_trust_failure");
                                    break;
                                case WebExceptionStatus.NameResolutionFailure:
                                    message = Localize.GetString("api_response_error_name_resolution_failure");
                                    break;
                                case WebExceptionStatus.SecureChannelFailure:
                                    message = Localize.GetString("api_response_error_secure_channel_failure");
                                    break;
                                case WebExceptionStatus.ServerProtocolViolation:
                                    message = Localize.GetString("api_response_error_trust_server_protocol_violation");
                                    break;
                                default:
                                    if (!string.IsNullOrWhiteSpace(restResponse.ErrorMessage))
                                    {
                                        message = restResponse.ErrorMessage;
                                    }

                                    if (logError)
                                    {
                                        SentryService.LogApiResponseNotCompletedError(restResponse, req, logLevel);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(restResponse.ErrorMessage))
                            {
                                message = restResponse.ErrorMessage;
                            }

                            if (logError)
                            {
                                SentryService.LogApiResponseNotCompletedError(restResponse, req, logLevel);
                            }
                        }
                        break;
                    case ResponseStatus.None:
                        // The log level is set again in each branch because it is declared inside
                        // the Error case and only that case assigns it first.
                        logLevel = Sentry.SentryLevel.Error;
                        message = Localize.GetString("api_response_none");
                        if (logError)
                        {
                            SentryService.LogApiResponseNotCompletedError(restResponse, req, logLevel);
                        }
                        break;
                    case ResponseStatus.TimedOut:
                        // Timeouts are reported as warnings, not errors.
                        logLevel = Sentry.SentryLevel.Warning;
                        message = Localize.GetString("api_response_timeout");
                        if (logError)
                        {
                            SentryService.LogApiResponseNotCompletedError(restResponse, req, logLevel);
                        }
                        break;
                    default:
                        logLevel = Sentry.SentryLevel.Error;
                        // This assumes ErrorException is not null for any other status.
                        message = restResponse.ErrorException.Message;
                        if (logError)
                        {
                            SentryService.LogApiResponseNotCompletedError(restResponse, req, logLevel);
                        }
                        break;
                }

                //generic method to set message to "api_response_unknown_error" if message is still empty.
                if (string.IsNullOrWhiteSpace(message))
                {
                    try
                    {
                        // The MODULE parameter, when present, is added to the message so the
                        // failing server module can be seen.
                        var param = req.Parameters
                            .FirstOrDefault(p => p.Name == "MODULE");
                        var moduleName = param?.Value ?? string.Empty;

                        Logger.WriteLine($"Module:{moduleName}");

                        // With an empty body, the HTTP status description stands in for the
                        // message.
                        if (string.IsNullOrWhiteSpace(restResponse.Content))
                        {
                            message = restResponse.StatusDescription;
                        }
                        else
                        {
                            // This reads the "msg" field of a JSON body. A body that is not JSON
                            // throws, and the catch below leaves the message empty.
                            var message1 = JsonConvert.DeserializeObject<dynamic>(restResponse.Content)?["msg"] ?? string.Empty;
                            message = message1;
                        }

                        // Add the module name to make debugging easier, assuming the message is usable.
                        message = !string.IsNullOrWhiteSpace(message)
                            ? $"{message} ({moduleName})"
                            : Localize.GetString("api_response_unknown_error");
                    }
                    catch (Exception e)
                    {
                        // Parse failures are only logged. The final return still ensures a
                        // non-empty message.
                        Logger.WriteLine(e.Message);
                    }
                }
            }

            // The caller always gets a non-blank string. The unknown-error text is the last
            // fallback.
            return !string.IsNullOrWhiteSpace(message)
                ? message
                : Localize.GetString("api_response_unknown_error");
        }
    }

    /// <summary>
    /// Used to request the rights of the current user from the server
    /// </summary>
    public class UserRightsRequest : SamRequest
    {
        public override async Task<bool> HandleUserRightsRequest()
        {
            // The rights are asked for through the shared auth.php endpoint, using the
            // User_Userrights headers.
            var request = CreateRestRequest(null);
            request = RequestSettings.SetupRequestHeaders(request, "User_Userrights", null);

            IRestResponse response;

            var handled = false;

            try
            {
                response = await RestClient.ExecutePostAsync(request);
            }
            catch (Exception e)
            {
                // Transport failures are logged under the Login_Login tag and thrown again as a
                // plain Exception, so only the message survives and the stack trace is lost.
                Logger.WriteLine($"Authenticate request {e}");
                SentryService.Log(e, Sentry.SentryLevel.Error, "Login_Login");
                throw new Exception(e.Message);
            }
            

            // The result is true only when the body parses and HandleUserRights reports success.
            // Parse errors are logged and give false instead of throwing.
            if (response.IsSuccessful)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<UserRightsResponse>(response.Content);

                    if (result != null)
                    {
                        handled = result.HandleUserRights();
                    }
                }
                catch (Exception e)
                {
                    SentryService.Log(e, Sentry.SentryLevel.Error, "Login_Login");
                }
            }
            else
            {
                // The localized message returned here is dropped. The caller only sees false.
                HandleNonCompletedResponse(response, request);
            }

            return handled;
        }
    }
    
    /// <summary>
    /// Used for authentication
    /// </summary>
    public class AuthenticateRequest : SamRequest
    {
        /// <summary>
        /// Checks whether the account actually can do a check on UrlValidate.
        /// </summary>
        /// <returns>Returns a successful response if the url is valid; otherwise the failed response.</returns>
        private async Task<SamResponse> ValidateUrl(IRestClient restClient, string url)
        {
            var request = CreateRestRequest(null);
            // The URL check uses the Login_Url identifier against the URL being tested, not the
            // stored user URL.
            request = RequestSettings.SetupUrlValidationHeaders(request, url, "Login_Url");

            var restResponse = await restClient.ExecutePostAsync(request);
            var samResponse = new SamResponse();

            if (restResponse.IsSuccessful)
            {
                // res keeps a reference to the first SamResponse, so the error callback writes
                // into that object even after samResponse is reassigned.
                var res = samResponse;

                var content = restResponse.Content;
                // In a test case with a non-standard type, the real body is replaced by the chosen
                // test string before parsing.
                if (IsTestCase && CurrentTestType != TestType.Standard)
                {
                    content = GetTestCaseString();
                }

                try
                {
                    // Errors in the serializer are marked handled, so a malformed body does not
                    // throw. It is recorded on res as Success = false with the parser message.
                    samResponse = JsonConvert.DeserializeObject<SamResponse>(content, new JsonSerializerSettings
                    {
                        Error = (sender, args) =>
                        {
                            res.Success = false;
                            res.Message = args.ErrorContext.Error.Message;
                            args.ErrorContext.Handled = true;
                        }
                    });

                    // A null result, for example from an empty body, returns res, which holds the
                    // parser error or the defaults. An unsuccessful parsed result is returned as is
                    // unless a parser error was recorded on res.
                    if (samResponse == null || !samResponse.Success)
                    {
                        return samResponse != null && string.IsNullOrEmpty(res.Message) ? samResponse : res;
                    }
                }
                catch (ArgumentNullException e)
                {
                    // This catches a null content string passed to the deserializer, for example
                    // from the NullResponse test mode.
                    res.Message = e.Message;
                    res.Success = false;
                    return res;
                }
            }
            else
            {
                // Logging is turned off, so a failed URL check is not reported to Sentry.
                samResponse.Message = HandleNonCompletedResponse(restResponse, request, false);
            }
            return samResponse;
        }

        /// <summary>
        /// Loads the server labels for the current server.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task<SamResponse> LoadLabels(IRestClient restClient, string url)
        {
            // action=getAll asks for the full label set, which replaces all local labels.
            var req = CreateRestRequest(new List<KeyValuePair<string, string>>{new KeyValuePair<string, string>("action", "getAll")});

            req = RequestSettings.SetupUrlValidationHeaders(req, url, "Admin_Label");

            var restResponse = await restClient.ExecutePostAsync(req);

            var samResponse = new SamResponse();
            
            if (restResponse.IsSuccessful)
            {
                try
                {
                    var content = restResponse.Content;

                    if (IsTestCase)
                    {
                        if (CurrentTestType != TestType.Standard)
                        {
                            content = GetTestCaseString();
                        }
                    }
                    else
                    {
                        // Outside tests, an empty body is treated as a failure before the local
                        // labels are cleared, so the existing labels are kept.
                        if (restResponse.Content.Length == 0)
                        {
                            throw new Exception("no response content");
                        }
                    }
                    
                    // Stored labels are removed before parsing. From here on, any parse or write
                    // failure leaves the label table empty.
                    LabelManager.Instance.ClearDatabaseEntries();
                    
                    string innerException = null;
                    var tcs = new TaskCompletionSource<SamResponse>();
                    var jsonSettings = new JsonSerializerSettings
                    {
                        Error = (sender, args) =>
                        {
                            // Only the last serializer error is kept. Each error is also sent to
                            // Sentry separately.
                            innerException =
                                args.ErrorContext.Error.InnerException?.Message ??
                                args.ErrorContext.Error.Message;
                            args.ErrorContext.Handled = true;
                            SentryService.Log(new Exception(innerException),
                                Sentry.SentryLevel.Error, "Admin_Label");
                        }
                    };
                    // The strategy reports its outcome through the callback, and tcs turns that
                    // callback into an awaitable result.
                    var result = JsonConvert
                        .DeserializeObject<BaseResponse<RLabels>>(content, jsonSettings)
                        ?.RealmHandleStrategy
                        ?.Proceed<RLabels>(response =>
                        {
                            tcs.SetResult(response);
                        });
                
                    // A null here means the body did not parse or had no handling strategy. The
                    // last captured parser error is used as the message when there is one.
                    if (result == null)
                    {
                        throw new Exception(innerException ?? "Response handling error");
                    }
                    
                    // The returned task is awaited first so its exceptions surface. tcs is read
                    // afterwards, and this hangs if Proceed never calls back.
                    await result;
                    
                    samResponse = await tcs.Task;

                    if (samResponse.Success && IsTestCase)
                    {
                        if (CurrentTestType == TestType.Standard)
                        {
                            // In a standard test run, the raw body is returned as the message so a
                            // test can inspect it.
                            samResponse.Message = restResponse.Content;
                        }
                    }
                }
                catch (ArgumentNullException e)
                {
                    SentryService.Log(e, Sentry.SentryLevel.Error, "Admin_Label");
                    samResponse.Success = false;
                    samResponse.Message = e.Message;
                }
                catch (Exception e)
                {
                    SentryService.Log(e, Sentry.SentryLevel.Error, "Admin_Label");
                    samResponse.Success = false;
                    samResponse.Message = e.Message;
                }
            }
            else
            {
                samResponse.Message = samResponse.Message == "systemNotActivated"
                    ? Localize.GetString("systemNotActivated")
                    : HandleNonCompletedResponse(restResponse, req, false);
            }

            return samResponse;
        }

        public override async Task<SamResponse> HandleUrlValidation(Func<Task> repeatLogin, string url)
        {
            // The retry callback is stored before any request, so a certificate failure during
            // either step can start the login again.
            ServerCertificateValidationHelper.Instance.RetryLogin = repeatLogin;
            // This uses its own client built from the given URL rather than RestClient, because
            // the server has not been stored yet. An invalid URL throws a UriFormatException here.
            var restClient = new RestClient{BaseUrl = new Uri(url)};

            var samResponse = await ValidateUrl(restClient, url);

            // Labels are loaded only after the URL check succeeds. A null check result also goes
            // on to loading labels.
            if (samResponse is {Success: false})
            {
                return samResponse;
            }
            
            return await LoadLabels(restClient, url);
        }

        public override async Task<(IRestResponse, bool)> HandleAuthenticateRequest(RestClient restClient, RestRequest request, Func<Task> repeatLogin)
        {
            ServerCertificateValidationHelper.Instance.RetryLogin = repeatLogin;
            
            IRestResponse response;
            var handled = false;

            try
            {
                response = await restClient.ExecutePostAsync(request);
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Authenticate request {e}");
                SentryService.Log(e, Sentry.SentryLevel.Error, "Login_Login");
                throw new Exception(e.Message);
            }


            if (response.IsSuccessful)
            {
                // Query is left out, so only scheme, host, port and path are compared. A
                // redirect to another host or path ends in an exception below.
                var responseUriBuilder = new UriBuilder
                {
                    Scheme = response.ResponseUri.Scheme,
                    Host = response.ResponseUri.Host,
                    Port = response.ResponseUri.Port,
                    Path = response.ResponseUri.AbsolutePath
                };

                if (responseUriBuilder.Uri.ToString() !=
                    $"{restClient.BaseUrl}libs/sam/mobile/auth.php")
                {
                    throw new Exception("response uri does not match client");
                }

                if (response.Content.Length == 0)
                {
                    throw new Exception("no response content");
                }

                try
                {
                    var result = JsonConvert.DeserializeObject<LoginResponse>(response.Content);

                    // An inactive system is thrown as an error, and the catch below turns it into
                    // "deserialize failed".
                    if (!string.IsNullOrWhiteSpace(result?.Message) && result.Message == "systemNotActivated")
                    {
                        throw new Exception(result.Message);
                    }

                    // Only scheme, host and port of the final response URI are passed on as the
                    // server address.
                    var noPathUriBuilder = new UriBuilder
                    {
                        Scheme = responseUriBuilder.Scheme,
                        Host = responseUriBuilder.Host,
                        Port = responseUriBuilder.Port
                    };

                    handled = result != null && result.HandleLogin(noPathUriBuilder.Uri);

                    if (!handled)
                    {
                        throw new Exception("Database error");
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine($"Error while deserialize auth response {e.Message}");
                    SentryService.Log(e, Sentry.SentryLevel.Error, "Login_Login");
                    // Every failure in this block, including systemNotActivated and a database
                    // error, reaches the caller with the same message. The detail only goes to the
                    // log and Sentry.
                    throw new Exception("deserialize failed");
                }
            }

            // On an unsuccessful HTTP status, the response comes back with handled set to false
            // and no exception, leaving the caller to read the status itself.
            return (response, handled);
        }
    }
}
