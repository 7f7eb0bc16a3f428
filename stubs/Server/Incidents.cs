// Stand-in for the company's SAM server: incident management (first-aid book quick entry). The
// reference data of data/incidents.json ("incidents") and the quick entries the app sends, kept
// in the state section "incidentQuickEntries" under the id handed back.
using System.Text.Json;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Incidents
    {
        public static void RegisterRoutes()
        {
            Add("Accident_Configuration getAll", Configuration);
            Add("Accident_DoctorController getAll", call => List(call, "doctors"));
            Add("RiskAssessment_HazardMaterialController getAll", call => List(call, "hazardMaterials"));
            Add("RiskAssessment_WorkEquipmentController getAll", call => List(call, "workEquipment"));
            Add("Accident_FastEntry create", CreateQuickEntry);
        }

        private static JsonNode Section(string name) => Data["incidents"]?[name];

        /// <summary>
        /// The configuration object; quick entry is active for the account's organisation only when
        /// the organisation is listed under "quickEntryOrganisations" (all when that list is missing).
        /// </summary>
        private static Reply Configuration(Call call)
        {
            var configuration = Copy(Section("configuration"))?.AsObject() ?? new JsonObject();
            if (configuration["system"]?["fastEntry"] is JsonObject fastEntry && Section("quickEntryOrganisations") is JsonArray orgs)
            {
                fastEntry["activeByOrg"] = Strings(orgs).Contains(Str(call.User, "oId"));
            }

            return Ok(configuration);
        }

        private static Reply List(Call call, string name) => Ok(Copy(Section(name)) ?? new JsonArray());

        /// <summary>
        /// Keeps the entry sent in "object" with who sent it and when, and answers its new id. An
        /// entry that is not a JSON object, or with an incident type the configuration does not know,
        /// is refused.
        /// </summary>
        private static Reply CreateQuickEntry(Call call)
        {
            JsonObject entry;
            try
            {
                entry = JsonNode.Parse(call["object"]) as JsonObject;
            }
            catch (JsonException)
            {
                entry = null;
            }

            if (entry == null)
            {
                return Soft("invalidObject");
            }

            var typeId = Str(entry, "typeId");
            if (typeId is not ("" or "0") && !Objects(Section("configuration")?["incidentType"]).Any(t => Str(t, "id") == typeId))
            {
                return Soft("unknownIncidentType");
            }

            var entries = State.Section("incidentQuickEntries");
            var id = entries.Select(e => int.Parse(e.Key)).DefaultIfEmpty(9000).Max() + 1;
            entry["id"] = id;
            entry["createdBy"] = Str(call.User, "login");
            entry["created"] = Now();
            entries[id.ToString()] = entry;
            State.Changed();
            return Ok(new JsonObject { ["id"] = id });
        }
    }
}
