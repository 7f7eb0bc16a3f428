/*
 * A selectable injury type whose setters notify bindings through
 * BaseViewModel.RaisePropertyChanged.
 */
using quaveTix.Models.IncidentManagement;
using System;

namespace quaveTix.UI.Models
{
    public class InjuryTypeItem : BaseViewModel, ICloneable
    {
        private RIncidentManagementInjuryType injuryType;
        private bool isSelected;

        public object Clone()
        {
            // Shallow copy: the clone keeps its own isSelected value but shares the same injury
            // type object with the original.
            return MemberwiseClone();
        }

        public RIncidentManagementInjuryType InjuryType
        {
            get => injuryType;
            set
            {
                injuryType = value;
                RaisePropertyChanged("InjuryType");
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
