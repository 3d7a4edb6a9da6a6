/*
 * Supplies device facts to shared code through the Xamarin.Forms dependency service. Id is read
 * once from shared preferences, or created and committed there on first use, then cached in _id
 * for this instance, and GenerateAppId can append it to a fresh GUID. Id resolves the activity
 * through the CurrentActivity plugin, while the telephony and package lookups use
 * MainActivity.Instance.
 */
using Android.Content;
using TALDEVAN.Interfaces;
using System;
using System.Text;
using TALDEVAN.Managers;
using Android.OS;
using TALDEVAN.i18n;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.DeviceInfo_Android))]

namespace TALDEVAN.Droid.Providers
{
    class DeviceInfo_Android : IDeviceInfo
    {
        string _id = null;

        /// <summary>
        /// Joins the parts without separators: prefix, a new GUID, Id when usingPhoneId, then
        /// suffix. Null or empty prefix and suffix are skipped. For example, prefix "P" and suffix
        /// "S" give "P", then a 36-character GUID, then "S", so each call returns a different
        /// value.
        /// </summary>
        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            string appId = "";
                
            if(!string.IsNullOrEmpty(prefix))
            {
                appId += prefix;
            }

            appId += Guid.NewGuid().ToString();

            if(usingPhoneId)
            {
                appId += Id;
            }

            if (!string.IsNullOrEmpty(suffix))
            {
                appId += suffix;
            }

            return appId;
        }

        /// <summary>
        /// Read only when no DeviceId is stored yet; once a value has been committed, the stored
        /// value is used whatever this flag says.
        /// </summary>
        public bool OldDeviceIdFormat { get; set; } = false;

        public string Id
        {
            get
            {
                if (_id != null)
                {
                    return _id;
                }
                
                Context context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                ISharedPreferences sharedPreferences = context.GetSharedPreferences("ESP.Preferences", FileCreationMode.Private);
                ISharedPreferencesEditor sharedPreferencesEditor = sharedPreferences.Edit();

                // A stored value takes precedence, so the id stays the same across app restarts,
                // and the _id cache avoids reopening preferences on later reads.
                _id = sharedPreferences.GetString("DeviceId", null);

                if (_id == null)
                {
                    _id = OldDeviceIdFormat ? Build.Serial : Guid.NewGuid().ToString();
                    sharedPreferencesEditor.PutString("DeviceId", _id);
                    sharedPreferencesEditor.Commit();
                }

                return _id;
            }
        }

        public string Model => Build.Model;

        public string Version => Build.VERSION.Release;

        public Platform Platform => Platform.Android;

        /// <summary>
        /// System.Version needs at least two parts, so a release of "8.1.0" gives 8.1.0, while a
        /// one-part release such as "11" throws and yields 0.0.
        /// </summary>
        public System.Version VersionNumber
        {
            get
            {
                try
                {
                    return new System.Version(this.Version);
                }
                catch
                {
                    return new System.Version();
                }
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no line number; any exception is
        /// reported and also yields an empty string.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                try
                {
                    var tMgr = (Android.Telephony.TelephonyManager)MainActivity.Instance.GetSystemService(Context.TelephonyService);
                    return tMgr.Line1Number != null ? tMgr.Line1Number : string.Empty;
                }
                catch (Exception ex)
                {
                    AppCenterManager.Report(ex);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike PhoneNumber, failures in this lookup reach the caller.
        /// </summary>
        public string IMEI
        {
            get
            {
                var tMgr = (Android.Telephony.TelephonyManager)MainActivity.Instance.GetSystemService(Context.TelephonyService);
                return tMgr.Imei;
            }
        }

        public string AppRelease
        {
            get
            {
                var context = (Context)MainActivity.Instance;
                var packageManager = context.PackageManager;
                var packageInfo = packageManager.GetPackageInfo(context.PackageName, 0);
                return packageInfo.VersionCode.ToString();
            }
        }

        #region Simulator Check

        /// <summary>
        /// Case-sensitive substring test on the build fingerprint; a null fingerprint counts as a
        /// real device.
        /// </summary>
        public bool CheckIfSimulator()
        {
            return Build.Fingerprint != null &&
                   (Build.Fingerprint.Contains("vbox") || Build.Fingerprint.Contains("generic"));
        }

        #endregion
    }
}
