/*
 * Xamarin.Forms list cell whose content is defined entirely in its XAML markup.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.Attachments.AttachmentsOverviewList
{
    public partial class AttachmentOverviewEmptyTemplate : ViewCell
    {
        public AttachmentOverviewEmptyTemplate()
        {
            // Builds the cell's child views from the paired XAML file.
            InitializeComponent();
        }
    }
}
