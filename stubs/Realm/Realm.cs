// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Realms.Exceptions;

namespace Realms
{
    /// <summary>
    /// A handle on the store of one database path. Every instance of the same path sees the same
    /// objects; closing an instance (Dispose) affects that instance only. Changes (Add, Remove,
    /// RemoveAll, RemoveRange) need a write transaction on the calling thread: Write, WriteAsync
    /// or BeginWrite + Commit. A commit saves the store to <see cref="RealmConfiguration.DatabasePath"/>.
    /// </summary>
    public class Realm : IDisposable
    {
        private readonly RealmStore _store;

        private Realm(RealmConfiguration config, RealmStore store)
        {
            Config = config;
            _store = store;
            DynamicApi = new RealmDynamicApi(this);
        }

        public RealmConfiguration Config { get; }

        public bool IsClosed { get; private set; }

        /// <summary>True while the calling thread holds the write transaction of this store.</summary>
        public bool IsInTransaction => !IsClosed && _store.InWriteOnThisThread;

        /// <summary>Access by class name (the CLR type's Name).</summary>
        public RealmDynamicApi DynamicApi { get; }

        internal RealmStore Store => _store;

        /// <summary>Opens the realm; the file is read on the first open of its path in the process.</summary>
        public static Realm GetInstance(RealmConfiguration config)
        {
            config = config ?? new RealmConfiguration();
            var store = RealmStore.Get(config.DatabasePath);
            var realm = new Realm(config, store);
            store.EnsureLoaded(config, realm);
            return realm;
        }

        /// <summary>Deletes the database file and empties the objects of that path in this process.</summary>
        public static void DeleteRealm(RealmConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            RealmStore.Find(configuration.DatabasePath)?.DeleteAll();
            RealmStore.DeleteFiles(configuration.DatabasePath);
        }

        /// <summary>
        /// All objects of the class. The query is live: every enumeration sees the objects stored
        /// at that moment.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObjectBase
        {
            EnsureOpen();
            var store = _store;
            return Live<T>(() => store.Snapshot(typeof(T)));
        }

        /// <summary>The object with the given primary key, or null.</summary>
        public T Find<T>(string primaryKey) where T : RealmObjectBase
        {
            EnsureOpen();
            return (T)_store.Find(typeof(T), primaryKey);
        }

        /// <summary>
        /// Stores the object together with the objects it links to. With <paramref name="update"/>
        /// an object whose primary key is already stored replaces the stored one; without it, that
        /// throws <see cref="RealmException"/>. Returns the object passed in.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObjectBase
        {
            EnsureOpen();
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            _store.Add(obj, update, this);
            return obj;
        }

        /// <summary>Removes the object (not the objects it links to); it reports IsValid false afterwards.</summary>
        public void Remove(RealmObjectBase obj)
        {
            EnsureOpen();
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            _store.Remove(obj);
        }

        /// <summary>Removes every object the query returns at this moment.</summary>
        public void RemoveRange<T>(IQueryable<T> range) where T : RealmObjectBase
        {
            EnsureOpen();
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            var items = range.ToList();
            _store.RemoveRange(items);
        }

        public void RemoveAll<T>() where T : RealmObjectBase
        {
            EnsureOpen();
            _store.RemoveAll(typeof(T));
        }

        /// <summary>Removes every object of every class.</summary>
        public void RemoveAll()
        {
            EnsureOpen();
            _store.RemoveAll(null);
        }

        /// <summary>Runs the action in a write transaction and commits it; an exception rolls it back.</summary>
        public void Write(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>Runs the action in a write transaction on a worker thread, with its own instance.</summary>
        public Task WriteAsync(Action<Realm> action)
        {
            EnsureOpen();
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var config = Config;
            return Task.Run(() =>
            {
                using (var realm = GetInstance(config))
                {
                    realm.Write(() => action(realm));
                }
            });
        }

        /// <summary>
        /// Starts a write transaction on the calling thread (waiting while another thread writes).
        /// Commit saves it; Dispose without Commit rolls it back.
        /// </summary>
        public Transaction BeginWrite()
        {
            EnsureOpen();
            _store.BeginWrite();
            return new Transaction(this);
        }

        /// <summary>Nothing to do: every instance already sees the latest state. Returns false.</summary>
        public bool Refresh()
        {
            EnsureOpen();
            return false;
        }

        /// <summary>Closes this instance; objects and other instances are unaffected.</summary>
        public void Dispose()
        {
            IsClosed = true;
        }

        private void EnsureOpen()
        {
            if (IsClosed)
            {
                throw new ObjectDisposedException(nameof(Realm), "This Realm instance has been closed.");
            }
        }

        /// <summary>A sequence that takes a fresh copy of the stored objects on every enumeration.</summary>
        private sealed class LiveObjects<T> : IEnumerable<T>
        {
            private readonly Func<RealmObjectBase[]> _read;

            public LiveObjects(Func<RealmObjectBase[]> read)
            {
                _read = read;
            }

            public IEnumerator<T> GetEnumerator() => _read().OfType<T>().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        internal static IQueryable<T> Live<T>(Func<RealmObjectBase[]> read) => new LiveObjects<T>(read).AsQueryable();
    }

    /// <summary>A write transaction begun with <see cref="Realm.BeginWrite"/>.</summary>
    public class Transaction : IDisposable
    {
        private Realm _realm;

        internal Transaction(Realm realm)
        {
            _realm = realm;
        }

        /// <summary>Keeps the changes and saves the store to its file.</summary>
        public void Commit()
        {
            var realm = _realm ?? throw new RealmInvalidTransactionException("The transaction has already been committed or rolled back.");
            _realm = null;
            realm.Store.Commit(realm);
        }

        /// <summary>Rolls the transaction back unless it was committed.</summary>
        public void Dispose()
        {
            var realm = _realm;
            _realm = null;
            realm?.Store.Rollback();
        }
    }

    /// <summary>Access to the stored objects by class name (the CLR type's Name).</summary>
    public class RealmDynamicApi
    {
        private readonly Realm _realm;

        internal RealmDynamicApi(Realm realm)
        {
            _realm = realm;
        }

        /// <summary>
        /// All objects of the named class (live, like <see cref="Realm.All{T}"/>). The items are
        /// typed object, so a caller can cast them to any type parameter.
        /// </summary>
        public IQueryable<object> All(string className)
        {
            if (className == null)
            {
                throw new ArgumentNullException(nameof(className));
            }

            var store = _realm.Store;
            return Realm.Live<object>(() => store.Snapshot(className));
        }

        /// <summary>The object of the named class with the given primary key, or null.</summary>
        public RealmObject Find(string className, string primaryKey)
        {
            if (className == null)
            {
                throw new ArgumentNullException(nameof(className));
            }

            return _realm.Store.Find(className, primaryKey) as RealmObject;
        }
    }
}
