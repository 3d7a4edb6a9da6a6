// Stand-in for Akavache's BlobCache and IBlobCache (not served here): the user store lives in
// the device's app-data folder under ApplicationName; after Shutdown the next UserAccount read
// opens it again.
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using Xamarin.Essentials;

namespace Akavache
{
    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> Flush();

        IObservable<Unit> Vacuum();

        IObservable<Unit> InvalidateAll();

        IObservable<Unit> Invalidate(string key);
    }

    public static class BlobCache
    {
        static readonly object _lock = new object();
        static IBlobCache _userAccount;

        public static string ApplicationName { get; set; }

        public static IBlobCache UserAccount
        {
            get
            {
                lock (_lock)
                    return _userAccount ??= new SQLitePersistentBlobCache(
                        Path.Combine(FileSystem.AppDataDirectory, ApplicationName ?? "", "userblobs"));
            }
        }

        /// <summary>Nothing to register here: the store opens on first use.</summary>
        public static void EnsureInitialized()
        {
        }

        /// <summary>Closes the store; records are already on disk. Later use of the closed store throws.</summary>
        public static Task Shutdown()
        {
            lock (_lock)
            {
                _userAccount?.Dispose();
                _userAccount = null;
            }
            return Task.CompletedTask;
        }
    }
}
