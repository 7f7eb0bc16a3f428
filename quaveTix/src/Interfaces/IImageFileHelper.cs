using Xamarin.Forms;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IImageFileHelper.
    /// </summary>
    public interface IImageFileHelper
    {
        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <returns>The file size.</returns>
        /// <param name="path">Path.</param>
        Size GetFileSize(string path);

        /// <summary>
        /// Resizes the image.
        /// </summary>
        /// <returns>The image.</returns>
        /// <param name="path">Path.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        byte[] ResizeImage(string path, float width, float height);
    }
}
