/*
 * Holds the bindable state of the beacon scan overlay, and the page reads and sets it through data
 * binding. Each setter stores its value and raises change notification. The computed flags,
 * IsReadOnlyModeNotEnabled, IsFilterMenuButtonVisible and IsSelectedFilterTextVisible, have no
 * notification of their own, so the setters of the values they depend on also raise their names.
 * The platform flags depend only on the runtime platform and are never re-raised. The label texts
 * are looked up again in Localize on each read.
 */
using System.Collections.Generic;
using LocalizationPortableLib;
using quaveTix.Core;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Beacon
{
    /// <summary>
    /// State of the beacon scan overlay: the scanned beacons, scan and region state and the list
    /// filter. iOS can only range beacons of a chosen proximity UUID, so there the vendor region
    /// is the filter; elsewhere all UUIDs are scanned and read-only mode filters by linked object
    /// type.
    /// </summary>
    public class BeaconOverlayViewModel : BaseViewModel
    {
        /// <summary>
        /// Drawable name that the constructor puts into PlayPauseIcon; after that, only outside
        /// code sets the icon.
        /// </summary>
        private const string ICON_PAUSE = "baseline_pause_circle_outline_black_24";

        /// <summary>
        /// Only stored in SelectedFilterType; this class does not apply the filter to BeaconList.
        /// </summary>
        public enum FilterType
        {
            All,
            Places,
            InspectionObjects,
            Instructions
        }

        private IList<SamBeacon> _beaconList;
        private bool _isScanning;
        private bool _isReadOnlyModeEnabled;
        private string _playPauseIcon;
        private string _regionState;
        private Color _regionStateColor;
        private string _selectedFilterText;
        private FilterType _selectedFilterType;

        public BeaconOverlayViewModel()
        {
            // Starts with non-null values, so bindings get an empty list and empty texts, and
            // IsSelectedFilterTextVisible starts out false.
            _beaconList = new List<SamBeacon>();
            _playPauseIcon = ICON_PAUSE;
            _regionState = string.Empty;
            _regionStateColor = Color.Default;
            _selectedFilterText = string.Empty;
            _selectedFilterType = FilterType.All;
        }

        public IList<SamBeacon> BeaconList
        {
            get => _beaconList;
            set
            {
                // Null becomes an empty list, so BeaconList never returns null and a bound list
                // needs no null check.
                _beaconList = value ?? new List<SamBeacon>();
                RaisePropertyChanged();
            }
        }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                RaisePropertyChanged();
            }
        }

        public bool IsReadOnlyModeEnabled
        {
            get => _isReadOnlyModeEnabled;
            set
            {
                _isReadOnlyModeEnabled = value;
                RaisePropertyChanged();
                // These two flags are computed from this field, so without these calls the view
                // would keep stale values. For example, on Android IsFilterMenuButtonVisible
                // follows this flag, while on iOS it stays true.
                RaisePropertyChanged(nameof(IsReadOnlyModeNotEnabled));
                RaisePropertyChanged(nameof(IsFilterMenuButtonVisible));
            }
        }

        public bool IsReadOnlyModeNotEnabled => !IsReadOnlyModeEnabled;

        /// <summary>
        /// Whether all proximity UUIDs can be scanned at once (not on iOS).
        /// </summary>
        public bool IsUuidFilterAllOptionVisible => Device.RuntimePlatform != Device.iOS;

        /// <summary>
        /// The filter is offered where a region has to be chosen (iOS) and in read-only mode.
        /// </summary>
        public bool IsFilterMenuButtonVisible => !IsUuidFilterAllOptionVisible || IsReadOnlyModeEnabled;

        /// <summary>
        /// iOS reports no transmission power for ranged beacons.
        /// </summary>
        public bool IsTxLabelVisible => Device.RuntimePlatform != Device.iOS;

        public string PlayPauseIcon
        {
            get => _playPauseIcon;
            set
            {
                _playPauseIcon = value;
                RaisePropertyChanged();
            }
        }

        public string RegionState
        {
            get => _regionState;
            set
            {
                _regionState = value;
                RaisePropertyChanged();
            }
        }

        public Color RegionStateColor
        {
            get => _regionStateColor;
            set
            {
                _regionStateColor = value;
                RaisePropertyChanged();
            }
        }

        public string SelectedFilterText
        {
            get => _selectedFilterText;
            set
            {
                _selectedFilterText = value;
                RaisePropertyChanged();
                // Raised here because the flag is computed from this text. Whitespace-only text
                // such as " " counts as empty and hides the label.
                RaisePropertyChanged(nameof(IsSelectedFilterTextVisible));
            }
        }

        public bool IsSelectedFilterTextVisible => !string.IsNullOrWhiteSpace(SelectedFilterText);

        public FilterType SelectedFilterType
        {
            get => _selectedFilterType;
            set
            {
                _selectedFilterType = value;
                RaisePropertyChanged();
            }
        }

        public string UnicodeCheckmark => "✓";

        /// <summary>
        /// Static, so callers can get this text without an overlay instance.
        /// </summary>
        public static string BeaconNotFoundInDbError => Localize.GetString("beacon_handling_could_not_find_beacon_for_relation");

        public static string BeaconRegionSelectionTitle => Localize.GetString("relations_page_qr_filter_title");

        public string LabelPlaces => Localize.GetString("common_label_place");

        public string LabelInspectionObjects => Localize.GetString("common_label_inspection_object");

        public string LabelInstructions => Localize.GetString("common_label_training_course");

        /// <summary>
        /// Uses the same resource key as BeaconRegionSelectionTitle, so both show the same text.
        /// </summary>
        public string LabelSelectFilter => Localize.GetString("relations_page_qr_filter_title");

        public string LabelResetFilter => Localize.GetString("relations_page_qr_reset_filter");

        public string LabelCancel => Localize.GetString("Cancel");
    }
}
