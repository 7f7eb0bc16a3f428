// Stand-in for the Xamarin.Essentials package's Connectivity (package version 1.8.1, whose
// netstandard build only throws). The app compiles against the real package; the host program and
// the tests load this assembly in its place, so names, signatures and enum values match the
// package. There is no network monitor here: the state is what the host or a test last set with
// SetNetworkAccess (Internet at the start).
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public static class Connectivity
    {
        private static readonly object _lock = new object();
        private static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get
            {
                lock (_lock)
                {
                    return _networkAccess;
                }
            }
        }

        /// <summary>Ethernet while there is any network, none otherwise.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => ProfilesFor(NetworkAccess);

        /// <summary>
        /// Not in the package: lets the host and the tests change the network state. Raises
        /// ConnectivityChanged (on the calling thread) when the value changes.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            lock (_lock)
            {
                if (_networkAccess == access)
                {
                    return;
                }

                _networkAccess = access;
            }

            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access, ProfilesFor(access)));
        }

        private static IEnumerable<ConnectionProfile> ProfilesFor(NetworkAccess access)
        {
            return access == NetworkAccess.None || access == NetworkAccess.Unknown
                ? new ConnectionProfile[0]
                : new[] { ConnectionProfile.Ethernet };
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        public override string ToString() =>
            $"{nameof(NetworkAccess)}: {NetworkAccess}, {nameof(ConnectionProfiles)}: [{string.Join(", ", ConnectionProfiles ?? new ConnectionProfile[0])}]";
    }
}
