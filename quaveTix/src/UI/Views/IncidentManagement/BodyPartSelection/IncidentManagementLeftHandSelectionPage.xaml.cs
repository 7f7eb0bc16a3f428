/*
 * A Xamarin.Forms page for choosing regions of the left hand. After the XAML builds the controls,
 * it hands the grid, button, image and frames to the base selection page. It then links each named
 * box view to a left-hand body part id from the manager singleton.
 */
using quaveTix.Manager;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    public partial class IncidentManagementLeftHandSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementLeftHandSelectionPage()
        {
            InitializeComponent();

            // InitializeComponent assigns these named XAML fields, so this call must come after
            // it.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            // Keys are the box views' names taken with nameof, so renaming one in XAML and code
            // keeps the key in step.
            AddSelectionBoxView(nameof(bvWrist), IncidentManagementManager.Instance.LeftWristId);
            AddSelectionBoxView(nameof(bvPalm), IncidentManagementManager.Instance.LeftPalmId);
            AddSelectionBoxView(nameof(bvThumb), IncidentManagementManager.Instance.LeftThumbId);
            AddSelectionBoxView(nameof(bvForefinger), IncidentManagementManager.Instance.LeftForefingerId);
            AddSelectionBoxView(nameof(bvMiddleFinger), IncidentManagementManager.Instance.LeftMiddleFingerId);
            AddSelectionBoxView(nameof(bvRingFinger), IncidentManagementManager.Instance.LeftRingFingerId);
            AddSelectionBoxView(nameof(bvLittleFinger), IncidentManagementManager.Instance.LeftLittleFingerId);
        }
    }
}
