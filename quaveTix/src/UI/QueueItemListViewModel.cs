using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// View model of the queue list; the page loads, uploads and deletes the queue items itself
    /// through QueueManager.
    /// </summary>
    public class QueueItemListViewModel : BaseViewModel
    {
        private Thickness _paddingRoot = new Thickness(0);

        /// <summary>
        /// Padding of the page's root grid; shown as a modal, the page keeps clear of the status bar.
        /// </summary>
        public Thickness PaddingRoot
        {
            get => _paddingRoot;
            set
            {
                _paddingRoot = value;
                RaisePropertyChanged(nameof(PaddingRoot));
            }
        }
    }
}
