// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Exceptions;
using Realms.Schema;

namespace Realms
{
    /// <summary>
    /// The database file: the whole store as JSON, written to a temporary file and moved over the
    /// old one. Layout:
    /// <code>
    /// { "format": "quaveTix Realm stand-in", "version": 1,
    ///   "classes": [ { "name": "RUser", "type": "quaveTix.Models.RUser, quaveTix",
    ///                  "objects": [ { "$id": 0, "objectId": "…", "link": { "$ref": 7 },
    ///                                 "list": [ { "$ref": 8 } ], "numbers": [ 1, 2 ] } ] } ] }
    /// </code>
    /// Properties are stored under their CLR names (JSON attributes of the models play no part).
    /// Links point at the stored object by "$id", so an object linked from several places stays
    /// one object. On load, classes that no longer exist and properties that no longer fit are
    /// skipped; links to skipped objects become null.
    /// </summary>
    internal sealed partial class RealmStore
    {
        private const string FormatName = "quaveTix Realm stand-in";
        private const int FormatVersion = 1;

        private static readonly ConcurrentDictionary<string, Type> ResolvedTypes = new ConcurrentDictionary<string, Type>();

        [ThreadStatic]
        internal static int LoadingDepth;

        /// <summary>Reads the file on the first open of the path in this process.</summary>
        public void EnsureLoaded(RealmConfiguration config, Realm realm)
        {
            if (_loaded)
            {
                return;
            }

            lock (Sync)
            {
                if (_loaded || _loadingThread == Environment.CurrentManagedThreadId)
                {
                    return;
                }

                _loadingThread = Environment.CurrentManagedThreadId;
                LoadingDepth++;
                try
                {
                    Load(realm);
                    _loaded = true;
                }
                catch (Exception e)
                {
                    _tables.Clear();
                    _tablesByName.Clear();
                    // When ShouldDeleteIfMigrationNeeded is set, content that cannot be parsed is
                    // renamed to a file ending in .unreadable and the store starts empty, while IO
                    // and access errors always throw. Realm itself deletes the file with this
                    // option, and only when the schema needs a migration.
                    if (e is IOException || e is UnauthorizedAccessException || !config.ShouldDeleteIfMigrationNeeded)
                    {
                        throw new RealmFileAccessErrorException($"Cannot read the realm file {Path}: {e.Message}", e);
                    }

                    // Unreadable content: keep the file for inspection and start empty.
                    var aside = Path + ".unreadable";
                    try
                    {
                        if (File.Exists(aside))
                        {
                            File.Delete(aside);
                        }

                        File.Move(Path, aside);
                    }
                    catch (Exception moveError)
                    {
                        throw new RealmFileAccessErrorException($"Cannot read the realm file {Path}: {e.Message}", moveError);
                    }

                    Console.Error.WriteLine($"Realm stand-in: {Path} could not be read ({e.Message}); moved to {aside}, starting empty.");
                    _loaded = true;
                }
                finally
                {
                    LoadingDepth--;
                    _loadingThread = 0;
                }
            }
        }

        /// <summary>Deletes the database file (and a left-over temporary file).</summary>
        public static void DeleteFiles(string path)
        {
            foreach (var file in new[] { path, path + ".tmp" })
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        // ------------------------------------------------------------------ save

        /// <summary>Writes every stored object; called under <see cref="Sync"/> at commit.</summary>
        private void Save()
        {
            Exception last = null;
            for (var attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    WriteFile();
                    return;
                }
                catch (InvalidOperationException e)
                {
                    // A list changed by another thread while it was written; try again.
                    last = e;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    throw new RealmFileAccessErrorException($"Cannot write the realm file {Path}: {e.Message}", e);
                }
            }

            throw new RealmFileAccessErrorException($"Cannot write the realm file {Path}: {last?.Message}", last);
        }

