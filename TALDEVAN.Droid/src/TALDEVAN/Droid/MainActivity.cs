/*
 * Hosts the Xamarin.Forms app as its single Android activity and passes messages from shared code
 * on to Android services. OnCreate subscribes to MessagingCenter sync and upload messages and
 * publishes the activity through the static Instance. It then initialises the platform libraries,
 * loads App and rescales display density so layouts match a fixed design width. Start messages
 * launch EventSyncService or UploadService unless IsServiceRunning already finds one, while
 * completion messages are handled in place. Orientation follows configuration changes, gated by
 * IsRotationEnabled, and callers of the public Rotate overload; back presses ask the navigation
 * service before default handling.
 */
using System;
using Android.Gms.Security;
using Android.OS;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Managers.EventSync;
using TALDEVAN.Managers.Upload;
using TALDEVAN.ViewModels;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.Runtime;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = Android.OS.Environment;
using LogLevel = TALDEVAN.Managers.LogLevel;

namespace TALDEVAN.Droid
{
    [Activity(Label = "ESP Capture", Name = "com.dravario.ESP.MainActivity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : FormsApplicationActivity, ProviderInstaller.IProviderInstallListener
    {
        /// <summary>
        /// Request code passed to the Google Play services error dialog so its result can be told
        /// apart from other activity results.
        /// </summary>
        const int REQUEST_GOOGLE_PLAY_SERVICES = 1;
        /// <summary>
        /// Layout width in dp that the UI is drawn for; setCustomDensity maps this width onto the
        /// full screen width.
        /// </summary>
        const float DesignWidth = 340f;
        /// <summary>
        /// Android's baseline density, where 1 dp equals 1 pixel; it is scaled by the same factor
        /// as Density so DensityDpi stays consistent with it.
        /// </summary>
        const float DefaultDpi = 160f;

        protected override void OnCreate(Bundle bundle)
        {
            Xamarin.Essentials.Platform.Init(this, bundle);

            // Subscriptions come first so messages sent while the app is loading are already
            // handled; nothing here unsubscribes them, so they last as long as the activity.
            MessagingCenter.Subscribe<EventSyncTaskMessage>(this, "EventSyncTaskStart", OnEventSyncTaskStart);
            MessagingCenter.Subscribe<EventSyncTaskMessage>(this, "EventSyncTaskCompleted", OnEventSyncTaskCompleted); 
            MessagingCenter.Subscribe<UploadTaskManager>(this, "UploadTaskStart", OnUploadTaskStart); 

            // Set before base.OnCreate and LoadApplication so startup code that reaches
            // MainActivity.Instance already finds this activity.
            Instance = this;

            base.OnCreate(bundle);
            // Runs asynchronously; the outcome arrives later through OnProviderInstalled or
            // OnProviderInstallFailed, because this activity is passed as the listener.
            ProviderInstaller.InstallIfNeededAsync(ApplicationContext, this);
            CrossCurrentActivity.Current.Init(this, bundle);
            // Forms.Init must precede LoadApplication; the density override runs afterwards and
            // changes the metrics the app and this activity use from then on.
            Forms.Init(this, bundle);
            LoadApplication(new App());
            setCustomDensity(this, this.Application.Resources.DisplayMetrics);

            EvsanixBarcodePicker.Android.EvsanixLicense.AppKey = "YOUR_EVSANIX_LICENSE_KEY";
            SingletonBase<ScanManager>.Instance.Init();
            
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // The wrapper is created only when the static hardware flag is set; if construction
            // throws, the failure is reported and EmdkWrapper stays null, which OnDestroy allows
            // for.
            if (Renderer.EmdkScanner_Droid.UseZebraHardwareStatic)
            {
                try
                {
                    EmdkWrapper = new Emdk.EmdkWrapper();
                }
                catch
                {
                    AppCenterManager.Report(new Exception("Initialization of emdk wrapper failed"));
                }
            }
        }

        void OnEventSyncTaskStart(EventSyncTaskMessage message)
        {
            // A second start message while the service is alive is ignored, so only one sync
            // service instance is started at a time.
            if (IsServiceRunning(this, typeof(Tools.EventSyncService)))
            {
                return;
            }

            var intent = new Intent(this, typeof(Tools.EventSyncService));
            // From Android 8.0 a service that may start while the app is in the background must be
            // started as a foreground service, and that service must then call StartForeground
            // itself.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(intent);
                return;
            }

            StartService(intent);
        }

        void OnEventSyncTaskCompleted(EventSyncTaskMessage message)
        {
            // The toast is optional, but the completion callback is invoked for every completion
            // message.
            if (message.NotifyToast)
            {
                message.ProcessToast();
            }

            message.InvokeOnCompletedCallback();
        }

        void OnUploadTaskStart(UploadTaskManager manager)
        {
            // Same single-instance check and version branch as OnEventSyncTaskStart, applied to
            // the upload service; the manager argument is not used.
            if (IsServiceRunning(this, typeof(Tools.UploadService)))
            {
                return;
            }

            var intent = new Intent(this, typeof(Tools.UploadService));
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(intent);
                return;
            }

            StartService(intent);
        }

        public Emdk.EmdkWrapper EmdkWrapper { get; private set; }

        /// <summary>
        /// This method is invoked when provider couldn't be installed because of errors.
        /// The errorCode indicates what exactly went wrong. Optionally this method
        /// also provides an intent which can be used to start an activity to allow
        /// the user to attempt to fix the errors. If no intent is provided then
        /// no such activity is available and no attempt in fixing errors should be
        /// made.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <param name="recoveryIntent">Recovery intent.</param>
        public void OnProviderInstallFailed(int errorCode, Intent recoveryIntent)
        {
            try
            {
                var availability = Android.Gms.Common.GoogleApiAvailability.Instance;
                // Only user-resolvable errors get a dialog; other error codes are ignored, and any
                // exception while showing the dialog is written to the console.
                if (availability.IsUserResolvableError(errorCode))
                {
                    availability.ShowErrorDialogFragment(this, errorCode, REQUEST_GOOGLE_PLAY_SERVICES);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message, e.StackTrace);
            }
        }

        public void OnProviderInstalled()
        {
            Console.WriteLine("Google Play Services is already enabled and working as expected");
        }

        public bool IsServiceRunning(Context context, Type serviceClass)
        {
            var manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            // Matches a service in this app's main process whose class name ends with the type's
            // short name; a service running in a separately named process is not found.
            foreach (ActivityManager.RunningServiceInfo service in manager.GetRunningServices(Int32.MaxValue))
            {
                if (service.Process == context.PackageName && service.Service.ClassName.EndsWith(serviceClass.Name))
                {
                    return true;
                }
            }
            return false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Called after base.OnDestroy; the null-conditional covers the cases where the wrapper
            // was never created.
            EmdkWrapper?.Release();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            Rotate(newConfig.Orientation);
        }

        private void Rotate(Orientation orientation)
        {
            // When IsRotationEnabled is true nothing is changed here; otherwise each configuration
            // change locks RequestedOrientation to the orientation just reported, and any other
            // orientation value leaves it as it was.
            if (IsRotationEnabled)
            {
                return;
            }

            switch (orientation)
            {
                case Orientation.Portrait:
                    RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                    break;
                case Orientation.Landscape:
                    RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                    break;
            }
        }

        public void Rotate(ScreenOrientation orientation)
        {
            RequestedOrientation = orientation;
        }

        public override async void OnBackPressed()
        {
            // A non-portrait orientation is reset through the orientation service before
            // navigation decides, even when the back press is then consumed.
            if (RequestedOrientation != ScreenOrientation.Portrait)
            {
                Xamarin.Forms.DependencyService.Get<IOrientationService>()?.SetPortrait();
            }

            // Because the method is async void, default back handling runs only after the
            // navigation service answers; a false answer consumes the press.
            var result = await TALDEVAN.Framework.SingletonBase<TALDEVAN.Services.NavigationService>.Instance.AllowBackNavigation();
            if (!result)
            {
                return;
            }

            base.OnBackPressed();
        }

        public static MainActivity Instance { get; private set; }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding to Xamarin.Essentials lets its pending permission requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnLowMemory()
        {
            GC.Collect();
            base.OnLowMemory();
        }

        public bool IsRotationEnabled { get; set; }

        /// <summary>
        /// Sets Density and ScaledDensity to screen width divided by DesignWidth on both the
        /// application and the activity metrics, so 340 dp fill the width. For 1080 pixels, scale
        /// is 1080 / 340 ≈ 3.176 and DensityDpi becomes (int)(160 × 3.176) = 508. ScaledDensity
        /// takes the same value, so the user's font size setting no longer affects it.
        /// </summary>
        static void setCustomDensity(Activity activity, Android.Util.DisplayMetrics appDisplaymetrics)
        {
            var scale = appDisplaymetrics.WidthPixels / DesignWidth;
            var dpi = (int)(DefaultDpi * scale);
            appDisplaymetrics.Density = appDisplaymetrics.ScaledDensity = scale;
            appDisplaymetrics.DensityDpi = (Android.Util.DisplayMetricsDensity)dpi;

            var displayMetrics = activity.Resources.DisplayMetrics;
            displayMetrics.Density = displayMetrics.ScaledDensity = scale;
            displayMetrics.DensityDpi = (Android.Util.DisplayMetricsDensity)dpi;
        }
    }
}
