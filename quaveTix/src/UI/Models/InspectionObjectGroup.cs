/*
 * A titled list of inspection objects with a short name and detail text, for grouped display.
 */
using System.Collections.Generic;

using quaveTix.Core;

namespace quaveTix.UI.Models
{
    public class InspectionObjectGroup : List<RInspectionObject>
    {
        public string GroupTitle { get; set; }
        public string ShortName { get; set; }
        public string DetailText { get; set; }

        public InspectionObjectGroup(string title, string shortName, string detailText)
        {
            GroupTitle = title;
            ShortName = shortName;
            DetailText = detailText;
        }

        /// <summary>
        /// Process-wide shared list, empty at start. Only this class can replace the list, but any
        /// code can add or remove groups.
        /// </summary>
        public static IList<InspectionObjectGroup> All { get; private set; } = new List<InspectionObjectGroup>();
    }
}
