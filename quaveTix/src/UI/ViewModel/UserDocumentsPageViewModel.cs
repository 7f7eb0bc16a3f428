/*
 * Fetches attachments from AttachmentManager.Instance, orders them by Title and publishes the list
 * through a property that raises change notifications, with IsBusy set around the load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Loads the user's attachments sorted by title.
    /// </summary>
    public class UserDocumentsPageViewModel : BaseViewModel
    {
        private List<RAttachment> userAttachments;

        /// <summary>
        /// IsBusy is reset even if the load throws.
        /// </summary>
        public async Task LoadUserAttachments()
        {
            IsBusy = true;
            try
            {
                var userAttachmentList = await AttachmentManager.Instance.LoadUserAttachments();
                // Assigning through the property rather than the field raises the change
                // notification for bindings; OrderBy is stable, so equal titles keep their loaded
                // order.
                UserAttachments = userAttachmentList.OrderBy(a => a.Title).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public List<RAttachment> UserAttachments 
        {
            get => userAttachments;
            set
            {
                userAttachments = value;
                RaisePropertyChanged(nameof(UserAttachments));
            }
        }

        /// <summary>
        /// Looked up anew on every read.
        /// </summary>
        public string LabelMyDocuments => Localize.GetString("common_label_my_documents");
    }
}
