/*
 * Backs a view that lists injury groups and lets the user remove single injuries. The removal
 * command finds the group that holds the tapped item and asks the shared injury manager to remove
 * the item. It then rebuilds ListItems from the manager's Injuries, so the list always reflects
 * the manager's state rather than a local edit. InjuryTypeGroups and PrevInjuryTypeGroups only
 * store a value and raise a change notice. Title, Ok and Cancel are localized on each read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using quaveTix.Manager;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.IncidentManagement
{
    public class IncidentManagementInjuryOverviewContentViewViewModel : BaseViewModel
    {
        private List<InjuryTypeGroup> injuryTypeGroups;
        private ObservableCollection<InjuryTypeGroup> listItems;
        private List<InjuryTypeGroup> prevInjuryTypeGroups;
        public ICommand OnRemoveInjury { get; set; }

        public IncidentManagementInjuryOverviewContentViewViewModel()
        {
            // Command<InjuryTypeItem> hands the bound command parameter, typed as InjuryTypeItem,
            // to RemoveInjury.
            OnRemoveInjury = new Command<InjuryTypeItem>(RemoveInjury);
        }
        private void RemoveInjury(InjuryTypeItem injuryTypeItem)
        {
            // The group is found by membership; when no group in ListItems contains the item,
            // FirstOrDefault gives null and that null is what reaches the manager.
            var injuryTypeGroup = listItems.FirstOrDefault(g => g.Contains(injuryTypeItem));
            IncidentManagementInjuryManager.Instance.RemoveInjury(injuryTypeGroup, injuryTypeItem);
            // A new collection is assigned rather than the old one being edited, so the setter
            // raises ListItems and bound views reload the manager's whole current list.
            ListItems = new ObservableCollection<InjuryTypeGroup>(IncidentManagementInjuryManager.Instance.Injuries);
        }

        public List<InjuryTypeGroup> InjuryTypeGroups
        {
            get => injuryTypeGroups;
            set 
            {
                injuryTypeGroups = value;
                
                RaisePropertyChanged("InjuryTypeGroups");
            }
        }

        public ObservableCollection<InjuryTypeGroup> ListItems 
        {
            get => listItems;
            set 
            { 
                listItems = value;
                
                RaisePropertyChanged("ListItems");
            }
        }
        public List<InjuryTypeGroup> PrevInjuryTypeGroups 
        {
            get => prevInjuryTypeGroups;
            set
            {
                prevInjuryTypeGroups = value;
                RaisePropertyChanged("PrevInjuryTypeGroups");
            }
        }

        public string Title => LocalizationPortableLib.Localize.GetString("incident_management_injuries");
        public string Ok => LocalizationPortableLib.Localize.GetString("Ok");
        public string Cancel => LocalizationPortableLib.Localize.GetString("Cancel");
    }
}
