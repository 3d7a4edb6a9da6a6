// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init hands Xamarin.Forms the
// device's services (main-thread queue, timers, sizes), registers the app's renderers and dependencies,
// and opens the console screen.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;
using Bundle = Android.OS.Bundle;
using DeviceHost = Android.Runtime.DeviceHost;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        [Obsolete("Context is obsolete; use a local context")]
        public static AContext Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(AContext activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            var metrics = activity.Resources.DisplayMetrics;
            Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            ConsoleScreen.Open();
            IsInitialized = true;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            static Android.Util.DisplayMetrics Metrics => Context.Resources.DisplayMetrics;

            public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);

            public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);

            public override double ScalingFactor => Metrics.Density;
        }

        sealed class ScreenTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => DeviceHost.Post(() => SendSignals(-1)), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly System.Collections.Generic.HashSet<Timer> _timers = new System.Collections.Generic.HashSet<Timer>();

            public bool IsInvokeRequired => !DeviceHost.IsMainThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light here. Xamarin.Forms on Android follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => DeviceHost.Post(action);

            public Ticker CreateTicker() => new ScreenTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Caption => 12,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await new HttpClient().GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
            }

            /// <summary>
            /// Throws here. Xamarin.Forms on Android returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this device");

            /// <summary>
            /// Only prints the address. On Android, Xamarin.Forms opens it with an intent.
            /// </summary>
            public void OpenUriAction(Uri uri) => DeviceHost.Print("[browser] opens " + uri);

            /// <summary>As Android's handler: the callback runs on the main thread, again while it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => DeviceHost.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (_timers)
                            _timers.Remove(timer);
                }));
                lock (_timers)
                    _timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => DeviceHost.Post(DeviceHost.Quit);

            /// <summary>
            /// A fixed size of at most 200 by 40 here. Xamarin.Forms on Android measures the native
            /// view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
                => new SizeRequest(new Size(Math.Min(widthConstraint, 200), Math.Min(heightConstraint, 40)));
        }
    }
}
