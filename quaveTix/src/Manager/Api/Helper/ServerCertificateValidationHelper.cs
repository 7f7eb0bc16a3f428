/*
 * Decides whether a TLS server certificate is accepted for an HttpWebRequest, acting as a
 * certificate validation callback on a shared singleton. Certificates without errors pass, and one
 * failing only on its chain passes if the user has already trusted that host. Otherwise the user
 * is asked, the current connection is refused, and a trust answer is stored per host before the
 * RetryLogin callback, if set, runs to try again.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using quaveTix.Core;
using Xamarin.Forms;

namespace quaveTix.Manager.Api.Helper {
    public class ServerCertificateValidationHelper {
        private static readonly object SyncRoot = new object();
        private static volatile ServerCertificateValidationHelper _instance;
        /// <summary>
        /// Cleared whenever the callback decides without a prompt and after the prompt is answered;
        /// only a trust answer invokes it.
        /// </summary>
        public Func<System.Threading.Tasks.Task> RetryLogin;

        public static ServerCertificateValidationHelper Instance {
            get {
                if (_instance != null) return _instance;

                lock (SyncRoot) {
                    if (_instance == null) _instance = new ServerCertificateValidationHelper();
                }

                return _instance;
            }
        }

        private ServerCertificateValidationHelper() { }

        public bool ServicePointManager_ServerCertificateValidationCallback(object sender,
            X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            // A sender that is not an HttpWebRequest gives no host to look up stored trust for, so
            // it is rejected.
            if (!(sender is HttpWebRequest httpWebRequest)) {
                RetryLogin = null;
                return false;
            }

            var hostname = httpWebRequest.Address.Host;

            if (sslPolicyErrors == SslPolicyErrors.None) {
                RetryLogin = null;
                return true;
            }

            // Only exactly RemoteCertificateChainErrors reaches the trust check; other flags
            // combined with it, such as a name mismatch, fail here.
            if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors) {
                RetryLogin = null;
                return false;
            }

            // HANDLE SELF SIGNED CERTIFICATES
            if (DeviceInfoManager.GetCustomSSLTrustStatus(hostname)) {
                RetryLogin = null;
                return true;
            }

            // ELSE PROMPT FOR VALIDATION
            var title = "";
            var message = "";
            // iOS puts the question in the title and the certificate subject in the message; other
            // platforms use a fixed title and append the subject to the message.
            if (Device.RuntimePlatform == Device.iOS) {
                title = LocalizationPortableLib.Localize.GetString("login_ping_unknown_ssl_cert") +
                        " " + hostname + " " +
                        LocalizationPortableLib.Localize
                            .GetString("login_ping_unknown_ssl_cert_trust_question");
                message = certificate != null ? certificate.Subject : "";
            }
            else {
                title = "Warning";
                message =
                    LocalizationPortableLib.Localize.GetString("login_ping_unknown_ssl_cert") + " " +
                    hostname + " " + LocalizationPortableLib.Localize
                        .GetString("login_ping_unknown_ssl_cert_tust_question");
                if (certificate?.Subject != null) message += " | " + certificate.Subject;
            }

            // PROMPT FOR ACCEPTING SSL CERTIFICATES
            DependencyService.Get<IMessageHelper>().DisplayAlert(title,
                message,
                LocalizationPortableLib.Localize.GetString("login_ping_unknown_ssl_cert_trust"),
                LocalizationPortableLib.Localize.GetString("login_ping_unknown_ssl_cert_dont_trust"),
                async (arg1, posAction) => {
                    if (posAction) {
                        DeviceInfoManager.SetCustomSSLTrustStatus(hostname, true);
                        if (RetryLogin != null) await RetryLogin.Invoke();
                    }
                    else { DeviceInfoManager.SetCustomSSLTrustStatus(hostname, false); }

                    RetryLogin = null;
                }, false);

            // The current request is refused even while the prompt is open; a host the user trusts
            // then succeeds on the retry through the stored trust status.
            return false;
        }
    }
}
