// Stand-in for the company's SAM server: risk assessment (workplaces, configuration and risk
// matrix, the node tree of activities and their hazards, risk factors, documents, measures of an
// activity). Data from data/riskassessment.json ("riskAssessment"); descriptions and risk ratings
// the app saves are kept in the state section "riskAssessmentNodes" and merged into later answers.
// A node's measures are those of the measures module (Measures.cs) made for it: area "gbu", the
// node's id as areaId.
using System.Text;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class RiskAssessment
    {
        public static void RegisterRoutes()
        {
            Add("User_WorkPlaces", Workplaces);
            Add("RiskAssessment_Configuration getAll", call => Ok(Copy(Section("configuration")) ?? new JsonObject()));
            Add("RiskAssessment_Configuration getRiskMatrix", call => Ok(Copy(Section("riskMatrix")) ?? new JsonArray()));
            Add("RiskAssessment_Workplace getFilesForWorkplace", FilesForWorkplace);
            Add("RiskAssessment_HazardReview getAllNodes", AllNodes);
            Add("RiskAssessment_HazardReview saveDescription", SaveDescription);
            Add("RiskAssessment_HazardReview saveRiskRating", SaveRiskRating);
            Add("RiskAssessment_HazardReview saveRiskRatingAndDescription", SaveRiskRatingAndDescription);
            Add("RiskAssessment_RiskFactor getAll", call => Ok(Copy(Section("riskFactors")) ?? new JsonArray()));
            Add("RiskAssessment_RiskFactor getAnnotations", call =>
                Ok(Array(Objects(Section("riskFactors")).Where(a => Str(a, "typeId") == call["id"]).Select(Copy))));
            Add("RiskAssessment_SafetyDataSheet getContent", SafetyDataSheet);
            Add("RiskAssessment_Directive getContent", Directive);
            Add("Measure_Measure getByActId", MeasuresOfActivity);
        }

        private static JsonNode Section(string name) => Data["riskAssessment"]?[name];

        /// <summary>The workplaces ({pId}) of the account, from "workplaces" by login.</summary>
        private static Reply Workplaces(Call call) =>
            Ok(Array(Strings(Section("workplaces")?[Str(call.User, "login")])
                .Select(p => (JsonNode)new JsonObject { ["pId"] = int.Parse(p) })));

        /// <summary>
        /// The nodes with what the app saved for them and their measures; an activity counts
        /// its own measures and those of the nodes below it.
        /// </summary>
        private static List<JsonObject> Nodes()
        {
            var saved = State.Section("riskAssessmentNodes");
            var measures = Measures.All().Where(m => Str(m, "area") == "gbu").ToList();
            var nodes = Objects(Section("nodes")).Select(n =>
            {
                var node = Copy(n).AsObject();
                foreach (var (key, value) in saved[Str(n, "id")] as JsonObject ?? new JsonObject())
                {
                    node[key] = Copy(value);
                }

                node["measures"] = Array(measures.Where(m => Str(m, "areaId") == Str(n, "id")).Select(m => (JsonNode)new JsonObject
                {
                    ["id"] = m["id"]?.DeepClone(), ["title"] = Str(m, "title"), ["status"] = Str(m, "status"),
                }));
                return node;
            }).ToList();
            foreach (var node in nodes)
            {
                node["measureCountAll"] = nodes.Where(c => c == node || Str(c, "parentId") == Str(node, "id")).Sum(c => c["measures"].AsArray().Count);
            }

            return nodes;
        }

        /// <summary>
        /// The nodes of place plId: below "node" when one is given, of the filter's type when one
        /// is given, all of the place otherwise. Each node tells whether it has children.
        /// </summary>
        private static Reply AllNodes(Call call)
        {
            var nodes = Nodes().Where(n => Str(n, "plId") == call["plId"]).ToList();
            var type = call["filter"] is { Length: > 0 } filter ? Str(JsonNode.Parse(filter), "type") : string.Empty;
            var result = nodes.Where(n => (call["node"] == string.Empty || Str(n, "parentId") == call["node"])
                                          && (type == string.Empty || Str(n, "reviewType") == type));
            return Ok(Array(result.Select(n =>
            {
                n["hasChildren"] = nodes.Any(c => Str(c, "parentId") == Str(n, "id"));
                return (JsonNode)n;
            })));
        }

        private static JsonObject FindNode(string id) => Objects(Section("nodes")).FirstOrDefault(n => Str(n, "id") == id);

        private static JsonObject Saved(string id)
        {
            var saved = State.Section("riskAssessmentNodes");
            return (saved[id] ??= new JsonObject()).AsObject();
        }

        private static Reply SaveDescription(Call call)
        {
            var node = FindNode(call["node"]);
            if (node == null || Bool(node, "readOnly"))
            {
                return Soft(node == null ? "unknownNode" : "nodeReadOnly");
            }

            Saved(call["node"])["description"] = call["description"];
            State.Changed();
            return Ok();
        }

        /// <summary>
        /// Rates the node: the class of the matrix cell (probability, impact) of the matrix for the
        /// node's area and the configured rating type gives the rating shown; a cell outside the
        /// matrix is refused.
        /// </summary>
        private static Reply SaveRiskRating(Call call)
        {
            var node = FindNode(call["node"]);
            if (node == null || Bool(node, "readOnly"))
            {
                return Soft(node == null ? "unknownNode" : "nodeReadOnly");
            }

            var area = Str(node, "reviewType") == "material" ? "material" : "hazard";
            var type = Str(Section("configuration")?["system"], "preferredRatingType");
            var matrix = Objects(Section("riskMatrix")).FirstOrDefault(m => Str(m["model"], "area") == area && Str(m["model"], "type") == type);
            var cell = Objects(matrix?["matrix"]).FirstOrDefault(c => Str(c, "probabilityId") == call["probability"] && Str(c, "impactId") == call["impact"]);
            var riskClass = Objects(matrix?["class"]).FirstOrDefault(c => Str(c, "id") == Str(cell, "classId"));
            if (riskClass == null)
            {
                return Soft("invalidRiskRating");
            }

            var saved = Saved(call["node"]);
            saved["probabilityId"] = int.Parse(call["probability"]);
            saved["impactId"] = int.Parse(call["impact"]);
            saved["frequenceId"] = int.TryParse(call["frequency"], out var frequency) ? frequency : 0;
            saved["riskRating"] = new JsonObject
            {
                ["type"] = type, ["area"] = area, ["ratingText"] = Str(riskClass, "text"),
                ["ratingTextLong"] = Str(riskClass, "text"), ["ratingDesc"] = string.Empty,
                ["riskFactor"] = riskClass["riskNumber"]?.DeepClone(), ["color"] = Str(riskClass, "color"),
            };
            State.Changed();
            return Ok();
        }

        private static Reply SaveRiskRatingAndDescription(Call call)
        {
            var reply = SaveRiskRating(call);
            return Bool(reply.Body, "success") ? SaveDescription(call) : reply;
        }

        /// <summary>The documents of a place: each directive and safety data sheet of its nodes.</summary>
        private static Reply FilesForWorkplace(Call call)
        {
            var place = Objects(Data["places"]).FirstOrDefault(p => Str(p, "pId") == call["placeId"]);
            if (place == null)
            {
                return Soft("unknownPlace");
            }

            var nodes = Nodes().Where(n => Str(n, "plId") == call["placeId"]).ToList();
            var files = new List<JsonNode>();
            foreach (var node in nodes)
            {
                var activity = Str(node, "reviewType") == "activity" ? node : nodes.FirstOrDefault(n => Str(n, "id") == Str(node, "parentId"));
                if (node["directive"] is JsonObject directive)
                {
                    files.Add(new JsonObject
                    {
                        ["id"] = $"directive-{Str(directive, "ghrId")}", ["type"] = "directive",
                        ["typeId"] = directive["typeId"]?.DeepClone(), ["ghrId"] = directive["ghrId"]?.DeepClone(),
                        ["title"] = Str(directive, "title"), ["dataType"] = Str(directive, "dataType"),
                        ["area"] = Str(directive, "area"), ["areaId"] = directive["areaId"]?.DeepClone(),
                        ["placeId"] = int.Parse(call["placeId"]), ["placeName"] = Str(place, "pName"),
                        ["activityText"] = Str(activity, "text"), ["isLink"] = Bool(directive, "isLink"),
                        ["fileExtension"] = Str(directive, "fileExtension"), ["contentMD5"] = Hash(Str(directive, "content")),
                        ["fileSize"] = Encoding.UTF8.GetByteCount(Str(directive, "content")), ["ptaEffective"] = DataDate,
                    });
                }

                foreach (var sheet in Objects(node["safetyDataSheets"]))
                {
                    files.Add(new JsonObject
                    {
                        ["id"] = $"sds-{Str(sheet, "id")}", ["type"] = "sds", ["typeId"] = sheet["id"]?.DeepClone(),
                        ["title"] = Str(sheet, "filename"), ["dataType"] = "file", ["area"] = "material",
                        ["placeId"] = int.Parse(call["placeId"]), ["placeName"] = Str(place, "pName"),
                        ["activityText"] = Str(activity, "text"), ["isLink"] = false,
                        ["fileExtension"] = Str(sheet, "fileExtension"), ["contentMD5"] = Hash(Str(sheet, "content")),
                        ["fileSize"] = sheet["fileSize"]?.DeepClone(), ["ptaEffective"] = DataDate,
                    });
                }
            }

            return Ok(Array(files));
        }

        private static Reply SafetyDataSheet(Call call)
        {
            var sheet = Objects(Section("nodes")).SelectMany(n => Objects(n["safetyDataSheets"])).FirstOrDefault(s => Str(s, "id") == call["sdsId"]);
            return sheet == null ? Fail(404, "unknownSafetyDataSheet") : new Reply(200, null, Encoding.UTF8.GetBytes(Str(sheet, "content")));
        }

        private static Reply Directive(Call call)
        {
            var directive = Objects(Section("nodes")).Select(n => n["directive"]).OfType<JsonObject>()
                .FirstOrDefault(d => Str(d, "ghrId") == call["ghrId"] && Str(d, "typeId") == call["typeId"]);
            return directive == null ? Fail(404, "unknownDirective") : new Reply(200, null, Encoding.UTF8.GetBytes(Str(directive, "content")));
        }

        /// <summary>The measures of the activity actId at placeId and of the nodes below it.</summary>
        private static Reply MeasuresOfActivity(Call call)
        {
            var nodes = Nodes().Where(n => Str(n, "plId") == call["placeId"]).ToList();
            var below = nodes.Where(n => Str(n, "id") == call["actId"] || Str(n, "parentId") == call["actId"]);
            return Ok(Array(below.SelectMany(n => Objects(n["measures"])).Select(Copy)));
        }
    }
}
