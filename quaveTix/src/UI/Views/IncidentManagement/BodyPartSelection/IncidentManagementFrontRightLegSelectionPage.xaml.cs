/*
 * Page for picking parts of the front right leg; it loads its XAML layout, passes its image
 * controls to the base page, and links four named box views to right-leg part ids.
 */
namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection {
    public partial class IncidentManagementFrontRightLegSelectionPage : global::quaveTix.UI.Views.IncidentManagement.BodyPartSelection.IncidentManagementBodyPartSelectionPage {

        public IncidentManagementFrontRightLegSelectionPage() {
            this.InitializeComponent();
            // InitializeComponent must run first, since the named controls passed here are only
            // created by it.
            this.InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary() {
            // Each box name is paired with the matching right-side id from the shared manager
            // instance.
            AddSelectionBoxView("bvThigh", Manager.IncidentManagementManager.Instance.RightThighId);
            AddSelectionBoxView("bvKnee", Manager.IncidentManagementManager.Instance.RightKneeId);
            AddSelectionBoxView("bvShinbone", Manager.IncidentManagementManager.Instance.RightShinboneId);
            AddSelectionBoxView("bvFoot", Manager.IncidentManagementManager.Instance.RightFootId);
        }
    }
}
