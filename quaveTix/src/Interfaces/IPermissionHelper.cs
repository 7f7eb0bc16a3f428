using System;
using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IPermissionHelper.
    /// </summary>
    public interface IPermissionHelper
    {
        /// <summary>
        /// Requests the storage permission.
        /// </summary>
        /// <returns>The storage permission.</returns>
        /// <param name="callback">Callback.</param>
        Task RequestStoragePermission(Action<bool, string> callback);

        /// <summary>
        /// Requests the camera permission.
        /// </summary>
        /// <returns>The camera permission.</returns>
        /// <param name="callback">Callback.</param>
        Task RequestCameraPermission(Func<bool, string, Task> callback);

        /// <summary>
        /// Requests the location permission.
        /// </summary>
        /// <returns>The location permission.</returns>
        /// <param name="callback">Callback.</param>
        Task RequestLocationPermission(Action<bool, string> callback);

        /// <summary>
        /// Checks the location service enabled.
        /// </summary>
        /// <returns><c>true</c>, if location service enabled was checked, <c>false</c> otherwise.</returns>
        bool CheckLocationServiceEnabled();

        /// <summary>
        /// Checks the bluetooth enabled.
        /// </summary>
        /// <returns>The bluetooth enabled.</returns>
        Task<bool> CheckBluetoothEnabled();

        /// <summary>
        /// Checks the power save mode enabled.
        /// </summary>
        /// <returns><c>true</c>, if power save mode enabled was checked, <c>false</c> otherwise.</returns>
        bool CheckPowerSaveModeEnabled();
    }
}
