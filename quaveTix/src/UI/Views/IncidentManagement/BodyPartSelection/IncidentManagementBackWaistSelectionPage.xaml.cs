/*
 * Sets up a back-waist body-part selection page, which passes its XAML controls to the shared base
 * page and maps two named box views to left and right fundament ids.
 */
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementBackWaistSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackWaistSelectionPage()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because the named XAML controls are only
            // assigned once the markup has loaded.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            // Each box view name is paired with an id read from the manager singleton.
            AddSelectionBoxView("bvLeftFundament", IncidentManagementManager.Instance.LeftFundamentId);
            AddSelectionBoxView("bvRightFundament", IncidentManagementManager.Instance.RightFundamentId);
        }
    }
}
