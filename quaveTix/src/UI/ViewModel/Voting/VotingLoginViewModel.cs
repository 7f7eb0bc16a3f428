/*
 * Exposes two commands for a voting login screen that forward taps to async callbacks supplied by
 * the creator, together with the localized texts for the screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Voting
{
    public class VotingLoginViewModel : BaseViewModel
    {
        private Command loginTapped;

        private Command qrLoginTapped;

        private readonly Func<Task> handleLoginCallback;

        private readonly Func<Task> handleQrLoginCallback;

        /// <summary>
        /// Both commands are created on first read and reused. Each starts the callback's task
        /// without awaiting it, and a null callback makes the tap do nothing.
        /// </summary>
        public ICommand LoginTapped => loginTapped ??
                                       (loginTapped = new Command(() => { handleLoginCallback?.Invoke(); }));

        public ICommand QrLoginTapped => qrLoginTapped ??
                                       (qrLoginTapped = new Command(() => { handleQrLoginCallback?.Invoke(); }));

        public VotingLoginViewModel(Func<Task> handleLogin, Func<Task> handleQrLogin)
        {
            handleLoginCallback = handleLogin;
            handleQrLoginCallback = handleQrLogin;
        }

        public string EnterVotingLabel => Localize.GetString("voting_enter_voting_label");

        public string LoginButtonText => Localize.GetString("voting_login_button_text");

        /// <summary>
        /// This button text is a fixed string and is not localized.
        /// </summary>
        public string QrCodeLoginButtonText => "QR-Code";
    }
}
