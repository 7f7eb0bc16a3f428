/*
 * Builds the check-up list a page binds to. InitList reads the check-ups from Realm by id, and
 * FilterList narrows them to one type by the label picked in the filter sheet. Both end in
 * ApplyFilter, which replaces ArbMedOverviewList and so notifies the view. Nothing is listed until
 * InitList runs. The chosen filter is kept across later InitList calls. RefreshCommand wraps the
 * injected reload callback and shows the spinner while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Models;
using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// The user's occupational medical check-ups, filterable by type (liability, eligibility,
    /// offer).
    /// </summary>
    public class ArbMedCheckupOverviewViewModel : BaseViewModel
    {
        /// <summary>
        /// May be null; RefreshCommand then only sets IsRefreshing on and off again.
        /// </summary>
        private readonly Func<Task> _onRefresh;
        /// <summary>
        /// The full sorted set from the last InitList; filters are applied to it, so changing the
        /// filter needs no new database read.
        /// </summary>
        private List<RArbMedCheckupOverview> _checkups;
        private List<RArbMedCheckupOverview> _arbMedOverviewList;
        /// <summary>
        /// Null means no filter; otherwise one of the RArbMedCheckupOverview type constants.
        /// </summary>
        private string _filterType;
        private bool _isRefreshing;
        private Command _refreshCommand;

        /// <param name="onRefresh">Reloads the check-ups from the server (pull to refresh).</param>
        public ArbMedCheckupOverviewViewModel(Func<Task> onRefresh)
        {
            _onRefresh = onRefresh;
            _checkups = new List<RArbMedCheckupOverview>();
            _arbMedOverviewList = new List<RArbMedCheckupOverview>();
        }

        /// <summary>
        /// Reads the loaded check-ups by their object ids, ordered by due date, and applies the
        /// current filter.
        /// </summary>
        public void InitList(List<string> objectIds)
        {
            var realm = DBManager.GetInstance();
            // Ids whose object is no longer in the realm give null and are dropped, and a null id
            // list gives an empty list. For example, ids [a, b, c] with b deleted give [a, c],
            // ordered by StartDate.
            _checkups = (objectIds ?? new List<string>()).Select(objectId => realm.Find<RArbMedCheckupOverview>(objectId))
                                                        .Where(checkup => checkup != null)
                                                        .OrderBy(checkup => checkup.StartDate)
                                                        .ToList();
            ApplyFilter();
        }

        /// <summary>
        /// Takes the label chosen in the filter sheet; the show-all label and unknown labels
        /// remove the filter.
        /// </summary>
        public void FilterList(string filterLabel)
        {
            // The label is compared with the current localized text, so the sheet must offer
            // exactly these label properties' values.
            if (filterLabel == LabelLiability)
            {
                _filterType = RArbMedCheckupOverview.TYPE_LIABILITY;
            }
            else if (filterLabel == LabelEligibility)
            {
                _filterType = RArbMedCheckupOverview.TYPE_ELIGIBILITY;
            }
            else if (filterLabel == LabelOffer)
            {
                _filterType = RArbMedCheckupOverview.TYPE_OFFER;
            }
            else
            {
                _filterType = null;
            }

            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // A new list is assigned even without a filter, so the setter always raises
            // PropertyChanged and _checkups itself never reaches the view.
            ArbMedOverviewList = _filterType == null
                ? _checkups.ToList()
                : _checkups.Where(checkup => checkup.Type == _filterType).ToList();
        }

        public List<RArbMedCheckupOverview> ArbMedOverviewList
        {
            get => _arbMedOverviewList;
            private set
            {
                _arbMedOverviewList = value;
                RaisePropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The command is created once, on first use, and reused after that.
        /// </summary>
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () =>
        {
            IsRefreshing = true;
            if (_onRefresh != null)
            {
                await _onRefresh();
            }
            // Runs only after the reload task has finished, so the spinner covers the whole
            // reload.
            IsRefreshing = false;
        }));

        public string BusyMessage => Localize.GetString("common_message_loading_data");

        public string LabelPageTitle => Localize.GetString("ModuleCockpitSub_Checkup");

        public string LabelFilterHeadline => Localize.GetString("checklist_filter_headline");

        public string LabelFilterShowAll => Localize.GetString("common_label_show_all");

        public string LabelLiability => Localize.GetString("arbmed_checkup_type_liability");

        public string LabelEligibility => Localize.GetString("arbmed_checkup_type_eligibility");

        public string LabelOffer => Localize.GetString("arbmed_checkup_type_offer");

        public string LabelCancel => Localize.GetString("Cancel");
    }
}
