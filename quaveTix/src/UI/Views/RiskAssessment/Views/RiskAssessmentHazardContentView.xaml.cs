/*
 * Shows one hazard entry as hazard text, a risk-factor frame and badges counting measures and
 * attachments. UpdateHorizontalMode reads a flag on the shared static risk assessment view model
 * and switches the risk-factor stack between horizontal and vertical layout. UpdateBadges writes
 * the two counts. The properties hand the named XAML elements to outside code.
 */
using quaveTix.Helper;
using quaveTix.UI.ViewModel.RiskAssessment;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.RiskAssessment.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentHazardContentView : ContentView
    {
        const double HORIZONTAL_MODE_MIN_WIDTH_PERCENTAGE = 75;

        public RiskAssessmentHazardContentView()
        {
            InitializeComponent();
        }

        public void UpdateHorizontalMode()
        {
            // The static flag is read only when this method runs, so a change to it shows only
            // after the next call.
            if (RiskAssessmentViewModel.Static.IsHorizontalModeEnabled)
            {
                slRiskFactor.Orientation = StackOrientation.Horizontal;
                // Horizontal mode gets twice the vertical width, 140 against 70.
                slRiskFactor.WidthRequest = 140;
                slRiskFactor.MinimumWidthRequest = 140;

                slRiskFactor.LowerChild(slBadges);
            }
            else
            {
                slRiskFactor.Orientation = StackOrientation.Vertical;
                slRiskFactor.WidthRequest = 70;
                slRiskFactor.MinimumWidthRequest = 70;

                slRiskFactor.LowerChild(frmRiskFactor);
            }
        }

        public void UpdateBadges(int numMeasures, int numAttachments)
        {
            lblNumMeasures.Text = numMeasures.ToString();
            // At zero the badge is hidden, though its label still holds "0".
            gridMeasures.IsVisible = numMeasures > 0;

            lblNumAttachments.Text = numAttachments.ToString();
            gridAttachments.IsVisible = numAttachments > 0;
        }

        /// <summary>
        /// Callers get the XAML elements themselves, so they can change them but cannot swap them
        /// for others.
        /// </summary>
        public Frame FrmBorder
        {
            get => frmBorder;
        }

        public StackLayout SlBadges
        {
            get => slBadges;
        }

        public StackLayout SlExpand
        {
            get => slExpand;
        }

        public CustomViews.ColorImageView ImgExpand
        {
            get => imgExpand;
        }

        public StackLayout SlHazardText
        {
            get => slHazardText;
        }

        public Label LblHazardText
        {
            get => lblHazardText;
        }

        public Frame FrmRiskFactor
        {
            get => frmRiskFactor;
        }

        public Label LblRiskFactor
        {
            get => lblRiskFactor;
        }

        public Grid GridMeasures
        {
            get => gridMeasures;
        }
    }
}
