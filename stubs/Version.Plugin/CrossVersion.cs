// Stand-in for the Xam.Plugin.Version package (assembly Version.Plugin): no registry here serves
// it. CrossVersion.Current.Version gives the app's version string. On Android that is the app
// package's version name; here it is read from the running program: the informational (else
// file) version of the entry assembly, else of the loaded assembly named "quaveTix", else "1.0.0".
// Build metadata after a '+' (the SDK appends the source commit) is dropped, because the app
// resets its database whenever the version differs from the one it remembered.
using System;
using System.Linq;
using System.Reflection;

namespace Version.Plugin
{
    public interface IVersion
    {
        string Version { get; }
    }

    public static class CrossVersion
    {
        private static readonly Lazy<IVersion> _current = new Lazy<IVersion>(() => new VersionImplementation());

        public static IVersion Current => _current.Value;
    }

    public class VersionImplementation : IVersion
    {
        private const string DefaultVersion = "1.0.0";
        private string _version;

        public string Version => _version ?? (_version = Read());

        private static string Read()
        {
            var version = FromAssembly(Assembly.GetEntryAssembly());
            if (version != null)
            {
                return version;
            }

            var app = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, "quaveTix", StringComparison.Ordinal));
            return FromAssembly(app) ?? DefaultVersion;
        }

        private static string FromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                return null;
            }

            var text = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (string.IsNullOrWhiteSpace(text))
            {
                text = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var plus = text.IndexOf('+');
            return (plus >= 0 ? text.Substring(0, plus) : text).Trim();
        }
    }
}
