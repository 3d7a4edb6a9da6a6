// Stand-in for Plugin.Permissions (not served here): a permission not yet granted checks as
// Denied; asking for it shows the request on the console and the device's user grants it.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using FileSystem = Xamarin.Essentials.FileSystem;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public class PhonePermission : BasePermission
    {
    }

    public class LocationPermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        static string GrantsFile => Path.Combine(FileSystem.AppDataDirectory, "permissions.granted");

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            lock (this)
                return Task.FromResult(File.Exists(GrantsFile) && File.ReadAllLines(GrantsFile).Contains(typeof(T).Name)
                    ? PermissionStatus.Granted
                    : PermissionStatus.Denied);
        }

        /// <summary>
        /// Always gives Granted and records the grant in the file without asking anyone, unlike
        /// Plugin.Permissions, where the user can refuse the system prompt and the result reflects
        /// that choice.
        /// </summary>
        public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            if (await CheckPermissionStatusAsync<T>() != PermissionStatus.Granted)
            {
                Console.WriteLine($"[device] the app asks for {typeof(T).Name}: granted");
                lock (this)
                    File.AppendAllLines(GrantsFile, new[] { typeof(T).Name });
            }
            return PermissionStatus.Granted;
        }
    }
}
