// Stand-in for the Xamarin.Essentials package's Share (package version 1.8.1, whose netstandard
// build only throws). The app compiles against the real package; the host program and the tests
// load this assembly in its place, so the type names, their base classes and the signatures the
// app calls match the package. There is no share sheet here: sharing a file writes one line to the
// console naming the file and its size.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (request.File == null)
            {
                throw new ArgumentException("A file to share is required.", nameof(request));
            }

            var path = request.File.FullPath;
            var size = File.Exists(path) ? $"{new FileInfo(path).Length} bytes" : "missing";
            Console.WriteLine($"[share] {request.Title}: {path} ({size})");
            return Task.CompletedTask;
        }
    }

    /// <summary>The base of the share requests; the package declares Title here.</summary>
    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFileRequest()
        {
        }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            FullPath = Path.GetFullPath(fullPath);
        }

        public string FullPath { get; }
    }
}
