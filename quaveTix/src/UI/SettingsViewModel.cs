/*
 * Backs the settings page. On construction it reads the stored dashboard, offline and crash report
 * values into private fields, then reports completion through the supplied callback. Each editable
 * property follows one pattern: ignore a value equal to the current one, store the new value in
 * the field, write it through the matching manager, and raise the change notification. The two
 * offline selection flags are fixed at load, while the password flag, the cache values and the
 * labels are computed again on every read.
 */
using System;
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.Labels;

namespace quaveTix.UI
{
    /// <summary>
    /// User settings: dashboard display, offline data, file cache, password change and crash
    /// reports; every switch is stored as soon as it changes.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Opacity of the count controls while custom count mode is off. DisabledOpacity chooses
        /// between this value (0.25) and fully opaque (1).
        /// </summary>
        private const double DISABLED_OPACITY = 0.25;

        /// <summary>
        /// Invoked once, at the end of the constructor and after LoadSettings, so the caller can
        /// react to the loaded state. Null is allowed.
        /// </summary>
        private readonly Action _loadingFinished;

        private bool _isLoading;
        private bool _isDashboardLongTextActive;
        private bool _isDashboardCustomCountModeOn;
        private int _dashboardCount;
        private bool _isDashboardDateSortDescending;
        private bool _isOfflineInspectionLogbookSelectionEnabled;
        private bool _isOfflineInspectionLogbookEnabled;
        private bool _isOfflineRiskAssessmentSelectionEnabled;
        private bool _isOfflineRiskAssessmentEnabled;
        private bool _isAzureEnabled;

        /// <summary>
        /// loadingFinished is called once the stored settings have been read.
        /// </summary>
        public SettingsViewModel(Action loadingFinished)
        {
            _loadingFinished = loadingFinished;

            // Set through the property so the change notification is raised. The setting values
            // below are written straight to their fields instead.
            IsLoading = true;
            LoadSettings();
            _loadingFinished?.Invoke();
        }

        /// <summary>
        /// Reads the stored values into the fields, so nothing is written back while loading.
        /// </summary>
        private void LoadSettings()
        {
            // All four dashboard values come from a single Get call, so they reflect the same
            // stored snapshot.
            var dashboardSettings = DashboardSettingsManager.Get();
            _isDashboardLongTextActive = dashboardSettings.LongDashboardDescriptionText;
            _isDashboardCustomCountModeOn = dashboardSettings.CustomDashboardModeOn;
            _dashboardCount = dashboardSettings.DashboardItemCount;
            _isDashboardDateSortDescending = dashboardSettings.DashboardDateSortDescending;

            // The offline options need the same licence and rights the offline download checks.
            _isOfflineInspectionLogbookSelectionEnabled = SettingManager.GetValue(SettingManager.LICENSE_INSPECTION, "false") == "true"
                && UserRightManager.HasRight(UserRightManager.UR_INSPECTION_SHOW, false);
            // The stored switch state is read separately from the selection flag above, so it can
            // be true while the switch cannot be used.
            _isOfflineInspectionLogbookEnabled = OfflineSettingsManager.Instance.IsInspectionLogbookEnabled;

            // Needs the licence value stored as exactly "true" (the comparison is case-sensitive,
            // so "True" fails), plus assessment access and at least one workplace id. With no
            // workplaces the switch stays unusable even when the licence and access are present.
            _isOfflineRiskAssessmentSelectionEnabled = SettingManager.GetValue(SettingManager.LICENSE_GBU, "false") == "true"
                && RiskAssessmentManager.Instance.HasUserRiskAssessmentAccess()
                && RiskAssessmentWorkplaceManager.Instance.GetWorkplaceIds().Any();
            _isOfflineRiskAssessmentEnabled = OfflineSettingsManager.Instance.IsRiskAssessmentEnabled;

            // If no device info is available, or its flag has no value, crash reports count as
            // off.
            _isAzureEnabled = DeviceInfoManager.GetDeviceInfo()?.azureEnabled ?? false;
        }

        #region properties

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Evaluated on each read, so it reflects the user rights at that moment, not at
        /// construction.
        /// </summary>
        public bool IsPasswordChangeEnabled => UserRightManager.HasRight(UserRightManager.UR_CHANGE_PASSWORD, false);

        /// <summary>
        /// Read from the files on every request, so raising the property after clearing the cache
        /// shows the new size.
        /// </summary>
        public string LabelCacheSize => $"{FileCacheManager.Instance.GetCacheSize():0.00} MB";

        /// <summary>
        /// Like LabelCacheSize, this queries the cache size on every read. LabelCacheSize formats
        /// the size with two decimals in the current culture, so 3.456 becomes "3.46 MB". After the
        /// cache is cleared, both properties must be raised, or one of them shows a stale value.
        /// </summary>
        public bool IsClearCacheButtonVisible => FileCacheManager.Instance.GetCacheSize() > 0;

        public bool IsDashboardLongTextActive
        {
            get => _isDashboardLongTextActive;
            set
            {
                // The equality check stops a binding that sets the same value from writing to
                // storage again and raising another notification. The other setters below follow
                // the same pattern.
                if (_isDashboardLongTextActive == value)
                {
                    return;
                }
                _isDashboardLongTextActive = value;
                DashboardSettingsManager.UpdateTextLength(value);
                RaisePropertyChanged(nameof(IsDashboardLongTextActive));
            }
        }

