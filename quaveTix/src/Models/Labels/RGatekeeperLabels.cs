using Newtonsoft.Json;
using Realms;
using System;
namespace quaveTix.Models.Labels
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RGatekeeperLabels : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public string gkInfoField1 { get; set; }
        [JsonProperty]
        public string gkInfoField2 { get; set; }


        /// <summary>
        /// Json.NET and Realm create instances through this parameterless constructor. Preserve
        /// keeps the linker from removing it.
        /// </summary>
        [Preserve]
        public RGatekeeperLabels()
        {
            //Wanneer nieuw object aangemaakt wordt een nieuwe GUID gegenereerd
            //Deze wordt dan gebruikt als Primary key
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
