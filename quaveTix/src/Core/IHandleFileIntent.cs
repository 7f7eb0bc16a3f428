using System;

namespace quaveTix.Core
{
    /// <summary>
    /// Interface IHandleFileIntent opens a file with an external app.
    /// </summary>
    public interface IHandleFileIntent
    {
        /// <summary>
        /// Raised when error occured.
        /// </summary>
        event EventHandler<string> ErrorOccured;
        /// <summary>
        /// Opens the external application by the file mimetype
        /// </summary>
        /// <param name="mimeType">Mime type.</param>
        /// <param name="filePath">File path.</param>
        void OpenExternalAppByMimeType(string mimeType, string filePath);

        /// <summary>
        /// Called, when an error occured.
        /// </summary>
        /// <param name="errorMsg">Error message.</param>
        void OnErrorOccured(string errorMsg);
    }
}
