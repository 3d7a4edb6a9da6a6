// Stand-in for Google Play services' ProviderInstaller and GoogleApiAvailability: this machine's TLS
// provider is current, so the install succeeds at once.
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.Gms.Security
{
    public class ProviderInstaller : Java.Lang.Object
    {
        public static void InstallIfNeededAsync(Context context, IProviderInstallListener listener) => DeviceHost.Post(listener.OnProviderInstalled);

        public interface IProviderInstallListener
        {
            void OnProviderInstalled();

            void OnProviderInstallFailed(int errorCode, Intent recoveryIntent);
        }
    }
}

namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>Missing (1), out of date (2), disabled (3) or invalid (9) services can be fixed by the user.</summary>
        public bool IsUserResolvableError(int errorCode) => errorCode == 1 || errorCode == 2 || errorCode == 3 || errorCode == 9;

        public bool ShowErrorDialogFragment(Activity activity, int errorCode, int requestCode)
        {
            DeviceHost.Print($"[dialog] Google Play services needs fixing (error {errorCode})");
            return true;
        }
    }
}
