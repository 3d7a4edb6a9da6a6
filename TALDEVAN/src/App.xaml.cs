/*
 * Starts the application and runs its lifecycle. The constructor starts the local store,
 * subscribes to the error, warning, authentication and server-error messages, brings up logging,
 * authentication settings, language and event capture, and then picks the first page. OnResume
 * restarts the store and event capture and checks the login. If the login has not expired, it runs
 * the version migration, the forced-update check and the server check on a background task.
 * Connectivity changes, server 500 errors and the online check all end in ManageConnectivity,
 * which sets the static IsOnline flag and starts the event upload when online.
 */
using TALDEVAN.Managers;
using TALDEVAN.Pages;
using TALDEVAN.Services;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALDEVAN.Resources;
using TALDEVAN.Pages.Navigation;
using TALDEVAN.Interfaces;
using TALDEVAN.ViewModels;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Views.Controls;

namespace TALDEVAN
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Set once in the constructor. ViewModel and the login handler read it, so both need the
        /// constructor to have run.
        /// </summary>
        public static ViewModelLocator ViewModelLocator { get; private set; }
        public ApplicationViewModel ViewModel => ViewModelLocator.ApplicationViewModel;
        /// <summary>
        /// Set in the constructor from the EMDK scanner service, and false when no such service is
        /// registered. When true, every connectivity change counts as online, and a Wi-Fi profile
        /// is enough in IsConnected.
        /// </summary>
        public bool IsZebraHardware { get; private set; }
        public static NotificationPayload PendingNotificationPayload { get; private set; }
        /// <summary>
        /// The handlers below call Dismiss on this field directly, so a HUD is dismissed only after
        /// Hud has been read at least once.
        /// </summary>
        public IHUDProvider _hud;
        private readonly AuthenticationService _auth = AuthenticationService.Instance;
        /// <summary>
        /// Looked up from the DependencyService on first read and kept in _hud afterwards.
        /// </summary>
        public IHUDProvider Hud => _hud ??= DependencyService.Get<IHUDProvider>();

        public static new App Current { get { return (App)Application.Current; } }
        /// <summary>
        /// Starts from the network state when the type is first used. ManageConnectivity overwrites
        /// it on every connectivity change, server 500 error and online check.
        /// </summary>
        public static bool IsOnline { get; set; } = Connectivity.NetworkAccess == NetworkAccess.Internet;
        #region Startup

        /// <summary>
        /// Set at the end of the constructor. OnResume and OnSleep do nothing until then.
        /// </summary>
        bool _isInitialized;
        /// <summary>
        /// Guards CheckIsOnline so that only one server check runs at a time.
        /// </summary>
        bool _isCheckingServerAlive;
        public App()
        {
            // Must run before CheckVersionMigration reads IsFirstLaunchForCurrentVersion.
            VersionTracking.Track();

            //In order to start the store immediately
            LocalStoreService.Instance.Start();

            // Errors and warnings are shown as a toast and reported. AuthenticationRequired opens
            // the login page, and OnResume sends it itself when the login has expired.
            MessagingCenter.Subscribe<Exception>(this, "ExceptionOccurred", OnAppExceptionOccurred);
            MessagingCenter.Subscribe<Exception>(this, "Warning", OnAppWarningOccurred);
            MessagingCenter.Subscribe<Exception>(this, "AuthenticationRequired", OnAuthenticationRequired);
            MessagingCenter.Subscribe<App, ServerException>(this, "Server500ExceptionOccured", OnServer500ExceptionOccured);

            // Waits Constants.DelayConnectivityChange before acting. On Zebra hardware every
            // change is treated as connected, whatever access is reported.
            Connectivity.ConnectivityChanged += async (s, args) =>
            {
                await Task.Delay(Constants.DelayConnectivityChange);
                await ManageConnectivity(IsZebraHardware || args.NetworkAccess == NetworkAccess.Internet);
            };

            //Init view model locator
            ViewModelLocator = ViewModelLocator.Instance;

            IsZebraHardware = DependencyService.Get<IEmdkScanner>()?.IsZebraHardware == true;

            // Each startup step below, except loading the authentication settings, blocks for at
            // most one second and then carries on, even if the step has not finished.
            _ = Task.Run(async () =>
            {
                await LogManager.Instance.TransferLogFilesFromCacheFolderToPersistentFolder();
            }).Wait(1000);

            Task.Run(async () =>
            {
                // Waited on without a timeout, because the page chosen below depends on the state
                // of _auth.
                await _auth.GetLocalStorageSettings();
            }).Wait(); //in case the instance is not fully loaded when Launching because constructor is heavy, we wait for settings before going any further.

            _ = Task.Run(async () =>
            {
                await LanguageService.Instance.SetLanguageOnStart();
            }).Wait(1000);

            /**
             * Used for queuing data for upload when network gone on Zebra and other devices
             * Zebra Specific code #startup
             */
            _ = Task.Run(async () =>
            {
                await CaptureEventManager.Instance.Start();
            }).Wait(1000);

            _ = Task.Run(async () =>
            {
                // Not waited on at all, so the log queue is processed in the background while
                // startup goes on.
                await LogManager.Instance.ProcessQueue();
            });

            InitializeComponent();


            // The registration page is shown only when there has been no login and the activated
            // module is not EspValidate.
            if (_auth.AuthenticationStatus == AuthenticationService.LoginStatus.Never
                && _auth.ActivatedModules != AuthenticationService.AppModules.EspValidate)
            {
                MainPage = new RegisterPage();
            }
            else
            {
                MainPage = new RootPage();
            }

            // The bar colours are set as attached NavigationPage properties on whichever page was
            // chosen.
            MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, ExportedColors.AccentColor);

            _ = Task.Run(async () =>
            {
                InitEmbeddedAssemblies();
            });

            _ = Task.Run(() =>
            {
                // Runs the static constructor of Unidecoder on a background thread, so its first
                // real use does not pay for it.
                RuntimeHelpers.RunClassConstructor(typeof(Unidecoder).TypeHandle);
            });
            _isInitialized = true;
            LogManager.Instance.TrackEvent("Application", "OnStart");
        }

        protected async override void OnResume()
        {
            if (!_isInitialized)
            {
                return;
            }
            //In order to start the store immediately
            LocalStoreService.Instance.Start();

            LogManager.Instance.TrackEvent("Application", "OnResume");


            // Restore LogManager session
            await CaptureEventManager.Instance.Start();


            // Refreshes the login status. An expired login sends AuthenticationRequired, which
            // OnAuthenticationRequired handles by showing the login page, and the checks below are
            // skipped.
            await _auth.InitAuthenticationStatus();

            if (_auth.AuthenticationStatus == AuthenticationService.LoginStatus.Expired)
            {
                MessagingCenter.Send(new Exception("AuthenticationService.LoginStatus.Expired"),
                    "AuthenticationRequired");
                return;
            }

            // The three checks run in order on a thread-pool thread: compaction first, then the
            // forced-update check, then the server check.
            await Task.Run(async () =>
            {
                await CheckVersionMigration();
                // Check connectivity status
                // if yes and there is data to upload => upload data
                await CheckAppVersion();
                await CheckIsOnline();
            });
        }

        protected async override void OnStart()
        {
            await AppCenterManager.Start();
        }

        protected override void OnSleep()
        {
            if (!_isInitialized)
            {
                return;
            }
            LogManager.Instance.TrackEvent("Application", "OnSleep");
            ScanManager.Instance.ApplicationSleep();
            // Blocks the sleeping thread until the store has shut down. OnResume starts it again.
            LocalStoreService.Instance.Shutdown().Wait();//wait to make sure it has persisted for good.
        }
        #endregion

        public bool IsConnected()
        {
            // On Zebra hardware a Wi-Fi profile counts as connected even when Internet access is
            // not reported. Elsewhere only NetworkAccess.Internet does.
            if (IsZebraHardware)
            {
                if (Connectivity.ConnectionProfiles.Any(p => p == ConnectionProfile.WiFi))
                {
                    return true;
                }
            }

            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        async void OnServer500ExceptionOccured(App app, ServerException exception)
        {
            LogManager.Instance.TrackEvent("Application", "OnServer500ExceptionOccured", exception);
            // A 500 answer does not mark the app offline by itself, because the current network
            // state decides.
            await ManageConnectivity(IsConnected());
        }

        private void OnAuthenticationRequired(Exception exception)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _hud?.Dismiss();
                    // Pushes a login page only when no modal is shown, so repeated messages do not
                    // stack login pages. Any error in this block is ignored.
                    if (MainPage.Navigation.ModalStack.Count == 0)
                    {
                        App.ViewModelLocator.LoginViewModel.Init(false);

                        await MainPage.Navigation.PushModalAsync(new LoginPage());
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void OnAppWarningOccurred(Exception exception)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _hud?.Dismiss();
                    string exceptionMessage = exception.Message;
                    // Messages are cut to 300 characters for the toast, so a 450-character message
                    // shows only its first 300.
                    if (exceptionMessage.Length > 300)
                    {
                        exceptionMessage = exceptionMessage.Substring(0, 300);
                    }
                    exceptionMessage.ToToast(ToastNotificationType.Error);
                    Exception actualException = exception;
                    // For an AggregateException, the innermost inner exception is reported and
                    // logged instead of the wrapper, while the toast keeps the outer message.
                    if (exception is AggregateException)
                    {
                        actualException = exception.InnerException;
                        while (actualException?.InnerException != null)
                        {
                            actualException = actualException.InnerException;
                        }
                    }
                    AppCenterManager.Report(actualException, AppCenterManager.Severity.Warning);
                    LogManager.Instance.TrackEvent("Application", "OnAppWarningOccurred", actualException);
                }
                catch (Exception e)
                {
                    // A failure while showing or reporting is itself reported as a warning.
                    AppCenterManager.Report(e, AppCenterManager.Severity.Warning);
                }
            });
        }

        /// <summary>
        /// Takes the same steps as OnAppWarningOccurred and also reports with Warning severity, but
        /// tracks the event as OnAppExceptionOccurred.
        /// </summary>
        private void OnAppExceptionOccurred(Exception exception)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _hud?.Dismiss();
                    string exceptionMessage = exception.Message;
                    if (exceptionMessage.Length > 300)
                    {
                        exceptionMessage = exceptionMessage.Substring(0, 300);
                    }
                    exceptionMessage.ToToast(ToastNotificationType.Error);
                    Exception actualException = exception;
                    if (exception is AggregateException)
                    {
                        actualException = exception.InnerException;
                        while (actualException?.InnerException != null)
                        {
                            actualException = actualException.InnerException;
                        }
                    }
                    AppCenterManager.Report(actualException, AppCenterManager.Severity.Warning);
                    LogManager.Instance.TrackEvent("Application", "OnAppExceptionOccurred", actualException);
                }
                catch (Exception e)
                {
                    AppCenterManager.Report(e, AppCenterManager.Severity.Warning);
                }
            });
        }

        /// <summary>
        /// Records the connectivity, tells the view models ("ConnectivityChanged") and, once
        /// online, uploads the events waiting to be sent.
        /// </summary>
        private async Task ManageConnectivity(bool isConnected)
        {
            IsOnline = isConnected;
            MessagingCenter.Send(this, MessageKeys.ConnectivityChanged, isConnected);
            // Uploading starts only when connected. Going offline just records the state and
            // announces it.
            if (isConnected)
                await CaptureEventManager.Instance.StartEventSync();
        }

        /// <summary>
        /// Online means a network and a server that answers its keepalive.
        /// </summary>
        private async Task CheckIsOnline()
        {
            if (_isCheckingServerAlive)
                return;
            _isCheckingServerAlive = true;
            try
            {
                // The && short-circuits, so the server is asked only when IsConnected is true.
                await ManageConnectivity(IsConnected() && await CommunicationService.Instance.CheckServerIsAlive());
            }
            finally
            {
                // Reset in finally so that a failed check does not block later ones.
                _isCheckingServerAlive = false;
            }
        }

        /// <summary>
        /// The first start of a new app version compacts the store the old version left.
        /// </summary>
        private async Task CheckVersionMigration()
        {
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
                await LocalStoreService.Instance.CompactDatabase();
        }

        /// <summary>
        /// A forced update sends the user to the store ("NavigateToStore") and blocks the app.
        /// </summary>
        private async Task CheckAppVersion()
        {
            var check = await _auth.CheckAppVersion();
            // A null result and a ForceUpdate of false both leave the app running as it is.
            if (check?.ForceUpdate != true)
                return;
            ViewModel.UpdateRequiredMessage = check.Message;
            MessagingCenter.Send(this, MessageKeys.NavigateToStore);
            ForceUpdate();
        }

        /// <summary>
        /// Loads the assemblies the app references, so their first use does not pay for it.
        /// </summary>
        private void InitEmbeddedAssemblies()
        {
            // Loads each referenced assembly by name. It runs on a background task started from
            // the constructor.
            foreach (var name in typeof(App).Assembly.GetReferencedAssemblies())
                System.Reflection.Assembly.Load(name);
        }

        /// <summary>
        /// Shows the update alert on the main thread and, once it is dismissed, calls itself again,
        /// so the alert comes back every time until the app is closed.
        /// </summary>
        private void ForceUpdate()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await MainPage.DisplayAlert(TALDEVAN.i18n.TALDEVANResource.Update, ViewModel.UpdateRequiredMessage, TALDEVAN.i18n.TALDEVANResource.ok);
                this.ForceUpdate();
            });
        }
    }
}
