/*
 * Page for choosing a part of the front left leg; it passes its XAML elements to the shared
 * body-part selection base and links four named box views to left-leg ids.
 */
using quaveTix.Helper;
using quaveTix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.IncidentManagement.BodyPartSelection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IncidentManagementFrontLeftLegSelectionPage : IncidentManagementBodyPartSelectionPage
	{
		public IncidentManagementFrontLeftLegSelectionPage () 
		{
			
			InitializeComponent ();
		    // Must follow InitializeComponent, because the named XAML elements passed here are
		    // only assigned by that call.
		    InitializeComponents(gridImageSelection, btnSelection, imgImage, frmImage, frmImageSelection);

        }

	    protected override void SetupBoxViewDictionary()
	    {
            // Each string name is paired with the matching left-leg id, read from the
            // IncidentManagementManager singleton.
            AddSelectionBoxView("bvThigh", IncidentManagementManager.Instance.LeftThighId);
            AddSelectionBoxView("bvKnee", IncidentManagementManager.Instance.LeftKneeId);
            AddSelectionBoxView("bvShinbone", IncidentManagementManager.Instance.LeftShinboneId);
            AddSelectionBoxView("bvFoot", IncidentManagementManager.Instance.LeftFootId);
        }
	}
}
