namespace quaveTix.UI.Views.Inspection.Objects.Details.Templates {
    
    public partial class InspectionTemplate : global::Xamarin.Forms.ViewCell {
        
        public InspectionTemplate() {
            InitializeComponent();
        }
    }
}
