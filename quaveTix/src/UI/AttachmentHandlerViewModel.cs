/*
 * Holds bindable state for an attachment download view. It keeps a progress value, the number of
 * files to download and the index of the current file, plus the navigation object passed in at
 * construction. Each setter raises a change notification through the base view model's
 * RaisePropertyChanged.
 */
using Xamarin.Forms;

namespace quaveTix.UI
{
    public class AttachmentHandlerViewModel : BaseViewModel
    {
        public INavigation Navigation { get; set; }

        public AttachmentHandlerViewModel(INavigation navi)
        {
            Navigation = navi;
        }

        /// <summary>
        /// Starts at 0.0. The setter stores any value without clamping and notifies even when the
        /// value is unchanged.
        /// </summary>
        private double downloadProgress = 0.0;

        public double DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            set
            {
                downloadProgress = value;
                RaisePropertyChanged("DownloadProgress");
            }
        }

        private int numberOfFilesToDownload;

        public int NumberOfFilesToDownload
        {
            get
            {
                return numberOfFilesToDownload;
            }
            set
            {
                numberOfFilesToDownload = value;                
                RaisePropertyChanged("NumberOfFilesToDownload");
            }
        }

        private int numberOfCurrentDownloadedFile;

        public int NumberOfCurrentDownloadedFile
        {
            get
            {
                return numberOfCurrentDownloadedFile;
            }
            set
            {
                numberOfCurrentDownloadedFile = value;
                RaisePropertyChanged("NumberOfCurrentDownloadedFile");
            }
        }

    }
}
