using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace quaveTix.UI
{
    /// <summary>
    ///     Interaction logic for InspectionObjectTemplate.xaml
    /// </summary>
    public partial class InspectionObjectTemplate : ViewCell
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="InspectionObjectTemplate" /> class.
        /// </summary>
        public InspectionObjectTemplate()
        {
            // Builds the XAML layout, whose bindings read properties from the cell's
            // BindingContext.
            InitializeComponent();
        }
    }
}
