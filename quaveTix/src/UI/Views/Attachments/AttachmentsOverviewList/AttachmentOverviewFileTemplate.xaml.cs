/*
 * Xamarin.Forms list cell whose layout is defined in XAML and compiled at build time.
 */
using quaveTix.UI.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Attachments.AttachmentsOverviewList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentOverviewFileTemplate : ViewCell
    {
        public AttachmentOverviewFileTemplate()
        {
            // Builds the cell from its XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
