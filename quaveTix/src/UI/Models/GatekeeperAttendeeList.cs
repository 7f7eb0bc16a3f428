/*
 * A plain list of gatekeeper attendees with a Header; Attendees returns the list itself and
 * ToString yields the Header.
 */
using System.Collections.Generic;

using quaveTix.Models.Gatekeeper;

namespace quaveTix.UI.Models
{
	public class GatekeeperAttendeeList : List<RGatekeeperAttendee>
	{
        public List<RGatekeeperAttendee> Attendees { get { return this; } }

        public string Header { get; set; }

        public override string ToString()
        {
            return Header;
        }
	}
}
