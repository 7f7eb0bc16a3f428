/*
 * Holds the state of the group training confirmation form. The constructor prefills the instructor
 * with the user name and the organisation with the full path of the current user's organisation.
 * It takes the employee-confirmation flag from the first stored group-confirmation config record
 * and creates the three duration commands. Each duration command reads its entry's value and then
 * recomputes DurationResultInMinutes. The total is therefore refreshed only by those commands or
 * by a direct UpdateDurationInMinutes call, not by assigning DurationDays, DurationHours or
 * DurationMinutes. The date setter keeps future days only when the training config allows them.
 */
using System;
using System.Linq;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data;
using quaveTix.Models.Training.Config;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Instruction
{
    /// <summary>
    /// The form an instructor fills in to confirm a group training (Training_TopicGroup assign):
    /// date, instructor, organizer, duration, costs, description and the participants.
    /// </summary>
    public class InstructionGroupConfirmationPageViewModel : BaseViewModel
    {
        private const int MINUTES_PER_HOUR = 60;
        /// <summary>
        /// 24 * 60 = 1440.
        /// </summary>
        private const int MINUTES_PER_DAY = 24 * MINUTES_PER_HOUR;

        /// <summary>
        /// Starts at the current moment, time of day included.
        /// </summary>
        private DateTime _protocolControlDate = DateTime.Now;
        private string _instructor;
        private string _optionalOrg;
        private string _host = string.Empty;
        private int _durationDays;
        private int _durationHours;
        private int _durationMinutes;
        private int _durationResultInMinutes;
        private float _costs;
        private string _content = string.Empty;
        private bool _needEmployeeConfirmation;
        private string _participants = string.Empty;
        /// <summary>
        /// Starts at 1, not 0.
        /// </summary>
        private int _selectedPersonsCount = 1;

        public InstructionGroupConfirmationPageViewModel()
        {
            // The logged-in user runs the training unless another instructor is picked.
            var userManager = new UserManager();
            _instructor = userManager.GetUsername();

            var user = userManager.GetUser();
            // The property pattern matches only a non-null user whose IsValid is true; any other
            // user leaves userEntry null.
            var userEntry = user is { IsValid: true } ? userManager.GetUserById(user.Id) : null;
            // Falls back to an empty string when there is no entry or its Oid is blank, so the
            // field is never null here.
            _optionalOrg = userEntry != null && !string.IsNullOrWhiteSpace(userEntry.Oid)
                ? OrganisationTreeManager.Instance.GetOrganisationFullPath(userEntry.Oid)
                : string.Empty;

            // GetInstance may yield null and the table may be empty; in both cases the config is
            // null. Only the first record is consulted.
            var groupConfirmationConfig = DBManager.GetInstance()?.All<RInstructionConfigConfirmGroup>().FirstOrDefault();
            // Without a config record, employee confirmation starts unchecked.
            _needEmployeeConfirmation = groupConfirmationConfig != null && groupConfirmationConfig.Default;

            // The current value is passed as a fallback, so unreadable input keeps the previous
            // number before the total is recomputed.
            DurationDaysEntryCompleted = new Command<object>(entry =>
            {
                DurationDays = ReadDuration(entry, DurationDays);
                UpdateDurationInMinutes();
            });
            DurationHoursEntryCompleted = new Command<object>(entry =>
            {
                DurationHours = ReadDuration(entry, DurationHours);
                UpdateDurationInMinutes();
            });
            DurationMinutesEntryCompleted = new Command<object>(entry =>
            {
                DurationMinutes = ReadDuration(entry, DurationMinutes);
                UpdateDurationInMinutes();
            });
        }

        #region Labels

        public string FormTitle => Localize.GetString("group_confirmation_quickstart_title");
        public string LabelDate => Localize.GetString("common_label_date");
        public string LabelInstructor => Localize.GetString("group_confirmation_form_label_instructor");
        public string LabelOptionalOrganisation => Localize.GetString("group_confirmation_form_label_instructor_organisation");
        public string LabelHost => Localize.GetString("group_confirmation_form_label_host");
        public string LabelCosts => Localize.GetString("group_confirmation_form_label_costs");
        public string LabelOptionalDescription => Localize.GetString("common_label_description");
        public string LabelConfirmByEmployee => Localize.GetString("group_confirmation_form_label_confirm_by_employee");
        public string LabelParticipants => Localize.GetString("group_confirmation_form_label_participants");
        public string UserSelectionCancelButton => Localize.GetString("Cancel");

        #endregion

        /// <summary>
        /// Computed on every read with no change notification. It is zero on other platforms, 44
        /// top and 34 bottom on devices that DeviceInfoManager reports as iPhone X, and 20 top
        /// otherwise.
        /// </summary>
        public Thickness RootPagePadding
        {
            get
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    return new Thickness(0);
                }

                return DeviceInfoManager.IsIphoneX() ? new Thickness(0, 44, 0, 34) : new Thickness(0, 20, 0, 0);
            }
        }

        public bool IsIntervalVisible => true;

        /// <summary>
        /// Day the training took place. A later day is only kept when the training settings allow
        /// confirming for the future; otherwise today is taken.
        /// </summary>
        public DateTime ProtocolControlDate
        {
            get => _protocolControlDate;
            set
            {
                // Only the date parts are compared, so any time today is kept. A later day is
                // replaced by DateTime.Now, time included, when the config refuses future dates.
                // The notification is raised in both cases, so a bound picker snaps back to today.
                // The config is asked on every assignment.
                _protocolControlDate = value.Date > DateTime.Today && !InstructionConfigManager.Instance.AcceptGroupConfirmationFutureDate()
                    ? DateTime.Now
                    : value;
                RaisePropertyChanged(nameof(ProtocolControlDate));
            }
        }

        public string Instructor
        {
            get => _instructor;
            set
            {
                _instructor = value;
                RaisePropertyChanged(nameof(Instructor));
            }
        }

        /// <summary>
        /// Organisation of the instructor (full path).
        /// </summary>
        public string OptionalOrg
        {
            get => _optionalOrg;
            set
            {
                _optionalOrg = value;
                RaisePropertyChanged(nameof(OptionalOrg));
            }
        }

        /// <summary>
        /// Organizer of the training.
        /// </summary>
        public string Host
        {
            get => _host;
            set
            {
                _host = value;
                RaisePropertyChanged(nameof(Host));
            }
        }

        public int DurationDays
        {
            get => _durationDays;
            set
            {
                _durationDays = value;
                RaisePropertyChanged(nameof(DurationDays));
            }
        }

        public int DurationHours
        {
            get => _durationHours;
            set
            {
                _durationHours = value;
                RaisePropertyChanged(nameof(DurationHours));
            }
        }

        public int DurationMinutes
        {
            get => _durationMinutes;
            set
            {
                _durationMinutes = value;
                RaisePropertyChanged(nameof(DurationMinutes));
            }
        }

        /// <summary>
        /// The duration fields together, in minutes (sent with the unit "i").
        /// </summary>
        public int DurationResultInMinutes
        {
            get => _durationResultInMinutes;
            // Private setter: only UpdateDurationInMinutes changes the total.
            private set
            {
                _durationResultInMinutes = value;
                RaisePropertyChanged(nameof(DurationResultInMinutes));
            }
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced.
        /// </summary>
        public ICommand DurationDaysEntryCompleted { get; }
        public ICommand DurationHoursEntryCompleted { get; }
        public ICommand DurationMinutesEntryCompleted { get; }

        public float Costs
        {
            get => _costs;
            set
            {
                _costs = value;
                RaisePropertyChanged(nameof(Costs));
            }
        }

        /// <summary>
        /// Description of the training's content.
        /// </summary>
        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// Each participant has to confirm the training himself.
        /// </summary>
        public bool NeedEmployeeConfirmation
        {
            get => _needEmployeeConfirmation;
            set
            {
                _needEmployeeConfirmation = value;
                RaisePropertyChanged(nameof(NeedEmployeeConfirmation));
            }
        }

        /// <summary>
        /// The selected participants, one name per line.
        /// </summary>
        public string Participants
        {
            get => _participants;
            set
            {
                _participants = value;
                RaisePropertyChanged(nameof(Participants));
            }
        }

        public int SelectedPersonsCount
        {
            get => _selectedPersonsCount;
            set
            {
                _selectedPersonsCount = value;
                RaisePropertyChanged(nameof(SelectedPersonsCount));
            }
        }

        /// <summary>
        /// For example 1 d, 2 h and 30 min give 1590.
        /// </summary>
        public void UpdateDurationInMinutes()
        {
            // Negative parts count as 0 without changing the fields themselves. For example, -2 d,
            // 3 h and 5 min give 0 + 180 + 5 = 185.
            DurationResultInMinutes = Math.Max(0, DurationDays) * MINUTES_PER_DAY
                                      + Math.Max(0, DurationHours) * MINUTES_PER_HOUR
                                      + Math.Max(0, DurationMinutes);
        }

        /// <summary>
        /// The duration fields pass themselves when their input is completed.
        /// </summary>
        private static int ReadDuration(object entry, int currentValue)
        {
            // For an EntryContentView the value of its Entry property is examined; otherwise the
            // parameter itself is.
            var value = entry is EntryContentView entryContentView ? entryContentView.Entry : entry;

            switch (value)
            {
                // An int is taken as it is.
                case int intValue:
                    return intValue;
                // Text is parsed, so "45" gives 45, and "-3" gives -3, which the total counts as
                // 0.
                case string text when int.TryParse(text, out var parsed):
                    return parsed;
                // Unparsable text such as "" or "4x", null and any other type all keep the current
                // value.
                default:
                    return currentValue;
            }
        }
    }
}
