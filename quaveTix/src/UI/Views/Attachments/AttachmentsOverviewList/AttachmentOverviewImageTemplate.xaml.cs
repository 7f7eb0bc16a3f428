/*
 * Code-behind for a Xamarin.Forms list cell whose layout is declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Attachments.AttachmentsOverviewList
{
    public partial class AttachmentOverviewImageTemplate : ViewCell
    {
        public AttachmentOverviewImageTemplate()
        {
            // Builds the cell's views from that XAML markup.
            InitializeComponent();
        }
    }
}
