/*
 * Code-behind that loads this page's XAML, hands its named controls to the shared body-part
 * selection base page, and pairs box view names with right-arm part ids from the incident manager
 * singleton.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementFrontRightArmSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementFrontRightArmSelectionPage()
        {
            // This will load the right XAML
            InitializeComponent();

            // Must follow InitializeComponent, because the XAML-generated control fields passed
            // here are only assigned by that call.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        /// <summary>
        /// Pairs each box view name with the body part id it stands for.
        /// </summary>
        protected override void SetupBoxViewDictionary()
        {
            AddSelectionBoxView("bvShoulder", IncidentManagementManager.Instance.RightShoulderId);
            AddSelectionBoxView("bvUpperArm", IncidentManagementManager.Instance.RightUpperArmId);
            AddSelectionBoxView("bvElbow", IncidentManagementManager.Instance.RightElbowId);
            AddSelectionBoxView("bvForearm", IncidentManagementManager.Instance.RightForearmId);
            AddSelectionBoxView("bvHand", IncidentManagementManager.Instance.RightHandId);
        }
    }
}
