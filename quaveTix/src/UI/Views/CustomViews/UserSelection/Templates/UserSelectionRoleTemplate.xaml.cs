/*
 * Code-behind for a list cell whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews.UserSelection.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSelectionRoleTemplate : ViewCell
    {
        public UserSelectionRoleTemplate()
        {
            // Builds the cell's views from the XAML; none of them exist before this call.
            InitializeComponent();
        }
    }
}
