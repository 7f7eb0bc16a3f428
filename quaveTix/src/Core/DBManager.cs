/*
 * Opens, resets and writes to the app's local Realm database file. GetConfig builds the
 * configuration used by every open in this class and encrypts the file only in production mode.
 * GetInstance opens and refreshes the database, and calls Reset whenever that throws; Reset
 * deletes the file and reopens it empty. The Add, AddRange, Remove and RemoveRange helpers ignore
 * null or closed realms and wrap their work in a write transaction unless told not to. Add and
 * AddRange first stamp a GUID into an empty objectId property. Logout wipes every stored object
 * but carries the push object id and push flag across the wipe.
 */
using System;
using System.Linq;
using System.Reflection;
using Realms;
using Realms.Exceptions;
using quaveTix.Manager.Api;
using quaveTix.Manager.data.push;
using quaveTix.UI.Helper;
using Sentry;
using Formatting = Newtonsoft.Json.Formatting;

namespace quaveTix.Core
{
    public class DBManager
    {
        private static readonly string TAG = typeof(DBManager).FullName;
        /// <summary>
        /// Database file name passed to RealmConfiguration; FilePathManager uses the same text as a
        /// literal file-name prefix when clearing images on iOS.
        /// </summary>
        private static string Name = "sam.realm";

        /// <summary>
        /// Builds a new configuration on each call. Because ShouldDeleteIfMigrationNeeded is set, a
        /// schema mismatch deletes the file and its data instead of requiring a migration. Outside
        /// production mode the file is left unencrypted.
        /// </summary>
        private static RealmConfiguration GetConfig()
        {
            var config = new RealmConfiguration(Name) {ShouldDeleteIfMigrationNeeded = true};

            if (GlobalSettings.CurrentMode == EXECUTION_MODE.PROD)
                try
                {
                    // Encoding.Unicode is UTF-16, two bytes per character, so the text must have
                    // at least 32 characters to fill the 64-byte key Realm requires. A shorter
                    // text makes Array.Copy throw, the catch below logs it, and the configuration
                    // is returned without a key.
                    byte[] keyNotSecure =
                        System.Text.Encoding.Unicode.GetBytes("REALM_ENCRYPTION_KEY_PLACEHOLDER");
                    byte[] key = new byte[64];
                    System.Array.Copy(keyNotSecure, key, 64);
                    config.EncryptionKey = key;
                }
                catch (RealmException e)
                {
                    System.Console.WriteLine(TAG + " Error while encrypting realm " + e);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(TAG + " Error while encrypting realm " + e);
                }

            return config;
        }

        /// <summary>
        /// Deletes the database file and opens a new empty one, so every stored object is lost. If
        /// the disposed instance still reports open, deletion is skipped and the existing file is
        /// reopened. Returns null when any step throws, so callers must handle a null realm.
        /// </summary>
        public static Realm Reset()
        {
            try
            {
                var realm = Realm.GetInstance(GetConfig());
                realm.Dispose();
                if (realm.IsClosed)
                {
                    Logger.WriteLine("--> realm reset! <--");
                    // The instance is closed first, so that the file can be deleted.
                    Realm.DeleteRealm(GetConfig());
                }

                return Realm.GetInstance(GetConfig());
            }
            catch (RealmException e)
            {
                Logger.WriteLine(TAG + "Exception while Reset() " + e);
                SentryService.Log(e, SentryLevel.Error, TAG);
                return null;
            }
            catch (Exception e)
            {
                Logger.WriteLine(TAG + "Exception while Reset() " + e);
                SentryService.Log(e, SentryLevel.Error, TAG);
                return null;
            }
        }

        /// <summary>
        /// Opens the database and refreshes it so that reads see the latest committed writes. Any
        /// exception, from a needed migration to a file access error, is logged and answered with
        /// Reset, which erases all data. The result is null only when Reset also fails.
        /// </summary>
        public static Realm GetInstance()
        {
            Realm realm = null;
            try
            {
                realm = Realm.GetInstance(GetConfig());
                if (!realm.IsClosed)
                {
                    realm.Refresh();
                }
            }
            catch (RealmMigrationNeededException e)
            {
                Logger.WriteLine(TAG + " ------> Migration Exception: " + e);
                SentryService.Log(e, SentryLevel.Error, TAG);
                realm = Reset();
            }
            catch (RealmFileAccessErrorException e)
            {
                SentryService.Log(e, SentryLevel.Error, TAG);
                realm = Reset();
            }
            catch (RealmException e)
            {
                Logger.WriteLine(TAG + " " + e);
                SentryService.Log(e, SentryLevel.Error, TAG);
                realm = Reset();
            }
            catch (Exception e)
            {
                Logger.WriteLine(TAG + " " + e);
                SentryService.Log(e, SentryLevel.Error, TAG);
                realm = Reset();
            }

            return realm;
        }

