using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface for a resource reader.
    /// </summary>
    public interface IResourceHelper
    {
        /// <summary>
        /// Gets the resource image async.
        /// </summary>
        /// <returns>The resource image async.</returns>
        /// <param name="resourceName">Resource name.</param>
        Task<byte[]> GetResourceImageAsync(string resourceName);

        /// <summary>
        /// Gets a resource image.
        /// </summary>
        /// <returns>The resource image.</returns>
        /// <param name="resourceName">Resource name.</param>
        byte[] GetResourceImage(string resourceName);
    }
}
