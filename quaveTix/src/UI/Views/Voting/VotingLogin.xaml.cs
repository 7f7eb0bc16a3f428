/*
 * Lets a user log in to voting by scanning a QR code. The view model gets the caller's login
 * handler and this view's scan handler, while the finish and error callbacks are kept for later. A
 * scanned text is checked by the voting manager, its login token extracted and passed to the
 * manager's login. On success the token becomes a redirect address that goes to the finish
 * callback, and each failure goes to the error callback.
 */
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using quaveTix.Manager;
using quaveTix.Manager.data.voting;
using quaveTix.UI.ViewModel.Voting;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Voting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VotingLogin : ContentView
    {
        private readonly System.Action<string> qrLoginFinishedCallback = null;
        private readonly System.Action<string> showErrorDialog = null;
        
        public VotingLogin(
            System.Func<Task> handleLogin, 
            System.Action<string> qrLoginFinished,
            System.Action<string> onError)
        {
            InitializeComponent();
            // The view model receives HandleQrLogin as its scan action, so scans run here, where
            // the stored callbacks are reachable.
            BindingContext = new VotingLoginViewModel(handleLogin, HandleQrLogin);
            qrLoginFinishedCallback = qrLoginFinished;
            showErrorDialog = onError;
        }

        private async Task HandleQrLogin()
        {
            var scanResult = await QRCodeManager.ScanQrCode(Navigation);
            // A cancelled scan skips validation and also fails the final check below, so
            // cancelling shows no error.
            if (scanResult != null && !scanResult.WasCanceledByUser)
            {
                var (isValid, error) = VotingManager.Instance.IsQrUrlValid(scanResult.Result?.Text);
                if (isValid)
                {
                    var uri = scanResult.Result?.Text;
                    PerformLogin(uri);
                }
                else
                {
                    showErrorDialog?.Invoke(error);
                }
            }
            else if (scanResult == null)
            {
                showErrorDialog?.Invoke(LocalizationPortableLib.Localize.GetString("voting_invalid_qr_code"));
                // Returning here keeps the final check from dereferencing a null scan result.
                return;
            }
            
            if (string.IsNullOrWhiteSpace(scanResult.Result?.Text) && !scanResult.WasCanceledByUser)
            {
                showErrorDialog?.Invoke(LocalizationPortableLib.Localize.GetString("voting_invalid_qr_code"));
            }
        }

        public void PerformLogin(string qrCode)
        {
            var loginToken = VotingManager.Instance.GetLoginTokenFromQrCode(qrCode);
            // An empty or whitespace token stops here, before any login request is sent.
            if (string.IsNullOrWhiteSpace(loginToken))
            {
                showErrorDialog?.Invoke(LocalizationPortableLib.Localize.GetString("voting_no_login_token_found"));
                return;
            }

            VotingManager.Instance.PerformLogin(loginToken, showErrorDialog, () =>
            {
                // This runs as the manager's success callback; a null redirect address is still
                // treated as a failed login.
                var redirectUri = VotingManager.Instance.GetManualUri(loginToken);
                if (redirectUri == null)
                {
                    showErrorDialog?.Invoke(LocalizationPortableLib.Localize.GetString("voting_login_not_valid"));
                    return;
                }
                qrLoginFinishedCallback?.Invoke(redirectUri.ToString());
            });
        }
    }
}
