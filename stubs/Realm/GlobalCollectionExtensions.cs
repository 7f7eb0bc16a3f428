// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System.Collections.Generic;

/// <summary>
/// Same as <see cref="Realms.CollectionExtensions"/>, in the global namespace on purpose.
/// RIncidentManagementQuickEntry calls <c>CollectionExtensions.PopulateCollection(...)</c> with
/// both <c>using System.Collections.Generic;</c> and <c>using Realms;</c>; on netstandard2.1 the
/// first namespace has a CollectionExtensions class too, so the bare name would be ambiguous
/// (CS0104). A type in the global namespace is found before the types imported by using
/// directives, so the call binds here without changing the app. Drop this file if the app is
/// changed to write <c>Realms.CollectionExtensions</c>.
/// </summary>
public static class CollectionExtensions
{
    public static void PopulateCollection<T>(ICollection<T> source, ICollection<T> target, bool update, bool skipDefaults) =>
        Realms.CollectionExtensions.PopulateCollection(source, target, update, skipDefaults);
}
