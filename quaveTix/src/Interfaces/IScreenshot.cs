using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IScreenshot.
    /// </summary>
    public interface IScreenshot
    {
        /// <summary>
        /// Captures the screen.
        /// </summary>
        /// <returns>The async.</returns>
        Task<byte[]> CaptureAsync();
    }
}
