/*
 * A list cell whose layout comes entirely from its paired XAML markup; the code adds no behavior.
 */
using quaveTix.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CommunicationCenter.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationCenterGroupTrainingTemplate : ViewCell
    {

        public CommunicationCenterGroupTrainingTemplate ()
        {
            // Builds the markup's elements, so named controls exist only after this call.
            InitializeComponent ();
        }
    }
}
