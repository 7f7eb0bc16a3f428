// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Realms.Exceptions;
using Realms.Schema;

namespace Realms
{
    /// <summary>
    /// The objects of one database path, shared by every Realm instance and thread of the
    /// process. <see cref="Sync"/> guards the tables; a gate lets one write transaction run at a
    /// time. Writes change the tables directly; a rollback puts back the table contents as they
    /// were when the transaction first touched them (property values set on objects are not
    /// undone). A commit links in objects that became reachable, drops links to removed objects
    /// and saves everything to the file.
    /// </summary>
    internal sealed partial class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>(StringComparer.Ordinal);

        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly Dictionary<Type, ClassTable> _tables = new Dictionary<Type, ClassTable>();
        private readonly Dictionary<string, ClassTable> _tablesByName = new Dictionary<string, ClassTable>(StringComparer.Ordinal);
        private readonly List<ClassTable> _touched = new List<ClassTable>();
        private volatile bool _loaded;
        private int _loadingThread;
        private int _writerThread;

        private RealmStore(string path)
        {
            Path = path;
        }

        /// <summary>Guards the tables and the book-keeping fields of the stored objects.</summary>
        public object Sync { get; } = new object();

        public string Path { get; }

        public static RealmStore Get(string path)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out var store))
                {
                    store = new RealmStore(path);
                    Stores.Add(path, store);
                }

                return store;
            }
        }

        public static RealmStore Find(string path)
        {
            lock (Stores)
            {
                return Stores.TryGetValue(path, out var store) ? store : null;
            }
        }

        // ------------------------------------------------------------------ transactions

        public bool InWriteOnThisThread => Volatile.Read(ref _writerThread) == Environment.CurrentManagedThreadId;

        public void BeginWrite()
        {
            if (InWriteOnThisThread)
            {
                throw new RealmInvalidTransactionException("The Realm is already in a write transaction on this thread.");
            }

            _gate.Wait();
            Volatile.Write(ref _writerThread, Environment.CurrentManagedThreadId);
        }

        public void Commit(Realm realm)
        {
            try
            {
                lock (Sync)
                {
                    ForgetSnapshots();
                    if (_loadingThread != 0)
                    {
                        return;
                    }

                    SyncAliases();
                    Sweep(realm);
                    Save();
                }
            }
            finally
            {
                EndWrite();
            }
        }

        public void Rollback()
        {
            try
            {
                lock (Sync)
                {
                    foreach (var table in _touched)
                    {
                        var kept = new HashSet<object>(table.Snapshot, ReferenceComparer.Instance);
                        foreach (var item in table.Items)
                        {
                            if (!kept.Contains(item) && item.StoredIn == this)
                            {
                                item.StoredIn = null;
                            }
                        }

                        foreach (var item in table.Snapshot)
                        {
                            item.StoredIn = this;
                            SetRemoved(item, false);
                        }

                        table.Items.Clear();
                        table.Items.AddRange(table.Snapshot);
                        table.RebuildIndex();
                    }

                    ForgetSnapshots();
                }
            }
            finally
            {
                EndWrite();
            }
        }

        private void EndWrite()
        {
            Volatile.Write(ref _writerThread, 0);
            _gate.Release();
        }

        private void ForgetSnapshots()
        {
            foreach (var table in _touched)
            {
                table.Snapshot = null;
            }

            _touched.Clear();
        }

        private void RequireWrite()
        {
            if (!InWriteOnThisThread)
            {
                throw new RealmInvalidTransactionException(
                    "Cannot modify managed objects outside a write transaction (use Write, WriteAsync or BeginWrite).");
            }
        }

        private void Touch(ClassTable table)
        {
            if (table.Snapshot == null)
            {
                table.Snapshot = new List<RealmObjectBase>(table.Items);
                _touched.Add(table);
            }
        }

        // ------------------------------------------------------------------ reads

        /// <summary>A copy of the current objects of the class (and of subclasses when T is a base).</summary>
        public RealmObjectBase[] Snapshot(Type type)
        {
            lock (Sync)
            {
                if (_tables.TryGetValue(type, out var table))
                {
                    return table.Items.ToArray();
                }

                if (!type.IsAbstract)
                {
                    return Array.Empty<RealmObjectBase>();
                }

                return _tables.Values.Where(t => type.IsAssignableFrom(t.Model.Type)).SelectMany(t => t.Items).ToArray();
            }
        }

        public RealmObjectBase[] Snapshot(string className)
        {
            lock (Sync)
            {
                return _tablesByName.TryGetValue(className, out var table) ? table.Items.ToArray() : Array.Empty<RealmObjectBase>();
            }
        }

        public RealmObjectBase Find(Type type, string key)
        {
            var model = ClassModel.For(type);
            if (model.PrimaryKey == null)
            {
                throw new RealmClassLacksPrimaryKeyException($"The class {model.Name} has no [PrimaryKey] property.");
            }

            var normalised = model.KeyFromString(key);
            if (normalised == null)
            {
                return null;
            }

            lock (Sync)
            {
                return _tables.TryGetValue(type, out var table) ? table.FindByKey(normalised) : null;
            }
        }

        public RealmObjectBase Find(string className, string key)
        {
            ClassTable table;
            lock (Sync)
            {
                _tablesByName.TryGetValue(className, out table);
            }

            return table == null ? null : Find(table.Model.Type, key);
        }

        // ------------------------------------------------------------------ writes

        /// <summary>
        /// Adds the object and every object reachable from it through links and lists. Objects
        /// already stored are left as they are. A new object whose primary key is taken replaces
        /// the stored one when <paramref name="update"/> is true (the replaced instance gets the
        /// new values and still counts as that object), else nothing is added and RealmException
        /// is thrown.
        /// </summary>
        public void Add(RealmObjectBase root, bool update, Realm realm)
        {
            RequireWrite();
            lock (Sync)
            {
                // Everything reachable; objects removed earlier are not brought back through a
                // link (Realm would have unlinked them), only when passed directly.
                var graph = new List<RealmObjectBase>();
                var visited = new HashSet<object>(ReferenceComparer.Instance);
                var stack = new Stack<RealmObjectBase>();
                stack.Push(root);
                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    if (!visited.Add(current))
                    {
                        continue;
                    }

                    if (current.StoredIn != null && current.StoredIn != this)
                    {
                        throw new RealmException($"The {current.GetType().Name} object belongs to another realm.");
                    }

                    graph.Add(current);
                    foreach (var child in Children(current))
                    {
                        if (!child.Removed)
                        {
                            stack.Push(child);
                        }
                    }
                }

                // An earlier instance of a replaced object counts as stored, like the object itself.
                var fresh = graph.Where(o => Resolve(o) == null).ToList();

                // Check the keys first, so that a duplicate adds nothing.
                if (!update)
                {
                    var claimed = new HashSet<Tuple<Type, object>>();
                    foreach (var item in fresh)
                    {
                        var model = ClassModel.For(item.GetType());
                        if (model.PrimaryKey == null)
                        {
                            continue;
                        }

                        var key = model.KeyOf(item);
                        var existing = _tables.TryGetValue(model.Type, out var table) ? table.FindByKey(key) : null;
                        if ((existing != null && existing != item) || !claimed.Add(Tuple.Create(model.Type, key)))
                        {
                            throw new RealmException(
                                $"An object of class {model.Name} with primary key '{model.PrimaryKey.Get(item)}' already exists.");
                        }
                    }
                }

                var replaced = new List<RealmObjectBase>();
                foreach (var item in fresh)
                {
                    var table = TableFor(item.GetType());
                    Touch(table);
                    var existing = table.Model.PrimaryKey == null ? null : table.FindByKey(table.Model.KeyOf(item));
                    if (existing != null && existing != item)
                    {
                        table.Replace(existing, item);
                        existing.StoredIn = null;
                        item.Aliases = MergeAliases(existing, item);
                        existing.Aliases = null;
                        existing.AliasBaseline = null;
                        replaced.Add(item);
                    }
                    else
                    {
                        table.Insert(item);
                    }

                    item.StoredIn = this;
                    item.OwnerRealm = realm;
                    item.EverStored = true;
                    item.Removed = false;
                }

                foreach (var item in replaced)
                {
                    CopyToAliases(item);
                }
            }
        }

        /// <summary>
        /// Removes the object (or, for an earlier instance of a replaced object, the stored one
        /// with its key). An object never added is only marked removed, so that a commit drops
        /// the links to it.
        /// </summary>
        public void Remove(RealmObjectBase item)
        {
            RequireWrite();
            lock (Sync)
            {
                var stored = Resolve(item);
                if (stored == null)
                {
                    if (item.Removed)
                    {
                        throw new RealmInvalidObjectException(
                            $"The {item.GetType().Name} object has already been removed from the realm.");
                    }

                    item.Removed = true;
                    return;
                }

                var table = TableFor(stored.GetType());
                Touch(table);
                table.RemoveAll(new HashSet<object>(ReferenceComparer.Instance) { stored });
                Forget(stored);
                item.Removed = true;
            }
        }

        public void RemoveRange(IEnumerable<RealmObjectBase> items)
        {
            RequireWrite();
            lock (Sync)
            {
                var byTable = new Dictionary<ClassTable, HashSet<object>>();
                foreach (var item in items)
                {
                    var stored = Resolve(item);
                    item.Removed = true;
                    if (stored == null)
                    {
                        continue;
                    }

                    var table = TableFor(stored.GetType());
                    if (!byTable.TryGetValue(table, out var set))
                    {
                        byTable.Add(table, set = new HashSet<object>(ReferenceComparer.Instance));
                    }

                    set.Add(stored);
                }

                foreach (var pair in byTable)
                {
                    Touch(pair.Key);
                    pair.Key.RemoveAll(pair.Value);
                    foreach (RealmObjectBase stored in pair.Value)
                    {
                        Forget(stored);
                    }
                }
            }
        }

        /// <summary>Removes every object of the type (of all types when <paramref name="type"/> is null).</summary>
        public void RemoveAll(Type type)
        {
            RequireWrite();
            lock (Sync)
            {
                foreach (var table in _tables.Values.Where(t => type == null || t.Model.Type == type || (type.IsAbstract && type.IsAssignableFrom(t.Model.Type))).ToList())
                {
                    Touch(table);
                    foreach (var item in table.Items)
                    {
                        Forget(item);
                    }

                    table.Clear();
                }
            }
        }

        /// <summary>Empties the store (the file is deleted by the caller).</summary>
        public void DeleteAll()
        {
            lock (Sync)
            {
                foreach (var table in _tables.Values)
                {
                    foreach (var item in table.Items)
                    {
                        Forget(item);
                    }

                    table.Clear();
                    table.Snapshot = null;
                }

                _tables.Clear();
                _tablesByName.Clear();
                _touched.Clear();
                _loaded = true;
            }
        }

        // ------------------------------------------------------------------ helpers

        private ClassTable TableFor(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
            {
                table = new ClassTable(ClassModel.For(type), this);
                _tables.Add(type, table);
                _tablesByName[table.Model.Name] = table;
            }

            return table;
        }

        /// <summary>The stored object the given instance stands for, or null.</summary>
        private RealmObjectBase Resolve(RealmObjectBase item)
        {
            if (item.StoredIn == this)
            {
                return item;
            }

            if (item.Removed || !item.EverStored)
            {
                return null;
            }

            var model = ClassModel.For(item.GetType());
            if (model.PrimaryKey == null || !_tables.TryGetValue(model.Type, out var table))
            {
                return null;
            }

            var stored = table.FindByKey(model.KeyOf(item));
            return stored != null && stored.Aliases != null && stored.Aliases.Any(a => a.TryGetTarget(out var t) && t == item)
                ? stored
                : null;
        }

        /// <summary>Marks a stored object and its earlier instances removed.</summary>
        private void Forget(RealmObjectBase item)
        {
            item.StoredIn = null;
            SetRemoved(item, true);
        }

        private static void SetRemoved(RealmObjectBase item, bool removed)
        {
            item.Removed = removed;
            if (item.Aliases != null)
            {
                foreach (var alias in item.Aliases)
                {
                    if (alias.TryGetTarget(out var target))
                    {
                        target.Removed = removed;
                    }
                }
            }
        }

        private static List<WeakReference<RealmObjectBase>> MergeAliases(RealmObjectBase replaced, RealmObjectBase replacement)
        {
            var result = new List<WeakReference<RealmObjectBase>> { new WeakReference<RealmObjectBase>(replaced) };
            foreach (var list in new[] { replaced.Aliases, replacement.Aliases })
            {
                if (list == null)
                {
                    continue;
                }

                foreach (var alias in list)
                {
                    if (alias.TryGetTarget(out var target) && target != replacement && target != replaced)
                    {
                        result.Add(alias);
                    }
                }
            }

            return result;
        }

        /// <summary>Gives the earlier instances of a replaced object the values of the new one.</summary>
        private static void CopyToAliases(RealmObjectBase source)
        {
            var model = ClassModel.For(source.GetType());
            var values = Capture(model, source);
            foreach (var target in LiveAliases(source))
            {
                for (var i = 0; i < model.Properties.Count; i++)
                {
                    var property = model.Properties[i];
                    if (!Same(property, CaptureOne(property, target), values[i]))
                    {
                        Apply(property, target, values[i]);
                    }
                }
            }

            source.AliasBaseline = values;
        }

        /// <summary>
        /// At commit: a stored object and its earlier instances (see <see cref="Add"/>) stand for
        /// one object, so a property changed on any of them since the last commit is given to all
        /// of them (the stored instance wins if both changed it).
        /// </summary>
        private void SyncAliases()
        {
            foreach (var stored in _tables.Values.SelectMany(t => t.Items).Where(o => o.Aliases != null).ToList())
            {
                var aliases = LiveAliases(stored);
                if (aliases.Count == 0)
                {
                    stored.Aliases = null;
                    stored.AliasBaseline = null;
                    continue;
                }

                var model = ClassModel.For(stored.GetType());
                var baseline = stored.AliasBaseline ?? Capture(model, stored);
                var instances = new[] { stored }.Concat(aliases).ToList();
                for (var i = 0; i < model.Properties.Count; i++)
                {
                    var property = model.Properties[i];
                    var current = instances.Select(o => CaptureOne(property, o)).ToList();
                    var changed = current.FindIndex(v => !Same(property, v, baseline[i]));
                    if (changed < 0)
                    {
                        continue;
                    }

                    for (var k = 0; k < instances.Count; k++)
                    {
                        if (!Same(property, current[k], current[changed]))
                        {
                            Apply(property, instances[k], current[changed]);
                        }
                    }
                }

                stored.AliasBaseline = Capture(model, stored);
            }
        }

        private static List<RealmObjectBase> LiveAliases(RealmObjectBase stored)
        {
            var result = new List<RealmObjectBase>();
            if (stored.Aliases == null)
            {
                return result;
            }

            stored.Aliases.RemoveAll(a => !a.TryGetTarget(out _));
            foreach (var alias in stored.Aliases)
            {
                if (alias.TryGetTarget(out var target) && target != stored && target.GetType() == stored.GetType())
                {
                    result.Add(target);
                }
            }

            return result;
        }

        private static object[] Capture(ClassModel model, RealmObjectBase item) =>
            model.Properties.Select(p => CaptureOne(p, item)).ToArray();

        /// <summary>The value of a property; for a list, a copy of its items.</summary>
        private static object CaptureOne(PersistedProperty property, RealmObjectBase item)
        {
            try
            {
                if (property.Kind == PropertyKind.List)
                {
                    return property.GetList(item)?.Cast<object>().ToArray();
                }

                return property.Get(item);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool Same(PersistedProperty property, object a, object b)
        {
            if (property.Kind == PropertyKind.Link)
            {
                return ReferenceEquals(a, b);
            }

            if (property.Kind != PropertyKind.List)
            {
                return Equals(a, b);
            }

            if (!(a is object[] left) || !(b is object[] right))
            {
                return ReferenceEquals(a, b);
            }

            if (left.Length != right.Length)
            {
                return false;
            }

            for (var i = 0; i < left.Length; i++)
            {
                if (property.ElementIsObject ? !ReferenceEquals(left[i], right[i]) : !Equals(left[i], right[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private static void Apply(PersistedProperty property, RealmObjectBase target, object value)
        {
            try
            {
                if (property.Kind == PropertyKind.List)
                {
                    var list = property.GetList(target);
                    if (list == null || !(value is object[] items))
                    {
                        return;
                    }

                    list.Clear();
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                }
                else if (property.CanSet)
                {
                    property.Set(target, value);
                }
            }
            catch (Exception)
            {
                // A property the object refuses keeps its old value.
            }
        }

        /// <summary>The objects an object links to directly (links and list items).</summary>
        private static IEnumerable<RealmObjectBase> Children(RealmObjectBase item)
        {
            foreach (var property in ClassModel.For(item.GetType()).Properties)
            {
                if (property.Kind == PropertyKind.Link)
                {
                    if (property.Get(item) is RealmObjectBase child)
                    {
                        yield return child;
                    }
                }
                else if (property.Kind == PropertyKind.List && property.ElementIsObject)
                {
                    var list = property.GetList(item);
                    if (list == null)
                    {
                        continue;
                    }

                    foreach (var child in list.OfType<RealmObjectBase>().ToArray())
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// At commit: objects that became reachable from stored ones are stored too (unless their
        /// key is taken), and links and list entries pointing at removed objects are dropped, as
        /// Realm does when an object is deleted.
        /// </summary>
        private void Sweep(Realm realm)
        {
            var queue = new Queue<RealmObjectBase>(_tables.Values.SelectMany(t => t.Items));
            var visited = new HashSet<object>(ReferenceComparer.Instance);
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (!visited.Add(item))
                {
                    continue;
                }

                foreach (var property in ClassModel.For(item.GetType()).Properties)
                {
                    try
                    {
                        if (property.Kind == PropertyKind.Link)
                        {
                            if (!(property.Get(item) is RealmObjectBase child))
                            {
                                continue;
                            }

                            if (child.Removed)
                            {
                                property.Set(item, null);
                                continue;
                            }

                            Register(child, realm);
                            queue.Enqueue(child);
                        }
                        else if (property.Kind == PropertyKind.List && property.ElementIsObject)
                        {
                            var list = property.GetList(item);
                            if (list == null)
                            {
                                continue;
                            }

                            for (var i = list.Count - 1; i >= 0; i--)
                            {
                                if (!(list[i] is RealmObjectBase child))
                                {
                                    continue;
                                }

                                if (child.Removed)
                                {
                                    list.RemoveAt(i);
                                    continue;
                                }

                                Register(child, realm);
                                queue.Enqueue(child);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A property the object refuses is left as it is.
                    }
                }
            }
        }

        /// <summary>Stores an object found through a link, unless it is stored or its key is taken.</summary>
        private bool Register(RealmObjectBase item, Realm realm)
        {
            if (item.StoredIn != null)
            {
                return false;
            }

            var table = TableFor(item.GetType());
            if (table.Model.PrimaryKey != null && table.FindByKey(table.Model.KeyOf(item)) != null)
            {
                return false;
            }

            table.Insert(item);
            item.StoredIn = this;
            item.OwnerRealm = item.OwnerRealm ?? realm;
            item.EverStored = true;
            item.Removed = false;
            return true;
        }

        /// <summary>The objects of one class in insertion order, with an index on the primary key.</summary>
        private sealed class ClassTable
        {
            private readonly RealmStore _store;
            private readonly Dictionary<object, RealmObjectBase> _byKey;

            public ClassTable(ClassModel model, RealmStore store)
            {
                Model = model;
                _store = store;
                if (model.PrimaryKey != null)
                {
                    _byKey = new Dictionary<object, RealmObjectBase>();
                }
            }

            public ClassModel Model { get; }

            public List<RealmObjectBase> Items { get; } = new List<RealmObjectBase>();

            /// <summary>The items as they were when the running transaction first changed the table.</summary>
            public List<RealmObjectBase> Snapshot { get; set; }

            public RealmObjectBase FindByKey(object key)
            {
                if (_byKey == null)
                {
                    return null;
                }

                for (var attempt = 0; attempt < 2; attempt++)
                {
                    if (!_byKey.TryGetValue(key, out var found))
                    {
                        return null;
                    }

                    // The app can still change a key on a stored object (Realm would refuse);
                    // then the index is rebuilt.
                    if (found.StoredIn == _store && Equals(Model.KeyOf(found), key))
                    {
                        return found;
                    }

                    RebuildIndex();
                }

                return null;
            }

            public void Insert(RealmObjectBase item)
            {
                Items.Add(item);
                if (_byKey != null)
                {
                    _byKey[Model.KeyOf(item)] = item;
                }
            }

            public void Replace(RealmObjectBase existing, RealmObjectBase replacement)
            {
                var index = IndexOf(existing);
                if (index >= 0)
                {
                    Items[index] = replacement;
                }
                else
                {
                    Items.Add(replacement);
                }

                _byKey[Model.KeyOf(replacement)] = replacement;
            }

            public void RemoveAll(HashSet<object> items)
            {
                Items.RemoveAll(items.Contains);
                RebuildIndex();
            }

            public void Clear()
            {
                Items.Clear();
                _byKey?.Clear();
            }

            public void RebuildIndex()
            {
                if (_byKey == null)
                {
                    return;
                }

                _byKey.Clear();
                foreach (var item in Items)
                {
                    _byKey[Model.KeyOf(item)] = item;
                }
            }

            private int IndexOf(RealmObjectBase item)
            {
                for (var i = 0; i < Items.Count; i++)
                {
                    if (ReferenceEquals(Items[i], item))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }
    }
}