        private void WriteFile()
        {
            // Classes with no objects are left out of the file, so nothing about them survives a
            // reload. A Realm file keeps the schema of every class, even an empty one.
            var tables = _tables.Values.Where(t => t.Items.Count > 0).ToList();
            var ids = new Dictionary<object, int>(ReferenceComparer.Instance);
            foreach (var item in tables.SelectMany(t => t.Items))
            {
                ids[item] = ids.Count;
            }

            var temp = Path + ".tmp";
            using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var text = new StreamWriter(stream, new UTF8Encoding(false)))
            using (var writer = new JsonTextWriter(text) { Formatting = Formatting.None })
            {
                writer.WriteStartObject();
                writer.WritePropertyName("format");
                writer.WriteValue(FormatName);
                writer.WritePropertyName("version");
                writer.WriteValue(FormatVersion);
                writer.WritePropertyName("classes");
                writer.WriteStartArray();
                foreach (var table in tables)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("name");
                    writer.WriteValue(table.Model.Name);
                    writer.WritePropertyName("type");
                    writer.WriteValue(table.Model.Type.FullName + ", " + table.Model.Type.Assembly.GetName().Name);
                    writer.WritePropertyName("objects");
                    writer.WriteStartArray();
                    foreach (var item in table.Items)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("$id");
                        writer.WriteValue(ids[item]);
                        foreach (var property in table.Model.Properties)
                        {
                            object value;
                            try
                            {
                                value = property.Get(item);
                            }
                            catch (Exception)
                            {
                                // A getter that fails is saved as null (its value is lost).
                                value = null;
                            }

                            writer.WritePropertyName(property.Name);
                            switch (property.Kind)
                            {
                                case PropertyKind.Value:
                                    WriteScalar(writer, value);
                                    break;
                                case PropertyKind.Link:
                                    WriteLink(writer, value as RealmObjectBase, ids);
                                    break;
                                default:
                                    writer.WriteStartArray();
                                    if (value is IEnumerable list)
                                    {
                                        foreach (var entry in list.Cast<object>().ToArray())
                                        {
                                            if (property.ElementIsObject)
                                            {
                                                var id = IdOf(entry as RealmObjectBase, ids);
                                                if (id != null)
                                                {
                                                    WriteRef(writer, id.Value);
                                                }
                                            }
                                            else
                                            {
                                                WriteScalar(writer, entry);
                                            }
                                        }
                                    }

                                    writer.WriteEndArray();
                                    break;
                            }
                        }

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            if (File.Exists(Path))
            {
                File.Replace(temp, Path, null);
            }
            else
            {
                File.Move(temp, Path);
            }
        }

        /// <summary>The id of the stored object a link means (an earlier instance means the stored one).</summary>
        private int? IdOf(RealmObjectBase target, Dictionary<object, int> ids)
        {
            if (target == null || target.Removed)
            {
                return null;
            }

            if (ids.TryGetValue(target, out var id))
            {
                return id;
            }

            var model = ClassModel.For(target.GetType());
            if (model.PrimaryKey != null && _tables.TryGetValue(model.Type, out var table))
            {
                var stored = table.FindByKey(model.KeyOf(target));
                if (stored != null && ids.TryGetValue(stored, out id))
                {
                    return id;
                }
            }

            return null;
        }

        private void WriteLink(JsonWriter writer, RealmObjectBase target, Dictionary<object, int> ids)
        {
            var id = IdOf(target, ids);
            if (id == null)
            {
                writer.WriteNull();
            }
            else
            {
                WriteRef(writer, id.Value);
            }
        }

        private static void WriteRef(JsonWriter writer, int id)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("$ref");
            writer.WriteValue(id);
            writer.WriteEndObject();
        }

