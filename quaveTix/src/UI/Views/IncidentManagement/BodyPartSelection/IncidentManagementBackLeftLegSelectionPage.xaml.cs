/*
 * Picker for regions on the back of the left leg: it loads its XAML layout, passes the named
 * controls to the shared base page, and maps five regions to left-leg IDs.
 */
using quaveTix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    public partial class IncidentManagementBackLeftLegSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackLeftLegSelectionPage()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because the XAML-named controls are only
            // assigned once the layout has loaded.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            // Keys come from nameof on the XAML control names, so renaming a box view breaks the
            // build rather than the lookup.
            AddSelectionBoxView(nameof(bvThigh), IncidentManagementManager.Instance.LeftBackThighId);
            AddSelectionBoxView(nameof(bvHollowOfTheKnee), IncidentManagementManager.Instance.LeftHollowOfTheKneeId);
            AddSelectionBoxView(nameof(bvCalf), IncidentManagementManager.Instance.LeftCalfId);
            AddSelectionBoxView(nameof(bvAchilles), IncidentManagementManager.Instance.LeftAchillesId);
            AddSelectionBoxView(nameof(bvHeel), IncidentManagementManager.Instance.LeftHeelId);
        }
    }
}
