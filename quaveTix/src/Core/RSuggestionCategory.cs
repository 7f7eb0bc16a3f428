/*
 * Defines a Realm-stored record made only of string fields. Each new instance gets a fresh GUID
 * string as its primary key, and its text form is the kcName value.
 */
using Realms;
using System;

namespace quaveTix.Core
{
    [Preserve(AllMembers = true)]
    public class RSuggestionCategory: RealmObject
    {
        [PrimaryKey][Preserve] public string ObjectId { get; set; } = System.Guid.NewGuid().ToString();

        public string kcId { get; set; }
        public string kcName { get; set; }
        public string ptaCreated { get; set; }
        public string ptaEffective { get; set; }
        public string ptaEnd { get; set; }
        public string ptaUserid { get; set; }
        public string ptaUseriddelete { get; set; }
        public string idHash { get; set; }

        /// <summary>
        /// Returns kcName unchanged, so a record whose kcName is unset shows as null text.
        /// </summary>
        public override string ToString()
        {
            return kcName;
        }
    }
}
