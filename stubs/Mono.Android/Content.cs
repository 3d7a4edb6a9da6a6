// Stand-in for Android.Content(.PM, .Res) of Mono.Android: the context an app lives in, intents carried
// out by DeviceHost, shared preferences kept in files under the device's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";

        Resources _resources;

        public Context()
        {
        }

        public Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => DeviceHost.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Resources Resources => _resources ??= new Resources();

        public virtual AssetManager Assets { get; } = new AssetManager();

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            ActivityService => new ActivityManager(),
            NotificationService => new NotificationManager(),
            TelephonyService => new Android.Telephony.TelephonyManager(),
            VibratorService => new Android.OS.Vibrator(),
            _ => null
        };

        /// <summary>
        /// Builds a new object that reads the file on each call and ignores mode; Android returns
        /// one cached instance per name, so its changes are seen by every holder.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartActivity(Intent intent) => DeviceHost.StartActivity(intent);

        public virtual ComponentName StartService(Intent service) => DeviceHost.StartService(service);

        public virtual ComponentName StartForegroundService(Intent service) => DeviceHost.StartService(service);

        public virtual void OnLowMemory()
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        internal Type ComponentType { get; }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={ComponentType?.FullName} }}";
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();
    }

    sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string _file;
        readonly Dictionary<string, string> _values;

        public SharedPreferences(string name)
        {
            _file = DeviceHost.HomePath(Path.Combine("shared_prefs", name + ".json"));
            _values = File.Exists(_file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue) => _values.TryGetValue(key, out var value) ? value : defValue;

        public ISharedPreferencesEditor Edit() => this;

        /// <summary>
        /// Changes the live values at once, so GetString returns them even before Commit; Android
        /// keeps edits in the editor until commit or apply.
        /// </summary>
        public ISharedPreferencesEditor PutString(string key, string value)
        {
            _values[key] = value;
            return this;
        }

        public bool Commit()
        {
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the package name and flags; Android throws NameNotFoundException for a package
        /// that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionCode = DeviceHost.VersionCode };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; set; }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = DisplayMetrics.FromDevice();
    }

    public class AssetManager : Java.Lang.Object
    {
    }
}
