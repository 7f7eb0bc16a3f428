/*
 * Lets the user pick probability, impact and frequency for one risk-assessment node, shows the
 * resulting risk factor, and uploads the rating. Picks go through one shared list overlay into the
 * view model. Each valid pick runs a shrink-then-grow animation, and the view model recomputes the
 * factor while the frame is hidden at scale zero. Both bottom bar actions lead to Upload: submit
 * checks mandatory fields and stores locally first, while reset skips both once the user confirms.
 * During upload a please-wait overlay covers gridOverlay and the bottom bar is disabled.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.ViewModel.RiskAssessment;
using quaveTix.UI.Views.CustomViews;

namespace quaveTix.UI.Views.RiskAssessment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentRiskFactorPage : SEContentPage
    {
        #region Init

        /// <summary>
        /// Side margin given to scrollView on iPhone X, only in landscape.
        /// </summary>
        private static readonly double MARGIN_IPHONEX = 40;
        private RiskAssessmentRiskFactorViewModel viewModel;
        private ListSelectionOverlayContentView listSelectionContentView;
        private InfoOverlayView infoOverlayView;
        /// <summary>
        /// Set on the first OnAppearing so LoadData runs once, not again on later appearances of
        /// the page.
        /// </summary>
        private bool pageAlreadyAppeared;

        public RiskAssessmentRiskFactorPage(string nodeId) : base(registerShakeSensor: true, addToolbarConnectivityStatus: true)
        {
            InitializeComponent();
            HideConnectivityStatusToolbarItem();
            EnableQueueMessage(false);
            viewModel = new RiskAssessmentRiskFactorViewModel(nodeId);
            BindingContext = viewModel;
            listSelectionContentView = new ListSelectionOverlayContentView(gridOverlay);
            infoOverlayView = new InfoOverlayView();
            Title = viewModel.RiskAssessment;
            // Stays busy until the first OnAppearing has loaded the data.
            viewModel.IsBusy = true;
            // The overlay text is set once here, and the same overlay is reused for every upload.
            infoOverlayView.ViewModel.InfoText = viewModel.MessagePleaseWait;
            listSelectionContentView.SetLineBreakMode(LineBreakMode.WordWrap);

            SetupBottomBar();
        }

        private void SetupBottomBar()
        {
            BottomBar.AddItem("ic_cached_black_24dp", OnShowResetRiskFactorDialog);
            BottomBar.AddAsyncItem("ic_check_white_24dp", OnUploadOnSubmit);
        }

        private void OnShowResetRiskFactorDialog()
        {
            // Subscribed just before the dialog opens; the handler unsubscribes itself, so each
            // dialog is handled once and repeated taps don't stack handlers.
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += OnResetRiskFactorDialogClosed;
            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.Warning, viewModel.ResetRiskAssessment, viewModel.Yes, viewModel.No);
        }

        private void OnResetRiskFactorDialogClosed(object sender, bool positiveDialogActionSelected)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnResetRiskFactorDialogClosed;
            if (positiveDialogActionSelected)
            {
                viewModel.ResetRiskFactor();
                UploadOnReset();
            }
        }

        private void UploadOnReset()
        {
            // Runs from the dialog callback without being awaited, so Upload, which changes UI
            // elements, is queued onto the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Upload(true);
            });
        }

        private async Task OnUploadOnSubmit()
        {
            await Upload(false);
        }

        private async Task Upload(bool wasRiskReset)
        {
            // A reset skips the mandatory-field check because the fields were just cleared.
            bool validation = (wasRiskReset) || AreMandatoryFieldsValid();

            if (validation)
            {
                BottomBar.Enable(false);

                if (!wasRiskReset)
                {
                    // Only a submit stores the current entries before the upload.
                    viewModel.StoreToDatabase();
                }

                if (!gridOverlay.Children.Contains(infoOverlayView))
                {
                    gridOverlay.Children.Add(infoOverlayView);
                    // The short delay lets the overlay appear before the network call is awaited.
                    await Task.Delay(100);
                }

                // If NodeId does not parse, nodeId stays 0 and that value is sent.
                int.TryParse(viewModel.NodeId, out int nodeId);

                SamResponse result = await RiskAssessmentNodeManager.Instance.SaveRiskRating(nodeId, viewModel.Node.probabilityId, viewModel.Node.impactId, viewModel.Node.frequenceId);

                string message = result.Message;

                // A success whose message equals the queued notice keeps that text, so the user
                // learns the rating was queued. Any other success is shown as the uploaded
                // message, and failures show the server message unchanged.
                if (result.Success && (message != viewModel.MessageItemAddedToQueue))
                {
                    message = viewModel.MessageSuccessfullyUploaded;
                }

                // Only a successful alert pops the page once it is dismissed; on error the page
                // stays open so the user can try again.
                DependencyService.Get<IMessageHelper>().DisplayAlert(result.Success ? viewModel.LabelInfo : viewModel.LabelError, message, viewModel.LabelOk, null, async (bool confirmed) =>
                {         
                    if (result.Success)
                    {
                        await Navigation.PopAsync();
                    }
                }, false);

                // This runs once DisplayAlert returns, and the page is popped later in the alert
                // callback.
                if (gridOverlay.Children.Contains(infoOverlayView))
                {
                    gridOverlay.Children.Remove(infoOverlayView);
                }

                BottomBar.Enable(true);
            }
        }
        #endregion

        #region Page Lifecycle

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!pageAlreadyAppeared)
            {
                viewModel.LoadData();
                pageAlreadyAppeared = true;
                viewModel.IsBusy = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (DeviceInfoManager.IsIphoneX())
            {
                // Landscape means width > height. For example, 812 x 375 gives 40 on the left and
                // right, while 375 x 812 resets the margin to zero.
                scrollView.Margin = (width > height) ? new Thickness(MARGIN_IPHONEX, 0, MARGIN_IPHONEX, 0) : new Thickness(0);
            }
        }
        #endregion

        #region UI
        #region EntryProbability
        private void OnEntryProbabilityTapped(object sender, EventArgs eventArgs)
        {
            listSelectionContentView.InitializeAndShow(viewModel.ProbabilityLabel, viewModel.Probabilities, OnProbabilitySelected);
        }

        private void OnProbabilitySelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Null or other item types are ignored, so the current probability stays.
            if (eventArgs.SelectedItem is RRiskAssessmentRiskMatrixProbability probability)
            {
                viewModel.Probability = probability;
                StartRiskFactorAnimation();
            }
        }
        #endregion

        #region EntryImpact
        private void OnEntryImpactTapped(object sender, EventArgs eventArgs)
        {
            listSelectionContentView.InitializeAndShow(viewModel.ImpactLabel, viewModel.Impacts, OnImpactSelected);
        }

        private void OnImpactSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is RRiskAssessmentRiskMatrixImpact impact)
            {
                viewModel.Impact = impact;
                StartRiskFactorAnimation();
            }
        }
        #endregion

        #region EntryFrequency
        private void OnEntryFrequencyTapped(object sender, EventArgs eventArgs)
        {
            listSelectionContentView.InitializeAndShow(viewModel.FrequencyLabel, viewModel.Frequencies, OnFrequencySelected);
        }

        private void OnFrequencySelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Unlike probability and impact, a null selection clears the frequency by assigning an
            // empty object, and the factor is still recalculated.
            if (eventArgs.SelectedItem == null)
            {
                viewModel.Frequency = new RRiskAssessmentRiskMatrixFrequency();
                StartRiskFactorAnimation();
            }
            else if (eventArgs.SelectedItem is RRiskAssessmentRiskMatrixFrequency frequency)
            {
                viewModel.Frequency = frequency;
                StartRiskFactorAnimation();
            }
        }
        #endregion

        #region RiskFactor
        private void StartRiskFactorAnimation()
        {
            // If the view model rejects the update, nothing animates and the shown factor stays as
            // it was.
            if (viewModel.IsRiskFactorUpdateValid())
            {
                frmRiskFactor.Scale = 1.0;

                // Ticks every 16 ms for 250 ms. Time runs from 0 to 1, so the scale shrinks from 1
                // to 0.
                frmRiskFactor.Animate("RiskFactorAnimation1", time =>
                {
                    OnRiskFactorAnimation1(time);
                }, 16, 250, Easing.SinInOut, OnRiskFactorAnimation1Finished);
            }
        }

        private void OnRiskFactorAnimation1(double time)
        {
            frmRiskFactor.Scale = 1.0 - time;
        }

        private void OnRiskFactorAnimation1Finished(double d, bool b)
        {
            // On Android, scrolling to the info label is done directly. Other platforms wait 100
            // ms and await ScrollToAsync first. Both paths update the factor while the frame is at
            // scale 0, so the new value shows as the frame grows back.
            if (Device.RuntimePlatform == "Android")
            {
                ScrollToElement(scrollView, lblRiskFactorInfo);
                viewModel.UpdateRiskFactor();
                frmRiskFactor.Scale = 0.0;
                frmRiskFactor.Animate("RiskFactorAnimation2", time =>
               {
                   OnRiskFactorAnimation2(time);
               }, 16, 250, Easing.SinInOut, OnRiskFactorAnimation2Finished);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);

                    await scrollView.ScrollToAsync(lblRiskFactorInfo, ScrollToPosition.MakeVisible, true);

                    viewModel.UpdateRiskFactor();
                    frmRiskFactor.Scale = 0.0;
                    frmRiskFactor.Animate("RiskFactorAnimation2", time =>
                    {
                        OnRiskFactorAnimation2(time);
                    }, 16, 250, Easing.SinInOut, OnRiskFactorAnimation2Finished);
                });
            }
        }

        private void OnRiskFactorAnimation2(double time)
        {
            // Mirrors the first stage: the scale grows from 0 to 1 as time goes from 0 to 1.
            frmRiskFactor.Scale = time;
        }

        private void OnRiskFactorAnimation2Finished(double d, bool b)
        {
            // Sets the scale to exactly 1 in case the last tick ended a little short.
            frmRiskFactor.Scale = 1.0;
        }
        #endregion
        #endregion
    }
}
