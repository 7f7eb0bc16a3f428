/*
 * Groups users under one organisation as an observable collection, with flags for whether the
 * group is opened and whether it has users. The expand icon shows only for a closed group that has
 * users, and both flags re-announce it when they change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using quaveTix.Models;

namespace quaveTix.UI.Models
{
    public class PersonsByOrganisation : ObservableCollection<RUsers>, INotifyPropertyChanged
    {
        private ROrganisation organisation;
        private bool isOpened;
        private bool usersPresent;
        private bool expandIconVisible;

        protected override event PropertyChangedEventHandler PropertyChanged;

        public ROrganisation Organisation
        {
            get => organisation;
            set
            {
                organisation = value;
                OnPropertyChanged("Organisation");
            }
        }

        public bool IsOpened
        {
            get => isOpened;
            set
            {
                isOpened = value;
                OnPropertyChanged("IsOpened");
                OnPropertyChanged("ExpandIconVisible");
            }
        }

        public bool UsersPresent
        {
            get => usersPresent;
            set
            {
                usersPresent = value;
                OnPropertyChanged("UsersPresent");
                OnPropertyChanged("ExpandIconVisible");
            }
        }

        public bool ExpandIconVisible
        {
            // Derived from the two flags: usersPresent true and isOpened false gives true, and
            // opening the group turns it false. Setting this property only stores the value and
            // raises a notification; the getter still derives its result from the two flags.
            get => usersPresent && !isOpened;
            set
            {
                expandIconVisible = value;
                OnPropertyChanged("ExpandIconVisible");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void OnTap(object sender, EventArgs eventArgs)
        {
        }
    }
}
