/*
 * Supports logging in to a vote by QR code. It checks that a scanned URL uses https and the host
 * of the current app login, takes the token from its query, posts that token to the register
 * endpoint on the login host, and builds the client URL for the vote. The URLs it builds use https
 * and only the host of UserManager.GetCurrentUri, so without a current login those builders return
 * null. Callers share one lazily created instance.
 */
using quaveTix.Core;
using quaveTix.Models.Voting;
using quaveTix.UI.Helper;
using System;
using System.Collections.Specialized;
using System.Net;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing;
using System.Text;
using LocalizationPortableLib;

namespace quaveTix.Manager.data.voting
{
    public class VotingManager {

        private static volatile VotingManager _instance;
        private static readonly object SyncRoot = new object();

        public static VotingManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new VotingManager();
                    }
                }

                return _instance;
            }
        }
        
        private VotingManager() { }

        /// <summary>
        /// Returns a success flag and an error text. The scheme is tested before the host, so an
        /// http link fails even on the right host, and a missing login URI or empty login host is
        /// reported as no valid login. A null or malformed url is caught and its exception message
        /// is returned.
        /// </summary>
        public (bool success, string error) IsQrUrlValid(string url)
        {
            try
            {
                var uri = new Uri(url);

                if (uri.Scheme != Uri.UriSchemeHttps)
                {
                    return (false, "No https link");
                }

                var uriLogin = UserManager.GetCurrentUri();
                if (uriLogin != null && !string.IsNullOrWhiteSpace(uriLogin.Host))
                {
                    var areHostsEqual = uri.Host == uriLogin.Host;

                    return areHostsEqual  ? (true, string.Empty) 
                                          : (false, Localize.GetString("wrong_host_error"));
                }

                return (false, "No valid app login");
            }
            catch (ArgumentNullException e)
            {
                Logger.WriteLine(e.Message ?? "");
                return (false, e.Message);
            }
            catch (UriFormatException e)
            {
                Logger.WriteLine(e.Message ?? "");
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Posts the token as form field voteUuid and then calls exactly one of the callbacks.
        /// UploadValues is synchronous, so the calling thread waits for the server, and network or
        /// JSON errors are not caught here.
        /// </summary>
        public void PerformLogin(string loginToken, Action<string> onError, Action onSuccess)
        {
            var uri = GetManualLoginUri();
            if (uri is null)
            {
                onError.Invoke("No valid login");
                return;
            }
            
            using (var client = new WebClient())
            {
                var parameters = new NameValueCollection { { "voteUuid", loginToken } };

                var rawResponse = client.UploadValues(uri.ToString(), "POST", parameters);
                var responseInString = Encoding.UTF8.GetString(rawResponse);
                
                Logger.WriteLine("2. responseInString " + responseInString);

                VotingResponseRoot votingResult = JsonConvert.DeserializeObject<VotingResponseRoot>(responseInString);
                // Success needs both Success set and Error clear.
                if (votingResult.Success && !votingResult.Error)
                {
                    onSuccess.Invoke();
                    return;
                }
                
                // Only the server message voteNotExist with Error set is replaced by a localized
                // text; any other message is passed on as sent, and only a null message becomes
                // "Unknown error".
                var error = !string.IsNullOrWhiteSpace(votingResult.ErrorMsg) 
                            && votingResult.Error 
                            && votingResult.ErrorMsg == "voteNotExist" 
                    ? Localize.GetString("voting_not_existing_error_msg") 
                    : votingResult.ErrorMsg; 
                    
                onError.Invoke(error ?? "Unknown error");
            }

        }

         /// <summary>
         /// Takes everything after the first "=" in the query, which in UriBuilder keeps a leading
         /// "?". For "?uuid=abc" the index is 5, plus one gives 6, and the token is "abc"; later
         /// parameters stay part of the token. An empty value gives null, a query without "="
         /// yields the whole query including "?", and a parse error yields an empty string.
         /// </summary>
         public string GetLoginTokenFromQrCode(string qrUrl)
        {
            string loginToken = null;
            
            try
            {
                var uriBuilder = new UriBuilder(qrUrl);

                if (!string.IsNullOrWhiteSpace(uriBuilder.Query))
                {
                    var indexOfToken = uriBuilder.Query.IndexOf("=", StringComparison.Ordinal) + 1;
                    loginToken = uriBuilder.Query.Length > indexOfToken ? uriBuilder.Query.Substring(indexOfToken): null;
                }
            }
            catch (ArgumentNullException e)
            {
                Logger.WriteLine(e.Message ?? "");
                loginToken = string.Empty;
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.WriteLine(e.Message ?? "");
                loginToken = string.Empty;
            }
            catch (ArgumentException e)
            {
                Logger.WriteLine(e.Message ?? "");
                loginToken = string.Empty;
            }
            catch (UriFormatException e)
            {
                Logger.WriteLine(e.Message ?? "");
                loginToken = string.Empty;
            }

            return loginToken;
        }
        
        public Uri GetManualLoginUri()
        {
            var uri = UserManager.GetCurrentUri();

            if (uri is null)
            {
                return null;
            }
            
            // Only the host is taken from the login URI; its scheme, port and path are replaced.
            var builder = new UriBuilder
            {
                Scheme = Uri.UriSchemeHttps,
                Host = uri.Host,
                Path = "app2/vote/client/register"
            };

            return builder.Uri;
        }

        /// <summary>
        /// Returns an empty string for null or malformed input instead of throwing.
        /// </summary>
        public string GetHostFromUrl(string url)
        {
            try
            {
                var uri = new Uri(url);
                return uri.Host;
            }
            catch (ArgumentNullException)
            {
                return string.Empty;
            }
            catch (UriFormatException)
            {
                return string.Empty;
            }
        }

        public Uri GetManualUri(string loginToken)
        {
            var uri = UserManager.GetCurrentUri();

            if (uri is null)
            {
                return null;
            }

            // Every platform other than Android is reported as ios.
            var platform = Device.RuntimePlatform == Device.Android ? "android" : "ios";
            
            var builder = new UriBuilder
            {
                Scheme = Uri.UriSchemeHttps,
                Host = uri.Host,
                Path = "app2/vote/client",
                Query = $"uuid={loginToken}&client={platform}"
            };

            return builder.Uri;
        }

        /// <summary>
        /// Matches the path fragment that both GetManualUri and the register URI contain; a null
        /// result or null text is not a voting code.
        /// </summary>
        public static bool IsVotingQrCode(Result result)
        {
            if (result is null)
            {
                return false;
            }

            return result.Text != null && result.Text.Contains("app2/vote/client");
        }
    }
}
