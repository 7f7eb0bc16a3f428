/*
 * Binds a menu entry's name, image and target page type to the UI, along with a queued-items
 * counter. Setting QueuedItemsCount also sets QueuedCounterVisible, and every setter raises
 * PropertyChanged.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using LocalizationPortableLib;

namespace quaveTix.UI.ViewModel
{
    public class Menu : INotifyPropertyChanged
    {
        #region --Properties--
        public string Name { get; set; }
        public string ImageName { get; set; }
        public Type Page { get; set; }

        private bool queuedCounterVisible;
        public bool QueuedCounterVisible
        {
            get
            {
                return queuedCounterVisible;
            }
            set
            {
                // Only the entry whose Name equals the localized queue label can show the counter;
                // every other entry is forced to false. Name must therefore be set before the
                // count.
                if (Name == Localize.GetString("menu_queue"))
                {
                    queuedCounterVisible = value;
                }
                else
                {
                    queuedCounterVisible = false;
                }
                RaisePropertyChanged("QueuedCounterVisible");
            }
        }

        private int queuedItemsCount;
        public int QueuedItemsCount
        {
            get
            {
                return queuedItemsCount;
            }
            set
            {
                queuedItemsCount = value;
                // For example, a count of 3 shows the counter on the queue entry, while 0 or a
                // negative count hides it. The visibility notification fires before the count
                // notification.
                if (queuedItemsCount > 0)
                {
                    QueuedCounterVisible = true;
                }
                else
                {
                    QueuedCounterVisible = false;
                }
                RaisePropertyChanged("QueuedItemsCount");
            }
        }
        #endregion

        #region --Events--
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region --Changed events--
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    // A throwing subscriber is logged rather than rethrown, but it stops later
                    // subscribers in the invocation list.
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception ex)
                {
                    Helper.Logger.WriteLine(ex.Message);
                }
                
            }
           
        }
        #endregion
    }
}
