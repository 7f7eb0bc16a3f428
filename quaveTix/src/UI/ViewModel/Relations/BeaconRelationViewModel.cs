/*
 * View model for the beacon relations page. It holds the beacon list, kept sorted by Id, a
 * read-only switch fixed at construction and a SavedCompleteList slot. Setting the list also
 * updates ItemsAvailable from the incoming value.
 */
using System.Collections.Generic;
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;

namespace quaveTix.UI.ViewModel.Relations
{
    public class BeaconRelationViewModel : BaseRelationViewModel
    {
        public const string BOTTOM_BAR_BEACON_ICON = "ic_search";

        private IList<RBeacon> beaconRelationList;

        public BeaconRelationViewModel(bool readOnlyMode, System.Func<bool, System.Threading.Tasks.Task> doRefresh) : base(doRefresh)
        {
            IsReadOnlyModeEnabled = readOnlyMode;
            BeaconRelationList = new List<RBeacon>();
            ItemsAvailable = true;
        }

        public bool IsReadOnlyModeEnabled { get; set; }

        public IList<RBeacon> BeaconRelationList
        {
            get => beaconRelationList;
            set
            {
                beaconRelationList = value;
                // OrderBy builds a new list, so the stored list is a sorted copy rather than the
                // caller's instance.
                beaconRelationList = beaconRelationList.OrderBy(b => b.Id).ToList();
                RaisePropertyChanged("BeaconRelationList");
                // The check uses the assigned value. For example, an empty list sets
                // ItemsAvailable to false.
                ItemsAvailable = value != null && value.Any();
            }
        }

        public List<RBeacon> SavedCompleteList { get; set; }

        public static string PageTitle => Localize.GetString("relations_page_title_beacon");

        public static string FindBeacons => Localize.GetString("beacon_handling_find_beacons");
    }
}
