// Stand-in for Android.OS, .Runtime, .Hardware, .Net, .Media, .Telephony and .Util of Mono.Android: the device's
// build values and screen come from DeviceHost (the device runner sets them); tones and vibration print.
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29,
        Tiramisu = 33
    }

    /// <summary>The device's build values; the device runner sets them.</summary>
    public static class Build
    {
        public static string Manufacturer { get; set; } = "Google";

        public static string Model { get; set; } = "Pixel 7";

        public static string Serial { get; set; } = "unknown";

        public static string Fingerprint { get; set; } = "google/panther/panther:13/TQ3A.230901.001/10750268:user/release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;

            public static string Release { get; set; } = "13";
        }
    }

    public static class Environment
    {
    }

    public class VibrationEffect : Java.Lang.Object
    {
        internal long Milliseconds;

        /// <summary>
        /// The amplitude is dropped and nothing is checked here; Android throws
        /// IllegalArgumentException for a non-positive duration or an amplitude outside its range.
        /// </summary>
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
        public static Vibrator FromContext(Context context) => (Vibrator)context.GetSystemService(Context.VibratorService);

        /// <summary>
        /// The stub always claims a vibrator; Android reports whether the device has one.
        /// </summary>
        public bool HasVibrator => true;

        public void Vibrate(VibrationEffect effect) => DeviceHost.Print($"[vibrates {effect.Milliseconds} ms]");
    }

    public abstract class AsyncTask : Java.Lang.Object
    {
        bool _started;

        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] native_parms);

        protected virtual void OnPostExecute(Java.Lang.Object result)
        {
        }

        public AsyncTask Execute(params Java.Lang.Object[] @params)
        {
            if (_started)
                throw new Java.Lang.IllegalStateException("Cannot execute task: the task has already been executed (a task can be executed only once)");
            _started = true;
            Task.Run(() => DoInBackground(@params)).ContinueWith(t => DeviceHost.Post(() => OnPostExecute(t.Result)));
            return this;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool DoNotGenerateAcw { get; set; }
    }
}

namespace Android.Hardware
{
    /// <summary>Here for the namespace, which a binding's `using Android.Hardware;` names.</summary>
    public enum CameraFacing
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public override string ToString() => _text;
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    public enum Tone
    {
        SupError = 25
    }

    public class ToneGenerator : Java.Lang.Object
    {
        /// <summary>
        /// The stream type and volume are ignored; the tone is only printed, not played.
        /// </summary>
        public ToneGenerator(Stream streamType, int volume)
        {
        }

        public bool StartTone(Tone toneType, int durationMs)
        {
            DeviceHost.Print($"[tone {toneType} {durationMs} ms]");
            return true;
        }

        public void Release()
        {
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public string Line1Number => DeviceHost.PhoneNumber;

        public string Imei => null;
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
    }

    public enum ComplexUnitType
    {
        Dip = 1,
        Sp = 2
    }

    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }

        public float ScaledDensity { get; set; }

        public DisplayMetricsDensity DensityDpi { get; set; }

        /// <summary>
        /// ScaledDensity equals Density here, as with a font scale of 1; Android multiplies it by
        /// the user's font scale.
        /// </summary>
        internal static DisplayMetrics FromDevice() => new DisplayMetrics
        {
            WidthPixels = DeviceHost.ScreenWidth,
            HeightPixels = DeviceHost.ScreenHeight,
            Density = DeviceHost.Density,
            ScaledDensity = DeviceHost.Density,
            DensityDpi = (DisplayMetricsDensity)(int)(160 * DeviceHost.Density)
        };
    }
}
