using Android.OS;
using TALDEVAN.Interfaces;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace TALDEVAN.Droid.Tools {
    public class ApkUpdater : AsyncTask, IAppUpdater {
        public async System.Threading.Tasks.Task<bool> UpdateApp() {
            // The user is prompted only when read access is not already granted.
            if (await CheckStatusAsync<Permissions.StorageRead>() != PermissionStatus.Granted) {
                if (await RequestAsync<Permissions.StorageRead>() != PermissionStatus.Granted) {
                    await TALDEVAN.Tools.DialogHelper.DisplayAlert("Storage access permission is missing", "ESP requires an access to your storage to update the app", "ok");
                    // Returning false means the update task was never started.
                    return false;
                }
            }
            // An AsyncTask runs only once, so a second UpdateApp call on the same instance fails
            // here.
            Execute("https://esp.dravario.com/ESPCapture.apk");
            return true;
        }

        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] args) {
            return null;
        }
    }
}
