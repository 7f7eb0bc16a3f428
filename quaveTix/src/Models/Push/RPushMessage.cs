/*
 * Realm record of a push message keyed by ObjectId, holding its ids, destination, text and a
 * Handled flag.
 */
using Realms;

namespace quaveTix.Models.Push
{
    public class RPushMessage : RealmObject
    {
        /// <summary>
        /// The literal names give 9, 11 and 8. As plain fields rather than properties, these are
        /// not persisted by Realm.
        /// </summary>
        private readonly int lengthMessageId = "MessageId".Length;
        private readonly int lengthDestination = "Destination".Length;
        private readonly int lengthObjectId = "ObjectId".Length;

        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; }

        [Preserve]
        public string MessageId { get; set; }

        [Preserve]
        public string Destination { get; set; }

        [Preserve]
        public string DataFieldId { get; set; }

        [Preserve]
        public string Message { get; set; }

        [Preserve]
        public bool Handled { get; set; }

        public void Print()
        {
        }
        /// <summary>
        /// ObjectId is not generated here, so it stays null until the caller assigns it.
        /// </summary>
        [Preserve]
        public RPushMessage()
        {
        }
    }
}
