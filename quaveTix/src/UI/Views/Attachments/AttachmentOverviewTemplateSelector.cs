/*
 * Chooses the Xamarin.Forms template for each attachment row. Attachments flagged not found get
 * the empty-attachment view; otherwise a MIME type starting with "image" gets the image view, and
 * any other non-blank type gets the file view. Null items, other item types and blank MIME types
 * fall back to a generic empty template.
 */
using System;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Attachments
{
    public class AttachmentOverviewTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate AttachmentOverviewImageTemplate;
        private readonly DataTemplate AttachmentOverviewFileTemplate;
        private readonly DataTemplate AttachmentOverviewEmptyTemplate;
        private readonly DataTemplate EmptyDataTemplate;

        /// <summary>
        /// Each template is created once here and returned again for every matching item.
        /// </summary>
        public AttachmentOverviewTemplateSelector ()
		{
            this.AttachmentOverviewImageTemplate = new DataTemplate(typeof(AttachmentOverviewImageTemplate));
            this.AttachmentOverviewFileTemplate = new DataTemplate(typeof(AttachmentOverviewFileTemplate));
            this.AttachmentOverviewEmptyTemplate = new DataTemplate(typeof(AttachmentOverviewEmptyTemplate));
            this.EmptyDataTemplate = new DataTemplate (typeof(EmptyDataTemplate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate selectedTemplate = null;
            if (item != null)
            {
                if (item is AttachmentOverviewViewModel.AttachmentItem column)
                {
                    // Checked first, so a missing attachment shows the empty view even when its
                    // MIME type is set.
                    if (column.NotFound)
                    {
                        selectedTemplate = this.AttachmentOverviewEmptyTemplate;
                    }
                    else if (!string.IsNullOrWhiteSpace(column.MimeType))
                    {
                        // Case-sensitive ordinal match: "image/png" shows as an image, but
                        // "Image/png" shows as a file.
                        if (column.MimeType.StartsWith("image", StringComparison.Ordinal))
                        {
                            selectedTemplate = this.AttachmentOverviewImageTemplate;
                        }
                        else
                        {
                            selectedTemplate = this.AttachmentOverviewFileTemplate;
                        }
                    }
                }
            }

            return selectedTemplate ?? this.EmptyDataTemplate;
        }
    }
}
