/*
 * Front-view body map page: it links each body-region box view from the XAML to a region id held
 * by the IncidentManagementManager singleton. When the user continues, it finds which registered
 * box view was selected last and opens a more detailed page for that region. A head selection is
 * handed to the base class's OnNext instead.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementFrontBodySelectionPage : IncidentManagementBodyPartSelectionPage {
        public IncidentManagementFrontBodySelectionPage() {
            InitializeComponent();

            // Runs after InitializeComponent because the named XAML elements it passes in are only
            // created there.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        /// <summary>
        /// OnNext indexes boxViews with these same ids, so every id it checks must be registered
        /// here.
        /// </summary>
        protected override void SetupBoxViewDictionary() {
            AddSelectionBoxView("bvHead", IncidentManagementManager.Instance.HeadId);
            AddSelectionBoxView("bvRightArm", IncidentManagementManager.Instance.RightArm);
            AddSelectionBoxView("bvTorso", IncidentManagementManager.Instance.Torso);
            AddSelectionBoxView("bvWaist", IncidentManagementManager.Instance.Waist);
            AddSelectionBoxView("bvLeftArm", IncidentManagementManager.Instance.LeftArm);
            AddSelectionBoxView("bvRightLeg", IncidentManagementManager.Instance.RightLeg);
            AddSelectionBoxView("bvLeftLeg", IncidentManagementManager.Instance.LeftLeg);
        }

        public override async Task OnNext() {
            // Stays null for a head selection or for no match, and is still passed to PushPage at
            // the end.
            IncidentManagementBodyPartSelectionPage page = null;

            // Compares box view references in order, and the first match decides the page; the
            // head has no page of its own here.
            if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.HeadId]) {
                await base.OnNext();
            } else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.Torso]) {
                page = new IncidentManagementFrontTorsoSelectionPage();
            } else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.RightArm]) {
                page = new IncidentManagementFrontRightArmSelectionPage();
            } else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.LeftArm]) {
                page = new IncidentManagementFrontLeftArmSelectionPage();
            } else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.Waist]) {
                page = new IncidentManagementFrontWaistSelectionPage();
            } else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.RightLeg]) {
                page = new IncidentManagementFrontRightLegSelectionPage();
            } else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.LeftLeg]) {
                page = new IncidentManagementFrontLeftLegSelectionPage();
            }

            await PushPage(page);
        }
    }
}
