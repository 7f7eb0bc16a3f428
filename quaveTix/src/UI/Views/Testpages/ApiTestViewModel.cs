/*
 * View model for an API test page that holds the server URL, tokens and the last test's outcome as
 * bindable properties, each setter raising a change notification so bound controls refresh.
 * Setting Url recomputes SystemToken through RequestSettings, and the constructor does the same
 * for the starting URL, so the two stay paired. Setting UserToken also copies it to
 * ApiTestPage.UserToken, and setting ResponseSuccess picks SuccessTextColor from the reply text.
 */
using quaveTix.Manager.Api.Request;

using Xamarin.Forms;

namespace quaveTix.UI.Views.Testpages {
    public class ApiTestViewModel : BaseViewModel {

        #region Properties

        #region SystemToken

        private string systemToken;
        public string SystemToken {
            get {
                return systemToken;
            }
            set {
                systemToken = value;
                this.RaisePropertyChanged("SystemToken");
            }
        }

        #endregion

        #region Url
        private string url = "https://testserver.example";

        public string Url {
            get {
                return url;
            }
            set {
                url = value;
                this.RaisePropertyChanged("Url");
                // The token is derived from the new URL after Url's own notification, and going
                // through the SystemToken property raises a second notification for it.
                SystemToken = RequestSettings.GetSystemToken(value);
            }
        }

        #endregion

        #region UserToken

        private string userToken = "YOUR_USER_TOKEN";

        public string UserToken {
            get {
                return userToken;
            }
            set {
                userToken = value;
                this.RaisePropertyChanged("UserToken");
                // Copies the token to ApiTestPage.UserToken so the page side always sees the
                // latest value typed here.
                ApiTestPage.UserToken = userToken;
            }
        }

        #endregion

        #region SuccessTextColor

        /// <summary>
        /// Starts black, meaning no result has been shown yet; the ResponseSuccess setter
        /// overwrites it.
        /// </summary>
        private Color successTextColor = Color.Black;

        public Color SuccessTextColor {
            get {
                return successTextColor;
            }
            set {
                successTextColor = value;
                this.RaisePropertyChanged("SuccessTextColor");
            }
        }

        #endregion

        #region ResponseSuccess

        private string responseSuccess;

        public string ResponseSuccess {
            get {
                return responseSuccess;
            }
            set {
                responseSuccess = value;
                this.RaisePropertyChanged("ResponseSuccess");
                // Only the exact strings "true" and "True" turn the text green; anything else,
                // such as "false", "TRUE" or null, turns it red.
                SuccessTextColor = value == "true" || value == "True" ? Color.Green : Color.Red;
            }
        }

        #endregion

        #region ResponseResult

        private string responseResult;

        public string ResponseResult {
            get {
                return responseResult;
            }
            set {
                responseResult = value;
                this.RaisePropertyChanged("ResponseResult");
            }
        }

        #endregion

        #region ActiveTestCaseLabel

        private string activeTestCaseLabel;

        public string ActiveTestCaseLabel {
            get {
                return activeTestCaseLabel;
            }
            set {
                activeTestCaseLabel = value;
                this.RaisePropertyChanged("ActiveTestCaseLabel");
            }
        }

        #endregion

        #region SelectedApiLabel


        private string selectedApiLabel;

        public string SelectedApiLabel {
            get {
                return selectedApiLabel;
            }
            set {
                selectedApiLabel = value;
                this.RaisePropertyChanged("SelectedApiLabel");
            }
        }

        #endregion

        #region TestDidRun

        private bool testDidRun;

        public bool TestDidRun {
            get {
                return testDidRun;
            }
            set {
                testDidRun = value;
                this.RaisePropertyChanged("TestDidRun");
            }
        }

        #endregion

        #region ActiveTestCase

        /// <summary>
        /// A plain field rather than a property, so changing it raises no notification and bound
        /// controls are not refreshed.
        /// </summary>
        public SamRequest.TestType ActiveTestCase;

        #endregion

        #endregion

        public ApiTestViewModel() {
            // The url field initializer bypasses the Url setter, so the matching system token has
            // to be computed here.
            SystemToken = RequestSettings.GetSystemToken(Url);
        }

    }
}
