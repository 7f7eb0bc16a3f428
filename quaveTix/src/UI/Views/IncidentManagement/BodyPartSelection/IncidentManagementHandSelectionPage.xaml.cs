/*
 * Second step of the body-part drill-down, covering the hands: it registers the right-hand and
 * left-hand selection regions under the manager's hand values, then on Next pushes the page for
 * whichever hand was selected last.
 */
using System;
using System.Threading.Tasks;
using quaveTix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.UI.Views.CustomViews;


namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    public partial class IncidentManagementHandSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementHandSelectionPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the XAML-named controls handed to the base
            // page are only set there.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            AddSelectionBoxView("bvRightHand", IncidentManagementManager.Instance.RightHand);
            AddSelectionBoxView("bvLeftHand", IncidentManagementManager.Instance.LeftHand);
        }

        public async override Task OnNext()
        {
            IncidentManagementBodyPartSelectionPage nextPage = null;

            // The lookup uses the same manager values that SetupBoxViewDictionary registers.
            if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.RightHand])
            {
                nextPage = new IncidentManagementRightHandSelectionPage();
            }

            else if (animationManager.LastSelectedBoxView == boxViews[IncidentManagementManager.Instance.LeftHand])
            {
                nextPage = new IncidentManagementLeftHandSelectionPage();
            }
            // If neither hand was the last selection, nextPage is still null when it is passed on.
            await PushPage(nextPage);
        }
    }
}
