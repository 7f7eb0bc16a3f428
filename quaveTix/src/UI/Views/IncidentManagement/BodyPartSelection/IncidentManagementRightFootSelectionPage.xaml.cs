/*
 * Right-foot variant of the body part selection page: it loads its XAML, passes its named controls
 * to the base page, and maps four box views to right-foot part ids from the incident manager.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementRightFootSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementRightFootSelectionPage()
        {
            // Must run first, because the XAML-named controls passed below are null until this
            // loads them.
            InitializeComponent();

            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            // nameof keys each entry by the control's x:Name.
            AddSelectionBoxView(nameof(bvAnkle), IncidentManagementManager.Instance.RightAnkleId);
            AddSelectionBoxView(nameof(bvMetatarsus), IncidentManagementManager.Instance.RightMetatarsusId);
            AddSelectionBoxView(nameof(bvLittleToe), IncidentManagementManager.Instance.RightLittleToeId);
            AddSelectionBoxView(nameof(bvBigToe), IncidentManagementManager.Instance.RightBigToeId);
        }
    }
}
