// Stand-in for the Android device itself (no Android here): its main-thread loop, its console, the
// scanner hook, the network switch, and the activity and service lifecycles that Android runs for an app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    public static class DeviceHost
    {
        static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        static readonly object _printLock = new object();
        static readonly List<Activity> _activities = new List<Activity>();
        static readonly List<Service> _services = new List<Service>();
        static volatile bool _quit;
        static volatile bool _working;
        static DateTime _lastIdle;

        public static string PackageName { get; set; } = "com.example.app";

        public static int VersionCode { get; set; } = 1;

        public static string VersionName { get; set; } = "1.0";

        public static string PhoneNumber { get; set; }

        public static int ScreenWidth { get; set; } = 1080;

        public static int ScreenHeight { get; set; } = 2400;

        public static float Density { get; set; } = 2.625f;

        /// <summary>The folder of the app's assembly; its Resources/ and Assets/ are looked up from there.</summary>
        public static string AppDirectory { get; set; } = AppContext.BaseDirectory;

        public static Application Application { get; set; }

        /// <summary>The hardware scanner: a scanner stand-in sets it while it reads; `scan CODE [symbology]` calls it.</summary>
        public static Action<string, string> Scanner { get; set; }

        /// <summary>The screen's command handler; returns false for a line it does not know.</summary>
        public static Func<string, bool> Command { get; set; }

        /// <summary>Called on the main thread when its queue runs empty (the screen redraws then).</summary>
        public static Action Idle { get; set; }

        /// <summary>The text the screen shows now (a screenshot draws it).</summary>
        public static string ScreenText { get; set; } = "";

        public static Thread MainThread { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        public static bool Sleeping { get; private set; }

        public static Activity TopActivity
        {
            get
            {
                lock (_activities)
                    return _activities.LastOrDefault();
            }
        }

        public static void Print(string text)
        {
            lock (_printLock)
                Console.WriteLine(text);
        }

        /// <summary>Queues work for the main thread; once the device is off, the work is dropped.</summary>
        public static void Post(Action action)
        {
            try
            {
                _queue.Add(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>A file of the app: next to its assembly, or in its project folder above.</summary>
        public static string FindAppFile(string relative)
        {
            for (var dir = new DirectoryInfo(AppDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, relative);
                if (File.Exists(path))
                    return path;
                if (File.Exists(Path.Combine(dir.FullName, "Properties", "AndroidManifest.xml")))
                    break;
            }
            return null;
        }

        /// <summary>Where the device keeps a file on this machine: $DEVICE_HOME (default ~/.taldevan-device).</summary>
        public static string HomePath(string name)
        {
            var home = Environment.GetEnvironmentVariable("DEVICE_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".taldevan-device");
            var path = Path.Combine(home, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>Runs the main thread until Quit; an exception that escapes to the loop ends the app.</summary>
        public static void Run()
        {
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            while (!_quit)
            {
                if (!_queue.TryTake(out var action, 300))
                {
                    RunIdle();
                    continue;
                }
                _working = true;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Print("FATAL EXCEPTION: main\n" + e);
                    Environment.ExitCode = 1;
                    break;
                }
                finally
                {
                    _working = false;
                }
                if (_queue.Count == 0 && DateTime.UtcNow - _lastIdle > TimeSpan.FromMilliseconds(100))
                    RunIdle();
            }
            _queue.CompleteAdding();
        }

        static void RunIdle()
        {
            _lastIdle = DateTime.UtcNow;
            Idle?.Invoke();
        }

        /// <summary>Blocks the calling (input) thread until the main thread has nothing left to do (3 s at most).</summary>
        public static void WaitIdle()
        {
            for (int calm = 0, round = 0; calm < 3 && round < 50 && !_quit; calm = _queue.Count == 0 && !_working ? calm + 1 : 0, round++)
                Thread.Sleep(60);
            Post(RunIdle);
            Thread.Sleep(60);
        }

        /// <summary>One line typed on the console; the screen gets it first, then the device's own commands.</summary>
        public static void Input(string line)
        {
            line = line.Trim();
            if (Command?.Invoke(line) == true || line.Length == 0)
                return;
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "quit":
                    Quit();
                    break;
                case "back":
                    // Runs straight on the input thread, not through the main-thread queue;
                    // Android delivers a back press on the app's main thread.
                    TopActivity?.OnBackPressed();
                    break;
                case "scan" when words.Length > 1:
                    if (Scanner == null)
                        Print("(no scanner is reading)");
                    else
                        Scanner(words[1], words.ElementAtOrDefault(2));
                    break;
                case "network" when words.Length == 2 && (words[1] == "off" || words[1] == "on"):
                    var connectivity = Type.GetType("Xamarin.Essentials.Connectivity, Xamarin.Essentials");
                    if (connectivity == null)
                        Print("(the app has no network to switch)");
                    else
                        Post(() => connectivity.GetMethod("SetNetworkAccess").Invoke(null, new object[] { words[1] == "on" }));
                    break;
                case "sleep" when !Sleeping:
                    Sleeping = true;
                    // These lifecycle calls also run on the input thread, where Android runs them
                    // on the main thread.
                    TopActivity?.PerformPause();
                    TopActivity?.PerformStop();
                    break;
                case "resume" when Sleeping:
                    Sleeping = false;
                    TopActivity?.PerformStart();
                    TopActivity?.PerformResume();
                    break;
                default:
                    Print("(unknown command: " + line + ")");
                    break;
            }
        }

        /// <summary>Closes the app: its activities are paused, stopped and destroyed, its services destroyed.</summary>
        public static void Quit()
        {
            Activity top;
            while ((top = TopActivity) != null)
            {
                top.PerformPause();
                top.PerformStop();
                Destroy(top);
            }
            foreach (var service in RunningServices)
            {
                lock (_services)
                    _services.Remove(service);
                service.OnDestroy();
            }
            // Android never calls OnTerminate on a real device; this host calls it when the app
            // closes.
            Application?.OnTerminate();
            _quit = true;
        }

        internal static void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                var scheme = intent.Data?.Scheme;
                if (intent.Action == Intent.ActionView && scheme == "file" && intent.Type == "application/vnd.android.package-archive")
                {
                    // An install intent for a package file only prints its path and size here;
                    // Android hands it to the package installer, which asks the user.
                    var file = new FileInfo(new Uri(intent.Data.ToString()).LocalPath);
                    Print($"[installer] installs {file.FullName} ({(file.Exists ? file.Length : 0)} bytes)");
                    return;
                }
                if (intent.Action != Intent.ActionView || scheme != "http" && scheme != "https")
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                // Only prints the address; Android starts a browser activity, which pauses the
                // app's own top activity.
                Print("[browser] opens " + intent.Data);
                return;
            }
            Post(() =>
            {
                var previous = TopActivity;
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                previous?.PerformPause();
                lock (_activities)
                    _activities.Add(activity);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                if (previous == null)
                    return;
                previous.PerformStop();
                var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(previous.GetType(), typeof(ActivityAttribute));
                if (attribute?.NoHistory == true)
                    previous.Finish();
            });
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (!_activities.Contains(activity))
                    return;
                var wasTop = activity == TopActivity;
                activity.PerformPause();
                lock (_activities)
                    _activities.Remove(activity);
                if (wasTop && TopActivity != null)
                {
                    TopActivity.PerformStart();
                    TopActivity.PerformResume();
                }
                activity.PerformStop();
                Destroy(activity);
                // Closing the last activity ends the whole app, services included; on Android the
                // process and its started services can keep running.
                if (TopActivity == null)
                    Quit();
            });
        }

        static void Destroy(Activity activity)
        {
            lock (_activities)
                _activities.Remove(activity);
            activity.PerformDestroy();
        }

        internal static List<Service> RunningServices
        {
            get
            {
                lock (_services)
                    return _services.ToList();
            }
        }

        internal static ComponentName StartService(Intent intent)
        {
            Post(() =>
            {
                var service = RunningServices.FirstOrDefault(s => s.GetType() == intent.ComponentType);
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(intent.ComponentType);
                    lock (_services)
                        _services.Add(service);
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++service.StartId);
            });
            return new ComponentName(PackageName, intent.ComponentType.FullName);
        }

        internal static void StopService(Service service)
        {
            Post(() =>
            {
                bool removed;
                lock (_services)
                    removed = _services.Remove(service);
                // No notification removal is printed for a foreground service here; Android takes
                // a foreground service's notification away when the service is destroyed.
                if (removed)
                    service.OnDestroy();
            });
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => DeviceHost.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
