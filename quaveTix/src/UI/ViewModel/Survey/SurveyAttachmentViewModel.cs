/*
 * Holds a survey's attachments for display, with fixed icon names and a localized label. The
 * constructor copies the incoming list into Attachments, or starts an empty list when the input is
 * null or empty. It sets the count text once, so later changes to Attachments do not update
 * AttachmentCount.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using System.Collections.Generic;
using System.Linq;

namespace quaveTix.UI.ViewModel.Survey {
    public class SurveyAttachmentViewModel : BaseViewModel {
        private string attachmentCount;
        public List<RAttachment> Attachments;

        public string AttachmentCount {
            get { return attachmentCount; }
            set {
                attachmentCount = value;
                RaisePropertyChanged("AttachmentCount");
            }
        }
        public string AttachmentIcon { get { return "ic_attach_file_black"; } }
        public string AddAttachmentIcon { get { return "ic_add_circle_outline_black_24dp"; } }
        public string AddAttachmentLabel { get { return Localize.GetString("common_label_attachments"); } }

        public SurveyAttachmentViewModel(IList<RAttachment> attachments) {
            if (attachments != null && attachments.Any()) {
                Attachments = attachments.ToList();
            } else {
                Attachments = new List<RAttachment>();
            }
            // Example: three attachments give "3", and null input gives "0".
            AttachmentCount = Attachments.Count().ToString();
        }
    }
}
