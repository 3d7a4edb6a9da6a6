// Stand-in for Xamarin.Essentials: where the device keeps its files on this machine.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    static class DeviceHome
    {
        public static string Path(string name)
        {
            var home = Environment.GetEnvironmentVariable("DEVICE_HOME");
            if (string.IsNullOrEmpty(home))
                home = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".taldevan-device");
            var path = System.IO.Path.Combine(home, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            return path;
        }
    }
}
