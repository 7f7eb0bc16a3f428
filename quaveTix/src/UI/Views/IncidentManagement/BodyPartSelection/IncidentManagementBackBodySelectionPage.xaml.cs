/*
 * Shows the back view of a body figure, where each of seven tappable regions is tied to a
 * body-part object held by `IncidentManagementManager`, and opens a detail page for the region the
 * user picked. `SetupBoxViewDictionary` fills `boxViews` with these part objects as keys. `OnNext`
 * reads the last selected box view and compares it against those entries to choose which
 * back-region page to push.
 */
using quaveTix.Manager;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementBackBodySelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackBodySelectionPage()
        {
            // The XAML controls passed to the base on the next line are only created here, so this
            // call must come first.
            InitializeComponent();
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
           
        }

        protected override void SetupBoxViewDictionary()
        {
            // `OnNext` looks up `boxViews` by these same part objects, so every region it checks
            // needs an entry here.
            AddSelectionBoxView("bvHead", IncidentManagementManager.Instance.Head);
            AddSelectionBoxView("bvRightArm", IncidentManagementManager.Instance.RightArm);
            AddSelectionBoxView("bvTorso", IncidentManagementManager.Instance.Torso);
            AddSelectionBoxView("bvWaist", IncidentManagementManager.Instance.Waist);
            AddSelectionBoxView("bvLeftArm", IncidentManagementManager.Instance.LeftArm);
            AddSelectionBoxView("bvRightLeg", IncidentManagementManager.Instance.RightLeg);
            AddSelectionBoxView("bvLeftLeg", IncidentManagementManager.Instance.LeftLeg);
        }

        public override async Task OnNext()
        {
            // Stays null if the last selection matches none of the seven regions, and that null is
            // what gets passed to `PushPage`.
            IncidentManagementBodyPartSelectionPage selectionPage = null;
            
            // Compares references: the selected box view must be the exact instance registered for
            // the part.
            if (animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.Head])
            {
                selectionPage = new IncidentManagementBackHeadSelectionPage();
            }else if (animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.RightArm])
            {
                selectionPage = new IncidentManagementBackRightArmSelectionPage();
            }else if (animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.LeftArm])
            {
                selectionPage = new IncidentManagementBackLeftArmSelectionPage();
            }else if (animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.Torso])
            {
                selectionPage = new IncidentManagementBackTorsoSelectionPage();
            }else if(animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.Waist])
            {
                selectionPage = new IncidentManagementBackWaistSelectionPage();
            }else if(animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.RightLeg])
            {
                selectionPage = new IncidentManagementBackRightLegSelectionPage();
            }else if(animationManager.LastSelectedBoxView ==  boxViews[IncidentManagementManager.Instance.LeftLeg])
            {
                selectionPage = new IncidentManagementBackLeftLegSelectionPage();
            }

            await PushPage(selectionPage);
        }
    }
}
