/*
 * Provides a base view model that tells bound views when online, busy and connectivity state
 * change. The IsOnline and IsBusy setters raise a notification only when the value actually
 * changes, while ConnectivityStatus notifies on every assignment. Exceptions thrown by
 * notification handlers are logged rather than passed on to the setter's caller.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;


namespace quaveTix.UI
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isOnline;
        private bool isBusy;
        private string connectivityStatus;

        //INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When the argument is left out, CallerMemberName fills propertyName with the calling
        /// member's name, so a call from inside a property setter can omit it.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Xamarin.Forms.Xaml.XamlParseException err)
                {
                    Helper.Logger.WriteLine(" RaisePropertyChanged " + err);
                }
                catch (Exception err)
                {
                    Helper.Logger.WriteLine(" RaisePropertyChanged " + err);
                }
            }
           
}

        public bool IsOnline
        {
            get => isOnline;
            set
            {
                if (value != isOnline)
                {
                    isOnline = value;
                    RaisePropertyChanged("IsOnline");
                }
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (value != isBusy)
                {
                    isBusy = value;
                    RaisePropertyChanged("IsBusy");
                    // IsNotBusy has no field or setter of its own, so its change has to be
                    // announced here whenever IsBusy flips.
                    RaisePropertyChanged("IsNotBusy");
                }
            }
        }

        public bool IsNotBusy
            => !IsBusy;

        public string ConnectivityStatus
        {
            get { return connectivityStatus; }
            set
            {
                connectivityStatus = value;
                RaisePropertyChanged("ConnectivityStatus");
            }
        }
    }
}
