/*
 * Lets the user pick a region of the front torso: it builds its XAML, hands the selection grid,
 * button, image and frames to the base selection page, and registers each named box view with a
 * body part id from the incident manager.
 */
using quaveTix.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.Manager;
using quaveTix.Models.IncidentManagement;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentManagementFrontTorsoSelectionPage : IncidentManagementBodyPartSelectionPage
    {
		public IncidentManagementFrontTorsoSelectionPage ()
		{
			InitializeComponent ();
            // Must run after InitializeComponent, because the named controls it passes are created
            // there.
            InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
        }

        /// <summary>
        /// Registers eight box views, each keyed by its XAML name through nameof, so renaming one
        /// in XAML without updating it here fails to compile.
        /// </summary>
        protected override void SetupBoxViewDictionary()
        {
            AddSelectionBoxView(nameof(bvRightShoulder), IncidentManagementManager.Instance.RightShoulderId); // Right Shoulder
            AddSelectionBoxView(nameof(bvLeftShoulder), IncidentManagementManager.Instance.LeftShoulderId); // Left Shoulder
            AddSelectionBoxView(nameof(bvRightBreast), IncidentManagementManager.Instance.RightBreastId); // Right Breast
            AddSelectionBoxView(nameof(bvLeftBreast), IncidentManagementManager.Instance.LeftBreastId); // Left Breast
            AddSelectionBoxView(nameof(bvChest), IncidentManagementManager.Instance.ChestId);
            AddSelectionBoxView(nameof(bvRightChest), IncidentManagementManager.Instance.RightChestId); // Right Chest
            AddSelectionBoxView(nameof(bvLeftChest), IncidentManagementManager.Instance.LeftChestId); // Left Chest
            AddSelectionBoxView(nameof(bvAbdomen), IncidentManagementManager.Instance.AbdomenId); // Abdomen

        }
    }
}
