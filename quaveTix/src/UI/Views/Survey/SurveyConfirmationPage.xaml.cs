/*
 * Lets the user confirm or decline a survey and reports the outcome. Either button runs the shared
 * confirmation routine with true or false, which sends that choice and the survey id to the survey
 * manager and shows an alert built from the response. The alert's callback either hands this page
 * to the caller through the informExecutionPage delegate or, after a failure and a retry tap, runs
 * the routine again with the same choice. Whenever the page disappears it calls the navigation
 * delegate with true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data.survey;
using quaveTix.UI.ViewModel.Survey;
using System;
using System.Threading.Tasks;
using quaveTix.UI.Views.CustomViews;

namespace quaveTix.UI.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyConfirmationPage : ContentPage
    {
        /// <summary>
        /// Called with true from OnDisappearing; it may be null because the call uses a
        /// null-conditional invoke.
        /// </summary>
        Action<bool> navigationFlag;
        Func<Page, Task> informExecutionPage;
        SurveyConfirmationPageViewModel viewModel;
        int surveyId;

        public SurveyConfirmationPage(Action<bool> navigationFlag, Func<Page, Task> informExecutionPage, int surveyId)
        {
            InitializeComponent();
            viewModel = new SurveyConfirmationPageViewModel(surveyId);
            BindingContext = viewModel;

            this.navigationFlag = navigationFlag;
            this.informExecutionPage = informExecutionPage;
            this.surveyId = surveyId;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            navigationFlag?.Invoke(true);
        }

        /// <summary>
        /// The busy flag clears once the alert is shown, not when the user answers it, because
        /// HandleConfirmation does not await the alert.
        /// </summary>
        async void Handle_ConfirmClicked(System.Object sender, System.EventArgs e)
        {
            viewModel.IsBusy = true;
            await HandleConfirmation(true);
            viewModel.IsBusy = false;
        }

        async void Handle_NotConfirmedClicked(System.Object sender, System.EventArgs e)
        {
            viewModel.IsBusy = true;
            await HandleConfirmation(false);
            viewModel.IsBusy = false;
        }

        async Task HandleConfirmation(bool confirmed)
        {
            viewModel.IsBusy = true;

            var msg = Localize.GetString("survey_confirm_success_msg");
            var positiveAction = Localize.GetString("Ok");
            // Stays empty on success, though in that case null is passed to the alert as the
            // second button instead.
            var negativeAction = string.Empty;

            var response = await SurveyManagementManager.Instance.HandleSurveyConfirmation(confirmed, surveyId);

            if (!response.Success)
            {
                msg = Localize.GetString("common_message_upload_error");
                if (!string.IsNullOrWhiteSpace(response.Message))
                {
                    msg += " | " + response.Message;
                }

                positiveAction = Localize.GetString("common_label_try_again");
                negativeAction = Localize.GetString("Close");
            }

            viewModel.IsBusy = false;

            // On failure the buttons are try again and close; try again re-enters this method with
            // the same confirmed value, so each failed retry shows a new alert.
            DependencyService.Get<IMessageHelper>().DisplayAlert("Info", msg, positiveAction, response.Success ? null : negativeAction, async (s, posAction) => {
                if (response.Success)
                {
                    informExecutionPage?.Invoke(this);
                }
                else
                {
                    if (posAction)
                    {
                        await HandleConfirmation(confirmed); //retry
                    }
                    else
                    {
                        informExecutionPage?.Invoke(this);
                    }
                }                
            });            
        }
    }
}
