/*
 * Stores a Realm-persisted link from a record to a related place, inventory object or training
 * course, which can be read from JSON through the JsonProperty names. The raw related JSON object
 * is held only in memory, and LocalizedRelationType maps the stored type string to a localized
 * label.
 */
using System;
using System.Text;
using LocalizationPortableLib;
using Realms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quaveTix.Core
{
    public class RMobileRelation : RealmObject
    {
        public const string TYPE_PLACE = "Place";
        public const string TYPE_INVENTORY = "Inventory";
        /// <summary>
        /// Compared case-sensitively, so only the lowercase value "training" maps to the training
        /// course label.
        /// </summary>
        public const string TYPE_TRAINING = "training";

        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; }

        [JsonProperty("ptaEffective")]
        [Preserve]
        public string PtaEffective { get; set; }

        [JsonProperty("tracking")]
        [Preserve]
        public string Tracking { get; set; }

        [JsonProperty("relationType")]
        [Preserve]
        public string RelationType { get; set; }

        [JsonProperty("relationId")]
        [Preserve]
        public string RelationId { get; set; }

        /// <summary>
        /// Not persisted by Realm, so it is absent when the object is read back from the database.
        /// </summary>
        [Ignored]
        [JsonProperty("obj")]
        public JObject RelationJsonObject { get; set; }

        [Preserve]
        public string Description { get; set; }

        [Preserve]
        public bool IsOptionalTraining { get; set; }

        [Ignored]
        public string LocalizedRelationType
        {
            get
            {
                // Stays empty for a null or unrecognised relation type.
                var obj = string.Empty;

                if (RelationType == TYPE_PLACE)
                {
                    obj = Localize.GetString("common_label_place");
                }
                else if (RelationType == TYPE_INVENTORY)
                {
                    obj = Localize.GetString("common_label_inspection_object");
                }
                else if (RelationType == TYPE_TRAINING)
                {
                    obj = Localize.GetString("common_label_training_course");
                }

                return obj;
            }
        }

        [Preserve]
        public RMobileRelation()
        {
            // Gives each new instance a unique GUID string as its primary key before it is added
            // to a realm.
            ObjectId = Guid.NewGuid().ToString();
        }

    }
}