        /// <summary>
        /// When on, the dashboard shows at most DashboardCount entries.
        /// </summary>
        public bool IsDashboardCustomCountModeOn
        {
            get => _isDashboardCustomCountModeOn;
            set
            {
                if (_isDashboardCustomCountModeOn == value)
                {
                    return;
                }
                _isDashboardCustomCountModeOn = value;
                DashboardSettingsManager.UpdateCustomDashboardMode(value);
                RaisePropertyChanged(nameof(IsDashboardCustomCountModeOn));
                // DisabledOpacity depends on this flag, so its notification is raised here as
                // well; otherwise the count controls would keep their old opacity.
                RaisePropertyChanged(nameof(DisabledOpacity));
            }
        }

        public double DisabledOpacity => IsDashboardCustomCountModeOn ? 1 : DISABLED_OPACITY;

        public int DashboardCount
        {
            get => _dashboardCount;
            set
            {
                // There is no range check, so any int, including zero or a negative number, is
                // stored as given.
                if (_dashboardCount == value)
                {
                    return;
                }
                _dashboardCount = value;
                DashboardSettingsManager.UpdateDashbordItemCount(value);
                RaisePropertyChanged(nameof(DashboardCount));
            }
        }

        public bool IsDashboardDateSortDescending
        {
            get => _isDashboardDateSortDescending;
            set
            {
                if (_isDashboardDateSortDescending == value)
                {
                    return;
                }
                _isDashboardDateSortDescending = value;
                DashboardSettingsManager.UpdateDashbordDateSortOder(value);
                RaisePropertyChanged(nameof(IsDashboardDateSortDescending));
            }
        }

        /// <summary>
        /// Fixed by LoadSettings at construction, so a licence or rights change after the page
        /// opened only shows up in a newly created view model.
        /// </summary>
        public bool IsOfflineInspectionLogbookSelectionEnabled => _isOfflineInspectionLogbookSelectionEnabled;

        public bool IsOfflineInspectionLogbookEnabled
        {
            get => _isOfflineInspectionLogbookEnabled;
            set
            {
                if (_isOfflineInspectionLogbookEnabled == value)
                {
                    return;
                }
                _isOfflineInspectionLogbookEnabled = value;
                // Written to the same OfflineSettingsManager instance that LoadSettings read the
                // stored state from.
                OfflineSettingsManager.Instance.IsInspectionLogbookEnabled = value;
                RaisePropertyChanged(nameof(IsOfflineInspectionLogbookEnabled));
            }
        }

        public bool IsOfflineRiskAssessmentSelectionEnabled => _isOfflineRiskAssessmentSelectionEnabled;

        /// <summary>
        /// The places whose risk assessments are kept offline are chosen by the page when this is
        /// switched on.
        /// </summary>
        public bool IsOfflineRiskAssessmentEnabled
        {
            get => _isOfflineRiskAssessmentEnabled;
            set
            {
                if (_isOfflineRiskAssessmentEnabled == value)
                {
                    return;
                }
                _isOfflineRiskAssessmentEnabled = value;
                OfflineSettingsManager.Instance.IsRiskAssessmentEnabled = value;
                RaisePropertyChanged(nameof(IsOfflineRiskAssessmentEnabled));
            }
        }

        /// <summary>
        /// Crash reports are sent through the Azure (App Center) service only while this is on.
        /// </summary>
        public bool IsAzureEnabled
        {
            get => _isAzureEnabled;
            set
            {
                if (_isAzureEnabled == value)
                {
                    return;
                }
                _isAzureEnabled = value;
                DeviceInfoManager.SetAzure(value);
                RaisePropertyChanged(nameof(IsAzureEnabled));
            }
        }

        #endregion

        #region labels

        /// <summary>
        /// Unlike the other labels, this text comes from the login labels held by LabelManager, not
        /// from local localization.
        /// </summary>
        public string LabelPassword => LabelManager.Instance.GetLabel<RLoginLabels>("Password", false);

        public string LabelChangePassword => Localize.GetString("common_label_change_password");

        public string LabelCache => Localize.GetString("settings_cache");

        public string DashboardTextLengthDescriptionLabel => Localize.GetString("settings_dashboard_long_text");

        public string DashboardCustomModeLabel => Localize.GetString("settings_dashboard_custom_count");

        public string DashboardCountLabel => Localize.GetString("common_label_count");

        public string DashboardCountDescription => Localize.GetString("settings_dashboard_count_description");

        /// <summary>
        /// Combines two localized strings, so "Chronological" and "descending" give "Chronological
        /// (descending)".
        /// </summary>
        public string DashboardDateSortLabel => $"{Localize.GetString("dashboard_segment_control_option_chronologic")} ({Localize.GetString("common_label_descending")})";

        public string LabelOfflineSettings => Localize.GetString("settings_offline_data");

        public string LabelInspectionLogbook => Localize.GetString("inspection_submodule_inspection");

        public string LabelRiskAssessment => Localize.GetString("risk_assessment");

        public string AzureTableSectionTitle => Localize.GetString("settings_crash_reports");

        public string AzureEnabledText => Localize.GetString("settings_crash_reports_info");

        public string SendCrashReportsLabel => Localize.GetString("settings_send_crash_reports");

        public string LabelInfo => Localize.GetString("common_label_info");

        public string LabelOk => Localize.GetString("Ok");

        public string MessageOfflinePlaces => Localize.GetString("common_select_places");

        #endregion
    }
}
