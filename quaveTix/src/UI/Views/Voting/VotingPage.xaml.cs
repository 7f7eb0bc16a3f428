/*
 * Runs a voting flow that switches GridRoot between a login view and a VotingExecution view that
 * wraps one shared web view. Login happens either through a PIN prompt, which uses VotingManager
 * and a manual URL derived from the token, or through a QR code, whose callback supplies the URL
 * directly. Both paths remove the login view, point votingWebView at the URL and add a new
 * VotingExecution whose callbacks bring the login view back when voting ends. The dashboardScan
 * flag is set only by the QR-code constructor and makes dismissing an error dialog pop the page.
 */
using quaveTix.Core;
using quaveTix.Manager.data.voting;
using quaveTix.UI.Views.CustomViews.HybridWebView;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Voting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VotingPage : ContentPage
    {
        VotingLogin votingLoginView;
        VotingWebView votingWebView;
        /// <summary>
        /// True only when the page was opened with a QR code; in that case error dialogs close the
        /// page when dismissed.
        /// </summary>
        bool dashboardScan;

        public VotingPage()
        {
            InitializeComponent();
            Title = LocalizationPortableLib.Localize.GetString("voting_page_title");
            votingLoginView = new VotingLogin(ShowPinInputDialog,
                                                 (qr) => QrLoginFinished(qr),
                                                 (error) => ShowErrorDialog(error)
                                                 );

            // Only this constructor shows the login view at the start; the QR-code constructor
            // logs in right away instead.
            GridRoot.Children.Add(votingLoginView);

            votingWebView = new VotingWebView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = true };

        }

        public VotingPage(string qrCode)
        {
            InitializeComponent();
            Title = LocalizationPortableLib.Localize.GetString("voting_page_title");

            dashboardScan = true;
            votingWebView = new VotingWebView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = true };

            votingLoginView = new VotingLogin(ShowPinInputDialog,
                                                (qr) => QrLoginFinished(qr),
                                                (error) => ShowErrorDialog(error)
                                                );

            // The login view is never added to GridRoot here, so on success QrLoginFinished has
            // nothing to remove and goes straight to the voting view.
            votingLoginView.PerformLogin(qrCode);
        }

        async Task ShowPinInputDialog()
        {
            string loginToken = await DisplayPromptAsync(LocalizationPortableLib.Localize.GetString("voting_login_dialog_msg"), null, "Ok", LocalizationPortableLib.Localize.GetString("Cancel"), null, -1, Keyboard.Default, "");

            // An empty or whitespace answer ends the attempt without calling the login.
            if (string.IsNullOrWhiteSpace(loginToken))
            {
                return;
            }

            //Cancel button
            if (loginToken == LocalizationPortableLib.Localize.GetString("Cancel"))
            {
                return;
            }

            VotingManager.Instance.PerformLogin(loginToken, (error) => ShowErrorDialog(error),
                    () =>
                    {
                        // View changes from the success callback are posted to the main thread
                        // because they modify GridRoot.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Uri manualUrl = VotingManager.Instance.GetManualUri(loginToken);
                            // If the token logs in but gives no manual URL, it is reported as
                            // invalid and the login view stays in place.
                            if (manualUrl == null)
                            {
                                ShowErrorDialog(LocalizationPortableLib.Localize.GetString("voting_login_not_valid"));
                                return;
                            }

                            GridRoot.Children.Remove(votingLoginView);

                            votingWebView.Url = manualUrl.ToString();
                            GridRoot.Children.Add(new VotingExecution(votingWebView, () => RemoveExecutionView(),
                                (error, errorMessage) => OnVoteEnded(error, errorMessage))
                            )
                            ;
                        }

                );
                    });


        }

        void QrLoginFinished(string url)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                // This check keeps the callback harmless when the login view was never shown, as
                // with the QR-code constructor.
                if (votingLoginView != null && GridRoot.Children.Contains(votingLoginView))
                {
                    GridRoot.Children.Remove(votingLoginView);
                }
                votingWebView.Url = url;

                GridRoot.Children.Add(new VotingExecution(votingWebView, () => RemoveExecutionView(),
                                    (error, errorMessage) => OnVoteEnded(error, errorMessage))
                            )
                            ;
            });
        }

        void ShowErrorDialog(string error)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(LocalizationPortableLib.Localize.GetString("Error"), error, "Ok", null,
                    async (object sender, bool accepted) =>
                    {
                        if (dashboardScan)
                        {
                            // The page closes only when it started from a QR code, where there is
                            // no login view on screen to fall back on.
                            await Navigation.PopAsync();
                        }
                    }
                );
            });
        }

        void RemoveExecutionView()
        {
            // Removes the shared web view and puts the login view back so the user can log in
            // again.
            GridRoot.Children.Remove(votingWebView);
            GridRoot.Children.Add(votingLoginView);
        }

        void OnVoteEnded(bool error, string errorMSg)
        {
            // The title announces that voting has ended; the message body holds errorMSg only when
            // error is true and is otherwise empty.
            DependencyService.Get<IMessageHelper>().DisplayAlert(LocalizationPortableLib.Localize.GetString("voting_ended_msg"), error ? errorMSg : String.Empty, "Ok", null,
                    (bool accepted) =>
                    {
                        RemoveExecutionView();
                    }
                );
        }
    }
}
