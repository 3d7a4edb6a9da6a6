// Stand-in for an Android phone (none here): plays Android's part for an app's assembly. It sets the
// device's values, creates the app's [Application] class, launches its MainLauncher activity and runs the
// main thread with the console screen until `quit`. With --forms-app it hosts a plain Xamarin.Forms
// application class in a generic activity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = System.Environment;

namespace AndroidDevice
{
    public static class Program
    {
        const string Usage = "usage: AndroidDevice [APP.dll | FOLDER] [--zebra] [--model M] [--width PX] [--locale ll_CC] [--forms-app Namespace.Type,Assembly]";

        public static int Main(string[] args) => Run(args, Console.In);

        /// <summary>Starts the app on the device and runs it, reading the user's commands from input.</summary>
        public static int Run(string[] args, TextReader input)
        {
            string path = null, formsApp = null, model = null, locale = "en_US";
            var zebra = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--zebra":
                        zebra = true;
                        break;
                    case "--model":
                        model = args[++i];
                        break;
                    case "--width":
                        DeviceHost.ScreenWidth = int.Parse(args[++i]);
                        break;
                    case "--locale":
                        locale = args[++i];
                        break;
                    case "--forms-app":
                        formsApp = args[++i];
                        break;
                    default:
                        path = Path.GetFullPath(args[i]);
                        break;
                }
            }
            SetDevice(zebra, model, locale);
            var app = FindApp(path);
            if (app == null && formsApp == null)
            {
                Console.Error.WriteLine(Usage + "\n(no app with a MainLauncher activity found)");
                return 2;
            }
            DeviceHost.Print($"[device] {Build.Manufacturer} {Build.Model}, Android {Build.VERSION.Release}, {DeviceHost.ScreenWidth}x{DeviceHost.ScreenHeight}, {locale}: {formsApp ?? app.GetName().Name}");
            DeviceHost.Post(() =>
            {
                var types = formsApp == null ? app.GetTypes() : new Type[0];
                var appType = types.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute)) && typeof(Android.App.Application).IsAssignableFrom(t));
                var application = appType == null
                    ? new Android.App.Application()
                    : (Android.App.Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                DeviceHost.Application = application;
                application.OnCreate();
                FormsHostActivity.AppType = formsApp == null ? null : Type.GetType(formsApp, true);
                // On Android the launcher starts the activity whose manifest entry has the
                // MAIN/LAUNCHER filter, which Xamarin.Android writes for MainLauncher = true. Here
                // the first such type in the assembly is started directly, and with --forms-app it
                // is always FormsHostActivity.
                var launcher = formsApp != null ? typeof(FormsHostActivity) : types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                application.StartActivity(new Intent(application, launcher));
            });
            new Thread(() => ReadCommands(input)) { IsBackground = true }.Start();
            DeviceHost.Run();
            return Environment.ExitCode;
        }

        static void SetDevice(bool zebra, string model, string locale)
        {
            Build.Manufacturer = zebra ? "Zebra Technologies" : "Google";
            Build.Model = model ?? (zebra ? "TC57" : "Pixel 7");
            if (zebra)
            {
                Build.Fingerprint = "Zebra/TC57/TC57:10/10-16-10.00-QG-U72-STD-HEL-04/200531:user/release-keys";
                Build.VERSION.SdkInt = BuildVersionCodes.Q;
                Build.VERSION.Release = "10";
                DeviceHost.Density = 3;
            }
            // A real device reports its panel's size. Here the height follows the width at 16:9
            // with --zebra and 20:9 otherwise, so a width of 1080 gives 1920 or 2400, and integer
            // division drops any fraction.
            DeviceHost.ScreenHeight = DeviceHost.ScreenWidth * (zebra ? 16 : 20) / 9;
            var parts = locale.Split('_');
            // Android takes its locale from the system settings; here it comes from --locale, so
            // de_AT gives the Java locale de/AT and the .NET culture de-AT, both current and
            // default for new threads.
            Java.Util.Locale.Default = new Java.Util.Locale(parts[0], parts.ElementAtOrDefault(1));
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture
                = new CultureInfo(locale.Replace('_', '-'));
        }

        /// <summary>The app's assembly (given, or the one in the folder with a MainLauncher activity), with its
        /// folder's assemblies and its packages (from its deps.json) loadable, and its manifest's values.</summary>
        static Assembly FindApp(string path)
        {
            var folder = path == null ? AppContext.BaseDirectory : Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            var packages = PackagePaths(folder);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var file = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(file) ? context.LoadFromAssemblyPath(file)
                    : packages.TryGetValue(name.Name, out file) && File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
            };
            var assemblies = new List<Assembly>();
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    assemblies.Add(Assembly.Load(AssemblyName.GetAssemblyName(file)));
                }
                catch (Exception)
                {
                    // not a .NET assembly, or one this runtime cannot load: the app does not use it here
                }
            }
            var app = path != null && File.Exists(path) ? Assembly.Load(AssemblyName.GetAssemblyName(path))
                : assemblies.FirstOrDefault(a => a.GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            DeviceHost.AppDirectory = folder;
            DeviceHost.PackageName = app?.GetName().Name.ToLowerInvariant() ?? "com.example.app";
            // On a device the manifest comes from the installed package. Here it is the
            // Properties/AndroidManifest.xml that DeviceHost.FindAppFile finds, if any, and its
            // version values are also exported as DEVICE_APP_VERSION and DEVICE_APP_BUILD.
            var manifest = DeviceHost.FindAppFile(Path.Combine("Properties", "AndroidManifest.xml"));
            if (manifest != null)
            {
                var root = XDocument.Load(manifest).Root;
                XNamespace android = "http://schemas.android.com/apk/res/android";
                DeviceHost.PackageName = (string)root.Attribute("package") ?? DeviceHost.PackageName;
                DeviceHost.VersionCode = (int?)root.Attribute(android + "versionCode") ?? 1;
                DeviceHost.VersionName = (string)root.Attribute(android + "versionName") ?? "1.0";
                Environment.SetEnvironmentVariable("DEVICE_APP_VERSION", DeviceHost.VersionName);
                Environment.SetEnvironmentVariable("DEVICE_APP_BUILD", DeviceHost.VersionCode.ToString());
            }
            return app;
        }

        /// <summary>Where the app's packages' assemblies lie in the NuGet folder, from its deps.json.</summary>
        static Dictionary<string, string> PackagePaths(string folder)
        {
            var paths = new Dictionary<string, string>();
            var root = Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            foreach (var file in Directory.GetFiles(folder, "*.deps.json"))
            {
                using (var deps = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    var libraries = deps.RootElement.GetProperty("libraries");
                    foreach (var target in deps.RootElement.GetProperty("targets").EnumerateObject().Take(1).SelectMany(t => t.Value.EnumerateObject()))
                    {
                        if (!target.Value.TryGetProperty("runtime", out var runtime) || !libraries.GetProperty(target.Name).TryGetProperty("path", out var package))
                            continue;
                        foreach (var dll in runtime.EnumerateObject())
                            paths[Path.GetFileNameWithoutExtension(dll.Name)] = Path.Combine(root, package.GetString(), dll.Name);
                    }
                }
            }
            return paths;
        }

        /// <summary>Each line goes to the main thread once it is idle; `wait S` lets S seconds pass; the end quits.</summary>
        static void ReadCommands(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                DeviceHost.WaitIdle();
                if (Console.IsInputRedirected)
                    DeviceHost.Print("> " + line);
                if (line.StartsWith("wait ") && double.TryParse(line.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else
                {
                    var command = line;
                    DeviceHost.Post(() => DeviceHost.Input(command));
                }
            }
            DeviceHost.WaitIdle();
            DeviceHost.Post(DeviceHost.Quit);
        }
    }

    /// <summary>The activity that hosts a plain Xamarin.Forms application (an app without an Android head).</summary>
    public class FormsHostActivity : FormsApplicationActivity
    {
        internal static Type AppType;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            LoadApplication((Xamarin.Forms.Application)Activator.CreateInstance(AppType));
        }
    }
}
