// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;

namespace Realms
{
    /// <summary>Marks the property that holds the primary key of a class.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>Marks a property that is not stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    /// <summary>Accepted for compatibility; this stand-in does not enforce it.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute
    {
    }

    /// <summary>Accepted for compatibility; this stand-in keeps no secondary indexes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the helper of a hand-woven class. The stand-in does not call the helper: objects are
    /// kept by reference, so it reads and writes the public properties directly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType)
        {
            HelperType = helperType;
        }

        public Type HelperType { get; }
    }

    /// <summary>Marks a hand-woven property. Informational only.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }

    /// <summary>Linker hint. Informational only on this platform.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }

        public bool AllMembers;

        public bool Conditional;
    }
}
