// Stand-in for the company's SAM server: QR codes and beacons and what they are linked to (a
// place, an inventory object, a training), and the lookup of a scanned code or a beacon nearby.
// The codes and beacons come from data/relations.json; the links the app sets or removes are kept
// in the state ("qrcodes" by code, "beacons" by beacon id) over them.
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Relations
    {
        public static void RegisterRoutes()
        {
            Add("Mobilerelation_QRCode getAll", QRCodes);
            Add("Mobilerelation_QRCode update", UpdateQRCode);
            Add("Mobilerelation_QRCode delete", DeleteQRCode);
            Add("Mobilerelation_MobileRelation", MobileRelation);
            Add("Beacon_Beacon getAll", Beacons);
            Add("Beacon_Beacon update", UpdateBeacon);
            Add("Beacon_Beacon remove", RemoveBeacon);
        }

        /// <summary>The QR codes with their links: data/relations.json, changed by the state.</summary>
        private static List<JsonObject> CodeList()
        {
            var changes = State.Section("qrcodes");
            var codes = Objects(Data["qrcodes"]).Select(c => (JsonObject)Copy(c)).ToList();
            foreach (var (codeId, change) in changes)
            {
                var code = codes.FirstOrDefault(c => Str(c, "codeId") == codeId);
                if (code == null)
                {
                    code = new JsonObject { ["id"] = codes.Count + 1000, ["codeId"] = codeId, ["ptaCreated"] = Str(change, "ptaEffective") };
                    codes.Add(code);
                }

                code["relationType"] = Str(change, "relationType");
                code["relationId"] = Str(change, "relationId");
                code["ptaEffective"] = Str(change, "ptaEffective");
            }

            return codes;
        }

        private static List<JsonObject> BeaconList()
        {
            var changes = State.Section("beacons");
            var beacons = Objects(Data["beacons"]).Select(b => (JsonObject)Copy(b)).ToList();
            foreach (var beacon in beacons)
            {
                if (changes[Str(beacon, "id")] is JsonObject change)
                {
                    beacon["relationType"] = Str(change, "relationType");
                    beacon["relationId"] = Str(change, "relationId");
                    beacon["ptaEffective"] = Str(change, "ptaEffective");
                }
            }

            return beacons;
        }

        /// <summary>The title of the linked object and its kind as the sys-config list shows them.</summary>
        private static JsonObject Describe(JsonObject entry)
        {
            var type = Str(entry, "relationType");
            var id = Str(entry, "relationId");
            var linked = !string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(id);
            entry["hasActiveRelation"] = linked ? "1" : "0";
            entry["relationObjectTitle"] = linked ? Title(type, id) : string.Empty;
            entry["relationTypeString"] = linked ? type : string.Empty;
            entry["ptaEffective"] ??= DataDate;
            return entry;
        }

        private static string Title(string type, string id) => type.ToLowerInvariant() switch
        {
            "place" => Str(Objects(Data["places"]).FirstOrDefault(p => Str(p, "pId") == id), "pName"),
            "inventory" => Str(Inventory(id), "desc"),
            "training" => Str(Training(id), "utHeadline"),
            _ => string.Empty,
        };

        /// <summary>An inventory object is an inspection object of the inspection module.</summary>
        private static JsonObject Inventory(string id) => Inspections.AllObjects().FirstOrDefault(o => Str(o, "oid") == id);

        /// <summary>A training is an optional training topic.</summary>
        private static JsonObject Training(string id) => Trainings.OptionalRows(t => Str(t, "utTid") == id).FirstOrDefault();

        public static Reply QRCodes(Call call) => Ok(Array(CodeList().Select(Describe)));

        /// <summary>Links a code (known or new) to a place or an inventory object that exists.</summary>
        public static Reply UpdateQRCode(Call call)
        {
            var codeId = call["codeId"];
            var type = call["relationType"];
            var id = call["relationId"];
            if (string.IsNullOrWhiteSpace(codeId) || string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(id))
            {
                return Soft("missingParameter");
            }

            if (string.IsNullOrEmpty(Title(type, id)))
            {
                return Soft("unknownRelation");
            }

            State.Section("qrcodes")[codeId] = new JsonObject { ["relationType"] = type, ["relationId"] = id, ["ptaEffective"] = Now() };
            State.Changed();
            return Ok();
        }

        public static Reply DeleteQRCode(Call call)
        {
            var codeId = call["codeId"];
            if (!CodeList().Any(c => Str(c, "codeId") == codeId && !string.IsNullOrEmpty(Str(c, "relationId"))))
            {
                return Soft("unknownCode");
            }

            State.Section("qrcodes")[codeId] = new JsonObject { ["relationType"] = string.Empty, ["relationId"] = string.Empty, ["ptaEffective"] = Now() };
            State.Changed();
            return Ok();
        }

        /// <summary>
        /// What a scanned code (type qrcode) or a beacon nearby (type ibeacon) is linked to, with the
        /// linked object; no link is refused as noRelation.
        /// </summary>
        public static Reply MobileRelation(Call call)
        {
            JsonObject entry = call["type"] switch
            {
                "qrcode" => CodeList().FirstOrDefault(c => Str(c, "codeId") == call["codeId"]),
                "ibeacon" => BeaconList().FirstOrDefault(b => string.Equals(Str(b, "uuid"), call["uuid"], StringComparison.OrdinalIgnoreCase) &&
                                                              Str(b, "major") == call["major"] && Str(b, "minor") == call["minor"]),
                _ => null,
            };
            var type = Str(entry, "relationType");
            var id = Str(entry, "relationId");
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id) || string.IsNullOrEmpty(Title(type, id)))
            {
                return Soft("noRelation");
            }

            var obj = type.ToLowerInvariant() switch
            {
                "inventory" => Copy(Inventory(id)),
                "training" => Copy(Training(id)),
                _ => new JsonObject { ["pId"] = id, ["pName"] = Title(type, id) },
            };
            return Ok(new JsonObject
            {
                ["relationType"] = type, ["relationId"] = id, ["ptaEffective"] = Str(entry, "ptaEffective") is { Length: > 0 } date ? date : DataDate,
                ["tracking"] = "0", ["obj"] = obj,
            });
        }

        public static Reply Beacons(Call call) => Ok(Array(BeaconList().Select(Describe)));

        /// <summary>Links a known beacon (object = the beacon's JSON) to a place or an inventory object.</summary>
        public static Reply UpdateBeacon(Call call)
        {
            JsonObject beacon;
            try
            {
                beacon = JsonNode.Parse(call["object"])?.AsObject();
            }
            catch (Exception)
            {
                return Soft("invalidObject");
            }

            var id = Str(beacon, "id");
            if (!BeaconList().Any(b => Str(b, "id") == id))
            {
                return Soft("unknownBeacon");
            }

            var type = Str(beacon, "relationType");
            var relationId = Str(beacon, "relationId");
            if (string.IsNullOrEmpty(Title(type, relationId)))
            {
                return Soft("unknownRelation");
            }

            State.Section("beacons")[id] = new JsonObject { ["relationType"] = type, ["relationId"] = relationId, ["ptaEffective"] = Now() };
            State.Changed();
            return Ok();
        }

        public static Reply RemoveBeacon(Call call)
        {
            var id = call["beaconId"];
            if (!BeaconList().Any(b => Str(b, "id") == id && !string.IsNullOrEmpty(Str(b, "relationId"))))
            {
                return Soft("unknownBeacon");
            }

            State.Section("beacons")[id] = new JsonObject { ["relationType"] = string.Empty, ["relationId"] = string.Empty, ["ptaEffective"] = Now() };
            State.Changed();
            return Ok();
        }
    }
}
