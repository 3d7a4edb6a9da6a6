// Stand-in for Xamarin.Essentials.Launcher: the device has no browser or maps app, so the address
// it is asked to open is written to its console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri) => TryOpenAsync(new Uri(uri));

        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Console.WriteLine("[device] open " + uri);
            return Task.FromResult(true);
        }
    }
}
