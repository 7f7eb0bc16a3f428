/*
 * Front-waist body-part picker: the constructor loads the XAML and hands its controls to the base
 * page, and the override registers the pelvis and genitals box views with manager ids.
 */
using quaveTix.Manager;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
	public partial class IncidentManagementFrontWaistSelectionPage : IncidentManagementBodyPartSelectionPage
	{
		public IncidentManagementFrontWaistSelectionPage()
		{
			InitializeComponent();
			// Runs after InitializeComponent so that the named controls already exist when the
			// base page receives them.
			InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);
		}

		protected override void SetupBoxViewDictionary()
		{
			// nameof makes the key the box view's field name, so renaming it in XAML must match
			// here.
			AddSelectionBoxView(nameof(bvPelvis), IncidentManagementManager.Instance.PelvisId);
			AddSelectionBoxView(nameof(bvGenitals), IncidentManagementManager.Instance.GenitalsId);
		}
	}
}
