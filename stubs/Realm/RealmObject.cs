// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Realms.Schema;

namespace Realms
{
    /// <summary>
    /// Base of every stored class. Objects stay plain .NET objects: <see cref="IsManaged"/> is
    /// always false, so the hand-woven properties keep using their backing fields, and the store
    /// holds the very instances that were added.
    /// </summary>
    public abstract class RealmObjectBase : INotifyPropertyChanged
    {
        private readonly object _valuesLock = new object();
        private Dictionary<string, object> _values;

        // Book-keeping of the store (guarded by the store's lock).
        internal RealmStore StoredIn;
        internal Realm OwnerRealm;
        internal bool Removed;
        internal bool EverStored;
        internal List<WeakReference<RealmObjectBase>> Aliases;
        internal object[] AliasBaseline;

        protected RealmObjectBase()
        {
            ClassModel.For(GetType()).InitialiseLists(this);
        }

        /// <summary>Always false: objects are kept by reference, never copied into a database.</summary>
        public bool IsManaged => false;

        /// <summary>False once the object has been removed from its realm.</summary>
        public bool IsValid => !Removed;

        /// <summary>The realm the object was added through, else null.</summary>
        [JsonIgnore]
        public Realm Realm => OwnerRealm;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (RealmStore.LoadingDepth > 0)
            {
                // Objects read back from the file do not notify (nothing has changed).
                return;
            }

            OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        /// <summary>
        /// Only reached by a hand-woven accessor when IsManaged is true, which never happens here;
        /// kept working anyway on a per-object table of values.
        /// </summary>
        protected RealmValue GetValue(string propertyName)
        {
            lock (_valuesLock)
            {
                return _values != null && _values.TryGetValue(propertyName, out var value)
                    ? RealmValue.FromObject(value)
                    : default;
            }
        }

        protected void SetValue(string propertyName, RealmValue val)
        {
            lock (_valuesLock)
            {
                (_values ?? (_values = new Dictionary<string, object>()))[propertyName] = val.Raw;
            }

            RaisePropertyChanged(propertyName);
        }

        protected void SetValueUnique(string propertyName, RealmValue val) => SetValue(propertyName, val);

        /// <summary>Returns the list kept for the property, creating it on first use.</summary>
        protected IList<T> GetListValue<T>(string propertyName)
        {
            lock (_valuesLock)
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, object>();
                }

                if (_values.TryGetValue(propertyName, out var existing) && existing is IList<T> list)
                {
                    return list;
                }

                list = new List<T>();
                _values[propertyName] = list;
                return list;
            }
        }
    }

    /// <summary>Base of the app's model classes.</summary>
    public abstract class RealmObject : RealmObjectBase
    {
    }
}
