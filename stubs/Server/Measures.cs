// Stand-in for the company's SAM server: the measures module (Measure_Measure). Measures come from
// data/measures.json ("measures") and from what the app created or saved (state section
// "measures", keyed by id; a removed measure is kept there as {"removed": true}).
using System.Globalization;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Measures
    {
        private static readonly string[] Statuses = { "OPEN", "WARNING", "OVERDUE", "DONE", "DECLINED" };
        private static readonly string[] Roles = { "initiator", "responsible", "execution", "control" };

        public static void RegisterRoutes()
        {
            Add("Measure_Measure getById", GetById);
            Add("Measure_Measure getByIds", GetByIds);
            Add("Measure_Measure getOverview", Overview);
            Add("Measure_Measure getPersonalStatistic", Statistic);
            Add("Measure_Measure create", Create);
            Add("Measure_Measure save", Save);
            Add("Measure_Measure remove", Remove);
        }

        /// <summary>
        /// The measure as the app downloads it, its status computed as of today; null when
        /// unknown or removed.
        /// </summary>
        public static JsonObject Find(int id)
        {
            var stored = State.Section("measures")[id.ToString()];
            if (Bool(stored, "removed") || Copy(stored ?? Objects(Data["measures"]).FirstOrDefault(m => Id(m) == id)) is not JsonObject measure)
            {
                return null;
            }

            measure["status"] = ComputeStatus(measure);
            measure["newStatus"] = Str(measure, "status");
            return measure;
        }

        public static IEnumerable<JsonObject> All() =>
            Objects(Data["measures"]).Select(m => Id(m)).Concat(State.Section("measures").Select(s => int.Parse(s.Key)))
                .Distinct().OrderBy(id => id).Select(Find).Where(m => m != null);

        private static Reply GetById(Call call) =>
            Ok(Array(int.TryParse(call["id"], out var id) && Find(id) is JsonObject m ? new JsonNode[] { Copy(m) } : new JsonNode[0]));

        private static Reply GetByIds(Call call)
        {
            var ids = JsonNode.Parse(call["measureIds"] is { Length: > 0 } text ? text : "[]") as JsonArray;
            return Ok(Array(Strings(ids).Select(s => int.TryParse(s, out var id) ? Find(id) : null)
                .Where(m => m != null).Select(m => Copy(m))));
        }

        /// <summary>
        /// The measures the user has a role in, filtered ([{property,type,value}]: role flags,
        /// status, id, title, placeId with the places below it) and ordered; count=true gives
        /// {count}, else the page start/limit.
        /// </summary>
        private static Reply Overview(Call call)
        {
            var filter = Objects(JsonNode.Parse(call["filter"] is { Length: > 0 } text ? text : "[]")).ToList();
            string Value(string property, string type) =>
                filter.Where(f => Str(f, "property") == property && Str(f, "type") == type).Select(f => Str(f, "value")).FirstOrDefault() ?? string.Empty;

            var roles = Roles.Where(r => Value(r, "role") == "true").ToList();
            var status = Value("status", "list");
            var id = Value("id", "string");
            var title = Value("title", "string");
            var placeId = Value("placeId", "string");

            var measures = All().Where(m =>
            {
                var mine = RolesOf(m, call.User).ToList();
                return mine.Any() && (roles.Count == 0 || mine.Any(roles.Contains))
                       && (status.Length == 0 || Str(m, "status") == status)
                       && (id.Length == 0 || Str(m, "id") == id)
                       && (title.Length == 0 || Str(m, "title").Contains(title, StringComparison.OrdinalIgnoreCase))
                       && (placeId.Length == 0 || InPlaces(m, new[] { placeId }));
            });

            foreach (var order in filter.Where(f => Str(f, "type") == "order" && Str(f, "value") is "ASC" or "DESC"))
            {
                var key = Str(order, "property");
                measures = Str(order, "value") == "ASC"
                    ? measures.OrderBy(m => SortKey(m, key), StringComparer.OrdinalIgnoreCase)
                    : measures.OrderByDescending(m => SortKey(m, key), StringComparer.OrdinalIgnoreCase);
            }

            var list = measures.ToList();
            if (call["count"] == "true")
            {
                return Ok(new JsonObject { ["count"] = list.Count });
            }

            var start = int.TryParse(call["start"], out var s) ? Math.Max(s, 0) : 0;
            var limit = int.TryParse(call["limit"], out var l) && l > 0 ? l : list.Count;
            return Ok(Array(list.Skip(start).Take(limit).Select(m => Copy(m))));
        }

        /// <summary>Per status: how many of the user's measures, and in how many the user has each role.</summary>
        private static Reply Statistic(Call call)
        {
            var placeIds = call["placeIds"] is { Length: > 0 } text ? Strings(JsonNode.Parse(text)).ToList() : new List<string>();
            var mine = All().Where(m => placeIds.Count == 0 || InPlaces(m, placeIds))
                .Select(m => (m, roles: RolesOf(m, call.User).ToList())).Where(e => e.roles.Any()).ToList();

            return Ok(Array(Statuses.Select(status => mine.Where(e => Str(e.m, "status") == status).ToList())
                .Where(group => group.Any())
                .Select(group => (JsonNode)new JsonObject
                {
                    ["gmStatus"] = Str(group[0].m, "status"),
                    ["number"] = group.Count,
                    ["types"] = new JsonObject(Roles.Select(r =>
                        new KeyValuePair<string, JsonNode>(r, group.Count(e => e.roles.Contains(r))))),
                })));
        }

        private static Reply Create(Call call)
        {
            if (!HasRight(call, "urEditMeasure"))
            {
                return Soft("noPermission");
            }

            var ids = All().Select(Id).Concat(State.Section("measures").Select(s => int.Parse(s.Key)));
            return Store(call, ids.DefaultIfEmpty(0).Max() + 1, null);
        }

        /// <summary>Saves over a known measure; one already done and controlled is refused.</summary>
        private static Reply Save(Call call)
        {
            if (!HasRight(call, "urEditMeasure"))
            {
                return Soft("noPermission");
            }

            if (!int.TryParse(call["id"], out var id) || Find(id) is not JsonObject old)
            {
                return Soft("measureNotFound");
            }

            if (Str(old, "status") == "DONE" && Str(old["execution"]?["control"], "status") == "DONE")
            {
                return Soft("measureEditAlreadyCompleted");
            }

            return Store(call, id, old);
        }

        private static Reply Remove(Call call)
        {
            if (!HasRight(call, "urDeleteMeasure"))
            {
                return Soft("noPermission");
            }

            if (!int.TryParse(call["id"], out var id) || Find(id) == null)
            {
                return Soft("measureNotFound");
            }

            State.Section("measures")[id.ToString()] = new JsonObject { ["removed"] = true };
            State.Changed();
            return Ok();
        }

        /// <summary>
        /// Keeps the uploaded measure under the server id: the client's object ids dropped, names
        /// and place name from the data, execution and control tied to the measure, status computed.
        /// </summary>
        private static Reply Store(Call call, int id, JsonObject old)
        {
            if (JsonNode.Parse(call["object"] is { Length: > 0 } text ? text : "null") is not JsonObject measure)
            {
                return Soft("measureDataMissing");
            }

            if (Str(measure, "title").Trim().Length == 0)
            {
                return Soft("measureTitleMissing");
            }

            measure.Remove("ObjectId");
            measure.Remove("parentObjectId");
            measure["id"] = id;
            measure["userOwnerName"] = PersonName(measure["userOwner"]);
            measure["userResponsibleName"] = PersonName(measure["userResponsible"]);
            measure["userExecutionName"] = PersonName(measure["userExecution"]);
            measure["userControlName"] = PersonName(measure["userControl"]);
            if (Objects(Data["places"]).FirstOrDefault(p => Str(p, "pId") == Str(measure, "placeId")) is JsonObject place)
            {
                measure["placeName"] = Str(place, "pName");
            }

            var execution = measure["execution"] as JsonObject;
            var oldExecution = old?["execution"];
            if (execution != null)
            {
                execution.Remove("ObjectId");
                execution.Remove("parentObjectId");
                execution["id"] = oldExecution?["id"]?.GetValue<int>() is int eid and > 0 ? eid : id;
                execution["gmId"] = id;
                if (execution["control"] is JsonObject control)
                {
                    control.Remove("ObjectId");
                    control.Remove("parentObjectId");
                    control["id"] = oldExecution?["control"]?["id"]?.GetValue<int?>() is int cid and > 0 ? cid : id;
                    control["gmeId"] = execution["id"]?.GetValue<int>();
                }

                if (execution["progress"]?.GetValue<int>() > 0)
                {
                    measure["lastExecutionDate"] = Str(execution, "date");
                }
            }

            measure["status"] = ComputeStatus(measure);
            measure["newStatus"] = measure["status"]?.GetValue<string>();
            measure["dateComplete"] = Str(measure, "status") == "DONE" ? Str(execution, "date") : "0000-00-00";
            measure["hasAttachments"] = measure["attachments"] is JsonArray { Count: > 0 };
            measure["ptaEffective"] = Now();
            measure["idHash"] = Hash($"{id}|{Str(measure, "title")}|{measure["ptaEffective"]}");

            State.Section("measures")[id.ToString()] = measure;
            State.Changed();
            return Ok(Copy(measure));
        }

        /// <summary>
        /// DECLINED when the execution was declined; DONE when executed and controlled (or nobody
        /// controls); otherwise OVERDUE after the target date, WARNING within the warning period
        /// before it, else OPEN.
        /// </summary>
        private static string ComputeStatus(JsonObject measure)
        {
            var execution = measure["execution"];
            if (Str(execution, "status") == "DECLINED")
            {
                return "DECLINED";
            }

            var controlled = Str(execution?["control"], "status") == "DONE" || measure["userControl"]?.GetValue<int>() is null or 0;
            if (Str(execution, "status") == "DONE" && controlled)
            {
                return "DONE";
            }

            if (!DateTime.TryParse(Str(measure, "dateTarget"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var target))
            {
                return "OPEN";
            }

            var days = (measure["warningPeriod"]?.GetValue<int>() ?? 0) * Str(measure, "warningPeriodUnit") switch
            {
                "week" => 7,
                "month" => 30,
                "year" => 365,
                _ => 1,
            };
            return target < DateTime.Today ? "OVERDUE" : target.AddDays(-days) <= DateTime.Today && days > 0 ? "WARNING" : "OPEN";
        }

        /// <summary>The roles the account has in the measure (as owner, responsible, executor, controller).</summary>
        internal static IEnumerable<string> RolesOf(JsonObject measure, JsonObject user)
        {
            var uid = Str(user, "id");
            if (Str(measure, "userOwner") == uid) yield return "initiator";
            if (Str(measure, "userResponsible") == uid && Str(measure, "userResponsibleType") != "role") yield return "responsible";
            if (Str(measure, "userExecution") == uid && Str(measure, "userExecutionType") != "role") yield return "execution";
            if (Str(measure, "userControl") == uid && Str(measure, "userControlType") != "role") yield return "control";
        }

        /// <summary>Whether the measure's place is one of the places or below one of them.</summary>
        private static bool InPlaces(JsonObject measure, IEnumerable<string> placeIds)
        {
            var wanted = placeIds.ToHashSet();
            var places = Objects(Data["places"]).ToDictionary(p => Str(p, "pId"));
            var id = Str(measure, "placeId");
            for (var steps = 0; id.Length > 0 && steps <= places.Count; steps++)
            {
                if (wanted.Contains(id))
                {
                    return true;
                }

                id = places.TryGetValue(id, out var place) ? Str(place, "pParentId") : string.Empty;
            }

            return false;
        }

        private static string SortKey(JsonObject measure, string key) =>
            key == "id" ? Id(measure).ToString("D10") : Str(measure, key);

        private static bool HasRight(Call call, string right) => Strings(call.User["rights"]).Contains(right);

        private static int Id(JsonObject measure) => int.TryParse(Str(measure, "id"), out var id) ? id : 0;

        /// <summary>"Last, First" of an account or a person of the directory, empty for none.</summary>
        private static string PersonName(JsonNode id)
        {
            var key = id?.ToString() ?? string.Empty;
            var person = Objects(Data["users"]).Concat(Objects(Data["people"])).FirstOrDefault(p => Str(p, "id") == key);
            return person == null ? string.Empty : $"{Str(person, "lastName")}, {Str(person, "firstName")}";
        }
    }
}
