/*
 * Lists the visitors on site at a selected gatekeeper location. LoadOrganisations fills the
 * location choices from the manager; once Organisation is set, LoadAttendees downloads that
 * location's visitors, sorts them by full name and builds both a flat list and groups by
 * organisation name. Attendees and AttendeeGroups keep every loaded visitor, while ListAttendees
 * and ListAttendeeGroups are separate, publicly settable lists that start as copies, so replacing
 * them leaves the full lists intact. Every list starts empty, so bindings never see null before
 * the first load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data.Gatekeeper;
using quaveTix.Models.Gatekeeper;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Gatekeeper
{
    /// <summary>
    /// Visitors currently on site at one gatekeeper location, as a flat list or grouped by the
    /// visitors' organisation.
    /// </summary>
    public class GatekeeperAttendeeOverviewViewModel : BaseViewModel
    {
        private List<RGatekeeperOrganisation> _organisations;
        private RGatekeeperOrganisation _organisation;
        private RGatekeeperAttendee _attendee;
        private List<RGatekeeperAttendee> _attendees;
        private List<RGatekeeperAttendee> _listAttendees;
        private List<GatekeeperAttendeeGroup> _attendeeGroups;
        private List<GatekeeperAttendeeGroup> _listAttendeeGroups;
        private bool _isGroupingEnabled;
        private bool _isTotalNumberAttendeesVisible;
        private int _totalNumberAttendees;
        private string _labelNoEntriesFound;

        public GatekeeperAttendeeOverviewViewModel()
        {
            _organisations = new List<RGatekeeperOrganisation>();
            _attendees = new List<RGatekeeperAttendee>();
            _listAttendees = new List<RGatekeeperAttendee>();
            _attendeeGroups = new List<GatekeeperAttendeeGroup>();
            _listAttendeeGroups = new List<GatekeeperAttendeeGroup>();
            // Grouping starts switched on.
            _isGroupingEnabled = true;
            // Empty, so no "no entries" text shows before the first load.
            _labelNoEntriesFound = string.Empty;
        }

        public async Task LoadOrganisations()
        {
            // On failure a toast is shown, but the organisations are still re-read from the
            // manager.
            var response = await GatekeeperManager.Instance.LoadOrganisations();
            if (!response.Success)
            {
                ShowError(response.Message);
            }

            Organisations = GatekeeperManager.Instance.GetOrganisations();
        }

        /// <summary>
        /// Downloads the visitors of the selected location and rebuilds the flat list and the
        /// groups. The manager clears the stored visitors before the request, so a failed request
        /// leaves both lists empty.
        /// </summary>
        public async Task LoadAttendees()
        {
            // These defaults are what the lists and total end up with when no location is selected
            // or the request fails: empty lists and a total of 0.
            var loadedAttendees = new List<RGatekeeperAttendee>();
            var totalCount = 0;

            if (Organisation != null)
            {
                var response = await GatekeeperManager.Instance.LoadAttendees(Organisation.oId, Organisation.oType);
                if (response.Success)
                {
                    // Sorting happens before grouping; GroupBy keeps the order of elements inside
                    // each group, so every group is also sorted by name.
                    loadedAttendees = GatekeeperManager.Instance.GetAttendees()
                                                               .OrderBy(a => a.FormattedFullName)
                                                               .ToList();
                    // The total comes from the first stored current-attendees record when there is
                    // one; e.g. a record saying 120 with 50 visitors loaded gives 120, and no
                    // record with 50 loaded gives 50.
                    var currentAttendees = DBManager.GetInstance().All<RGatekeeperCurrentAttendees>().FirstOrDefault();
                    totalCount = currentAttendees?.totalCount ?? loadedAttendees.Count;
                }
                else
                {
                    ShowError(response.Message);
                }
            }

            Attendees = loadedAttendees;
            // Visitors with a blank organisation name share one group under the localized "not
            // defined" header; groups are ordered by header text.
            AttendeeGroups = loadedAttendees.GroupBy(a => string.IsNullOrWhiteSpace(a.oName) ? Localize.GetString("common_label_not_defined") : a.oName)
                                            .OrderBy(g => g.Key)
                                            .Select(g =>
                                            {
                                                var group = new GatekeeperAttendeeGroup { Header = g.Key };
                                                group.AddRange(g);
                                                return group;
                                            })
                                            .ToList();
            // ToList creates new list instances, so the shown lists are distinct from the full
            // lists while holding the same visitor and group objects.
            ListAttendees = Attendees.ToList();
            ListAttendeeGroups = AttendeeGroups.ToList();
            TotalNumberAttendees = totalCount;
            // The message text is set only when nothing was loaded, and cleared otherwise so it
            // disappears after a later successful load.
            LabelNoEntriesFound = Attendees.Any() ? string.Empty : MessageNoEntriesFound;
        }

        private void ShowError(string message)
        {
            // A blank server message falls back to the generic loading error text.
            DependencyService.Get<IMessageHelper>().DisplayToast(string.IsNullOrWhiteSpace(message) ? MessageErrorWhileLoadingData : message);
        }

        public List<RGatekeeperOrganisation> Organisations
        {
            get => _organisations;
            private set
            {
                _organisations = value;
                RaisePropertyChanged();
            }
        }

        public RGatekeeperOrganisation Organisation
        {
            get => _organisation;
            set
            {
                _organisation = value;
                RaisePropertyChanged();
            }
        }

        public RGatekeeperAttendee Attendee
        {
            get => _attendee;
            set
            {
                _attendee = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Every visitor of the location; ListAttendees holds the ones currently shown.
        /// </summary>
        public List<RGatekeeperAttendee> Attendees
        {
            get => _attendees;
            private set
            {
                _attendees = value;
                RaisePropertyChanged();
            }
        }

        public List<RGatekeeperAttendee> ListAttendees
        {
            get => _listAttendees;
            set
            {
                _listAttendees = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Every visitor grouped by organisation; ListAttendeeGroups holds the groups currently
        /// shown.
        /// </summary>
        public List<GatekeeperAttendeeGroup> AttendeeGroups
        {
            get => _attendeeGroups;
            private set
            {
                _attendeeGroups = value;
                RaisePropertyChanged();
            }
        }

        public List<GatekeeperAttendeeGroup> ListAttendeeGroups
        {
            get => _listAttendeeGroups;
            set
            {
                _listAttendeeGroups = value;
                RaisePropertyChanged();
            }
        }

        public bool IsGroupingEnabled
        {
            get => _isGroupingEnabled;
            set
            {
                _isGroupingEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTotalNumberAttendeesVisible
        {
            get => _isTotalNumberAttendeesVisible;
            set
            {
                _isTotalNumberAttendeesVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The total the server reports for the location.
        /// </summary>
        public int TotalNumberAttendees
        {
            get => _totalNumberAttendees;
            private set
            {
                _totalNumberAttendees = value;
                RaisePropertyChanged();
            }
        }

        public string LabelNoEntriesFound
        {
            get => _labelNoEntriesFound;
            private set
            {
                _labelNoEntriesFound = value;
                RaisePropertyChanged();
            }
        }

        public string UnicodeCheckmark => "✓";

        public string LabelAttendees => Localize.GetString("gatekeeper_attendees");

        public string LabelOrganisation => Localize.GetString("gatekeeper_organisation");

        /// <summary>
        /// The same caption as LabelAttendees, with a colon appended for display before the number.
        /// </summary>
        public string LabelTotalNumberAttendees => Localize.GetString("gatekeeper_attendees") + ":";

        public string MessageNoEntriesFound => Localize.GetString("manager_load_for_ui_no_elements");

        public string MessageErrorWhileLoadingData => Localize.GetString("common_label_error_while_loading_data");
    }
}
