using System;
using System.Collections.Generic;
using Realms;

namespace quaveTix.Models.SafetyPass
{
    /// <summary>
    /// A safety pass made on the device: the user's data and the chosen entries, and the name of
    /// the PDF generated from it (in the app data folder).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RSafetyIdCard : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        public string Name { get; set; }

        public string PersonalNumber { get; set; }

        /// <summary>
        /// Null when the user's birthday is unknown.
        /// </summary>
        public DateTimeOffset? DateOfBirth { get; set; }

        /// <summary>
        /// Set once the PDF has been written.
        /// </summary>
        public string FileName { get; set; }

        public IList<RSafetyPassListData> Data { get; }
    }
}
