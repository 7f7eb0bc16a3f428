/*
 * Foot step of body-part selection: registers right and left foot box views under the incident
 * manager's foot keys, then on Next opens the detail page for whichever foot was selected last.
 * OnNext looks views up in the boxViews dictionary filled here, so both methods must use the same
 * keys.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection {

	public partial class IncidentManagementFootSelectionPage :IncidentManagementBodyPartSelectionPage{
		public IncidentManagementFootSelectionPage(){
			InitializeComponent();
            // InitializeComponent runs first so the named controls exist before they are handed to
            // the base class.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary() {
            AddSelectionBoxView(nameof(bvRightFoot), IncidentManagementManager.Instance.RightFoot);
            AddSelectionBoxView(nameof(bvLeftFoot), IncidentManagementManager.Instance.LeftFoot);
        }

        public async override Task OnNext()
        {
            IncidentManagementBodyPartSelectionPage page = null;
            if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.RightFoot]) {
                page = new IncidentManagementRightFootSelectionPage();
            }else if(animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.LeftFoot]) {
                page = new IncidentManagementLeftFootSelectionPage();
            }
            // If neither foot was last selected, page stays null and that is what PushPage
            // receives.
            await PushPage(page);

        }

    }
}
