/*
 * Realm record of one push error, storing its description, reason, recovery suggestion and source
 * with a timestamp.
 */
using System;
using Realms;

namespace quaveTix.Models.Push
{
    public class RPushError : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; }

        [Preserve]
        public DateTimeOffset UtcDateTimeOffset { get; set; }

        [Preserve]
        public string ErrorDescription { get; set; }

        [Preserve]
        public string ErrorReason { get; set; }

        [Preserve]
        public string ErrorRecoverySuggestion { get; set; }

        [Preserve]
        public string ErrorSource { get; set; }

        [Preserve]
        public RPushError()
        {
            // A new Guid per instance keeps each logged error as a separate row.
            ObjectId = Guid.NewGuid().ToString();
        }
    }
}
