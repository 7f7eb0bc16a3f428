/*
 * Sets up the front-of-head diagram page on the shared body-part selection base. After the XAML
 * loads, the page hands its grid, button, image and frames to the base. It also registers each
 * named box view over a head region with that region's id from the incident manager singleton.
 */
using quaveTix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementFrontHeadSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementFrontHeadSelectionPage()
        {
            InitializeComponent();
            // InitializeComponent must run first because it loads the XAML and assigns the named
            // elements passed here, which would otherwise still be null.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        /// <summary>
        /// Registers eighteen regions, left and right sides listed separately, each pairing a box
        /// view's name with the region id read from the manager singleton.
        /// </summary>
        protected override void SetupBoxViewDictionary()
        {
            // nameof yields only the plain string, for example "bvChin", so the base receives a
            // name and an id, not the BoxView itself.
            AddSelectionBoxView(nameof(bvChin), IncidentManagementManager.Instance.ChinId);
            AddSelectionBoxView(nameof(bvForehead), IncidentManagementManager.Instance.ForeheadId);
            AddSelectionBoxView(nameof(bvLeftEar), IncidentManagementManager.Instance.LeftEarId);
            AddSelectionBoxView(nameof(bvLeftEye), IncidentManagementManager.Instance.LeftEyeId);
            AddSelectionBoxView(nameof(bvLeftEyebrow), IncidentManagementManager.Instance.LeftEyebrowId);
            AddSelectionBoxView(nameof(bvLeftNeck), IncidentManagementManager.Instance.LeftNeckId);
            AddSelectionBoxView(nameof(bvLeftCheek), IncidentManagementManager.Instance.LeftCheekId);
            AddSelectionBoxView(nameof(bvLeftTemple), IncidentManagementManager.Instance.LeftTempleId);
            AddSelectionBoxView(nameof(bvMouth), IncidentManagementManager.Instance.MouthId);
            AddSelectionBoxView(nameof(bvNose), IncidentManagementManager.Instance.NoseId);
            AddSelectionBoxView(nameof(bvRightEar), IncidentManagementManager.Instance.RightEarId);
            AddSelectionBoxView(nameof(bvRightEye), IncidentManagementManager.Instance.RightEyeId);
            AddSelectionBoxView(nameof(bvRightEyebrow), IncidentManagementManager.Instance.RightEyebrowId);
            AddSelectionBoxView(nameof(bvRightNeck), IncidentManagementManager.Instance.RightNeckId);
            AddSelectionBoxView(nameof(bvRightCheek), IncidentManagementManager.Instance.RightCheekId);
            AddSelectionBoxView(nameof(bvRightTemple), IncidentManagementManager.Instance.RightTempleId);
            AddSelectionBoxView(nameof(bvSkullcap), IncidentManagementManager.Instance.SkullcapId);
            AddSelectionBoxView(nameof(bvThroat), IncidentManagementManager.Instance.ThroatId);
        }
    }
}
