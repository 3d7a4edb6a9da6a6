// Stand-in for Xamarin.Essentials.Connectivity: reads this machine's network interfaces; the
// device runner's `network off|on` switches the device's network (and its requests) with SetNetworkAccess.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> profiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = profiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static bool _switchedOff;
        static readonly IWebProxy _proxy = HttpClient.DefaultProxy;

        static Connectivity()
        {
            NetworkChange.NetworkAddressChanged += (s, e) => RaiseChanged();
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // The server stand-ins run on this machine, so an interface that is up (loopback too)
        // reaches them.
        public static NetworkAccess NetworkAccess =>
            !_switchedOff && Interfaces().Any() ? NetworkAccess.Internet : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            _switchedOff ? new ConnectionProfile[0] : Interfaces().Select(i =>
                i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                : i.NetworkInterfaceType == NetworkInterfaceType.Ppp || i.NetworkInterfaceType == NetworkInterfaceType.Wwanpp ? ConnectionProfile.Cellular
                : i.NetworkInterfaceType == NetworkInterfaceType.Unknown ? ConnectionProfile.Unknown
                : ConnectionProfile.Ethernet).Distinct().ToList();

        /// <summary>The device's network switch (airplane mode off/on), for the device runner.</summary>
        public static void SetNetworkAccess(bool on)
        {
            _switchedOff = !on;
            // Switched off, the app's requests fail as with no network: their proxy host never resolves.
            HttpClient.DefaultProxy = on ? _proxy : new WebProxy("http://network-off.invalid");
            RaiseChanged();
        }

        static IEnumerable<NetworkInterface> Interfaces() =>
            NetworkInterface.GetAllNetworkInterfaces().Where(i => i.OperationalStatus != OperationalStatus.Down);

        static void RaiseChanged() =>
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}
