/*
 * Tests local data rules directly through the app's managers, with no screen steps: the upload
 * queue keeps an item while there is no network, DBManager.Logout removes the users but not the
 * push registration's id, and a value stored with LocalSettingManager is read back by a new
 * instance.
 */
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager.data.push;
using quaveTix.Models.Measures;
using Xamarin.Essentials;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// The data rules the jobs rest on: the upload queue, the logout and the local settings.
    /// </summary>
    [Collection("app")]
    public class DataTests
    {
        private readonly AppFixture _app;

        public DataTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        [Fact]
        public async Task QueueKeepsAnItemUntilItIsSent()
        {
            var measure = new RMeasureDetail();
            // The measure is added to the Realm before it is queued. The queue item is later found
            // again by this measure's ObjectId.
            DBManager.GetInstance().Write(() => DBManager.GetInstance().Add(measure));
            QueueManager.AddItem(measure, "create", "measure");

            // With no network access, HandleQueue cannot send the item. The finally block restores
            // Internet access so later tests are not left offline.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            try
            {
                await QueueManager.HandleQueue();
            }
            finally
            {
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            }

            Assert.Contains(QueueManager.GetNotUploadedQueueItems(), i => i.RealmObjectObjectId == measure.ObjectId);
            // Deleting the queue items leaves no item waiting for upload.
            QueueManager.DeleteItems(false);
            Assert.Empty(QueueManager.GetNotUploadedQueueItems());
        }

        [Fact]
        public void LogoutClearsTheDataButKeepsThePushRegistration()
        {
            // The id is read before logging out so it can be compared afterwards.
            var pushObjectId = PushManager.Instance.GetObjectId();
            var realm = DBManager.GetInstance();
            realm.Write(() => realm.Add(new RUser { LoginName = "jdoe" }));

            DBManager.Logout();

            Assert.Empty(DBManager.GetInstance().All<RUser>());
            Assert.Equal(pushObjectId, PushManager.Instance.GetObjectId());
        }

        [Fact]
        public void StoredLocalSettingIsReadBackThroughANewInstance()
        {
            new LocalSettingManager().SetLocalValue("version", "9.9.9");
            // The second instance reads the value the first one stored. "0" would only be returned
            // if nothing was stored.
            Assert.Equal("9.9.9", new LocalSettingManager().GetLocalValue("version", "0"));
        }
    }
}
