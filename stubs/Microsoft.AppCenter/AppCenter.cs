// Stand-in for Microsoft.AppCenter.AppCenter (not served here): starts the given services, keeps
// the user id and a per-install id, and keeps each log entry (appcenter.log, console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly object _lock = new object();
        static string _userId;

        public static void Start(string appSecret, params Type[] services)
        {
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.TrackCrashes();
            Keep("start", string.Join(", ", services.Select(s => s.Name)), null);
        }

        public static void SetUserId(string userId) => _userId = userId;

        /// <summary>An id made on the first call after install and kept in the app-data folder.</summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            var file = Path.Combine(FileSystem.AppDataDirectory, "appcenter.installid");
            lock (_lock)
            {
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString());
                return Task.FromResult<Guid?>(Guid.Parse(File.ReadAllText(file)));
            }
        }

        internal static void Keep(string kind, string text, IDictionary<string, string> properties)
        {
            var entry = $"{DateTimeOffset.Now:O} [{kind}] user={_userId} {text}"
                + (properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}");
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(FileSystem.AppDataDirectory, "appcenter.log"), entry + Environment.NewLine);
            }
            Console.WriteLine("[AppCenter] " + entry);
        }
    }
}
