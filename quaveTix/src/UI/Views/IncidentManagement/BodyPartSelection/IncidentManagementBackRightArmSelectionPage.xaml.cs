/*
 * Page for choosing a part of the right arm seen from the back. The constructor loads the XAML and
 * passes its grid, button, image and frames to the base page. The override links each named box
 * view to a body-part id from the shared IncidentManagementManager instance.
 */
using quaveTix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class IncidentManagementBackRightArmSelectionPage : IncidentManagementBodyPartSelectionPage {
		public IncidentManagementBackRightArmSelectionPage () {
			InitializeComponent ();
			// This call follows InitializeComponent because the named XAML elements only exist
			// after it runs.
			InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
		}

		protected override void SetupBoxViewDictionary () {
			AddSelectionBoxView ("bvShoulder", IncidentManagementManager.Instance.RightShoulderId);
			AddSelectionBoxView ("bvUpperArm", IncidentManagementManager.Instance.RightUpperArmId);
			AddSelectionBoxView ("bvElbow", IncidentManagementManager.Instance.RightElbowId);
			AddSelectionBoxView ("bvForearm", IncidentManagementManager.Instance.RightForearmId);
			// On this back view, the hand box maps to the back-of-hand id.
			AddSelectionBoxView ("bvHand", IncidentManagementManager.Instance.RightBackhandId);

		}
	}
}
