/*
 * Constructs a Xamarin.Forms view whose controls are loaded from its XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Inspection.Details.Templates {
    public partial class InspectionChecklistContentView {
        public InspectionChecklistContentView() {
            InitializeComponent();
        }
    }
}
