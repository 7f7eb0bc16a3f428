// Stand-in for the missing Android MainActivity: starts the shared app in a console.
using System;

namespace quaveTix.AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostPlatform.Init();
            // App.xaml (quaveTix.SAM) is still left out of the core's build (see README), so there
            // is no app to start yet.
            Console.Error.WriteLine("quaveTix.SAM is not in the build yet: nothing to start.");
            return 1;
        }
    }
}
