/*
 * Defines a Realm-stored dashboard record whose JSON-named properties Newtonsoft.Json fills from
 * payload keys such as "title" and "details". Every property except Details is persisted, and
 * Details stays in memory only.
 */
using Newtonsoft.Json.Linq;
using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.Core
{
    public class RDashboard : RealmObject
    {
        public const string CLASS_NAME = "RDashboard";

        /// <summary>
        /// The Realm primary key is a new GUID string for each constructed instance unless it is
        /// overwritten, so it is separate from Id, which holds the payload's "id" value.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("title")]
        [Preserve]
        public string Title { get; set; }

        [JsonProperty("description")]
        [Preserve]
        public string Description { get; set; }

        [JsonProperty("date")]
        [Preserve]
        public string Date { get; set; }

        [JsonProperty("id")]
        [Preserve]
        public string Id { get; set; }

        [JsonProperty("type")]
        [Preserve]
        public string Type { get; set; }

        /// <summary>
        /// Realm does not store this JObject, so it exists only on the instance it was deserialized
        /// into.
        /// </summary>
        [JsonProperty("details")]
        [Ignored]
        public JObject Details { get; set; }

        [JsonProperty("ptaEffective")]
        [Preserve]
        public string PtaEffective { get; set; }

        /// <summary>
        /// These properties have no explicit JSON key, so Newtonsoft matches them by property name
        /// if a payload supplies them.
        /// </summary>
        [Preserve]
        public string DetailsObjectId { get; set; }

        [Preserve]
        public string Status { get; set; }

        [Preserve]
        public string StatusColorHex { get; set; }

        [Preserve]
        public bool Queued { get; set; }

    }
}
