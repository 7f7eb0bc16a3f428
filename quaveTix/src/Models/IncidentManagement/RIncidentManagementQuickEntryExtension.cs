/*
 * Describes one quick-entry extension record that Realm stores locally and Newtonsoft.Json reads
 * and writes. Opt-in serialization limits the JSON to the members marked JsonProperty, and the
 * constructor gives each new instance a random GUID key.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementQuickEntryExtension : RealmObject
    {
        /// <summary>
        /// These constant field name strings are neither stored by Realm nor serialized.
        /// </summary>
        public const string FIELD_WITNESS = "accAccidentWitness";
        public const string FIELD_FIRST_AID = "accFirstAid";
        public const string FIELD_WORKING_TIME = "accWorkingTime";
        public const string FIELD_ACTIVITY = "lblActivity";
        public const string FIELD_STOPPED_WORKING = "accStoppedWorking";
        public const string FIELD_RESTARTED_WORKING = "accRestartedWorking";
        public const string FIELD_USE_MATERIAL = "accUseMaterial";
        public const string FIELD_PERSONAL = "accPersonal";
        public const string FIELD_TREE = "hmTreeTitle";
        public const string FIELD_PANEL = "mmPanelTitle";

		/// <summary>
		/// When JSON supplies objectId, it replaces the GUID set in the constructor, because
		/// Newtonsoft assigns properties after the object is built.
		/// </summary>
		[PrimaryKey]
		[JsonProperty]
        public string objectId { get; set; }

		[JsonProperty]
        public int id { get; set; }

		[JsonProperty]
        public int type { get; set; }

		[JsonProperty]
        public string field { get; set; }

		[JsonProperty]
        public string active { get; set; }

        public RIncidentManagementQuickEntryExtension() : base()
        {
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
