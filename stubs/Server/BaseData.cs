// Stand-in for the company's SAM server: the base data of the initial download (places,
// organisations, people, roles, measure fields) and the start screen (dashboard, tasks).
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class BaseData
    {
        private const string Root = "1";

        /// <summary>
        /// The place tree as a flat list, each place with HasChild and FullPath (names from the top
        /// down); pId 0 asks for all places, another id for the places below it.
        /// </summary>
        public static Reply Places(Call call)
        {
            var places = Objects(Data["places"]).ToList();
            var byId = places.ToDictionary(p => Str(p, "pId"));
            var top = call["pId"] is "" or "0" ? Root : call["pId"];

            bool Below(JsonObject place)
            {
                var parent = Str(place, "pParentId");
                for (var steps = 0; steps <= places.Count; steps++)
                {
                    if (parent == top)
                    {
                        return true;
                    }

                    if (!byId.TryGetValue(parent, out var next))
                    {
                        return false;
                    }

                    parent = Str(next, "pParentId");
                }

                return false;
            }

            return Ok(Array(places.Where(Below).Select(p =>
            {
                var row = Copy(p).AsObject();
                row["ptaEffective"] = Str(p, "ptaEffective") is { Length: > 0 } date ? date : DataDate;
                row["idHash"] = Hash($"{Str(p, "pId")}|{Str(p, "pName")}|{row["ptaEffective"]}");
                row["HasChild"] = places.Any(c => Str(c, "pParentId") == Str(p, "pId"));
                row["FullPath"] = PlacePath(byId, Str(p, "pId"));
                return (JsonNode)row;
            })));
        }

        /// <summary>The names of the place and the places above it, from the top down, joined by "/".</summary>
        private static string PlacePath(Dictionary<string, JsonObject> byId, string id)
        {
            var names = new List<string>();
            for (var p = byId.GetValueOrDefault(id); p != null && names.Count <= byId.Count; p = byId.GetValueOrDefault(Str(p, "pParentId")))
            {
                names.Insert(0, Str(p, "pName"));
            }

            return string.Join("/", names);
        }

        /// <summary>Per module the place ids it may use ({module: {id: [..]}}); [1] is the whole tree.</summary>
        public static Reply PlaceConfiguration(Call call)
        {
            var configuration = new JsonObject();
            foreach (var (module, ids) in Data["placeModules"] as JsonObject ?? new JsonObject())
            {
                configuration[module] = new JsonObject { ["id"] = Copy(ids) };
            }

            return Ok(configuration);
        }

        /// <summary>The organisation tree as a flat list; path holds the ids from the organisation up to the top.</summary>
        public static Reply Organisations(Call call)
        {
            var organisations = Objects(Data["organisations"]).ToList();
            return Ok(Array(organisations.Select(o =>
            {
                var row = Copy(o).AsObject();
                row["hasChildren"] = organisations.Any(c => Str(c, "oParentId") == Str(o, "oId"));
                row["path"] = Array(OrganisationChain(Str(o, "oId")).Select(id => (JsonNode)int.Parse(id)));
                return (JsonNode)row;
            })));
        }

        /// <summary>
        /// The people directory: every account and every entry of "people" (employees without a
        /// login, externals), with organisation name and path "/1/../oid/".
        /// </summary>
        public static Reply Users(Call call)
        {
            var people = Objects(Data["users"]).Select(u => (u, "user")).Concat(
                Objects(Data["people"]).Select(p => (p, Str(p, "type") is { Length: > 0 } type ? type : "user")));
            return Ok(Array(people.Select(entry =>
            {
                var (person, type) = entry;
                var oid = Str(person, "oId");
                var chain = OrganisationChain(oid).Reverse().Prepend(Root);
                return (JsonNode)new JsonObject
                {
                    ["id"] = person["id"]?.GetValue<int>() ?? 0,
                    ["name"] = Str(person, "lastName"),
                    ["firstName"] = Str(person, "firstName"),
                    ["fullName"] = $"{Str(person, "firstName")} {Str(person, "lastName")}".Trim(),
                    ["type"] = type,
                    ["typeNumber"] = type == "external" ? 2 : 0,
                    ["oid"] = oid,
                    ["orgName"] = Str(FindOrganisation(oid), "oName"),
                    ["path"] = oid.Length == 0 ? string.Empty : $"/{string.Join("/", chain)}/",
                    ["personalNumber"] = Str(person, "personalNumber"),
                    ["dateOfBirth"] = Str(person, "dateOfBirth"),
                    ["isFirstAttendingDoctor"] = Bool(person, "firstAttendingDoctor"),
                };
            })));
        }

        /// <summary>
        /// The person-selection settings (data.json "userConfiguration", overridden per account)
        /// and the organisations the account may pick people from (its "allowedOrgs", else its own).
        /// </summary>
        public static Reply AllowedOrganisations(Call call)
        {
            var configuration = Copy(call.User["userConfiguration"] ?? Data["userConfiguration"]);
            var allowed = call.User["allowedOrgs"] is JsonArray ? Strings(call.User["allowedOrgs"]) : new[] { Str(call.User, "oId") };
            return Ok(new JsonObject
            {
                ["configuration"] = configuration,
                ["nodeTree"] = Array(allowed.Where(id => id.Length > 0).Select(id => (JsonNode)new JsonObject { ["id"] = id })),
            });
        }

        /// <summary>One row per role and module the role is allowed in ("legaldb", "gbu", "accident").</summary>
        public static Reply Roles(Call call) =>
            Ok(Array(Objects(Data["roles"]).SelectMany(role => Strings(role["modules"]).Select(module => (JsonNode)new JsonObject
            {
                ["id"] = role["id"]?.GetValue<int>() ?? 0, ["title"] = Str(role, "title"), ["allowedInModule"] = module,
            }))));

        public static Reply MeasureReadOnlyFields(Call call) => Ok(Copy(Data["measureReadOnlyFields"]) ?? new JsonObject());

        /// <summary>
        /// The account's to-dos, newest first; limit > 0 keeps that many per type: the open measures
        /// it has a role in, its surveys and trainings not done, the open inspections it is
        /// responsible for ("responsibleId").
        /// </summary>
        public static Reply Dashboard(Call call)
        {
            var limit = int.TryParse(call["limit"], out var n) ? n : 0;
            var uid = Str(call.User, "id");
            var places = Objects(Data["places"]).ToDictionary(p => Str(p, "pId"));
            var objects = Inspections.AllObjects().ToDictionary(o => Str(o, "oid"));
            var entries = Measures.All().Where(m => Measures.RolesOf(m, call.User).Any() && Str(m, "status") is not ("DONE" or "DECLINED"))
                .Select(m => ToDo("measure", Str(m, "id"), Str(m, "title"), Str(m, "desc"), Str(m, "dateTarget"), Copy(m)))
                .Concat(Surveys.UserAssignments(call).Where(s => Str(s, "status") != "done")
                    .Select(s => ToDo("survey", Str(s, "id"), Str(s, "name"), Str(s, "desc"), Str(s, "start"), s)))
                .Concat(Trainings.InstructionRuns(call).Where(i => Str(i, "utStatus") != "done")
                    .Select(i => ToDo("training", Str(i, "utId"), Str(i, "utHeadline"), string.Empty, Str(i, "utStart"), i)))
                .Concat(Inspections.AllInspections().Where(i => Str(i, "responsibleId") == uid && Str(i, "result") != "y")
                    .Select(i => ToDo("inspection", Str(i, "id"), Str(i, "inventoryName"), Str(i, "typeName"), Str(i, "plannedDate"), new JsonObject
                    {
                        ["serienNr"] = Str(i, "serienNr"),
                        ["status"] = string.CompareOrdinal(Str(i, "plannedDate"), Date(DateTime.Today)) <= 0 ? 1 : 0,
                        ["typeName"] = Str(i, "typeName"),
                        ["result"] = Str(i, "result"),
                        ["placeName"] = PlacePath(places, Str(objects.GetValueOrDefault(Str(i, "inventoryId")), "placeId")),
                    })))
                .OrderByDescending(e => Str(e, "date"));
            var chosen = limit > 0 ? entries.GroupBy(e => Str(e, "type")).SelectMany(g => g.Take(limit)) : entries;
            return Ok(Array(chosen));
        }

        private static JsonObject ToDo(string type, string id, string title, string description, string date, JsonNode details) => new()
        {
            ["id"] = id, ["type"] = type, ["title"] = title, ["description"] = description, ["date"] = date,
            ["details"] = details, ["ptaEffective"] = DataDate,
        };

        /// <summary>The account's open tasks ("tasks"); a task leaves the list once its answer was uploaded ("taskAnswers").</summary>
        public static Reply Tasks(Call call) => Ok(Array(OpenTasks(call).Where(t => !Bool(t, "wasAnswered")).Select(t => (JsonNode)t)));

        public static Reply TaskCount(Call call)
        {
            var open = OpenTasks(call).Where(t => !Bool(t, "wasAnswered")).ToList();
            return Ok(new JsonObject
            {
                ["messagesCount"] = 0,
                ["notificationCount"] = 0,
                ["tasksCount"] = open.Count,
                ["totalCount"] = open.Count,
                ["hasMandatoryTasks"] = open.Any(t => Bool(t, "mandatory")),
            });
        }

        private static IEnumerable<JsonObject> OpenTasks(Call call)
        {
            var answers = State.Section("taskAnswers")[Str(call.User, "login").ToLowerInvariant()];
            return AllTasks(call.User).Select(t =>
            {
                var row = Copy(t).AsObject();
                row["wasAnswered"] = answers?[$"{Str(t, "type")}/{Str(t, "id")}"] != null;
                return row;
            });
        }

        /// <summary>The tasks of the user in data.json and those the uploaded group confirmations give.</summary>
        public static IEnumerable<JsonObject> AllTasks(JsonObject user) =>
            Objects(user["tasks"]).Concat(Trainings.GroupConfirmTasks(user));

        private static JsonObject FindOrganisation(string id) =>
            Objects(Data["organisations"]).FirstOrDefault(o => Str(o, "oId") == id);

        /// <summary>The organisation and its parents up to (not including) the root "1".</summary>
        private static IEnumerable<string> OrganisationChain(string id)
        {
            for (var o = FindOrganisation(id); o != null && Str(o, "oId") != Root; o = FindOrganisation(Str(o, "oParentId")))
            {
                yield return Str(o, "oId");
            }
        }
    }
}
