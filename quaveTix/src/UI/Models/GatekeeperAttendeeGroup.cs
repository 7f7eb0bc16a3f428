/*
 * Groups gatekeeper attendees under a header for a grouped list, with an expand/collapse state and
 * a count label. The group is itself the list of attendees, and Attendees returns the same
 * instance, so adding to either adds to both. Only IsExpanded raises change notifications. List<T>
 * raises none when attendees are added or removed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using quaveTix.Models.Gatekeeper;

namespace quaveTix.UI.Models
{
    public class GatekeeperAttendeeGroup : List<RGatekeeperAttendee>, INotifyPropertyChanged
    {
        public List<RGatekeeperAttendee> Attendees { get { return this; } }

        public string Header { get; set; }

        public View View { get; set; }

        public override string ToString()
        {
            return Header;
        }

        #region PropertyChanged stuff

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Hide/Expand Attendees

        private bool isExpanded;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                // ExpandHideIconSource is derived from IsExpanded, so it must be re-announced here
                // or the icon would not follow the state.
                OnPropertyChanged(nameof(ExpandHideIconSource));
            }
        }

        public string FileInfoCount
        {
            get
            {
                // Counts each attendee once plus its cntEmployee. For example, two attendees with
                // cntEmployee 3 and 0 give "(5)".
                int count = Attendees.Count + Attendees.Sum(a => a.cntEmployee);
                return $"({count})";
            }
        }

        public string ExpandHideIconSource
        {
            get
            {
                if (IsExpanded)
                    return "ic_expand_less_white";
                else
                    return "ic_expand_more_white";
            }
        }

        #endregion
    }
}