        private static void WriteScalar(JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNull();
                    break;
                case string s:
                    writer.WriteValue(s);
                    break;
                case bool b:
                    writer.WriteValue(b);
                    break;
                case DateTimeOffset dto:
                    // The round-trip "o" format keeps the original offset, so a reloaded
                    // DateTimeOffset comes back with the offset it was saved with. Realm stores
                    // the instant and returns it in UTC, with an offset of zero.
                    writer.WriteValue(dto.ToString("o", CultureInfo.InvariantCulture));
                    break;
                case DateTime dt:
                    writer.WriteValue(dt.ToString("o", CultureInfo.InvariantCulture));
                    break;
                case Guid g:
                    writer.WriteValue(g.ToString());
                    break;
                case byte[] bytes:
                    writer.WriteValue(Convert.ToBase64String(bytes));
                    break;
                case float f:
                    writer.WriteValue(f);
                    break;
                case double d:
                    writer.WriteValue(d);
                    break;
                case decimal m:
                    writer.WriteValue(m);
                    break;
                case char c:
                    writer.WriteValue(c.ToString());
                    break;
                case ulong u:
                    writer.WriteValue(u);
                    break;
                default:
                    writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        // ------------------------------------------------------------------ load

        private void Load(Realm realm)
        {
            if (!File.Exists(Path))
            {
                return;
            }

            JObject root;
            using (var text = new StreamReader(Path, Encoding.UTF8))
            using (var reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }

            if ((string)root["format"] != FormatName || !(root["classes"] is JArray classes))
            {
                throw new InvalidDataException("The file is not a store of this Realm stand-in.");
            }

            var objects = new Dictionary<int, RealmObjectBase>();
            var pending = new List<KeyValuePair<RealmObjectBase, JObject>>();

            // 1. Create an instance for every object whose class still exists.
            foreach (var entry in classes.OfType<JObject>())
            {
                var type = ResolveType((string)entry["name"], (string)entry["type"]);
                if (type == null || !(entry["objects"] is JArray list))
                {
                    continue;
                }

                foreach (var data in list.OfType<JObject>())
                {
                    RealmObjectBase instance;
                    try
                    {
                        instance = (RealmObjectBase)Activator.CreateInstance(type, true);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    var id = data["$id"];
                    if (id != null && id.Type == JTokenType.Integer)
                    {
                        objects[(int)id] = instance;
                    }

                    pending.Add(new KeyValuePair<RealmObjectBase, JObject>(instance, data));
                }
            }

            // 2. Fill in the properties.
            foreach (var pair in pending)
            {
                var model = ClassModel.For(pair.Key.GetType());
                foreach (var property in model.Properties)
                {
                    var token = pair.Value[property.Name];
                    if (token == null)
                    {
                        continue;
                    }

                    try
                    {
                        Fill(pair.Key, property, token, objects);
                    }
                    catch (Exception)
                    {
                        // A property whose type changed keeps its default.
                    }
                }
            }

            // 3. Store them (a second object with a key already taken stays only where it is linked).
            foreach (var pair in pending)
            {
                Register(pair.Key, realm);
            }
        }

        private static void Fill(RealmObjectBase target, PersistedProperty property, JToken token, Dictionary<int, RealmObjectBase> objects)
        {
            switch (property.Kind)
            {
                case PropertyKind.Value:
                    var value = ToValue(token, property.ElementType);
                    if (value != null || !property.ElementType.IsValueType || Nullable.GetUnderlyingType(property.ElementType) != null)
                    {
                        property.Set(target, value);
                    }

                    break;

                case PropertyKind.Link:
                    var linked = ToLink(token, objects);
                    property.Set(target, linked != null && property.ElementType.IsInstanceOfType(linked) ? linked : null);
                    break;

                default:
                    if (!(token is JArray array))
                    {
                        return;
                    }

                    var list = property.GetList(target);
                    if (list == null && property.CanSet)
                    {
                        var listType = property.Info.PropertyType.IsInterface || property.Info.PropertyType.IsAbstract
                            ? typeof(List<>).MakeGenericType(property.ElementType)
                            : property.Info.PropertyType;
                        property.Set(target, Activator.CreateInstance(listType));
                        list = property.GetList(target);
                    }

                    if (list == null)
                    {
                        return;
                    }

                    list.Clear();
                    foreach (var item in array)
                    {
                        try
                        {
                            if (property.ElementIsObject)
                            {
                                var element = ToLink(item, objects);
                                if (element != null && property.ElementType.IsInstanceOfType(element))
                                {
                                    list.Add(element);
                                }
                            }
                            else
                            {
                                var element = ToValue(item, property.ElementType);
                                if (element != null || !property.ElementType.IsValueType || Nullable.GetUnderlyingType(property.ElementType) != null)
                                {
                                    list.Add(element);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // An entry that no longer fits is dropped.
                        }
                    }

                    break;
            }
        }

        private static RealmObjectBase ToLink(JToken token, Dictionary<int, RealmObjectBase> objects)
        {
            var reference = (token as JObject)?["$ref"];
            return reference != null && reference.Type == JTokenType.Integer && objects.TryGetValue((int)reference, out var target)
                ? target
                : null;
        }

        private static object ToValue(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            var value = ((JValue)token).Value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (target == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (target == typeof(DateTime))
            {
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (target == typeof(Guid))
            {
                return Guid.Parse((string)value);
            }

            if (target == typeof(byte[]))
            {
                return Convert.FromBase64String((string)value);
            }

            if ((target == typeof(double) || target == typeof(float)) && value is string text)
            {
                value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>The class saved under the name, or null if it no longer exists.</summary>
        private static Type ResolveType(string name, string typeName)
        {
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            return ResolvedTypes.GetOrAdd(name + "|" + typeName, _ =>
            {
                bool Fits(Type t) => t != null && !t.IsAbstract && typeof(RealmObjectBase).IsAssignableFrom(t);

                Type found = null;
                if (!string.IsNullOrEmpty(typeName))
                {
                    try
                    {
                        found = Type.GetType(typeName, false);
                    }
                    catch (Exception)
                    {
                        found = null;
                    }

                    if (Fits(found))
                    {
                        return found;
                    }
                }

                var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
                var fullName = typeName?.Split(',')[0].Trim();
                foreach (var assembly in assemblies)
                {
                    try
                    {
                        found = string.IsNullOrEmpty(fullName) ? null : assembly.GetType(fullName, false);
                    }
                    catch (Exception)
                    {
                        found = null;
                    }

                    if (Fits(found))
                    {
                        return found;
                    }
                }

                var byName = assemblies.SelectMany(LoadableTypes).Where(t => Fits(t) && t.Name == name).ToList();
                return byName.Count == 1 ? byName[0] : null;
            });
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Type>();
            }
        }
    }
}
