using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// State of the attachment display page: the shown file or link, the busy flag and the close
    /// and share buttons that a modal page shows on top of the web view.
    /// </summary>
    public class AttachmentDisplayViewViewModel : BaseViewModel
    {
        private readonly Func<Task> _performClose;
        private string _filePath;
        private bool _isLink;
        private bool _showCloseButton;
        private bool _showShareButton;
        private Thickness _webViewMargin;
        private Command _setCloseCommand;
        private Command _setShareCommand;

        public AttachmentDisplayViewViewModel() : this(null, false)
        {
        }

        /// <param name="performClose">Closes the page; run by the close button.</param>
        /// <param name="isModalPage">A modal page has no navigation bar, so the web view starts
        /// below the buttons.</param>
        public AttachmentDisplayViewViewModel(Func<Task> performClose, bool isModalPage)
        {
            _performClose = performClose;
            _webViewMargin = isModalPage ? new Thickness(0, 30, 0, 0) : new Thickness(0);
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLink
        {
            get => _isLink;
            set
            {
                _isLink = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowCloseButton
        {
            get => _showCloseButton;
            set
            {
                _showCloseButton = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowShareButton
        {
            get => _showShareButton;
            set
            {
                _showShareButton = value;
                RaisePropertyChanged();
            }
        }

        public Thickness WebViewMargin
        {
            get => _webViewMargin;
            set
            {
                _webViewMargin = value;
                RaisePropertyChanged();
            }
        }

        public string CloseButtonText => Localize.GetString("Close");

        public ICommand SetCloseCommand => _setCloseCommand ?? (_setCloseCommand = new Command(async () =>
        {
            if (_performClose != null)
            {
                await _performClose();
            }
        }));

        /// <summary>
        /// Shares the shown file; links and files not (yet) on the device are not shared.
        /// </summary>
        public ICommand SetShareCommand => _setShareCommand ?? (_setShareCommand = new Command(async () =>
        {
            if (IsLink || string.IsNullOrWhiteSpace(FilePath) || !File.Exists(FilePath))
            {
                return;
            }

            await Share.RequestAsync(new ShareFileRequest
            {
                Title = Path.GetFileName(FilePath),
                File = new ShareFile(FilePath)
            });
        }));
    }
}
