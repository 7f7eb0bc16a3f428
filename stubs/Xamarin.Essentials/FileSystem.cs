// Stand-in for the Xamarin.Essentials package's FileSystem (package version 1.8.1, whose
// netstandard build only throws). The app compiles against the real package; the host program and
// the tests load this assembly in its place. The app's private data folder is the folder named by
// the environment variable QUAVETIX_DATA, else ".data" under the current directory; it is created
// when first asked for.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable("QUAVETIX_DATA");
                var path = Path.GetFullPath(string.IsNullOrWhiteSpace(configured) ? ".data" : configured);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
