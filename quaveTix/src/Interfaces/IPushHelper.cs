using System;
using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IPushHelper.
    /// </summary>
    public interface IPushHelper
    {
        /// <summary>
        /// Init the push service.
        /// </summary>
        /// <param name="finishedCallback">Finished callback.</param>
        void Init(Action<bool> finishedCallback);

        /// <summary>
        /// Unregisters from push service.
        /// </summary>
        /// <returns>The from push service.</returns>
        /// <param name="finishedCallback">Finished callback.</param>
        Task UnregisterFromPushService(Action<bool> finishedCallback);
    }
}
