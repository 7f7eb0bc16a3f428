using quaveTix.HelperModel;
using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface ICamera.
    /// </summary>
    public interface ICamera
    {
        /// <summary>
        /// Camera available or not.
        /// </summary>
        /// <returns><c>true</c>, if available was camered, <c>false</c> otherwise.</returns>
        bool CameraAvailable();

        /// <summary>
        /// Calls the default camera app and expects an image result.
        /// </summary>
        /// <returns>The photo.</returns>
        Task<FileInfoHolder> TakePhoto();
    }
}
