/*
 * View model for the QR relations page, holding QR codes sorted by Id, a SavedCompleteList slot
 * and the page texts.
 */
using System.Collections.Generic;
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;


namespace quaveTix.UI.ViewModel.Relations
{
    public class QRRelationViewModel : BaseRelationViewModel
    {
        public const string BOTTOM_BAR_QRCODE_ICON = "glyphicons_259_qrcode"; 
        private List<RQRCode> qrRelationsList;

        public List<RQRCode> QRRelationsList
        {
            get => qrRelationsList;
            set
            {
                qrRelationsList = value;
                // Replaces the assigned list with a sorted copy. Unlike the beacon view model,
                // this setter does not update ItemsAvailable.
                qrRelationsList = qrRelationsList.OrderBy(qrcode => qrcode.Id).ToList();
                RaisePropertyChanged("QRRelationsList");
            }
        }

        public List<RQRCode> SavedCompleteList { get; set; }

        public QRRelationViewModel(System.Func<bool, System.Threading.Tasks.Task> reload) : base(reload)
        {
            // Starts with an empty list, so the list is not null after construction.
            QRRelationsList = new List<RQRCode>();
        }

        public static string PageTitle => Localize.GetString("relations_page_title_qr");

        public static string ErrorUnknownQRCodeScanned => Localize.GetString("relations_page_scanned_unknown_qr_code");
    }
}
