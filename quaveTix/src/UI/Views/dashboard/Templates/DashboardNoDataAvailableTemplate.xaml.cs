/*
 * A list cell with no behavior of its own; its whole layout comes from the compiled XAML.
 */
using System.CodeDom.Compiler;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace quaveTix.UI.Views.dashboard.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardNoDataAvailableTemplate: ViewCell
    {
        public DashboardNoDataAvailableTemplate()
        {
            InitializeComponent();
        }
    }
}
