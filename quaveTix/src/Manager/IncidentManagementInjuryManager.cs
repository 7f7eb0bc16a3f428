/*
 * Holds the injuries picked for each body part, as a sequence of InjuryTypeGroup collections
 * shared through one instance. AssignInjuries creates, refills or drops a body part's group from a
 * picker's selection, and RemoveInjury drops single items and any group left empty. BackUpInjuries
 * and RestoreInjuries let an edit be undone by swapping in cloned groups taken earlier. Injuries
 * starts as an empty list, and several updates replace it with deferred LINQ queries that are
 * re-evaluated on each enumeration.
 */
using quaveTix.Models.IncidentManagement;
using quaveTix.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quaveTix.Manager
{
    public sealed class IncidentManagementInjuryManager
    {
        private static volatile IncidentManagementInjuryManager instance;
        private static readonly object syncRoot = new object();

        private IEnumerable<InjuryTypeGroup> injuries;
        private List<InjuryTypeGroup> backedUpInjuries;

        private IncidentManagementInjuryManager()
        {
            ClearInjuries();
        }

        public static IncidentManagementInjuryManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new IncidentManagementInjuryManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The group is looked up by body part id. With nothing selected, a missing group stays
        /// missing and an existing one is filtered out. Otherwise the group is created if needed,
        /// placed in BodyPart.ToString() order, and refilled.
        /// </summary>
        public void AssignInjuries(RIncidentManagementBodyPart bodyPart, IEnumerable<InjuryTypeItem> injuries)
        {
            if (bodyPart == null || injuries == null)
            {
                return;
            }

            InjuryTypeGroup injuryTypeGroup = this.injuries.FirstOrDefault(g => g.BodyPart.id == bodyPart.id);
            if (injuryTypeGroup == null)
            {
                // No group is created when no item in the list is selected.
                if (!injuries.Any(i => i.IsSelected))
                {
                    return;
                }

                injuryTypeGroup = new InjuryTypeGroup { BodyPart = bodyPart };

                List<InjuryTypeGroup> tempInjuries = this.injuries.ToList();
                tempInjuries.Add(injuryTypeGroup);
                // The new group is already in the sequence when it is filled below; it is the same
                // object, so the items added later appear there.
                this.injuries = tempInjuries.OrderBy(i => i.BodyPart.ToString());
            }
            else if (!injuries.Any(i => i.IsSelected))
            {
                this.injuries = this.injuries.Where(g => g != injuryTypeGroup);
                return;
            }

            // The group is replaced with clones of the selected passed items.
            // The source items are then deselected so the picker starts empty next time.
            injuryTypeGroup.Clear();
            foreach (InjuryTypeItem injuryType in injuries)
            {
                if (injuryType.IsSelected)
                {
                    // Clones of the selected items are stored, and IsSelected is then cleared on
                    // every passed item, selected or not.
                    injuryTypeGroup.Add((InjuryTypeItem)injuryType.Clone());
                }
                injuryType.IsSelected = false;
            }
        }

        public void ClearInjuries()
        {
            Injuries = new List<InjuryTypeGroup>();
        }

        public void RemoveInjury(InjuryTypeGroup injuryTypeGroup, InjuryTypeItem injuryTypeItem)
        {
            if (injuryTypeGroup == null || injuryTypeItem == null)
            {
                return;
            }

            if (injuryTypeGroup != null)
            {
                // Items are matched by InjuryType.id, and only the first match is removed.
                var injury = injuryTypeGroup.FirstOrDefault(i => i.InjuryType.id.Equals(injuryTypeItem.InjuryType.id));
                if (injury != null)
                {
                    injuryTypeGroup.Remove(injury);
                    if (injuryTypeGroup.Count() < 1)
                    {
                        Injuries = Injuries.Where(g => g != injuryTypeGroup);
                    }
                }
            }
        }

        public void BackUpInjuries()
        {
            backedUpInjuries = new List<InjuryTypeGroup>();

            foreach (InjuryTypeGroup group in Injuries)
            {
                backedUpInjuries.Add((InjuryTypeGroup)group.Clone());
            }
        }

        public void RestoreInjuries()
        {
            if (backedUpInjuries != null)
            {
                // The backup list itself becomes Injuries. A later restore without a new backup
                // therefore returns the same group objects, including any changes made to them
                // since.
                Injuries = backedUpInjuries;
            }
        }

        public IEnumerable<InjuryTypeItem> GetInjuryTypeItems(RIncidentManagementBodyPart bodyPart)
        {
            // Returns the matching group as its items, or null when the body part has no group;
            // bodyPart must not be null.
            return Injuries.FirstOrDefault(g => g.BodyPart.id == bodyPart.id);
        }

        public IEnumerable<InjuryTypeGroup> Injuries { get => injuries; set => injuries = value; }
    }
}
