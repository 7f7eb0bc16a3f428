/*
 * Left-foot body part selection page that builds its XAML layout, passes its image, frame and
 * button controls to the shared base class, then registers four box views as selectable regions,
 * each tied to a left-foot part id from the incident management singleton.
 */
using quaveTix.Manager;
using Xamarin.Forms.Xaml;
 
namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementLeftFootSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        #region -- Constructor --

        public IncidentManagementLeftFootSelectionPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns these named XAML fields.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        #endregion

        #region -- Overrides --

        protected override void SetupBoxViewDictionary()
        {
            // The box view's field name, via nameof, is the key for its part id.
            AddSelectionBoxView(nameof(bvAnkle), IncidentManagementManager.Instance.LeftAnkleId);
            AddSelectionBoxView(nameof(bvMetatarsus), IncidentManagementManager.Instance.LeftMetatarsusId);
            AddSelectionBoxView(nameof(bvLittleToe), IncidentManagementManager.Instance.LeftLittleToeId);
            AddSelectionBoxView(nameof(bvBigToe), IncidentManagementManager.Instance.LeftBigToeId);
        }

        #endregion
    }
}
