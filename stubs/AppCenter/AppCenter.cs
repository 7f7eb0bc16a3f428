// Stand-in for the Microsoft.AppCenter package (the AppCenter entry point): no registry here
// serves it. AppCenter is an analytics and crash-report service; this stand-in sends nothing, it
// only remembers that it was started and logs one line.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object _lock = new object();

        /// <summary>True once <see cref="Start"/> has been called.</summary>
        public static bool Configured { get; private set; }

        /// <summary>
        /// Records the start; the app secret is not checked and nothing is sent anywhere.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_lock)
            {
                Configured = true;
            }

            var names = services == null
                ? string.Empty
                : string.Join(", ", services.Where(s => s != null).Select(s => s.Name));
            Console.WriteLine($"[AppCenter stand-in] started with services: {names} (nothing is sent)");
        }
    }
}
