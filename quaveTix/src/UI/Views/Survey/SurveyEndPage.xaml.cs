/*
 * Shows the survey's closing screen and passes the user's choice back through the callback the
 * caller supplies. Either button shows the loading overlay, pauses half a second, then calls the
 * callback with false for save-and-exit or true for save-and-print-PDF.
 */
using System;
using System.Threading.Tasks;
using quaveTix.UI.ViewModel.Survey;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyEndPage : ContentPage
    {
        private readonly Func<bool, Task> endSurvey;

        public SurveyEndPage(Func<bool, Task> endSurvey, string surveyTitle, string endText, bool isAnonymous, bool isThreeSixtyWithConfirmation)
        {
            InitializeComponent();
            // The flag is true only when the survey is neither anonymous nor a 360 with
            // confirmation.
            BindingContext = new SurveyEndPageViewModel(surveyTitle, endText, !isAnonymous && !isThreeSixtyWithConfirmation);
            this.endSurvey = endSurvey;
        }

        private async void SaveAndExitClicked(object sender, EventArgs arg)
        {
            SetLoadingView(true);
            await Task.Delay(500);
            endSurvey?.Invoke(false);
        }

        private async void SaveAndPrintPdfClicked(object sender, EventArgs arg)
        {
            SetLoadingView(true);
            await Task.Delay(500);
            endSurvey?.Invoke(true);
        }

        public void SetLoadingView(bool enabled)
        {
            // The overlay is set on the main thread, so callers on any thread may toggle it.
            Device.BeginInvokeOnMainThread(() =>
            {
                gridLoadingView.IsVisible = enabled;
            });
        }
    }
}
