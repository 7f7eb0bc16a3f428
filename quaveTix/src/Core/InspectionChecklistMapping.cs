/*
 * Plain class, not a Realm object, that holds one inspection checklist entry as flat properties:
 * three integer ids plus text for description, date (kept as an unparsed string), inventarNr,
 * serienNr, place, category, type and responsible user.
 */
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Core
{
    public class InspectionChecklistMapping
    {
        public string objectId { get; set; }
        public int id { get; set; }
        public int cid { get; set; }
        public int iid { get; set; }
        public string desc { get; set; }
        public string date { get; set; }
        public string inventarNr { get; set; }
        public string serienNr { get; set; }
        public string place { get; set; }
        public string category { get; set; }
        public string type { get; set; }
        public string responsibleUser { get; set; }
    }


}
