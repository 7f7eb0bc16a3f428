/*
 * Builds the HTTP headers the Sam server receives with each request: host, a system token hashed
 * from the host URL, the user token, the target module, and device and app details.
 * SetupRequestHeaders serves normal API calls. The URL-validation, login and token-login variants
 * take the URL explicitly and set a 5000 ms timeout. Every entry point ends in SetupCommonHeaders,
 * which adds the device, app and platform values. Each method adds to and returns the RestRequest
 * it was given.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RestSharp;
using quaveTix.Core;
using Xamarin.Forms;
using static quaveTix.Core.UserManager;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.UI.Views.Testpages;
using Version.Plugin;

namespace quaveTix.Manager.Api.Request
{
    public static class RequestSettings
    {
        /// <summary>
        /// Value of the required-build header. SetupRequestHeaders and SetupUrlValidationHeaders
        /// add it directly, and SetupCommonHeaders adds it again.
        /// </summary>
        public const string MIN_SAM_BUILD_VALUE = "9872";
        public const string REQUEST_HEADER_MODULE = "MODULE";
        private const string REQUEST_HEADER_HOST = "QUAVETIX-HOST";
        private const string REQUEST_HEADER_TOKEN_SYSTEM = "SAM-TOKEN-SYSTEM";
        private const string REQUEST_HEADER_APP_BUILD_NO = "QUAVETIX-SAM-BUILD";
        private const string REQUEST_HEADER_APP_VERSION_NO = "QUAVETIX-VERSION";
        private const string REQUEST_HEADER_TOKEN_USER = "SAM-TOKEN-USER";
        private const string REQUEST_HEADER_OS = "QUAVETIX-CLIENT-OS";
        private const string REQUEST_HEADER_OS_VERSION = "QUAVETIX-CLIENT-OS-version";
        private const string REQUEST_HEADER_OS_NAME = "QUAVETIX-API_NAME";
        private const string REQUEST_HEADER_DEVICE_MANUFACTURER = "QUAVETIX-DEVICE-MANUFACTURER";
        private const string REQUEST_HEADER_DEVICE_MODEL = "QUAVETIX-DEVICE-MODEL";
        private const string REQUEST_HEADER_SYSTEM_LNG = "QUAVETIX-LNG";
        private const string REQUEST_HEADER_PRAGMA = "Pragma";
        private const string REQUEST_HEADER_SAM_REQUIRED_BUILD = "QUAVETIX-SAM-REQUIRED-BUILD";
        private const string REQUEST_COOKIE_DEBUG = "XDEBUG_SESSION";
        private const string REQUEST_COOKIE_DEBUG_VALUE = "XDEBUG_ECLIPSE";

        public static RestRequest SetupRequestHeaders(RestRequest req, string module, string customUrl = null)
        {
            // A non-blank custom URL is passed through DataConverter.ConvertUrl; otherwise the
            // stored URL from GetUrl is used.
            var url = !string.IsNullOrWhiteSpace(customUrl)
                ? DataConverter.ConvertUrl(customUrl)
                : GetUrl();
            
            // With no usable URL the host and system-token headers are left out, but every other
            // header is still added.
            if (!string.IsNullOrWhiteSpace(url))
            {
                req.AddHeader(REQUEST_HEADER_HOST, url);
                req.AddHeader(REQUEST_HEADER_TOKEN_SYSTEM, GetSystemToken(url));
            }

            //sam params
            req.AddHeader(REQUEST_HEADER_TOKEN_USER, GetUserToken());
            req.AddHeader(REQUEST_HEADER_MODULE, module);
            req.AddHeader(REQUEST_HEADER_SAM_REQUIRED_BUILD, MIN_SAM_BUILD_VALUE);
            req = SetupCommonHeaders(req);
            
            return req;
        }

        /// <summary>
        /// Adds no user token. The 5000 ms timeout is set last, so it replaces any Timeout the
        /// caller set earlier.
        /// </summary>
        public static RestRequest SetupUrlValidationHeaders(RestRequest req, string url, string module)
        {
            req.AddHeader(REQUEST_HEADER_HOST, url);
            req.AddHeader(REQUEST_HEADER_TOKEN_SYSTEM, GetSystemToken(url));

            //sam params
            req.AddHeader(REQUEST_HEADER_MODULE, module);
            req.AddHeader(REQUEST_HEADER_SAM_REQUIRED_BUILD, MIN_SAM_BUILD_VALUE);
            req = SetupCommonHeaders(req);
            //timeout needed for url validation
            req.Timeout = 5000;
            return req;
        }


        /// <summary>
        /// The login and password go in their own headers alongside the stored user's token, which
        /// is empty when no user exists, and the module is fixed to Login_Login.
        /// </summary>
        public static RestRequest SetupLoginRequestHeaders(RestRequest req, string url, string userLogin, string pw)
        {
            req.AddHeader(REQUEST_HEADER_HOST, url);
            req.AddHeader(REQUEST_HEADER_TOKEN_SYSTEM, GetSystemToken(url));
            req.AddHeader("QUAVETIX-AUTH-USER", userLogin);
            req.AddHeader("QUAVETIX-AUTH-PW", pw);

            //sam params
            req.AddHeader(REQUEST_HEADER_TOKEN_USER, GetUserToken());
            req.AddHeader(REQUEST_HEADER_MODULE, "Login_Login");
            req = SetupCommonHeaders(req);
            req.Timeout = 5000;
            return req;
        }

        /// <summary>
        /// Sends the given token as the user token instead of the stored user's.
        /// </summary>
        public static RestRequest SetupTokenLoginRequestHeader(RestRequest req, string token, string url)
        {
            req.AddHeader(REQUEST_HEADER_HOST, url);
            req.AddHeader(REQUEST_HEADER_TOKEN_SYSTEM, GetSystemToken(url));

            //sam params
            req.AddHeader(REQUEST_HEADER_TOKEN_USER, token);
            req.AddHeader(REQUEST_HEADER_MODULE, "Login_Login");
            req = SetupCommonHeaders(req);
            req.Timeout = 5000;
            return req;
        }

        private static RestRequest SetupCommonHeaders(RestRequest request)
        {
            // Uses the last record the query returns. When the database instance is null or holds
            // no record, the four device headers are omitted.
            var instance = DBManager.GetInstance()?.All<RDeviceInfo>().LastOrDefault();
            if (instance != null)
            {
                request.AddHeader(REQUEST_HEADER_OS_VERSION, instance.api);
                request.AddHeader(REQUEST_HEADER_OS_NAME, instance.apiName);
                request.AddHeader(REQUEST_HEADER_DEVICE_MANUFACTURER, instance.manufacturer);
                request.AddHeader(REQUEST_HEADER_DEVICE_MODEL, instance.modelName);
            }

            request.AddHeader(REQUEST_HEADER_PRAGMA, "no-cache");
            request.AddHeader(REQUEST_HEADER_SYSTEM_LNG, Locale.RequestLanguageCode());
            request.AddHeader(REQUEST_HEADER_APP_VERSION_NO, CrossVersion.Current.Version);
            request.AddHeader(REQUEST_HEADER_OS, Device.RuntimePlatform);
            // The app build number comes from the IDeviceInformation service registered with
            // DependencyService.
            request.AddHeader(REQUEST_HEADER_APP_BUILD_NO,
                DependencyService.Get<IDeviceInformation>().GetSamBuildNo().ToString());
            request.AddHeader(REQUEST_HEADER_SAM_REQUIRED_BUILD, MIN_SAM_BUILD_VALUE);
            return request;
        }

        public static string GetSystemToken(string url)
        {
            // Blank URLs and URLs that Uri cannot parse both yield an empty token.
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            // Only one trailing slash is removed, so a URL ending in one slash hashes the same as
            // without it, while a URL ending in two slashes keeps one.
            if (url.EndsWith("/"))
                url = url.Remove(url.Length - 1);

            try
            {
                var uri = new Uri(url);
                // Every host matching the second pattern but not the first is hashed as the same
                // fixed URL, so all such hosts share one token.
                if (!uri.Host.Contains("main-instance.internal.example") &&
                    uri.Host.Contains(".internal.example"))
                {
                    url = "http://qa-instance.internal.example";
                }
            }
            catch (UriFormatException)
            {
                return string.Empty;
            }

            // The token is the SHA-1 of a fixed prefix joined with the URL, taken as ASCII bytes.
            // Encoding.ASCII turns any non-ASCII character into '?' before hashing. BitConverter
            // writes pairs such as "0A-1F", which become "0a1f", giving 40 lowercase hex
            // characters.
            var sha1 = SHA1.Create();
            var token = @"SYSTEM_TOKEN_SALT_PLACEHOLDER" + url;
            byte[] bytes = Encoding.ASCII.GetBytes(token);
            var hexString = BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            return hexString;
        }

        private static string GetUserToken()
        {
            // In test mode the token set on the API test page is used instead of the stored
            // user's.
            if (SamRequest.IsTestCase)
            {
                return ApiTestPage.UserToken;
            }

            // A missing user gives an empty token value, so the user-token header is still sent.
            var userManager = new UserManager();
            var user = userManager.GetUser();
            return user == null ? string.Empty : user.Token;
        }
    }
}
