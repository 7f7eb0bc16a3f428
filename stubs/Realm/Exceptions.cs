// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;

namespace Realms.Exceptions
{
    /// <summary>Base of every exception this stand-in throws on purpose.</summary>
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }

        public RealmException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A write was attempted outside a write transaction, or a second one was begun.</summary>
    public class RealmInvalidTransactionException : RealmException
    {
        public RealmInvalidTransactionException(string message) : base(message)
        {
        }
    }

    /// <summary>Declared for the app's handlers; the stand-in tolerates schema changes instead.</summary>
    public class RealmMigrationNeededException : RealmException
    {
        public RealmMigrationNeededException(string message) : base(message)
        {
        }
    }

    /// <summary>The database file could not be read or written.</summary>
    public class RealmFileAccessErrorException : RealmException
    {
        public RealmFileAccessErrorException(string message) : base(message)
        {
        }

        public RealmFileAccessErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The object was removed from its realm.</summary>
    public class RealmInvalidObjectException : RealmException
    {
        public RealmInvalidObjectException(string message) : base(message)
        {
        }
    }

    /// <summary>Find was called for a class that has no [PrimaryKey] property.</summary>
    public class RealmClassLacksPrimaryKeyException : RealmException
    {
        public RealmClassLacksPrimaryKeyException(string message) : base(message)
        {
        }
    }
}
