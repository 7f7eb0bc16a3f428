/*
 * Front left-arm selection page: passes its layout controls to the shared body-part selection base
 * and pairs five named box views with left-arm part ids.
 */
namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    public partial class IncidentManagementFrontLeftArmSelectionPage : quaveTix.UI.Views.IncidentManagement.BodyPartSelection.IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementFrontLeftArmSelectionPage()
        {
            InitializeComponent ();
			// Must follow InitializeComponent, which assigns the named controls passed here.
			this.InitializeComponents(this.gridImageSelection, this.btnSelection, this.imgImage, this.frmImage, this.frmImageSelection);
        }

		protected override void SetupBoxViewDictionary()
        {
			// Each name pairs with an id read from the shared manager instance when this override
			// runs.
			AddSelectionBoxView("bvShoulder", Manager.IncidentManagementManager.Instance.LeftShoulderId);
            AddSelectionBoxView("bvUpperArm", Manager.IncidentManagementManager.Instance.LeftUpperArmId);
            AddSelectionBoxView("bvElbow", Manager.IncidentManagementManager.Instance.LeftElbowId);
            AddSelectionBoxView("bvForearm", Manager.IncidentManagementManager.Instance.LeftForearmId);
            AddSelectionBoxView("bvHand", Manager.IncidentManagementManager.Instance.LeftHandId);
        }
	}
}
