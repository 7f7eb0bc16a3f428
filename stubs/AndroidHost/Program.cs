// Stand-in for the missing Android MainActivity: starts the shared app in a console and reads
// the user's commands from standard input.
using System;

namespace quaveTix.AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Start();
            Console.WriteLine(Host.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                Console.WriteLine(Host.Run(line));
            }

            // Leaving the app: Android pauses it, which saves the application properties.
            Host.Run("sleep");
            return 0;
        }
    }
}
