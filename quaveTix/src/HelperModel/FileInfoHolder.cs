/*
 * Holds a file's raw bytes together with its name, MIME type and extension.
 */
namespace quaveTix.HelperModel
{
    public class FileInfoHolder
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }

        public string Extension { get; set; }
    }
}
