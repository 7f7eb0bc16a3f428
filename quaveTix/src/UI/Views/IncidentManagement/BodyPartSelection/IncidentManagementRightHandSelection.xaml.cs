/*
 * Page for picking one area of an image: the constructor loads the XAML-generated controls and
 * hands the grid, button, image and frames to the inherited InitializeComponents, while the
 * override pairs seven named box views with ids read from the shared IncidentManagementManager
 * instance.
 */
using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection {
    public partial class IncidentManagementRightHandSelectionPage : IncidentManagementBodyPartSelectionPage {
        public IncidentManagementRightHandSelectionPage() {
            // InitializeComponent must run first, because it creates the named controls that the
            // next call receives.
            InitializeComponent();

            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary() {
            AddSelectionBoxView("bvWrist", IncidentManagementManager.Instance.RightWristId);
            AddSelectionBoxView("bvPalm", IncidentManagementManager.Instance.RightPalmId);
            AddSelectionBoxView("bvThumb", IncidentManagementManager.Instance.RightThumbId);
            AddSelectionBoxView("bvForefinger", IncidentManagementManager.Instance.RightForefingerId);
            AddSelectionBoxView("bvMiddleFinger", IncidentManagementManager.Instance.RightMiddleFingerId);
            AddSelectionBoxView("bvRingFinger", IncidentManagementManager.Instance.RightRingFingerId);
            AddSelectionBoxView("bvLittleFinger", IncidentManagementManager.Instance.RightLittleFingerId);
        }
    }
}
