/*
 * Authenticates against a login server, either with a user name and password or with a token, and
 * reduces the outcome to a single AuthStatus value. Both public entry points build a request and a
 * RestClient, then hand them to PerformLogin, which sends them through the authenticate request
 * type from RequestFactory. Server error messages and exception messages are matched against the
 * string constants below to choose the status. The class is a lazily created singleton reached
 * through Instance.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;

namespace quaveTix.Manager.Api
{
    public class LoginManager
    {
        public const string API_IDENTIFIER = "Login_Login";
        public const string API_IDENTIFIER_URL_VALIDATION = "Login_Url";
        /// <summary>
        /// Message values compared against SamResponse.Message when the request fails; a server
        /// message outside these six leaves the status at Unknown.
        /// </summary>
        public const string ERROR_NO_ACCESS = "noAccess";
        public const string ERROR_LOCKED = "locked";
        public const string ERROR_LICENCE = "license";
        public const string ERROR_SYSTEM_OFFLINE = "systemOffline";
        public const string ERROR_MAX_LOGIN_ATTEMPTS = "maxLoginAttempts";
        public const string ERROR_SYSTEM_NOT_ACTIVATED = "systemNotActivated";
        /// <summary>
        /// Exception messages matched in the catch block of PerformLogin; the match is exact and
        /// case-sensitive, so any other text becomes RequestException.
        /// </summary>
        public const string ERROR_RESPONSE_URI_DIFFERENT = "response uri does not match client";
        public const string ERROR_DESERIALIZE_FAILED = "deserialize failed";
        public const string ERROR_NO_RESPONSE_CONTENT = "no response content";

        /// <summary>
        /// Volatile so that the unlocked read in Instance never sees a reference to a partly
        /// constructed object.
        /// </summary>
        private static volatile LoginManager _instance;
        private static readonly object SyncRoot = new Object();

        public static LoginManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                // The null check is repeated inside the lock because two threads can both pass the
                // first check; only the first to enter creates the instance.
                lock (SyncRoot) {
                    if (_instance == null) {
                        _instance = new LoginManager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private LoginManager() { }

        /// <summary>
        /// Credentials go both into the request headers through RequestSettings and into a Basic
        /// authenticator on the client; loginUrl must be an absolute URI or the Uri constructor
        /// throws before any request is sent.
        /// </summary>
        public async Task<AuthStatus> AuthByLoginData(string userLogin, string password, string loginUrl)
        {
            RestRequest request = SamRequest.CreateRestRequest();
            request = RequestSettings.SetupLoginRequestHeaders(request, loginUrl, userLogin, password);

            RestClient client = new RestClient
            {
                BaseUrl = new Uri(loginUrl),
                Authenticator = new HttpBasicAuthenticator(userLogin, password)
            };

            // Applies the Basic authorization header to this request right away, before
            // PerformLogin sends it.
            client.Authenticator.Authenticate(client, request);

            return await PerformLogin(client,request);
        }

        /// <summary>
        /// A null uri gives a null string to the header setup and a client with no base URL;
        /// repeatLogin is passed through unchanged to the request handler.
        /// </summary>
        public async Task<AuthStatus> AuthByToken(string token, Uri uri, Func<Task> repeatLogin = null)
        {
            var request = SamRequest.CreateRestRequest();
            request = RequestSettings.SetupTokenLoginRequestHeader(request, token, uri?.ToString());
            RestClient client = new RestClient { BaseUrl = uri };

            return await PerformLogin(client, request, repeatLogin);
        }

        /// <summary>
        /// Starts at Unknown and changes the status only when a case below matches, so an
        /// unrecognised failure message still returns Unknown; every exception is caught and turned
        /// into a status.
        /// </summary>
        private async Task<AuthStatus> PerformLogin(RestClient client, RestRequest request, Func<Task> repeatLogin = null)
        {
            AuthStatus authStatus = AuthStatus.Unknown;

            try
            {
                //0 = response, 1 = requestSuccess
                var result = await RequestFactory.Create(RequestType.Authenticate)
                    .HandleAuthenticateRequest(client, request, repeatLogin);

                if (!result.Item2)
                {
                    // Failure responses are expected to carry a JSON body with a Message field; a
                    // body that does not parse makes this throw, and that exception is mapped in
                    // the catch block below.
                    var samResponse = JsonConvert.DeserializeObject<SamResponse>(result.Item1.Content);
                    // A null samResponse, for example from empty content, switches on null,
                    // matches no case and keeps Unknown.
                    switch (samResponse?.Message)
                    {
                        case ERROR_LOCKED:
                            authStatus = AuthStatus.Locked;
                            break;

                        case ERROR_LICENCE:
                            authStatus = AuthStatus.Licence;
                            break;

                        case ERROR_NO_ACCESS:
                            authStatus = AuthStatus.NoAccess;
                            break;

                        case ERROR_SYSTEM_OFFLINE:
                            authStatus = AuthStatus.SystemOffline;
                            break;

                        case ERROR_MAX_LOGIN_ATTEMPTS:
                            authStatus = AuthStatus.MaxLoginAttempts;
                            break;

                        case ERROR_SYSTEM_NOT_ACTIVATED:
                            authStatus = AuthStatus.SystemNotActivated;
                            break;
                    }
                }
                else
                {
                    authStatus = AuthStatus.UserTokenReceived;
                }
            }
            catch (Exception exc)
            {
                // Example: an exception with the message "no response content" yields ServerError,
                // while a timeout exception with any other message yields RequestException.
                switch (exc.Message)
                {
                    case ERROR_DESERIALIZE_FAILED:
                        authStatus = AuthStatus.DeserializationException;
                        break;
                    case ERROR_RESPONSE_URI_DIFFERENT:
                        authStatus = AuthStatus.TrustFailure;
                        break;
                    case ERROR_NO_RESPONSE_CONTENT:
                        authStatus = AuthStatus.ServerError;
                        break;
                    default:
                        authStatus = AuthStatus.RequestException;
                        break;
                }
            }

            return authStatus;
        }

        public enum AuthStatus
        {
            Unknown, NoAccess, Locked, Licence, SystemOffline, MaxLoginAttempts, SystemNotActivated, ServerError,
            UserTokenReceived, NoUserTokenReceived,
            DeserializationException, TimeOut, TrustFailure, RequestException
        }
    }
}
