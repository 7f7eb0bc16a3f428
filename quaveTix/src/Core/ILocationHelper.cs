using System.Threading.Tasks;

namespace quaveTix.Core
{
    /// <summary>
    /// Interface ILocationHelper.
    /// </summary>
    public interface ILocationHelper
    {
        /// <summary>
        /// Gets the name of the location from lat/lon.
        /// </summary>
        /// <returns>The name from GPS.</returns>
        /// <param name="lat">Latitude.</param>
        /// <param name="lon">Lon.</param>
        Task<string> GetNameFromLatLon(double lat, double lon);
    }
}
