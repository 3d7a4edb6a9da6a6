// Stand-in for Xamarin.Essentials.SecureStorage: a key/value file in the device's folder that only
// its owner may read.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object _lock = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
            {
                Read().TryGetValue(key, out var value);
                return Task.FromResult(value);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Read();
                var removed = values.Remove(key);
                Write(values);
                return removed;
            }
        }

        static string File => DeviceHome.Path("securestorage.json");

        static Dictionary<string, string> Read() =>
            System.IO.File.Exists(File)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
                : new Dictionary<string, string>();

        static void Write(Dictionary<string, string> values)
        {
            // Stored as plain JSON, not encrypted, unlike Xamarin.Essentials, which encrypts each
            // value with a key kept in the Android keystore.
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(values));
            if (!System.OperatingSystem.IsWindows())
                System.IO.File.SetUnixFileMode(File, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
    }
}