        /// <summary>
        /// Opens an instance only for the refresh that GetInstance performs, then discards it; a
        /// failed open still triggers Reset.
        /// </summary>
        public static void Refresh()
        {
            GetInstance();
        }

        /// <summary>
        /// Clears the database in one transaction and returns silently when no realm can be opened.
        /// Only RealmException is caught, so exceptions from PushManager or from outside Realm
        /// propagate to the caller.
        /// </summary>
        public static void Logout()
        {
            try
            {
                var realm = GetInstance();
                if (realm == null)
                {
                    return;
                }
                // Read before the transaction so the values survive RemoveAll(), which deletes
                // objects of every type in this realm; they are re-applied afterwards only when
                // the id is non-empty.
                string pushObjectId = PushManager.Instance.GetObjectId();
                bool isAbleToUsePush = PushManager.Instance.IsAbleToUsePush();
                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<RUser>();
                    realm.RemoveAll<RUserRights>();
                    realm.RemoveAll<RUserSetting>();
                    realm.RemoveAll();
                    trans.Commit();
                }

                //Restore push object id
                Logger.WriteLine("Restoring pushObject with objectId " + pushObjectId);
                if (!string.IsNullOrEmpty(pushObjectId))
                {
                    PushManager.Instance.InitPushObject(pushObjectId);
                    PushManager.Instance.SetCanUsePush(isAbleToUsePush);
                }
            }
            catch (RealmException e)
            {
                System.Console.WriteLine(TAG + " Logout: " + e);
            }
        }

        /// <summary>
        /// Returns the database file path, or an empty string when opening fails. A null from
        /// GetInstance makes realm.Config throw a NullReferenceException, which the general catch
        /// turns into an empty string.
        /// </summary>
        public static string GetRealmPath()
        {
            try
            {
                var realm = GetInstance();
                return realm.Config.DatabasePath;
            }
            catch (RealmException e)
            {
                System.Console.WriteLine(TAG + " GetRealmPath() " + e);
                return "";
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(TAG + " GetRealmPath() " + e);
                return "";
            }
        }

        /// <summary>
        /// Add realmObject to realm
        /// </summary>
        /// <param name="realmObject"></param>
        public static string Add(
            Realm realm,
            RealmObject realmObject,
            bool useTransaction = true)
        {
            // Returns the objectId given to the object, or an empty string when nothing was added.
            // With useTransaction false, the caller must already be inside a write transaction on
            // this realm. Add with update false inserts rather than upserts, so an existing
            // primary key makes Realm throw, and nothing here catches it.
            string objectId = string.Empty;
            if (realm == null || realm.IsClosed || realmObject == null)
            {
                return objectId;
            }

            if (useTransaction)
            {
                realm.Write(() =>
                {
                    // Assigned before realm.Add so the objectId is stored together with the
                    // object.
                    objectId = AssignObjectId(realmObject);
                    realm.Add(realmObject, false);
                });
            }
            else
            {
                objectId = AssignObjectId(realmObject);
                realm.Add(realmObject, false);
            }

            return objectId;
        }

        /// <summary>
        /// Uses GetInstance() as realm parameter
        /// </summary>
        /// <param name="realmObject"></param>
        public static string Add(RealmObject realmObject)
        {
            // GetInstance may have just run Reset; if it returns null, the overload returns an
            // empty string.
            return Add(GetInstance(), realmObject, true);
        }

        /// <summary>
        /// Add a range of realm objects
        /// </summary>
        /// <param name="realm"></param>
        /// <param name="realmObjects"></param>
        /// <param name="useTransaction"></param>
        public static void AddRange(
            Realm realm,
            System.Collections.Generic.IEnumerable<RealmObject> realmObjects,
            bool useTransaction = true)
        {
            // A null or empty sequence returns without opening a transaction. Unlike Add, the ids
            // from AssignObjectId are discarded, so a caller that needs them reads objectId from
            // each object afterwards.
            if (realm == null || realm.IsClosed || realmObjects == null || !realmObjects.Any())
            {
                return;
            }

            if (useTransaction)
            {
                realm.Write(() =>
                {
                    foreach (var realmObj in realmObjects)
                    {
                        AssignObjectId(realmObj);
                        realm.Add(realmObj, false);
                    }
                });
            }
            else
            {
                foreach (var realmObj in realmObjects)
                {
                    AssignObjectId(realmObj);
                    realm.Add(realmObj, false);
                }
            }
        }

