using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    /// <summary>
    /// Maps file extensions to MIME types (to open a file in another app) and back (to give a
    /// renamed attachment its extension again), and picks the list icon of a non-image file.
    /// </summary>
    public static class MimeTypeHelper
    {
        /// <summary>
        /// The type of files whose extension is unknown.
        /// </summary>
        public const string DEFAULT_MIME_TYPE = "application/octet-stream";

        /// <summary>
        /// The type the attachment lists give to links.
        /// </summary>
        public const string LINK_MIME_TYPE = "link";

        private const string ICON_FILE = "ic_attach_file_black";
        private const string ICON_LINK = "baseline_link_black_24";

        /// <summary>
        /// Extension (with its dot, any case) to MIME type. Where several extensions share a type,
        /// the preferred one comes first, because the reverse lookup takes the first match.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> Mappings =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".pdf", "application/pdf" },
                { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".png", "image/png" },
                { ".gif", "image/gif" },
                { ".bmp", "image/bmp" },
                { ".tif", "image/tiff" },
                { ".tiff", "image/tiff" },
                { ".heic", "image/heic" },
                { ".webp", "image/webp" },
                { ".svg", "image/svg+xml" },
                { ".txt", "text/plain" },
                { ".csv", "text/csv" },
                { ".htm", "text/html" },
                { ".html", "text/html" },
                { ".xml", "application/xml" },
                { ".json", "application/json" },
                { ".rtf", "application/rtf" },
                { ".doc", "application/msword" },
                { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
                { ".xls", "application/vnd.ms-excel" },
                { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
                { ".ppt", "application/vnd.ms-powerpoint" },
                { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
                { ".odt", "application/vnd.oasis.opendocument.text" },
                { ".ods", "application/vnd.oasis.opendocument.spreadsheet" },
                { ".odp", "application/vnd.oasis.opendocument.presentation" },
                { ".msg", "application/vnd.ms-outlook" },
                { ".eml", "message/rfc822" },
                { ".vcf", "text/vcard" },
                { ".zip", "application/zip" },
                { ".gz", "application/gzip" },
                { ".7z", "application/x-7z-compressed" },
                { ".mp3", "audio/mpeg" },
                { ".wav", "audio/wav" },
                { ".m4a", "audio/mp4" },
                { ".mp4", "video/mp4" },
                { ".m4v", "video/mp4" },
                { ".mov", "video/quicktime" },
                { ".avi", "video/x-msvideo" },
                { ".3gp", "video/3gpp" }
            };

        /// <summary>
        /// The MIME type of an extension, given with or without its dot (".pdf", "pdf", "PDF") or as
        /// a file name ("report.pdf"). Unknown and blank extensions give
        /// <see cref="DEFAULT_MIME_TYPE"/>.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return DEFAULT_MIME_TYPE;
            }

            var key = extension.Trim();
            if (!key.StartsWith(".", StringComparison.Ordinal))
            {
                var fromFileName = Path.GetExtension(key);
                key = string.IsNullOrEmpty(fromFileName) ? "." + key : fromFileName;
            }

            return Mappings.TryGetValue(key, out var mimeType) ? mimeType : DEFAULT_MIME_TYPE;
        }

        /// <summary>
        /// The icon shown in attachment lists for a file that has no thumbnail: the link icon for
        /// links, else the generic file icon.
        /// </summary>
        public static ImageSource GetFileIconForMimeType(string mimeType)
        {
            return ImageSource.FromFile(mimeType == LINK_MIME_TYPE ? ICON_LINK : ICON_FILE);
        }
    }
}
