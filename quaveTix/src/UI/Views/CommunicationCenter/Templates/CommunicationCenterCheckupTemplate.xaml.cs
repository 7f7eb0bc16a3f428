/*
 * Defines a Xamarin.Forms list cell whose content comes entirely from its XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CommunicationCenter.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationCenterCheckupTemplate : ViewCell
    {
        public CommunicationCenterCheckupTemplate()
        {
            // Builds the views declared in the paired XAML; without this call the cell stays
            // empty.
            InitializeComponent();
        }
    }
}
