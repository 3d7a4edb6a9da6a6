// Stand-in for Xamarin.Essentials.FileSystem: the app's folders on this machine.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("files");

        public static string CacheDirectory => Folder("cache");

        static string Folder(string name)
        {
            var path = DeviceHome.Path(name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