        /// <summary>
        /// Add a range of realm objects using default realm and transaction
        /// </summary>
        /// <param name="realmObjects"></param>
        public static void AddRange(
            System.Collections.Generic.IEnumerable<RealmObject> realmObjects)
        {
            // Always opens a write transaction, so it must not be called while a write transaction
            // is already open on the same thread.
            AddRange(GetInstance(), realmObjects);
        }

        /// <summary>
        /// Remove an object from realm
        /// </summary>
        /// <param name="realm"></param>
        /// <param name="realmObject"></param>
        /// <param name="useTransaction"></param>
        public static void Remove(
            Realm realm,
            RealmObject realmObject,
            bool useTransaction = true)
        {
            // Null or closed realms and null objects are ignored. An object not managed by this
            // realm makes Realm throw, and that exception is not caught.
            if (realm == null || realm.IsClosed || realmObject == null)
            {
                return;
            }

            if (useTransaction)
            {
                realm.Write(() => { realm.Remove(realmObject); });
            }
            else
            {
                realm.Remove(realmObject);
            }
        }

        /// <summary>
        /// Remove an object from realm using GetInstance() as realm parameter
        /// </summary>
        /// <param name="realmObject"></param>
        public static void Remove(RealmObject realmObject)
        {
            // Same null handling as the overload, so a failed GetInstance makes this call do
            // nothing.
            Remove(GetInstance(), realmObject);
        }

        /// <summary>
        /// Remove a range of realm objects
        /// </summary>
        /// <param name="realm"></param>
        /// <param name="realmObjects"></param>
        /// <param name="useTransaction"></param>
        public static void RemoveRange(
            Realm realm,
            IQueryable<RealmObject> realmObjects,
            bool useTransaction = true)
        {
            // The query is checked with Any before the transaction, so an empty result never opens
            // a write.
            if (realm == null || realm.IsClosed || realmObjects == null || !realmObjects.Any())
            {
                return;
            }

            if (useTransaction)
            {
                realm.Write(() =>
                {
                    foreach (var realmObj in realmObjects)
                    {
                        realm.Remove(realmObj);
                    }
                });
            }
            else
            {
                foreach (var realmObj in realmObjects)
                {
                    realm.Remove(realmObj);
                }
            }
        }

        /// <summary>
        /// Remove Range of realm objects using default realm and transactions
        /// </summary>
        /// <param name="realmObjects"></param>
        public static void RemoveRange(
            IQueryable<RealmObject> realmObjects)
        {
            // Always opens its own write transaction, with the same nesting rule as the AddRange
            // overload that takes no realm.
            RemoveRange(GetInstance(), realmObjects);
        }

        /// <summary>
        /// Assign the realm object id if property exisits
        /// </summary>
        /// <param name="realmObject"></param>
        private static string AssignObjectId(RealmObject realmObject)
        {
            // GetProperty matches the exact name among public properties only; a differently cased
            // name counts as absent.
            PropertyInfo property = realmObject.GetType().GetProperty("objectId");
            string guid = System.Guid.NewGuid().ToString();

            // An existing objectId is kept and returned; the new GUID is returned only when the
            // object has no string objectId afterwards.
            if (property != null && property.GetValue(realmObject, null) == null)
            {
                // A setter that throws is ignored. The object is then left without an id, and the
                // return line falls back to the GUID.
                try
                {
                    property.SetValue(realmObject, guid, null);
                }
                catch (Exception)
                {
                }
            }

            return property?.GetValue(realmObject, null) as string ?? guid;
        }


        /// <param name="realmObject"></param>
        public static void RemoveCascade(RealmObject realmObject)
        {
            // The stack holds objects still to visit, and removeList collects each visited object.
            // The walk starts from the given object, so that object must not be null.
            System.Collections.Generic.Stack<RealmObject> queue =
                new System.Collections.Generic.Stack<RealmObject>();
            System.Collections.Generic.List<RealmObject> removeList =
                new System.Collections.Generic.List<RealmObject>();

            queue.Push(realmObject);
            while (queue.Any())
            {
                RealmObject currentObject = queue.Pop();

                // GetProperties returns public properties, and GetValue runs each getter, so a
                // getter that throws ends this method with that exception.
                PropertyInfo[] properties = currentObject.GetType().GetProperties();
                removeList.Add(currentObject);

                foreach (PropertyInfo propertyInfo in properties)
                {
                    var value = propertyInfo.GetValue(currentObject);
                    if (value != null)
                    {
                        // GetGenericArguments is empty for non-generic runtime types. Strings and
                        // plain values are therefore skipped, and only values of constructed
                        // generic types such as List<T> reach the IEnumerable check.
                        if (value.GetType().GetGenericArguments().FirstOrDefault() != null)
                        {
                            if (value is System.Collections.IEnumerable list)
                            {
                                foreach (object item in list)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
