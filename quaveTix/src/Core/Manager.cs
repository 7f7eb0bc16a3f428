/*
 * Decides whether downloads and uploads may go ahead by combining QueueManager's forced offline
 * mode flag with a reachability check, which needs internet access and a successful default "Ping"
 * upload.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = System.Timers.Timer;
using Version = System.Version;
using Xamarin.Essentials;
using quaveTix.Manager.Api.Request;

namespace quaveTix.Core
{
    public class Manager
    {
        public Manager()
        {
        }
        
        private static async Task<bool> IsSamReachable()
        {
            var samReachable = false;
            // Without internet access no ping is sent and the result stays false.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                samReachable = (await RequestFactory
                    .Create(RequestType.Default)
                    .Upload("Ping")).Success;
            }

            return samReachable;
        }

        public async Task<bool> IsDownloadPermitted()
        {
            var result = ! QueueManager.IsForcedOfflineModeOn();
            // The ping runs only when forced offline mode is off.
            if (result)
            {
                result = await IsSamReachable();
            }
            return result;
        }

        protected async Task<bool> IsUploadPermitted(bool isQueueRequest)
        {
            // Queued requests skip both checks.
            if (isQueueRequest)
                return true;
            return ! QueueManager.IsForcedOfflineModeOn() && 
                   await IsSamReachable();
        }
    }
}
