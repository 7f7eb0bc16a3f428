using System;
using System.Collections.Generic;
using LocalizationPortableLib;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// Base of the data managers that fill Realm from the server and hand the stored objects to
    /// the UI. The connectivity checks come unchanged from <see cref="Manager"/>:
    /// IsDownloadPermitted() is true when forced offline mode is off, the device has internet and
    /// the "Ping" upload succeeds; IsUploadPermitted(isQueueRequest) asks the same, except that a
    /// replay from the offline queue (isQueueRequest true) is always permitted. Managers that load
    /// for a screen report through the two events below instead of a return value.
    /// </summary>
    public class RealmDataManager : Manager
    {
        /// <summary>
        /// Raised with the object ids of the entries a load produced; the screen reads the entries
        /// by id from Realm.
        /// </summary>
        public event EventHandler<List<string>> ObjectIdsLoaded;

        /// <summary>
        /// Raised with a message the screen can show when a load failed or found nothing.
        /// </summary>
        public event EventHandler<string> ErrorOccured;

        protected RealmDataManager()
        {
        }

        /// <summary>
        /// Hands the loaded ids to the subscribers. A null list is passed on as an empty one.
        /// </summary>
        protected void OnObjectIdsLoaded(List<string> objectIds)
        {
            ObjectIdsLoaded?.Invoke(this, objectIds ?? new List<string>());
        }

        /// <summary>
        /// The reply of a load that the connectivity check did not permit.
        /// </summary>
        protected static SamResponse GetNoConnectionResponse()
        {
            return new SamResponse
            {
                Success = false,
                Message = Localize.GetString("dl_manager_no_connection_to_network")
            };
        }

        /// <summary>
        /// The local search of the managers: the text holds the searched text, in any case.
        /// </summary>
        protected static bool Contains(string text, string searchText)
        {
            return text != null && text.Contains(searchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Logs the message and hands it to the subscribers; without subscribers only the log line
        /// remains.
        /// </summary>
        protected void OnErrorOccured(string errorMsg)
        {
            Logger.WriteLine($"{GetType().Name}: {errorMsg}");
            ErrorOccured?.Invoke(this, errorMsg);
        }
    }
}
