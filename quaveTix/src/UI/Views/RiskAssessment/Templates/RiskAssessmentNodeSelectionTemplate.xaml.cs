using quaveTix.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.RiskAssessment.Templates {
    /// <summary>
    /// A template to display a node in the risk assessment node selection tree.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentNodeSelectionTemplate : ViewCell {
        /// <summary>
        /// Called on creation of the view. Executes the standard initializer.
        /// </summary>
        public RiskAssessmentNodeSelectionTemplate() {
            // Builds the layout declared in XAML; its bindings read from the node set as this
            // cell's BindingContext.
            InitializeComponent();
        }
    }
}
