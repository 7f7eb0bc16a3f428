using System;
using Realms;
using quaveTix.UI.Helper;

namespace quaveTix.Models.Push
{
    /// <summary>
    /// The device's push registration, kept on the device only (one row). ObjectId is the device
    /// identifier sent to the "Device" endpoint; it survives logout.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RPush : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The token the push service issued for this device.
        /// </summary>
        public string RegistrationToken { get; set; }

        /// <summary>
        /// Whether the user has push switched on; only possible while CanUsePush is true.
        /// </summary>
        public bool PushEnabled { get; set; }

        /// <summary>
        /// Whether the device may use push at all (permission granted, service available).
        /// </summary>
        public bool CanUsePush { get; set; }

        /// <summary>
        /// Whether the current token has been registered with the server.
        /// </summary>
        public bool SyncedWithSam { get; set; }

        /// <summary>
        /// The last sync action sent to the server, e.g. "replace" or "revoke".
        /// </summary>
        public string SyncActionStatus { get; set; }

        /// <summary>
        /// Writes the stored values to the log.
        /// </summary>
        public void Print()
        {
            Logger.WriteLine($"RPush ObjectId: {ObjectId} | RegistrationToken: {RegistrationToken} | PushEnabled: {PushEnabled} " +
                             $"| CanUsePush: {CanUsePush} | SyncedWithSam: {SyncedWithSam} | SyncActionStatus: {SyncActionStatus}");
        }
    }
}
