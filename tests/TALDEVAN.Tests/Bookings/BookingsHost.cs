using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TALDEVAN.Logic.Helpers;
using TALDEVAN.Logic.Services;
using TALDEVAN.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TALDEVAN.Tests.Bookings
{
    /// <summary>
    /// xUnit runs this collection's tests one at a time and not alongside other collections,
    /// because they share the host's static state.
    /// </summary>
    [CollectionDefinition("Bookings", DisableParallelization = true)]
    public class BookingsCollection
    {
    }

    /// <summary>
    /// Hosts the bookings viewer as its start joins it, against the bookings server stand-in; Forms
    /// gets a bare platform whose alerts are recorded and answered.
    /// </summary>
    static class BookingsHost
    {
        public static readonly List<string> Alerts = new List<string>();
        public static readonly string Server;

        static BookingsHost()
        {
            // Port 0 lets the system pick a free port, and the first bound URL becomes the base of
            // every API address.
            Server = BookingsServer.BookingsServer.Start("http://127.0.0.1:0").Urls.First();
            DependencyService.Register<ISystemResourcesProvider, Platform>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) =>
            {
                // Only the viewer's alerts: the capture app on the device runner answers its own.
                if (!(Application.Current is BookingsApp))
                    return;
                Alerts.Add($"{alert.Title}: {alert.Message}");
                // Answers the alert as its cancel button would, so the viewer's awaited
                // DisplayAlert goes on.
                alert.Result.TrySetResult(false);
            });
        }

        /// <summary>A new app, signed out, on its sign-in page.</summary>
        public static async Task<Application> Start()
        {
            Device.PlatformServices = new Platform();
            ApiHelper.BaseUrl = Server + "/mobile_api/";
            ApiHelper.BackendUrl = ApiHelper.AzureBackendUrl = Server + "/api";
            // Clears any sign-in left by an earlier test, so the new app opens on its sign-in
            // page.
            new AuthService().SignOut();
            var app = new BookingsApp();
            // A new page starts with IsPlatformEnabled off, so the flag is set again after any app
            // property change, such as a new MainPage after sign-in.
            app.PropertyChanged += (s, e) => app.MainPage.IsPlatformEnabled = true;
            app.MainPage.IsPlatformEnabled = true;
            await Until(() => Top(app) is SignInPage);
            return app;
        }

        /// <summary>Signs in as the data file's user and waits for home to load.</summary>
        public static async Task<Application> StartSignedIn()
        {
            var app = await Start();
            SignIn(Top(app), "tide42");
            await Until(() => Top(app) is HomePage && ((ViewModels.HomePageViewModel)Top(app).BindingContext).DayBookings != null);
            return app;
        }

        public static void SignIn(Page page, string password)
        {
            // The entries are taken in tree order: company, then user name, then password.
            var entries = All(page).OfType<Entry>().ToList();
            entries[0].Text = "Harbour Hall";
            entries[1].Text = "anna";
            entries[2].Text = password;
            ((IButtonController)All(page).OfType<Button>().Single()).SendClicked();
        }

        public static Page Top(Application app) => ((NavigationPage)app.MainPage).CurrentPage;

        public static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        public static async Task Until(Func<bool> done)
        {
            // Polls every 50 ms for up to 200 tries, about ten seconds, then asserts once more so
            // that a timeout fails the test.
            for (var i = 0; i < 200 && !done(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(done());
        }

        class Platform : IPlatformServices, ISystemResourcesProvider
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => "Test";
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            /// <summary>
            /// Main-thread work runs at once on the calling thread, and timers never fire.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => null;
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => null;
            public IIsolatedStorageFile GetUserStoreForApplication() => null;
            public void OpenUriAction(Uri uri) { }
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
