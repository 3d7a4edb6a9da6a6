/*
 * Runs the move-account page. Continue fetches a QR code from AuthenticationService and, when the
 * result is valid, shows it and connects the AccountHub. The hub's OnAccountMoved callback then
 * alerts the user, clears the local account, re-initialises the register view model and goes to
 * the register page. Cancel disconnects the same hub and resets the display fields, which
 * OnAppearing also resets each time the page shows.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Services;
using TALDEVAN.Services.SignalR;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Settings
{
    /// <summary>
    /// Represents the model for the move account page
    /// </summary>
    public class MoveAccountViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Created once in the constructor and reused, so the connection StartMovingAccount opens
        /// is the one StopMovingAccount closes.
        /// </summary>
        private AccountHub _accountHub;
        private string _lblError;
        private string _lblInstructions;
        private string _qrCode;
        private bool _isQrCodeVisible;
        private bool _isError;
        #endregion

        #region Properties

        /// <summary>
        /// Gets and set the error label
        /// </summary>
        public string LblError
        {
            get
            {
                return _lblError;
            }
            set
            {
                SetPropertyChanged(ref _lblError, value);
            }
        }

        /// <summary>
        /// Gets and sets the instructions label
        /// </summary>
        public string LblInstructions
        {
            get
            {
                return _lblInstructions;
            }
            set
            {
                SetPropertyChanged(ref _lblInstructions, value);
            }
        }
        /// <summary>
        /// Gets and sets the qr code
        /// </summary>
        public string QrCode
        {
            get
            {
                return _qrCode;
            }
            set
            {
                SetPropertyChanged(ref _qrCode, value);
            }
        }
        /// <summary>
        /// Gets and sets if the qr code should be visible
        /// </summary>
        public bool IsQrCodeVisible
        {
            get
            {
                return _isQrCodeVisible;
            }
            set
            {
                SetPropertyChanged(ref _isQrCodeVisible, value);
            }
        }
        /// <summary>
        /// Gets and sets if there was an error
        /// </summary>
        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                SetPropertyChanged(ref _isError, value);
            }
        }


        public Command ContinueCommand { get; set; }

        public Command CancelCommand { get; set; }

        #endregion
        #region Constructor

        public MoveAccountViewModel()
        {
            // Both commands wrap async methods in async lambdas; each method catches its own
            // exceptions, so none escape through the command.
            ContinueCommand = new Command(async () => await StartMovingAccount());
            CancelCommand = new Command(async () => await StopMovingAccount());
            _accountHub = new AccountHub();
            // The callback is assigned once here, before any connection exists; ConnectAsync later
            // only opens the connection.
            _accountHub.OnAccountMoved = OnAccountMoved;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resets to the initial state so a QR code or error from an earlier visit is not shown
            // again; the instruction text embeds the label of the register page's existing-account
            // button.
            IsQrCodeVisible = false;
            LblError = null;
            QrCode = null;
            IsError = false;
            LblInstructions = string.Format(ESPResource.moveAccountPageInstructionsLabel, ESPResource.registerPageExistingAccountBtnLabel);
        }

        #endregion

        #region Methods


        public async Task StartMovingAccount()
        {
            using (new Busy(this))
            {
                try
                {
                    // Set before the request, so the QR area is visible even when the result is
                    // invalid and only the error is filled in.
                    IsQrCodeVisible = true;
                    var result = await AuthenticationService.Instance.GetMoveAccountQrCode();
                    // An invalid result puts its Message into the error label, and a valid one
                    // uses Message as the QR code content; only the valid case connects the hub.
                    if (!result.isValid)
                    {
                        IsError = true;
                        LblError = result.Message;
                    }
                    else
                    {
                        QrCode = result.Message;
                        await _accountHub.ConnectAsync();
                    }
                }
                catch (Exception exception)
                {
                    AsyncErrorHandler.HandleException(exception);
                }
            }

        }

        /// <summary>
        /// Declared async void to fit the event-handler shape of the hub callback; AccountMoved
        /// catches its own exceptions, so none escape this void method.
        /// </summary>
        public async void OnAccountMoved(object sender, EventArgs e)
        {
            await AccountMoved();
        }

        /// <summary>
        /// Steps run strictly in order: the alert is awaited before the account is cleared, and
        /// navigation comes last; if any step throws, the rest are skipped and the error goes to
        /// AsyncErrorHandler. Passing false skips the alert.
        /// </summary>
        public async Task AccountMoved(bool displayAlert = true)
        {
            try
            {
                if (displayAlert)
                    await DialogHelper.DisplayAlert(ESPResource.moveAccountPageAlertDisconnectTitle, ESPResource.moveAccountPageAlertDisconnectInfo, ESPResource.ok);
                await AuthenticationService.Instance.ClearAccount();
                SingletonBase<ViewModelLocator>.Instance.RegisterViewModel.Init();
                NavigationService.Instance.GoToRegisterPage();
            }
            catch (Exception exception)
            {
                AsyncErrorHandler.HandleException(exception);
            }
        }

        public async Task StopMovingAccount()
        {
            using (new Busy(this))
            {
                try
                {
                    // Disconnect comes first; if it throws, the fields below are not reset and the
                    // QR code stays on screen.
                    await _accountHub.DisconnectAsync();
                    IsQrCodeVisible = false;
                    LblError = null;
                    QrCode = null;
                    IsError = false;
                }
                catch (Exception exception)
                {
                    AsyncErrorHandler.HandleException(exception);
                }
            }
        }
        #endregion
    }
}
