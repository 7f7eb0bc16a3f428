/*
 * Back-of-head selection page: it loads its XAML, passes its image and selection controls to the
 * base page, and maps two box view names to the manager's back head and neck ids.
 */
using quaveTix.Manager;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementBackHeadSelectionPage : IncidentManagementBodyPartSelectionPage
    {
        public IncidentManagementBackHeadSelectionPage()
        {
            InitializeComponent();
            
            // Must come after InitializeComponent, because the XAML-named controls stay null until
            // it runs.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        protected override void SetupBoxViewDictionary()
        {
            AddSelectionBoxView(nameof(bvBackHead), IncidentManagementManager.Instance.BackHeadId);
            AddSelectionBoxView(nameof(bvNeck), IncidentManagementManager.Instance.NeckId);
        }
    }
}
