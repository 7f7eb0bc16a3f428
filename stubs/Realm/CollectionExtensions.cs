// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System.Collections.Generic;
using System.Linq;

namespace Realms
{
    /// <summary>Used by the CopyToRealm methods of the hand-woven classes.</summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Makes <paramref name="target"/> hold the items of <paramref name="source"/>. With
        /// <paramref name="skipDefaults"/>, an empty source leaves the target as it is. Objects
        /// in the list are stored at the next commit, like every object reachable from a stored one.
        /// </summary>
        public static void PopulateCollection<T>(ICollection<T> source, ICollection<T> target, bool update, bool skipDefaults)
        {
            if (source == null || target == null || ReferenceEquals(source, target))
            {
                return;
            }

            var items = source.ToArray();
            if (skipDefaults && items.Length == 0)
            {
                return;
            }

            target.Clear();
            foreach (var item in items)
            {
                target.Add(item);
            }
        }
    }
}
