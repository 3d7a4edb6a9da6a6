/*
 * Application-level hooks for the Android process. Registered lifecycle callbacks keep
 * CrossCurrentActivity pointing at the latest activity that was created, started or resumed. A
 * MessagingCenter subscription handles the app's request to open its store page, either through
 * the app updater on special hardware or by launching the Play Store with a web fallback.
 * Low-memory events are logged and followed by a forced collection.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.ViewModels;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Java.Util;
using Xamarin.Forms;
using App = TALDEVAN.App;
using Application = Android.App.Application;
using LogLevel = TALDEVAN.Managers.LogLevel;
using Uri = Android.Net.Uri;

namespace TALDEVAN.Droid
{
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Constructor with the JNI handle signature that Xamarin.Android uses to create the
        /// managed Application; the Thai locale check therefore runs before OnCreate and before any
        /// activity exists.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            InitThaiCalendarCrashFix();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // The paused, stopped, destroyed and save-state callbacks do nothing, so the current
            // activity is replaced only when another activity is created, started or resumed.
            RegisterActivityLifecycleCallbacks(this);
            MessagingCenter.Subscribe<App>(this, "NavigateToStore", OnNavigateToStore);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {

        }

        public void OnActivityPaused(Activity activity)
        {

        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {

        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {

        }

        async void OnNavigateToStore(App obj)
        {
            try
            {
                // On this hardware path the busy indicator wraps the updater call; if UpdateApp
                // reports failure the method returns without opening any store page.
                if (App.Current.IsZebraHardware)
                {
                    using (new Busy(SingletonBase<ViewModelLocator>.Instance.ApplicationViewModel))
                    {
                        var success = await DependencyService.Get<IAppUpdater>().UpdateApp();
                        if (!success)
                        {
                            return;
                        }

                        while (true)
                        {
                            await System.Threading.Tasks.Task.Delay(1000);
                        }
                    }
                }

                // The market URI opens the Play Store app; if no app handles it,
                // ActivityNotFoundException leads to the browser URL, and if that also fails the
                // view model's update message is set instead.
                MainActivity.Instance.StartActivity(new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + PackageName)));
            }
            catch (ActivityNotFoundException e)
            {
                try
                {
                    MainActivity.Instance.StartActivity(
                        new Intent(Intent.ActionView,
                            Uri.Parse("http://play.google.com/store/apps/details?id=" + PackageName)));
                }
                catch (ActivityNotFoundException e1)
                {
                    App.Current.ViewModel.UpdateRequiredMessage = ESPResource.AppStoreNotAvailable;
                }
            }
        }

        public override void OnLowMemory()
        {
            // Logged before collecting, so low memory events show up in the app log.
            SingletonBase<LogManager>.Instance.TrackEvent("Application", "LowMemory", null, LogLevel.Info, "OnLowMemory");
            // Forces a full managed collection before Android continues its own low-memory
            // handling.
            GC.Collect();
            base.OnLowMemory();
        }

        static void InitThaiCalendarCrashFix()
        {
            // Compares Java's default locale string exactly, so only th_TH matches and variants
            // with extra parts do not; the ThaiBuddhistCalendar is constructed only in that case
            // and the object is not kept.
            var defaultLocale = Locale.Default.ToString();
            if (defaultLocale == "th_TH")
            {
                var t = new System.Globalization.ThaiBuddhistCalendar();
            }
        }
    }
}
