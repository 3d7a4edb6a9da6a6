/*
 * Backs the device registration screen: it gathers a phone number, passwords and an access token,
 * then registers the device through AuthenticationService. The phone number is prefilled from the
 * service, optionally after asking for phone permission, and each edit is checked and normalized
 * after a 500 ms pause. Registration starts from a single barcode scan whose raw data becomes the
 * access token. On success the user is logged in and the page is popped; on failure an error label
 * is shown. The scan button is enabled only while online with a non-empty phone number, and that
 * rule is recomputed after each step that can change it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using PhoneNumbers;
using TALDEVAN.i18n;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using TALDEVAN.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace TALDEVAN.ViewModels.Authentication
{
    public class RegisterViewModel : BaseViewModel
    {
        private bool _isPrivacyAgreed;
        public bool IsPrivacyAgreed
        {
            get => _isPrivacyAgreed;
            set => SetPropertyChanged(ref _isPrivacyAgreed, value);
        }

        private bool _isScanButtonEnabled;
        public bool IsScanButtonEnabled
        {
            get => _isScanButtonEnabled;
            set => SetPropertyChanged(ref _isScanButtonEnabled, value);
        }

        public string UserName => AuthenticationService.Instance.UserName;

        private bool _isInvalidPhoneNumberVisible;
        public bool IsInvalidPhoneNumberVisible
        {
            get => _isInvalidPhoneNumberVisible;
            set => SetPropertyChanged(ref _isInvalidPhoneNumberVisible, value);
        }

        private bool _noAutoPhoneNumber;
        public bool NoAutoPhoneNumber
        {
            get => _noAutoPhoneNumber;
            private set => SetPropertyChanged(ref _noAutoPhoneNumber, value);
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            // Every assignment is pushed to AuthenticationService, even an unchanged one, but
            // validation runs only when SetPropertyChanged reports a change.
            set
            {
                AuthenticationService.Instance.PhoneNumber = value;

                if (SetPropertyChanged(ref _phoneNumber, value))
                    CheckPhoneNumber();
            }
        }

        public string Password1 { get; set; }

        public string Password2 { get; set; }

        public string AccessToken { get; set; }

        private string _Password1Status;
        public string Password1Status
        {
            get => _Password1Status;
            set => SetPropertyChanged(ref _Password1Status, value);
        }

        private string _Password2Status;
        public string Password2Status
        {
            get => _Password2Status;
            set => SetPropertyChanged(ref _Password2Status, value);
        }

        private string _lblError;
        public string LblError
        {
            get => _lblError;
            private set => SetPropertyChanged(ref _lblError, value);
        }
        
        private PhoneNumberUtil _phonenumberApi = PhoneNumberUtil.GetInstance();

        Dictionary<string, string> _labels = new Dictionary<string, string>();

        public RegisterViewModel()
        {
            // Goes through the setter, so a stored number also starts the delayed validation.
            PhoneNumber = AuthenticationService.Instance.PhoneNumber;

            TaskHelper.RunSafe(() =>
            {
                // Why ? this initialization takes a long time and is done independently when first required by the PhoneNumber NuGet.
                // This instruction executes said initialization early, in a non blocking way
                _phonenumberApi.Parse("+33612345678", "");
            });
        }

        /// <summary>
        /// Asks for phone permission only when no number is known and permission is not yet
        /// granted; on grant, device settings are reloaded to read the number. Permission errors
        /// are swallowed, and the steps after them still run.
        /// </summary>
        public async void Init()
        {
            if (string.IsNullOrEmpty(PhoneNumber)
                && await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>() != PermissionStatus.Granted)
            {
                try
                {
                    if (await CrossPermissions.Current.RequestPermissionAsync<PhonePermission>() == PermissionStatus.Granted)
                    {
                        await AuthenticationService.Instance.InitDeviceSettings(true);
                        PhoneNumber = AuthenticationService.Instance.PhoneNumber;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Set after the permission step, so it is true only when no number could be obtained.
            NoAutoPhoneNumber = string.IsNullOrEmpty(PhoneNumber);

            RefreshTranslation();

            IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(PhoneNumber);
        }

        public Dictionary<string, string> Labels
        {
            get => _labels;
            set => SetPropertyChanged(ref _labels, value);
        }

        private CancellationTokenSource _cancellationTokenSource;
        private bool _checkingPhoneNumber;
        private async void CheckPhoneNumber()
        {
            try
            {
                // A call made while the normalized number is being written back returns at once,
                // so that write does not start another check.
                if(_checkingPhoneNumber)
                    return;

                // Each edit cancels the pending check, so only the last edit within 500 ms is
                // validated; the cancelled delay throws OperationCanceledException, which is
                // caught below.
                if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
                    _cancellationTokenSource.Cancel();

                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                await Task.Delay(500, token);
                if (token.IsCancellationRequested)
                    return;
                
                if (string.IsNullOrEmpty(PhoneNumber))
                {
                    IsInvalidPhoneNumberVisible = false;
                    return;
                }

                // Strips leading plus signs and zeros and prefixes one plus, so the number parses
                // without a default region: 0033612345678 becomes +33612345678, which is then
                // formatted as +33 6 12 34 56 78.
                var number = PhoneNumber;
                number = number.TrimStart('+');
                number = number.TrimStart('0');
                number = '+' + number;

                try
                {
                    var phone = _phonenumberApi.Parse(number, "");

                    // An invalid number still reaches the finally block, so the plus-prefixed but
                    // unformatted text is written back.
                    if (!_phonenumberApi.IsValidNumber(phone))
                    {
                        IsInvalidPhoneNumberVisible = true;
                        return;
                    }

                    IsInvalidPhoneNumberVisible = false;
                    number = _phonenumberApi.Format(phone, PhoneNumberFormat.INTERNATIONAL);
                }
                catch
                {
                    IsInvalidPhoneNumberVisible = true;
                }
                finally
                {
                    // Writing PhoneNumber re-enters the setter; the flag blocks the nested check,
                    // and the outer finally clears it again.
                    _checkingPhoneNumber = true;
                    PhoneNumber = number;
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _checkingPhoneNumber = false;
            }
        }

        public async Task ScanCode()
        {
            if (IsBusy)
                return;

            using (new Busy(this))
            {
                try
                {
                    if (!IsOnline)
                        return;

                    if (!IsScanButtonEnabled)
                        return;
                    // The button is disabled before scanning starts so a second tap does nothing;
                    // camera permission is requested if missing, but scanning begins whatever the
                    // answer.
                    IsScanButtonEnabled = false;
                    if (await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>() != PermissionStatus.Granted)
                        await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();

                    // Scanner_OnScanCompleted restores the button state, and Scanner_OnItemScanned
                    // registers with the scanned result.
                    ScanManager.Instance.BeginSingleScanning(Scanner_OnItemScanned, Scanner_OnScanCompleted, BarCodeType.All);
                }
                catch (Exception e)
                {
                    MessagingCenter.Send<Exception>(e, "ExceptionOccurred");
                    // After a failure the button state is recomputed so the user can retry.
                    IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(PhoneNumber);
                }
            }
        }

        private void Scanner_OnScanCompleted()
        {
            IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(PhoneNumber);
        }

        /// <summary>
        /// async void, so any failure in Register is caught here and published as an
        /// ExceptionOccurred message.
        /// </summary>
        private async void Scanner_OnItemScanned(BarcodeScannerResultModel scanResult)
        {
            try
            {
                // A scan arriving while the view model is busy is ignored.
                if (IsBusy)
                    return;

                using (new Busy(this))
                {
                    if (scanResult != null)
                    {
                        // The raw scanned text is used as the access token for Register.
                        AccessToken = scanResult.Data;
                        await Register();
                    }
                }
            }
            catch (Exception e)
            {
                MessagingCenter.Send<Exception>(e, "ExceptionOccurred");
            }
        }

        public async Task Register()
        {
            // Password1 serves both for registration and for the login that follows; on success
            // the root page is ensured before this page is popped.
            if (await AuthenticationService.Instance.RegisterDeviceForCapture(Password1, AccessToken, PhoneNumber))
            {
                await AuthenticationService.Instance.LoginCapture(Password1);

                await NavigationService.Instance.EnsureRootPage();
                await NavigationService.Instance.PopAsync();
            }
            else
            {
                // A rejected access code shows the error text and re-enables scanning for another
                // attempt.
                LblError = ESPResource.registerPageErrorAccessCode;
                IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(PhoneNumber);
            }
        }

        public void RefreshTranslation()
        {
            string prefix = "registerPage";
            var dictionary = new Dictionary<string, string>();

            // Collects every public static ESPResource value whose property name starts with
            // registerPage, keyed by that name, and skips any property that throws when read.
            foreach (PropertyInfo property in typeof(ESPResource).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                try
                {
                    if (!property.Name.StartsWith(prefix))
                        continue;
                    dictionary.Add(property.Name, property.GetValue(null)?.ToString());
                }
                catch { }
            }
            dictionary.Add("fieldIsRequired", ESPResource.fieldIsRequired);

            // The privacy text is split on # into three labels; any other number of parts adds
            // none of them.
            string[] content = ESPResource.registerPagePrivacyContent.Split('#');

            if (content.Length == 3)
            {
                dictionary.Add("registerPagePrivacyContentPart1", content[0]);
                dictionary.Add("registerPagePrivacyContentPart2", content[1]);
                dictionary.Add("registerPagePrivacyContentPart3", content[2]);
            }
            // Replacing the whole dictionary lets SetPropertyChanged raise a change for bindings.
            Labels = dictionary;
        }
        
        protected override void OnNetworkChangedOccurred(App app, bool isConnected)
        {
            base.OnNetworkChangedOccurred(app, isConnected);
            // Connectivity changes re-evaluate whether scanning is allowed.
            IsScanButtonEnabled = IsOnline && !string.IsNullOrEmpty(PhoneNumber);
        }
    }
}
