/*
 * Holds the selectable injury types for one body part as an observable collection. Clone builds a
 * separate copy: the body part reference is shared, but every InjuryTypeItem is cloned, so
 * selections made in the copy do not touch the original's items.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using quaveTix.Models.IncidentManagement;

namespace quaveTix.UI.Models
{
    public class InjuryTypeGroup : ObservableCollection<InjuryTypeItem>, INotifyPropertyChanged, ICloneable
    {
        private RIncidentManagementBodyPart bodyPart;

        protected override event PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            // The object initializer writes the private field rather than the property, so no
            // BodyPart notification is raised while cloning.
            var injuryTypeGroupCopy = new InjuryTypeGroup {bodyPart = bodyPart};
            foreach (var injuryTypeItem in this)
            {
                injuryTypeGroupCopy.Add((InjuryTypeItem) injuryTypeItem.Clone());
            }

            return injuryTypeGroupCopy;
        }

        public RIncidentManagementBodyPart BodyPart
        {
            get => bodyPart;
            set
            {
                bodyPart = value;
                OnPropertyChanged("BodyPart");
            }
        }

        public string GroupNameAndCount => "Art der Verletzung auswählen";

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
