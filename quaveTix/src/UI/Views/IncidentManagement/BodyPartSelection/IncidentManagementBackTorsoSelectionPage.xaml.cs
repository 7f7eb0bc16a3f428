/*
 * Lets the user pick back-torso body parts on a Xamarin.Forms page: the constructor builds the
 * XAML controls and passes them to the base page, and the override pairs three box view names with
 * body part ids.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementBackTorsoSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackTorsoSelectionPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which assigns these named controls.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            // Each call pairs a box view name with its body part id.
            AddSelectionBoxView("bvRightBladebone", IncidentManagementManager.Instance.RightBladeboneId);
            AddSelectionBoxView("bvLeftBladebone", IncidentManagementManager.Instance.LeftBladeboneId);
            AddSelectionBoxView("bvLowerBackbone", IncidentManagementManager.Instance.LowerBackboneId);
        }
    }
}
