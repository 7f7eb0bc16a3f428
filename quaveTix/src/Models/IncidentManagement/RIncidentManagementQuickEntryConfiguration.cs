using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// Opt-in serialization: only members marked JsonProperty are read from or written to JSON, so
    /// a new setting without that attribute never syncs.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementQuickEntryConfiguration : RealmObject
    {
		[PrimaryKey]
		[JsonProperty]
        public string objectId { get; set; }
		/// <summary>
		/// Record user's name
		/// </summary>
		[JsonProperty]
        public bool recordUserName { get; set; } = false;

		/// <summary>
		/// Should be possible to select other user?
		/// </summary>
		[JsonProperty]
        public bool userOptional { get; set; } = false;

		/// <summary>
		/// Default user option
		/// </summary>
		[JsonProperty]
        public string userOptionalDefault { get; set; } = null;

		/// <summary>
		/// Anonymize report?
		/// </summary>
		[JsonProperty]
        public bool anonym { get; set; } = false;

		/// <summary>
		/// Default anonymization option
		/// </summary>
		[JsonProperty]
        public bool anonymisationDefault { get; set; } = false;

		/// <summary>
		/// Show affected person (name and birthday)
		/// </summary>
		[JsonProperty]
        public bool affectedPerson { get; set; } = false;

		/// <summary>
		/// Show injury additional information
		/// </summary>
		[JsonProperty]
        public bool injury { get; set; } = false;

        public RIncidentManagementQuickEntryConfiguration() : base()
        {
            // Each new instance gets a random GUID key. When Json.NET deserializes, it sets
            // objectId after the constructor runs, so an incoming key replaces this one.
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
