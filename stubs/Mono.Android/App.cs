// Stand-in for Android.App of Mono.Android: application, activities and services, run by DeviceHost as
// Android runs them; notifications and dialogs show on the device's console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public class Application : Context
    {
        readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public static Context Context => DeviceHost.Application;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _callbacks.ToArray())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            /// <summary>
            /// Never called in this stub, which saves no instance state; Android calls it while an
            /// activity's state is saved, such as before it stops.
            /// </summary>
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : Context
    {
        enum State
        {
            New,
            Created,
            Started,
            Resumed,
            Stopped,
            Destroyed
        }

        State _state;
        ScreenOrientation _orientation;

        public Intent Intent { get; set; }

        public Application Application => DeviceHost.Application;

        public Window Window { get; }

        public ActionBar ActionBar { get; } = new ActionBar();

        /// <summary>The manifest's orientation at first; a change turns the screen and the console tells the orientation it now shows.</summary>
        public ScreenOrientation RequestedOrientation
        {
            get => _orientation;
            // Changing the value only prints the new orientation; unlike Android, no configuration
            // change follows, so the activity is not recreated and OnConfigurationChanged is not
            // called.
            set
            {
                if (value != _orientation)
                    DeviceHost.Print("[screen] " + value.ToString().ToLowerInvariant());
                _orientation = value;
            }
        }

        public bool IsFinishing { get; private set; }

        public Activity()
        {
            Window = new Window(this);
            _orientation = GetType().GetCustomAttribute<ActivityAttribute>()?.ScreenOrientation ?? ScreenOrientation.Unspecified;
        }

        public void Finish()
        {
            IsFinishing = true;
            DeviceHost.Finish(this);
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Dispatch(c => c.OnActivityDestroyed(this));

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> call) => Application?.Dispatch(call);

        internal void PerformCreate(Bundle bundle)
        {
            _state = State.Created;
            OnCreate(bundle);
        }

        internal void PerformStart()
        {
            if (_state == State.Created || _state == State.Stopped)
            {
                _state = State.Started;
                OnStart();
            }
        }

        internal void PerformResume()
        {
            if (_state != State.Started)
                return;
            _state = State.Resumed;
            OnResume();
        }

        internal void PerformPause()
        {
            if (_state != State.Resumed)
                return;
            _state = State.Started;
            OnPause();
        }

        internal void PerformStop()
        {
            if (_state != State.Started)
                return;
            _state = State.Stopped;
            OnStop();
        }

        internal void PerformDestroy()
        {
            if (_state == State.Destroyed)
                return;
            _state = State.Destroyed;
            OnDestroy();
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Empty in this stub; Android sets the given drawable as the action bar's icon.
        /// </summary>
        public void SetIcon(int resId)
        {
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        internal int StartId;
        int _foregroundId;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            NotificationManager.Show(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _foregroundId != 0)
                NotificationManager.Remove(_foregroundId);
            _foregroundId = 0;
        }

        public void StopSelf() => DeviceHost.StopService(this);
    }

    public class ActivityManager : Java.Lang.Object
    {
        public IList<RunningServiceInfo> GetRunningServices(int maxNum) => DeviceHost.RunningServices.Take(maxNum)
            .Select(s => new RunningServiceInfo { Process = DeviceHost.PackageName, Service = new ComponentName(DeviceHost.PackageName, s.GetType().FullName) })
            .ToList();

        public class RunningServiceInfo : Java.Lang.Object
        {
            public string Process { get; set; }

            public ComponentName Service { get; set; }
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;
    }

    public enum NotificationImportance
    {
        Low = 2
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub, and the channel's constructor drops its arguments; Android
        /// registers the channel so notifications can be posted on it.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        internal static void Show(int id, Notification n) => DeviceHost.Print($"[notification {id}] {n.Title}: {n.Text}");

        internal static void Remove(int id) => DeviceHost.Print($"[notification {id} removed]");
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
        }

        public bool IsShowing { get; private set; }

        /// <summary>
        /// Only sets IsShowing in this stub; nothing is drawn or printed, while Android puts the
        /// dialog's window on screen.
        /// </summary>
        public void Show() => IsShowing = true;

        public void Dismiss() => IsShowing = false;
    }
}
