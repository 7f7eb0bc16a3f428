// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.IO;

namespace Realms
{
    /// <summary>Where a realm lives and how it is opened.</summary>
    public class RealmConfiguration
    {
        /// <summary>
        /// A relative path (e.g. "sam.realm") is placed in the data folder: the folder named by the
        /// environment variable QUAVETIX_DATA, else ".data" under the current directory. The
        /// folder is created if it is missing.
        /// </summary>
        public RealmConfiguration(string optionalPath = null)
        {
            var path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(DataFolder(), path);
            }

            DatabasePath = Path.GetFullPath(path);
            var folder = Path.GetDirectoryName(DatabasePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>The full path of the database file.</summary>
        public string DatabasePath { get; }

        /// <summary>
        /// Kept for the app. The stand-in never needs a migration (unknown classes and properties
        /// in the file are skipped); when true, an unreadable file is set aside and a fresh store
        /// is started instead of failing.
        /// </summary>
        public bool ShouldDeleteIfMigrationNeeded { get; set; }

        /// <summary>Accepted and ignored: this stand-in does NOT encrypt the file.</summary>
        public byte[] EncryptionKey { get; set; }

        private static string DataFolder()
        {
            var folder = Environment.GetEnvironmentVariable("QUAVETIX_DATA");
            return Path.GetFullPath(string.IsNullOrEmpty(folder) ? ".data" : folder);
        }
    }
}
