/*
 * Defines a Realm-persisted record in which every stored field is a string, keyed by objectId. One
 * computed title property sits on top and is not stored, so it always mirrors the record's utNname
 * value.
 */
using Realms;

namespace quaveTix.Core
{
    [Preserve(AllMembers = true)]
    public class RUserTopicStatus : RealmObject
    {
        /// <summary>
        /// No default is assigned here, unlike the other classes, so objectId stays null until a
        /// caller sets it; Realm keeps primary keys unique across stored objects.
        /// </summary>
        [PrimaryKey]
        public string objectId { get; set; }
        public string utId { get; set; }
        public string utNname { get; set; }
        public string utStatus { get; set; }
        public string utSpecialStatus { get; set; }
        public string utType { get; set; }
        public string utStart { get; set; }
        public string utEnd { get; set; }
        public string utStartNextInterval { get; set; }
        public string utEndNextInterval { get; set; }
        public string utValidFirstDate { get; set; }
        public string utInterval { get; set; }
        public string utValidMonth { get; set; }
        public string utValidLeadMonth { get; set; }
        public string utValidTillEarly { get; set; }
        public string utValidTillLate { get; set; }
        public string utTypeText { get; set; }
        public string utInfoText { get; set; }
        public string uGroup { get; set; }
        public string uApTitle { get; set; }
        public string uApUtIds { get; set; }
        public string topid { get; set; }
        public string ptaEffective { get; set; }

        /// <summary>
        /// [Ignored] stops Realm from persisting this property, and the getter reads utNname on
        /// every access, so the title always matches the current field value.
        /// </summary>
        [Ignored]
        public string QueueItemTitle => this.utNname;
    }
}
