/*
 * Sets up a page for picking a region on the back of the right leg by pairing each named box view
 * from its XAML with a right-leg body-part id from the shared incident management manager.
 */
using quaveTix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementBackRightLegSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackRightLegSelectionPage()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because the named XAML elements passed here
            // are only assigned once that call loads the markup.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        /// <summary>
        /// This registers five regions, thigh down to heel, and nameof keeps each key equal to its
        /// XAML element name.
        /// </summary>
        protected override void SetupBoxViewDictionary()
        {
            AddSelectionBoxView(nameof(bvThigh), IncidentManagementManager.Instance.RightBackThighId);
            AddSelectionBoxView(nameof(bvHollowOfTheKnee), IncidentManagementManager.Instance.RightHollowOfTheKneeId);
            AddSelectionBoxView(nameof(bvCalf), IncidentManagementManager.Instance.RightCalfId);
            AddSelectionBoxView(nameof(bvAchilles), IncidentManagementManager.Instance.RightAchillesId);
            AddSelectionBoxView(nameof(bvHeel), IncidentManagementManager.Instance.RightHeelId);
        }
    }
}
