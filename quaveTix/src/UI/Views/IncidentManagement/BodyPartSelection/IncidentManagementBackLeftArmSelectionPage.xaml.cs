/*
 * Shows a back view of the left arm as a selectable body-part page, handing its XAML controls to
 * the shared base page and linking each named arm region to a body part id from the incident
 * management manager singleton.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementBackLeftArmSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackLeftArmSelectionPage()
        {
            InitializeComponent ();

            // Must follow InitializeComponent, which assigns these XAML-named fields; before it
            // they are still null.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            // Each box view name must match an x:Name in this page's XAML.
            AddSelectionBoxView("bvShoulder", quaveTix.Manager.IncidentManagementManager.Instance.LeftShoulderId);
            AddSelectionBoxView("bvUpperArm", quaveTix.Manager.IncidentManagementManager.Instance.LeftUpperArmId);
            AddSelectionBoxView("bvElbow", quaveTix.Manager.IncidentManagementManager.Instance.LeftElbowId);
            AddSelectionBoxView("bvForearm", quaveTix.Manager.IncidentManagementManager.Instance.LeftForearmId);
            AddSelectionBoxView("bvHand", quaveTix.Manager.IncidentManagementManager.Instance.LeftBackhandId);
        }
    }
}
