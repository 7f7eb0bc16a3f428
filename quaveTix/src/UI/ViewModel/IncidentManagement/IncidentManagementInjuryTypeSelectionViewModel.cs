/*
 * Offers incident management injury types as selectable items and shows one of two subsets:
 * regular types, or the "other" types, including ones the user adds by name. All items live in
 * InjuryTypeItems, built once in the constructor; each switch fills ListItems with a new filtered
 * list of the same item objects, so selections survive switching back and forth. AddOtherInjury
 * reuses an other type with the same trimmed name or stores a new one in the database, then
 * selects it and switches to the other subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Models.IncidentManagement;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.IncidentManagement
{
    /// <summary>
    /// Injury types for a body part: the regular ones, or the "other" ones incl. those added by name.
    /// </summary>
    public class IncidentManagementInjuryTypeSelectionViewModel : BaseViewModel
    {
        private RIncidentManagementBodyPart _bodyPart;
        private List<InjuryTypeItem> _injuryTypeItems;
        private List<InjuryTypeItem> _listItems;
        private bool _areOtherInjuriesVisible;
        private string _otherInjury;

        /// <summary>
        /// The two show commands only run the callbacks given to the constructor and do not switch
        /// the list themselves; a null callback makes them do nothing.
        /// </summary>
        public ICommand OnShowOtherInjuries { get; }
        public ICommand OnShowInjuries { get; }
        public ICommand OnSelectInjuryTypeItem { get; }

        public IncidentManagementInjuryTypeSelectionViewModel(Action showOtherInjuries, Action showInjuries)
        {
            OnShowOtherInjuries = new Command(() => showOtherInjuries?.Invoke());
            OnShowInjuries = new Command(() => showInjuries?.Invoke());
            // The command parameter is the tapped item; a null parameter is ignored by
            // ToggleInjuryTypeItem.
            OnSelectInjuryTypeItem = new Command<InjuryTypeItem>(ToggleInjuryTypeItem);

            InjuryTypeItems = IncidentManagementManager.Instance.GetAllInjuryTypes()
                .ToList()
                .Select(t => new InjuryTypeItem { InjuryType = t })
                .ToList();

            // The page starts on the regular subset.
            SwitchToInjuries();
        }

        private void ToggleInjuryTypeItem(InjuryTypeItem injuryTypeItem)
        {
            if (injuryTypeItem != null)
            {
                injuryTypeItem.IsSelected = !injuryTypeItem.IsSelected;
            }
        }

        public void SwitchToInjuries()
        {
            AreOtherInjuriesVisible = false;
            ListItems = InjuryTypeItems.Where(i => !i.InjuryType.IsOtherInjury).ToList();
        }

        public void SwitchToOtherInjuries()
        {
            AreOtherInjuriesVisible = true;
            ListItems = InjuryTypeItems.Where(i => i.InjuryType.IsOtherInjury).ToList();
        }

        public void AddOtherInjury(string injury)
        {
            if (string.IsNullOrWhiteSpace(injury))
            {
                return;
            }

            // The trimmed name is compared exactly, case included, with labels of other types
            // only; " Burn " matches a stored "Burn", but "burn" does not and creates a new type.
            string name = injury.Trim();
            InjuryTypeItem injuryTypeItem = InjuryTypeItems.FirstOrDefault(i => i.InjuryType.IsOtherInjury && i.InjuryType.labelDefault == name);

            if (injuryTypeItem == null)
            {
                // A fresh GUID string becomes the id, so two added types never share an id even if
                // their labels differ only in case.
                var injuryType = new RIncidentManagementInjuryType
                {
                    id = Guid.NewGuid().ToString(),
                    labelDefault = name,
                    IsOtherInjury = true
                };

                var realm = DBManager.GetInstance();
                // Realm only allows Add inside a Write transaction, so the new type is stored
                // before it is used.
                realm.Write(() =>
                {
                    realm.Add(injuryType);
                });

                injuryTypeItem = new InjuryTypeItem { InjuryType = injuryType };
                // Added to the existing list in place, which raises no change for InjuryTypeItems;
                // the new item becomes visible through SwitchToOtherInjuries rebuilding ListItems.
                InjuryTypeItems.Add(injuryTypeItem);
            }

            // An existing match is selected too, so adding a name twice never unselects it.
            injuryTypeItem.IsSelected = true;
            // Clearing the entry lets the next name be typed right away.
            OtherInjury = string.Empty;
            SwitchToOtherInjuries();
        }

        public RIncidentManagementBodyPart BodyPart
        {
            get => _bodyPart;
            set
            {
                _bodyPart = value;
                RaisePropertyChanged(nameof(BodyPart));
                // Title is derived from BodyPart, so its change is raised together with it.
                RaisePropertyChanged(nameof(Title));
            }
        }

        public List<InjuryTypeItem> InjuryTypeItems
        {
            get => _injuryTypeItems;
            private set
            {
                _injuryTypeItems = value;
                RaisePropertyChanged(nameof(InjuryTypeItems));
            }
        }

        public List<InjuryTypeItem> ListItems
        {
            get => _listItems;
            set
            {
                _listItems = value;
                RaisePropertyChanged(nameof(ListItems));
            }
        }

        public bool AreOtherInjuriesVisible
        {
            get => _areOtherInjuriesVisible;
            set
            {
                _areOtherInjuriesVisible = value;
                RaisePropertyChanged(nameof(AreOtherInjuriesVisible));
            }
        }

        public string OtherInjury
        {
            get => _otherInjury;
            set
            {
                _otherInjury = value;
                RaisePropertyChanged(nameof(OtherInjury));
            }
        }

        /// <summary>
        /// Without a body part, or with a blank label, the generic injuries caption is used.
        /// </summary>
        public string Title => string.IsNullOrWhiteSpace(BodyPart?.labelDefault) ? Localize.GetString("incident_management_injuries") : BodyPart.labelDefault;
        public string LabelOtherInjuries => Localize.GetString("incident_management_other_injuries");
        public string LabelAddOtherInjury => Localize.GetString("incident_management_add_other_injury");
    }
}
