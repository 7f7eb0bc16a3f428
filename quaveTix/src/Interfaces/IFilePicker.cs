using quaveTix.HelperModel;
using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IFilePicker.
    /// </summary>
    public interface IFilePicker
    {
        /// <summary>
        /// Gets the image file.
        /// </summary>
        /// <returns>The image stream async.</returns>
        Task<FileInfoHolder> GetImageStreamAsync();

        /// <summary>
        /// Gets the file async.
        /// </summary>
        /// <returns>The file stream async.</returns>
        Task<FileInfoHolder> GetFileStreamAsync();
    }
}
