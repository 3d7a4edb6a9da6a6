// Stand-in for Xamarin.Essentials.VersionTracking: the installed app's version comes from
// $DEVICE_APP_VERSION / $DEVICE_APP_BUILD (the device runner sets them from the app's manifest).
using System;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion => Environment.GetEnvironmentVariable("DEVICE_APP_VERSION") ?? "1.0";

        public static string CurrentBuild => Environment.GetEnvironmentVariable("DEVICE_APP_BUILD") ?? "1";

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        /// <summary>Records this launch's version and build in the device's version history.</summary>
        public static void Track()
        {
            var file = DeviceHome.Path("versiontracking.txt");
            var entry = CurrentVersion + "+" + CurrentBuild;
            var history = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            IsFirstLaunchForCurrentVersion = !history.Any(h => h.StartsWith(CurrentVersion + "+"));
            if (!history.Contains(entry))
                File.AppendAllLines(file, new[] { entry });
        }
    }
}
