/*
 * A ViewCell whose layout comes from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Inspection.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionMaintenanceLogTemplate : ViewCell
    {
        public InspectionMaintenanceLogTemplate()
        {
            // Builds the child views declared in the XAML; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
