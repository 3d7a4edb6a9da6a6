/*
 * Drives the login screen. The user enters a password, then either authenticates directly or scans
 * a code whose data is registered as the device identifier together with that password. Both paths
 * go through the AuthenticationService singleton and wrap their work in Busy, so the IsBusy check
 * at the top of each command handler drops taps made while a call runs. The scan button's enabled
 * state is recomputed from IsOnline and Password when either changes, when Init runs, and when a
 * scan ends or fails. A password of exactly three dots opens the remote-address panel, whose value
 * and save command come from the settings view model.
 */
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Authentication
{
    public class LoginViewModel : BaseViewModel
    {
        #region Members
        private string _lblButton;
        private string _password;
        private string _loginProgress;
        private bool _isRegisterOldUser;
        private string _errorMessage;
        private bool _isScanButtonEnabled;
        private bool _isRemoteVisible;
        #endregion


        #region Properties
        private AuthenticationService _authService { get; set; }
        private EventListService _eventListService { get; set; }
        public string Title => TALDEVANResource.loginPageTitle;
        public string LblButton
        {
            get => _lblButton;
            set => SetPropertyChanged(ref _lblButton, value);
        }
        public string Password
        {
            get => _password;
            set
            {
                SetPropertyChanged(ref _password, value);
                // Re-evaluates the scan button on every edit. Offline with "abc" gives false,
                // online with "" gives false, and online with "abc" gives true.
                IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(value);
            }
        }
        public string LoginProgress
        {
            get => _loginProgress;
            set => SetPropertyChanged(ref _loginProgress, value);
        }

        public bool IsRegisterOldUser
        {
            get => _isRegisterOldUser;
            set => SetPropertyChanged(ref _isRegisterOldUser, value);
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetPropertyChanged(ref _errorMessage, value);
        }

        public bool IsScanButtonEnabled
        {
            get => _isScanButtonEnabled;
            set => SetPropertyChanged(ref _isScanButtonEnabled, value);
        }

        public bool IsRemoteVisible
        {
            get => _isRemoteVisible;
            set => SetPropertyChanged(ref _isRemoteVisible, value);
        }

        /// <summary>
        /// Passes through to SettingsViewModel, so edits here change the settings value directly.
        /// The command handlers announce its change by name after reloading settings.
        /// </summary>
        public string Remote
        {
            get => ViewModelLocator.Instance.SettingsViewModel.Remote;
            set => ViewModelLocator.Instance.SettingsViewModel.Remote = value;
        }


        public Command AuthenticateCommand { get; set; }
        public Command ScanQrCodeCommand { get; set; }

        public Command SwitchRemoteUrlCommand => new Command(() => IsRemoteVisible = !IsRemoteVisible);
        public Command RemoteSaveCommand => ViewModelLocator.Instance.SettingsViewModel.RemoteSaveCommand;
        public Command DeleteAppDataCommand => ViewModelLocator.Instance.SettingsViewModel.DeleteAppDataCommand;
        #endregion


        #region Constructor
        public LoginViewModel()
        {
            // Writes the backing field rather than LblButton, so no change notification fires
            // during construction.
            this._lblButton = TALDEVANResource.loginPagebtnAuthenticateLabel1;
            this._authService = AuthenticationService.Instance;
            this._eventListService = EventListService.Instance;

            ScanQrCodeCommand = new Command(OnScanQrCommandExecuted);
            AuthenticateCommand = new Command(OnAuthenticateExecuted);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Call this before showing the page. It clears any earlier error, hides the remote panel,
        /// and syncs the scan button with current connectivity and any password still held.
        /// </summary>
        public void Init(bool registerOldUser)
        {
            IsRegisterOldUser = registerOldUser;
            IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(Password);
            ErrorMessage = null;
            IsRemoteVisible = false;
        }

        public async Task Login()
        {
            try
            {
                // An empty or whitespace-only password does nothing and raises no error.
                if (!string.IsNullOrWhiteSpace(Password))
                {
                    using (new Busy(this))
                    {
                        await _authService.LoginCapture(Password);
                        // Success is judged by the status left on the service after LoginCapture,
                        // not by a return value.
                        if (_authService.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                        {
                            await NavigationService.Instance.EnsureRootPage();
                            // After EnsureRootPage, leaves the login page by closing the modal if
                            // one is open, and otherwise pops the navigation stack.
                            if (NavigationService.Instance.ModalStack.Count > 0)
                                await NavigationService.Instance.PopModalAsync();
                            else
                                await NavigationService.Instance.PopAsync();
                        }
                        else
                        {
                            // On failure the button shows its second label and the password is
                            // cleared. Through the Password setter, clearing it also disables the
                            // scan button.
                            LblButton = TALDEVANResource.loginPagebtnAuthenticateLabel2;
                            Password = "";
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is reported, then rethrown so the awaiting caller still sees the
                // failure.
                AsyncErrorHandler.HandleException(exception);
                throw;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the service's string result while IsBusy is held. Errors are reported and
        /// rethrown, as in Login.
        /// </summary>
        public async Task<string> ResetPassword()
        {
            try 
            {
                using (new Busy(this))
                {
                    return await AuthenticationService.Instance.ResetPassword();
                }
            }
            catch (Exception exception)
            {
                AsyncErrorHandler.HandleException(exception);
                throw;
            }
        }

        private async void OnScanQrCommandExecuted()
        {
            if (IsBusy)
            {
                return;
            }
            // The three-dot password skips scanning. Settings are loaded first so that the Remote
            // getter returns current data before its change is announced and the panel is shown.
            if (Password == "...")
            {
                await ViewModelLocator.Instance.SettingsViewModel.Init();
                SetPropertyChanged("Remote");
                IsRemoteVisible = true;
                return;
            }
            using (new Busy(this))
            {
                try
                {
                    // Stays off while scanning. Scanner_OnScanCompleted or the catch below
                    // recomputes it.
                    IsScanButtonEnabled = false;
                    PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                    // Camera permission is requested only when it is not already granted.
                    if (status != PermissionStatus.Granted)
                    {
                        await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    }
                    // Starts a single scan of any barcode type. The item callback handles the
                    // value, and the completed callback restores the button.
                    ScanManager.Instance.BeginSingleScanning(Scanner_OnItemScanned, Scanner_OnScanCompleted, BarCodeType.All);
                }
                catch (Exception exception)
                {
                    // Errors are sent to the message center under ExceptionOccurred instead of
                    // being thrown, since this async void handler has no caller awaiting it.
                    MessagingCenter.Send(exception, "ExceptionOccurred");
                    IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(Password);
                }
            }
        }

        /// <summary>
        /// Uses the same busy guard and three-dot shortcut as the scan handler, then delegates to
        /// Login.
        /// </summary>
        private async void OnAuthenticateExecuted()
        {
            if (IsBusy)
            {
                return;
            }
            if (Password == "...")
            {
                await ViewModelLocator.Instance.SettingsViewModel.Init();
                SetPropertyChanged("Remote");
                IsRemoteVisible = true;
                return;
            }
            await this.Login();
        }
        private void Scanner_OnScanCompleted()
        {
            IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(Password);
        }

        private async void Scanner_OnItemScanned(BarcodeScannerResultModel scanResult)
        {
            try
            {
                using (new Busy(this))
                {
                    // A null scan result does nothing.
                    if (scanResult != null)
                    {
                        using (new Busy(this))
                        {
                            var deviceId = scanResult.Data;
                            // The scanned data is sent as the device identifier along with the
                            // current password.
                            var registered = await AuthenticationService.Instance.RegisterDeviceForCapture(this.Password, deviceId);
                            if (registered)
                            {
                                this.ErrorMessage = null;
                                await AuthenticationService.Instance.LoginCapture(this.Password);
                                // After successful registration and login, a fresh RootPage
                                // replaces the main page on the UI thread, instead of the page
                                // being popped as Login does.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    App.Current.MainPage = new Pages.Navigation.RootPage();
                                });
                            }
                            else
                            {
                                // A failed registration shows the access or password error and the
                                // second button label, and the password is kept.
                                this.ErrorMessage = TALDEVANResource.registerPageErrorAccessOrPasswordCode;
                                LblButton = TALDEVANResource.loginPagebtnAuthenticateLabel2;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessagingCenter.Send(exception, "ExceptionOccurred");
            }
        }
        #endregion

        #region Overrides
        protected override void OnNetworkChangedOccurred(App app, bool isConnected)
        {
            base.OnNetworkChangedOccurred(app, isConnected);
            // Connectivity changes re-run the same enable rule, so the scan button turns off when
            // the device goes offline.
            IsScanButtonEnabled = IsOnline && !String.IsNullOrEmpty(this.Password);
        }
        #endregion
    }
}
