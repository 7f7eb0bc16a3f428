using System.IO;

namespace quaveTix.Core
{
    /// <summary>
    /// The IBarCodeService interface.
    /// </summary>
    public interface IBarCodeService
    {
        /// <summary>
        /// Method to convert a code to an image stream.
        /// </summary>
        /// <returns>The image stream.</returns>
        /// <param name="code">Code.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="margin">Margin.</param>
        Stream ConvertImageStream(string code, int width = 100, int height = 100, int margin = 5);
    }
}
