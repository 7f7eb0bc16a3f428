// Stand-in for the company's SAM server: inspections. Object categories, inspection
// objects with their photo, planned inspections with their checklist tasks, the maintenance log
// and the inspection settings, from data/inspections.json; what the app saves (objects,
// inspections, checklist results, photos, maintenance entries) is kept in the state and
// overrides the data in later downloads.
using System.IO.Compression;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Inspections
    {
        private const string RootPlace = "1";
        private const string RootCategory = "1";

        public static void RegisterRoutes()
        {
            Add("Inspection_Configuration getAll", Configuration);
            Add("Inspection_Category getAll", Categories);
            Add("Inspection_Object getAll", ObjectsAll);
            Add("Inspection_Object get", ObjectGet);
            Add("Inspection_Object search", ObjectSearch);
            Add("Inspection_Object save", ObjectSave);
            Add("Inspection_Object getImageAttributes", ImageAttributes);
            Add("Inspection_Object getImage", Image);
            Add("Inspection_Object uploadImage", UploadImage);
            Add("Inspection_Inspection getAll", InspectionsAll);
            Add("Inspection_Inspection get", InspectionGet);
            Add("Inspection_Inspection getAllByObjectId", InspectionsByObject);
            Add("Inspection_Inspection search", InspectionSearch);
            Add("Inspection_Inspection save", InspectionSave);
            Add("Inspection_Checklist getAll", Checklists);
            Add("Inspection_Checklist save", ChecklistSave);
            Add("Inspection_MaintenanceLogController getTotalCount", LogCount);
            Add("Inspection_MaintenanceLogController getAll", LogsPaged);
            Add("Inspection_MaintenanceLogController getAllByObjectId", LogsPaged);
            Add("Inspection_MaintenanceLogController update", LogUpdate);
        }

        public static Reply Configuration(Call call) => Ok(Copy(Data["inspectionConfiguration"]));

        /// <summary>The category tree as a flat list; hasChild "1" for a category with children.</summary>
        public static Reply Categories(Call call)
        {
            var categories = Objects(Data["inspectionCategories"]).ToList();
            return Ok(Array(categories.Select(c =>
            {
                var row = Copy(c).AsObject();
                row["PtaEffective"] = DataDate;
                row["idHash"] = Hash($"{Str(c, "cId")}|{Str(c, "cName")}|{DataDate}");
                row["hasChild"] = categories.Any(x => Str(x, "cParentId") == Str(c, "cId")) ? "1" : "0";
                return (JsonNode)row;
            })));
        }

        public static Reply ObjectsAll(Call call)
        {
            var places = Below(Data["places"], "pId", "pParentId", Id(call["placeId"], RootPlace));
            var categories = Below(Data["inspectionCategories"], "cId", "cParentId", Id(call["categoryId"], RootCategory));
            return Ok(Array(AllObjects().Where(o => places.Contains(Str(o, "placeId")) && categories.Contains(Str(o, "categoryId")))));
        }

        public static Reply ObjectGet(Call call) =>
            AllObjects().FirstOrDefault(o => Str(o, "oid") == call["oid"]) is { } found
                ? Ok(Array(new JsonNode[] { found }))
                : Soft("inspectionObjectNotFound");

        public static Reply ObjectSearch(Call call) =>
            Ok(Array(AllObjects().Where(o => Matches(call["searchText"], Str(o, "desc"), Str(o, "inventarNr"), Str(o, "serienNr")))));

        /// <summary>Keeps the editable fields of an uploaded object.</summary>
        public static Reply ObjectSave(Call call)
        {
            var oid = call["oid"];
            if (!AllObjects().Any(o => Str(o, "oid") == oid) || !TryParse(call["data"], out var data))
            {
                return Soft("inspectionObjectNotFound");
            }

            var saved = State.Section("inspectionObjects");
            var entry = (saved[oid] ??= new JsonObject()).AsObject();
            foreach (var key in new[] { "desc", "comment", "inventarNr", "serienNr" })
            {
                entry[key] = Str(data, key);
            }

            State.Changed();
            return Ok(AllObjects().First(o => Str(o, "oid") == oid));
        }

        public static Reply ImageAttributes(Call call) =>
            State.Section("inspectionImages")[call["oid"]] is JsonObject image
                ? Ok(Array(new JsonNode[]
                {
                    new JsonObject
                    {
                        ["imageHash"] = Str(image, "hash"), ["fileSize"] = Convert.FromBase64String(Str(image, "bytes")).Length,
                        ["extension"] = Str(image, "extension"), ["inspectionObjectId"] = call["oid"],
                    },
                }))
                : Ok(new JsonArray());

        public static Reply Image(Call call) =>
            State.Section("inspectionImages")[call["oid"]] is JsonObject image
                ? new Reply(200, null, Convert.FromBase64String(Str(image, "bytes")))
                : Fail(404, "imageNotFound");

        /// <summary>The photo of an object: the gzipped file of the multipart field gaFile.</summary>
        public static Reply UploadImage(Call call)
        {
            var file = call.Form?.Files.GetFile("gaFile") ?? call.Form?.Files.FirstOrDefault();
            if (file == null || !AllObjects().Any(o => Str(o, "oid") == call["oid"]))
            {
                return Soft("uploadFailed");
            }

            using var input = new MemoryStream();
            file.CopyTo(input);
            var bytes = input.ToArray();
            if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
            {
                using var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                using var output = new MemoryStream();
                gzip.CopyTo(output);
                bytes = output.ToArray();
            }

            State.Section("inspectionImages")[call["oid"]] = new JsonObject
            {
                ["hash"] = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)),
                ["extension"] = Path.GetExtension(file.FileName).TrimStart('.'),
                ["bytes"] = Convert.ToBase64String(bytes),
            };
            State.Changed();
            return Ok(new JsonObject { ["fileName"] = file.FileName });
        }

        /// <summary>Inspections of the objects at or below a place, or in or below a category.</summary>
        public static Reply InspectionsAll(Call call)
        {
            var objects = AllObjects().ToList();
            if (call["categoryId"] != string.Empty)
            {
                var categories = Below(Data["inspectionCategories"], "cId", "cParentId", call["categoryId"]);
                objects = objects.Where(o => categories.Contains(Str(o, "categoryId"))).ToList();
            }
            else
            {
                var places = Below(Data["places"], "pId", "pParentId", Id(call["placeId"], RootPlace));
                objects = objects.Where(o => places.Contains(Str(o, "placeId"))).ToList();
            }

            var oids = objects.Select(o => Str(o, "oid")).ToHashSet();
            return Ok(Array(AllInspections().Where(i => oids.Contains(Str(i, "inventoryId")))));
        }

        public static Reply InspectionGet(Call call) =>
            AllInspections().FirstOrDefault(i => Str(i, "id") == call["id"]) is { } found
                ? Ok(Array(new JsonNode[] { found }))
                : Soft("inspectionNotFound");

        /// <summary>One page of an object's inspections, the open ones first.</summary>
        public static Reply InspectionsByObject(Call call)
        {
            var all = AllInspections().Where(i => Str(i, "inventoryId") == call["objectId"])
                .OrderBy(i => Str(i, "result") == "y").ThenBy(i => Str(i, "plannedDate")).ToList();
            return Ok(new JsonObject { ["inspections"] = Array(Page(all, call)), ["totalCount"] = all.Count });
        }

        public static Reply InspectionSearch(Call call) =>
            Ok(Array(AllInspections().Where(i => Matches(call["searchText"], Str(i, "inventoryName"), Str(i, "inventarNr"), Str(i, "serienNr")))));

        /// <summary>Keeps the result of an inspection; answers the stored inspection.</summary>
        public static Reply InspectionSave(Call call)
        {
            var id = call["id"];
            if (!AllInspections().Any(i => Str(i, "id") == id) || !TryParse(call["data"], out var data))
            {
                return Soft("inspectionNotFound");
            }

            var entry = new JsonObject();
            foreach (var key in new[] { "checkedDate", "checkUser", "checkUserId", "result", "nextDate", "resultText", "comment" })
            {
                entry[key] = Copy(data[key]);
            }

            if (Str(entry, "checkUser") == string.Empty && Str(entry, "result") == "y")
            {
                entry["checkUser"] = $"{Str(call.User, "lastName")}, {Str(call.User, "firstName")}".Trim(',', ' ');
            }

            State.Section("inspections")[id] = entry;
            State.Changed();
            return Ok(AllInspections().First(i => Str(i, "id") == id));
        }

        /// <summary>
        /// The tasks of the category checklists of each inspection's object, with the results saved
        /// for that inspection.
        /// </summary>
        public static Reply Checklists(Call call)
        {
            if (!TryParse(call["inspectionIds"], out var idsNode) || idsNode is not JsonArray ids)
            {
                return Soft("invalidInspectionIds");
            }

            var objects = AllObjects().ToDictionary(o => Str(o, "oid"));
            var results = State.Section("inspectionChecklists");
            var rows = new List<JsonNode>();
            foreach (var inspection in AllInspections().Where(i => ids.Any(x => x?.ToString() == Str(i, "id"))))
            {
                var inspectionId = Str(inspection, "id");
                var categoryId = objects.TryGetValue(Str(inspection, "inventoryId"), out var o) ? Str(o, "categoryId") : string.Empty;
                foreach (var task in Objects(Data["inspectionChecklists"]).Where(t => Str(t, "categoryId") == categoryId))
                {
                    var row = Copy(task).AsObject();
                    row.Remove("categoryId");
                    row["inspectionId"] = inspectionId;
                    row["inspectionType"] = Str(inspection, "typeName");
                    row["taskNormalCategoryId"] ??= "0";
                    row["ptaEffective"] = DataDate;
                    foreach (var key in new[] { "resultId", "resultValue", "resultStatus", "resultComment", "resultNormalObjectId", "resultNormalObjectName", "resultNormalObjectInventoryNumber" })
                    {
                        row[key] ??= string.Empty;
                    }

                    if (results[$"{inspectionId}|{Str(task, "checklistId")}|{Str(task, "taskId")}"] is JsonObject result)
                    {
                        foreach (var (key, value) in result)
                        {
                            row[key] = Copy(value);
                        }
                    }

                    row["idHash"] = Hash(row.ToJsonString());
                    rows.Add(row);
                }
            }

            return Ok(Array(rows));
        }

        /// <summary>Keeps the results of uploaded checklist tasks of one inspection.</summary>
        public static Reply ChecklistSave(Call call)
        {
            if (!TryParse(call["data"], out var dataNode) || dataNode is not JsonArray tasks)
            {
                return Soft("invalidData");
            }

            var results = State.Section("inspectionChecklists");
            foreach (var task in Objects(tasks).Where(t => Str(t, "inspectionId") == call["inspectionId"]))
            {
                var result = new JsonObject();
                foreach (var key in new[] { "resultValue", "resultStatus", "resultComment", "resultNormalObjectId", "resultNormalObjectName" })
                {
                    result[key] = Str(task, key);
                }

                result["resultId"] = Str(task, "resultId") is { Length: > 0 } resultId ? resultId : $"{Str(task, "inspectionId")}{Str(task, "taskId")}";
                results[$"{Str(task, "inspectionId")}|{Str(task, "checklistId")}|{Str(task, "taskId")}"] = result;
            }

            State.Changed();
            return Ok();
        }

        public static Reply LogCount(Call call) => Ok(new JsonObject { ["totalCount"] = FilteredLogs(call).Count });

        /// <summary>One page of the maintenance log (newest first) and the number of all entries.</summary>
        public static Reply LogsPaged(Call call)
        {
            var logs = FilteredLogs(call);
            return Ok(new JsonObject { ["maintenanceLogs"] = Array(Page(logs, call)), ["totalCount"] = logs.Count });
        }

        /// <summary>Adds (id 0) or changes a maintenance entry.</summary>
        public static Reply LogUpdate(Call call)
        {
            if (!TryParse(call["data"], out var data) || data is not JsonObject)
            {
                return Soft("invalidData");
            }

            var objects = AllObjects().ToDictionary(o => Str(o, "oid"));
            if (!objects.ContainsKey(Str(data, "inventoryId")))
            {
                return Soft("inspectionObjectNotFound");
            }

            var logs = AllLogs().ToList();
            var id = Str(data, "id");
            if (id is "" or "0")
            {
                id = (logs.Select(l => int.TryParse(Str(l, "id"), out var n) ? n : 0).DefaultIfEmpty(700).Max() + 1).ToString();
            }
            else if (!logs.Any(l => Str(l, "id") == id))
            {
                return Soft("maintenanceLogNotFound");
            }

            var entry = Copy(data).AsObject();
            entry["id"] = int.Parse(id);
            entry.Remove("inventoryName");
            State.Section("inspectionMaintenanceLogs")[id] = entry;
            State.Changed();
            return Ok(new JsonObject { ["id"] = int.Parse(id) });
        }

        private static List<JsonObject> FilteredLogs(Call call)
        {
            var objects = AllObjects().ToList();
            if (Id(call["objectId"], "0") != "0")
            {
                objects = objects.Where(o => Str(o, "oid") == call["objectId"]).ToList();
            }

            if (Id(call["categoryId"], "0") != "0")
            {
                var categories = Below(Data["inspectionCategories"], "cId", "cParentId", call["categoryId"]);
                objects = objects.Where(o => categories.Contains(Str(o, "categoryId"))).ToList();
            }
            else if (Id(call["placeId"], "0") != "0")
            {
                var places = Below(Data["places"], "pId", "pParentId", call["placeId"]);
                objects = objects.Where(o => places.Contains(Str(o, "placeId"))).ToList();
            }

            var oids = objects.Select(o => Str(o, "oid")).ToHashSet();
            return AllLogs().Where(l => oids.Contains(Str(l, "inventoryId")))
                .OrderByDescending(l => Str(l, "date")).ThenByDescending(l => int.TryParse(Str(l, "id"), out var n) ? n : 0).ToList();
        }

        /// <summary>The maintenance log of the data with the stored entries over it, with object names.</summary>
        private static IEnumerable<JsonObject> AllLogs()
        {
            var saved = State.Section("inspectionMaintenanceLogs");
            var objects = AllObjects().ToDictionary(o => Str(o, "oid"));
            var logs = Objects(Data["inspectionMaintenanceLogs"]).Where(l => saved[Str(l, "id")] == null)
                .Select(l => Copy(l).AsObject())
                .Concat(saved.Select(s => Copy(s.Value).AsObject()));
            foreach (var log in logs)
            {
                log["inventoryName"] = objects.TryGetValue(Str(log, "inventoryId"), out var o) ? Str(o, "desc") : string.Empty;
                yield return log;
            }
        }

        /// <summary>Objects with their stored changes, place, category and count of open inspections.</summary>
        internal static IEnumerable<JsonObject> AllObjects()
        {
            var places = Objects(Data["places"]).ToDictionary(p => Str(p, "pId"));
            var categories = Objects(Data["inspectionCategories"]).ToDictionary(c => Str(c, "cId"));
            var saved = State.Section("inspectionObjects");
            var images = State.Section("inspectionImages");
            var inspections = Objects(Data["inspections"]).ToList();
            var savedInspections = State.Section("inspections");
            foreach (var source in Objects(Data["inspectionObjects"]))
            {
                var o = Copy(source).AsObject();
                var oid = Str(o, "oid");
                if (saved[oid] is JsonObject changes)
                {
                    foreach (var (key, value) in changes)
                    {
                        o[key] = Copy(value);
                    }
                }

                o["place"] = Str(places.GetValueOrDefault(Str(o, "placeId")), "pName");
                o["category"] = Str(categories.GetValueOrDefault(Str(o, "categoryId")), "cName");
                o["categoryPath"] = CategoryPath(categories, Str(o, "categoryId"));
                o["imageHash"] = Str(images[oid], "hash");
                o["openInspectionsCount"] = inspections.Count(i => Str(i, "inventoryId") == oid
                                                                   && Str(savedInspections[Str(i, "id")] ?? i, "result") != "y");
                o["ptaEffective"] = DataDate;
                o["idHash"] = Hash(o.ToJsonString());
                yield return o;
            }
        }

        /// <summary>Inspections with their stored results and the names of their objects.</summary>
        internal static IEnumerable<JsonObject> AllInspections()
        {
            var saved = State.Section("inspections");
            var objects = Objects(Data["inspectionObjects"]).ToDictionary(o => Str(o, "oid"));
            var categories = Objects(Data["inspectionCategories"]).ToDictionary(c => Str(c, "cId"));
            var savedObjects = State.Section("inspectionObjects");
            foreach (var source in Objects(Data["inspections"]))
            {
                var i = Copy(source).AsObject();
                if (saved[Str(i, "id")] is JsonObject changes)
                {
                    foreach (var (key, value) in changes)
                    {
                        i[key] = Copy(value);
                    }
                }

                var oid = Str(i, "inventoryId");
                var o = objects.GetValueOrDefault(oid);
                var changed = savedObjects[oid] as JsonObject;
                string Field(string key) => changed?[key] != null ? Str(changed, key) : Str(o, key);
                i["inventoryName"] = Field("desc");
                i["inventarNr"] = Field("inventarNr");
                i["serienNr"] = Field("serienNr");
                i["categoryName"] = Str(categories.GetValueOrDefault(Str(o, "categoryId")), "cName");
                foreach (var key in new[] { "checkedDate", "checkUser", "result", "nextDate", "resultText", "comment" })
                {
                    i[key] ??= string.Empty;
                }

                i["checkUserId"] ??= 0;
                yield return i;
            }
        }

        private static string CategoryPath(Dictionary<string, JsonObject> categories, string id)
        {
            var names = new List<string>();
            for (var c = categories.GetValueOrDefault(id); c != null && Str(c, "cId") != RootCategory && names.Count <= categories.Count;
                 c = categories.GetValueOrDefault(Str(c, "cParentId")))
            {
                names.Insert(0, Str(c, "cName"));
            }

            return string.Join("/", names);
        }

        /// <summary>The id and the ids of every entry below it in a tree given as a flat list.</summary>
        private static HashSet<string> Below(JsonNode list, string idKey, string parentKey, string top)
        {
            var entries = Objects(list).ToList();
            var ids = new HashSet<string> { top };
            for (var added = true; added;)
            {
                added = false;
                foreach (var entry in entries.Where(e => ids.Contains(Str(e, parentKey)) && !ids.Contains(Str(e, idKey))))
                {
                    added = ids.Add(Str(entry, idKey));
                }
            }

            return ids;
        }

        private static IEnumerable<JsonNode> Page(IEnumerable<JsonObject> items, Call call)
        {
            var start = int.TryParse(call["start"], out var s) ? Math.Max(s, 0) : 0;
            var limit = int.TryParse(call["limit"], out var l) && l > 0 ? l : int.MaxValue;
            return items.Skip(start).Take(limit);
        }

        private static string Id(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value;

        private static bool Matches(string searchText, params string[] texts) =>
            !string.IsNullOrWhiteSpace(searchText) && texts.Any(t => t.Contains(searchText.Trim(), StringComparison.OrdinalIgnoreCase));

        private static bool TryParse(string json, out JsonNode node)
        {
            try
            {
                node = JsonNode.Parse(json);
                return node != null;
            }
            catch (System.Text.Json.JsonException)
            {
                node = null;
                return false;
            }
        }
    }
}
