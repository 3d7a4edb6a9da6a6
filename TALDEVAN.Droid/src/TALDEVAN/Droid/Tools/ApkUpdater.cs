/*
 * Registered as the Xamarin.Forms dependency for IAppUpdater, this replaces the installed app with
 * a package downloaded from a fixed address. UpdateApp first makes sure storage-read permission is
 * granted, asking the user and showing an alert if they refuse. It then queues the AsyncTask,
 * whose DoInBackground downloads the file off the UI thread and opens the installer through
 * MainActivity.Instance.
 */
using Android.OS;
using TALDEVAN.Interfaces;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Tools.ApkUpdater))]

namespace TALDEVAN.Droid.Tools {
    public class ApkUpdater : AsyncTask, IAppUpdater {
        public async System.Threading.Tasks.Task<bool> UpdateApp() {
            if (await CheckStatusAsync<Permissions.StorageRead>() != PermissionStatus.Granted) {
                if (await RequestAsync<Permissions.StorageRead>() != PermissionStatus.Granted) {
                    await TALDEVAN.Tools.DialogHelper.DisplayAlert("Storage access permission is missing", "ESP requires an access to your storage to update the app", "ok");
                    return false;
                }
            }
            // Execute returns once the task is queued, so true means only that the download
            // started, not that it or the install succeeded.
            Execute("https://esp.dravario.com/ESPCapture.apk");
            return true;
        }

        /// <summary>
        /// Downloads the package at the given address into the cache folder and hands it to the
        /// package installer; a failed download is reported and installs nothing.
        /// </summary>
        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] args) {
            try {
                var url = (string)args[0];
                // The file name is the last segment of the address path, so ESPCapture.apk lands
                // in the cache folder. File.Create overwrites any earlier copy.
                var path = System.IO.Path.Combine(FileSystem.CacheDirectory, System.IO.Path.GetFileName(new System.Uri(url).LocalPath));
                using (var client = new System.Net.Http.HttpClient())
                using (var response = client.GetAsync(url).Result.EnsureSuccessStatusCode())
                using (var file = System.IO.File.Create(path)) {
                    response.Content.CopyToAsync(file).Wait();
                }
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                intent.SetDataAndType(Android.Net.Uri.Parse("file://" + path), "application/vnd.android.package-archive");
                // The task has no context of its own, so the shared MainActivity instance starts
                // the installer.
                MainActivity.Instance.StartActivity(intent);
                return path;
            }
            catch (System.Exception e) {
                TALDEVAN.Managers.AppCenterManager.Report(e);
                return null;
            }
        }
    }
}
