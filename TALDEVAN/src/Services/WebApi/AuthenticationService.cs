/*
 * Manages the device's login state: it restores the stored bearer token, classifies the user as
 * never logged in, expired or current, and keeps a set of module bit flags persisted in the local
 * store under "ActivatedModules". InitAuthenticationStatus is the central step, and login, logout
 * and account clearing all re-run it, so the status is recomputed from the stored "Token" record.
 * Each web call goes through the shared CommunicationService and is awaited with
 * TaskHelper.RunSafeNet. Afterwards the task's completion, fault state and result are inspected.
 * Progress text is published through AuthenticationProgress, which also broadcasts a
 * MessagingCenter message on every change.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.GenericModel;
using TALDEVAN.Tools;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using static TALDEVAN.Services.WebApi.AuthenticationService;

namespace TALDEVAN.Services.WebApi
{
    public class AuthenticationService : BaseNotify
    {
        /// <summary>
        /// Bit flags, so values combine: EspValidate (1) plus EspCapture (2) is stored as 3. All is
        /// -1, which has every bit set.
        /// </summary>
        [Flags]
        public enum AppModules
        {
            None = 0,
            EspValidate = 1,
            EspCapture = 1 << 1,
            All = -1
        }

        /// <summary>
        /// Never means no token and no capture flag. Expired means a token expiring within the next
        /// hour, or no token with the capture flag still set. Current means a token valid beyond
        /// that hour.
        /// </summary>
        public enum LoginStatus
        {
            Never,
            Expired,
            Current
        }

        /// <summary>
        /// Created lazily on the first read of Instance and reused after that.
        /// </summary>
        private static AuthenticationService _instance;

        public static AuthenticationService Instance
        {
            get { return _instance ?? (_instance = new AuthenticationService()); }            
        }

        /// <summary>
        /// Both properties read the shared singletons on every access rather than caching them.
        /// </summary>
        CommunicationService _commService { get { return CommunicationService.Instance; } }
        LocalStoreService _storeService { get { return LocalStoreService.Instance; } }

        LoginStatus _authenticationStatus;
        public LoginStatus AuthenticationStatus { get { return _authenticationStatus; } set { SetPropertyChanged(ref _authenticationStatus, value); } }
        public AppModules ActivatedModules { get; private set; }

        string _authenticationProgress;
        /// <summary>
        /// Each assignment raises the property change and then sends "UserAuthenticationProgress",
        /// so subscribers are told of every step even without binding to the property.
        /// </summary>
        public string AuthenticationProgress
        {
            get { return _authenticationProgress; }
            set
            {
                SetPropertyChanged(ref _authenticationProgress, value);
                MessagingCenter.Send(this, "UserAuthenticationProgress");
            }
        }
        public string UserName { get; private set; }
        public string PhoneNumber { get; set; }
        public string AppVersion { get; set; }
        ClaimListModel _claims;

        /// <summary>
        /// Assigning Claims re-derives RomanizeLanguage and the log level, so every place that
        /// replaces the claim list also refreshes those settings.
        /// </summary>
        public ClaimListModel Claims { get { return _claims; } private set { _claims = value; InitClaims(); } }
        public string RomanizeLanguage { get; private set; }

        public AuthenticationService()
        {
        }

        /// <summary>
        /// Looks up the "romanizeLanguage" claim and the "applog" claim by type; a missing list or
        /// claim yields null. The applog value is parsed as an integer and cast to LogLevel; for
        /// example "2" becomes (LogLevel)2.
        /// </summary>
        private void InitClaims()
        {
            RomanizeLanguage = Claims?.FirstOrDefault(c => c.ClaimType == "romanizeLanguage")?.ClaimValue;

            //init LogManager LogLevel            
            string _logLevel = Claims?.FirstOrDefault(x => x.ClaimType == "applog")?.ClaimValue;
            if (!string.IsNullOrEmpty(_logLevel))
                SingletonBase<LogManager>.Instance.LogLevel = string.IsNullOrEmpty(_logLevel) ? LogLevel.None : (LogLevel)int.Parse(_logLevel);
        }

        /// <summary>
        /// Fills in the device identity and, for a device that was never authenticated, writes
        /// default scan settings. It must run after the bearer token has been placed on the
        /// communication service, because UserName is taken from that token when it has a user
        /// name.
        /// </summary>
        public async Task InitDeviceSettings(bool alreadyAuthenticated)
        {
            try
            {
                var deviceInfo = DependencyService.Get<IDeviceInfo>();

                // Set before deviceInfo.Id is read below, so the composed user name sees the flag.
                if (alreadyAuthenticated && Device.RuntimePlatform == Device.Android)
                    deviceInfo.OldDeviceIdFormat = true;

                var bearerToken = _commService.BearerToken;
                if (bearerToken?.userName != null)
                    UserName = bearerToken.userName;
                else
                {
                    // Composes "Platform@Model@Id" and then removes spaces; for example Android,
                    // "Pixel 4" and "abc1" give "Android@Pixel4@abc1".
                    UserName = $"{deviceInfo.Platform.ToString()}@{deviceInfo.Model}@{deviceInfo.Id}";
                    UserName = UserName.Replace(" ", "");
                }

                // The phone number is read only when the phone permission is already granted;
                // otherwise PhoneNumber keeps its previous value.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>();
                if (status == PermissionStatus.Granted)
                    PhoneNumber = deviceInfo.PhoneNumber;

                AppVersion = deviceInfo.AppRelease;

                if (!alreadyAuthenticated)
                {
                    Claims = new ClaimListModel();

                    await LocalStoreService.Instance.PutRecord("ScanSettingVibrate", true);
                    await LocalStoreService.Instance.PutRecord("ScanSettingBeep", false);
                    await LocalStoreService.Instance.PutRecord("ScanSettingContinuos", true);
                    await LocalStoreService.Instance.PutRecord("ScanSelectedScanType", ScanType.Both);
                    // Clearing None changes no bits (x & ~0 == x), so this call only rewrites the
                    // stored flags and refreshes the menu.
                    await SetModulesActivation(AppModules.None, true);
                }
                else
                    Claims = await _storeService.GetRecord<ClaimListModel>("Claims");
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Requires at least 8 characters, at least one lowercase letter, one uppercase letter, and
        /// one non-word character or underscore. "Abcdefg!" matches, while "abcdefg!" fails for
        /// lack of an uppercase letter. Null returns false.
        /// </summary>
        public bool PasswordPolicyCheck(string password)
        {
            if (password == null) return false;
            var regex = new Regex(@"(?=.{8,})(?=(.*[a-z]){1,})(?=(.*[A-Z]){1,})(?=(.*[\W_]){1,})");
            return regex.IsMatch(password);
        }

        /// <summary>
        /// Loads the stored authentication status and activated modules.
        /// </summary>
        public Task GetLocalStorageSettings() => InitAuthenticationStatus();

        /// <summary>
        /// Loads the stored token into the communication service, then initialises device settings,
        /// then reads the module flags, and from these sets AuthenticationStatus. The order
        /// matters: InitDeviceSettings may write the flags, and the status decision reads them
        /// afterwards.
        /// </summary>
        public async Task InitAuthenticationStatus()
        {
            try
            {
                var _token = await _storeService.GetRecord<TokenResponseModel>("Token");
                _commService.BearerToken = _token;

                bool alreadyAuthenticated = (_commService.BearerToken?.access_token != null && !string.IsNullOrWhiteSpace(_commService.BearerToken?.access_token));
                await InitDeviceSettings(alreadyAuthenticated);
                ActivatedModules = await LocalStoreService.Instance.GetRecord<AppModules>("ActivatedModules");
                // A token counts as Expired an hour before its real expiry. For example, with
                // expires at 10:30 and now at 10:00, 10:30 < 11:00 gives Expired.
                if (alreadyAuthenticated)
                    AuthenticationStatus = _commService.BearerToken.expires < DateTime.Now.AddHours(1) ? LoginStatus.Expired : LoginStatus.Current;
                else
                {
                    // Without a token, a set capture flag marks a previous login, so the status is
                    // Expired instead of Never. A fresh install with no flags at all gets
                    // EspCapture turned on.
                    AuthenticationStatus = ActivatedModules.HasFlag(AppModules.EspCapture) ? LoginStatus.Expired : LoginStatus.Never;
                    if (AuthenticationStatus == LoginStatus.Never && ActivatedModules == AppModules.None)
                        await SetModulesActivation(AppModules.EspCapture);
                }

            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Requests a token with UserName and the given password, reports the outcome through
        /// AuthenticationProgress, then recomputes the status from the store. Only when that yields
        /// Current does it enable capture, load the event lists and fetch claims.
        /// </summary>
        public async Task LoginCapture(string password)
        {
            try
            {
                AuthenticationProgress = ESPResource.authLoginStart;

                var getAuthTask = _commService.GetBearerTokenTask(UserName, password);
                await TaskHelper.RunSafeNet(getAuthTask, true);

                if (getAuthTask.IsCompleted && !getAuthTask.IsFaulted)
                {
                    // An "invalid_grant" error shows the server's description, or a generic error
                    // when that is empty. Any other API error leaves the progress at the start
                    // message.
                    if (_commService.ApiError != null)
                    {
                        if (_commService.ApiError.error.Equals("invalid_grant"))
                            AuthenticationProgress = !string.IsNullOrEmpty(_commService.ApiError.error_description) ? _commService.ApiError.error_description : ESPResource.authLoginError;
                    }
                    else
                        AuthenticationProgress = ESPResource.authLoginSuccess;
                }
                else
                    AuthenticationProgress = ESPResource.authLoginError;

                // The status is taken from the stored "Token" record, so Current is reached only
                // if that record now holds a token valid for more than an hour.
                await InitAuthenticationStatus();

                if (AuthenticationStatus == LoginStatus.Current)
                {
                    await SetModulesActivation(AppModules.EspCapture);

                    await EventListService.Instance.LoadLists();  //scarica (first time) elenco valori eventi
                    await GetClaims();
                }

                // Sent again so listeners get a final notification after the claims step as well.
                MessagingCenter.Send(this, "UserAuthenticationProgress");
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Fetches the claim list from the server and adds a "ProcessDrivenEnabled" claim when the
        /// tenant has at least one event process root. It replaces the stored "Claims" record and
        /// then assigns Claims, which re-runs InitClaims. On failure the stored claims are left as
        /// they were.
        /// </summary>
        async Task GetClaims()
        {
            try
            {
                AuthenticationProgress = ESPResource.authClaimsStart;

                var getClaimsTask = _commService.Request("Account/GetClaimsV2");
                await TaskHelper.RunSafeNet(getClaimsTask, true);

                if (getClaimsTask.IsCompleted && !getClaimsTask.IsFaulted && getClaimsTask.Result != null)
                {
                    var result = JsonHelper.DeserializeObjectSafe<List<ClaimModel>>(getClaimsTask.Result);
                    var claims = new ClaimListModel(result);

                    //se processi attivi per il tenant abilita impostazione claim appropriata
                    if ((await EventListService.Instance.GetEventProcessRoot())?.Count > 0)
                        claims.Add(new ClaimModel() { ClaimValue = "ProcessDrivenEnabled" });

                    //aggiorna claims in db
                    await _storeService.DeleteRecord("Claims");
                    await _storeService.PutRecord("Claims", claims);

                    Claims = claims;

                    AuthenticationProgress = ESPResource.authClaimsSuccess;
                }
                else
                    AuthenticationProgress = ESPResource.authClaimsError;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Sends a reset request identified only by UserName, with the other fields blank. It
        /// returns the server's text on success, ForgotError1 when the call fails or returns null,
        /// and null if an exception is thrown.
        /// </summary>
        public async Task<string> ResetPassword()
        {
            try
            {
                var localReg = new LocalRegisterModel()
                {
                    DeviceId = UserName,
                    Password = "",
                    PhoneNumber = "",
                    AccessToken = ""
                };

                AuthenticationProgress = ESPResource.authClaimsStart;

                var requestTask = _commService.Request("Account/ResetPassword", JsonHelper.SerializeObjectSafe(localReg), true);
                await TaskHelper.RunSafeNet(requestTask, true);

                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null)
                    return requestTask.Result;
                else
                    return ESPResource.ForgotError1;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                return null;
            }
        }


        /// <summary>
        /// Returns true only when the call completed without fault and returned a non-null result
        /// whose status is a success. Every other outcome, including an exception, gives false.
        /// </summary>
        public async Task<bool> RegisterDeviceForCapture(string password, string accessToken, string phoneNumber = null)
        {
            try
            {
                var localReg = new LocalRegisterModel()
                {
                    DeviceId = UserName,
                    Password = password,
                    AccessToken = accessToken,
                    PhoneNumber = phoneNumber
                };
                string requestJson = JsonHelper.SerializeObjectSafe(localReg);
                var requestTask = _commService.RequestV2<string>("Account/Register", requestJson, true);
                await TaskHelper.RunSafeNet(requestTask, true);

                return requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null && requestTask.Result.IsSuccessStatus;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                return false;
            }
        }

        /// <summary>
        /// The result starts out invalid. An empty response string means the change succeeded.
        /// Otherwise the body is read as { message, ModelState }. For the "The request is invalid."
        /// message, the first error of each ModelState entry is appended after a newline. For
        /// example, {"NewPassword":["Too short"]} yields Message "\nToo short" with isValid false.
        /// </summary>
        public async Task<ValidMessageResponse> ChangePassword(string password_old, string password_new)
        {
            var _return = new ValidMessageResponse();
            _return.isValid = false;
            try
            {
                var localReg = new LocalChangePasswordModel();
                localReg.OldPassword = password_old;
                localReg.NewPassword = password_new;

                string requestJson = JsonHelper.SerializeObjectSafe(localReg);
                var requestTask = _commService.Request("Account/ChangePassword", requestJson, false, true);
                await TaskHelper.RunSafeNet(requestTask, true);

                if (requestTask.IsCompleted && !requestTask.IsFaulted)
                {
                    var msg = requestTask.Result;
                    var messaggioDiRitorno = "";
                    if (msg == "")
                    {
                        _return.isValid = true;
                        return _return;
                    }
                    var def = new { message = "", ModelState = new Dictionary<string, string[]>() };
                    var json1 = JsonConvert.DeserializeAnonymousType(msg, def);
                    if (json1.message == "The request is invalid.")
                    {
                        foreach (var keyValuePair in json1.ModelState)
                        {
                            messaggioDiRitorno = messaggioDiRitorno + "\n" + keyValuePair.Value[0];
                        }
                    }
                    _return.Message = messaggioDiRitorno;
                    return _return;
                }
                return _return;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                return _return;
            }
        }
        /// <summary>
        /// Asks the server which reset channels exist for this device, as key/value pairs. If the
        /// body is not such a list, the body itself, with double quotes removed, becomes the
        /// exception message. Failures are reported to AsyncErrorHandler and then rethrown to the
        /// caller.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> ResetPasswordGetReceiverList()
        {
            try
            {
                string requestJson = JsonHelper.SerializeObjectSafe(new ResetBindingModel() { DeviceId = UserName });
                var requestTask = _commService.Request("Account/ResetPasswordNew", requestJson, false, true);
                await TaskHelper.RunSafeNet(requestTask, true);
                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null)
                {
                    try
                    {
                        var result = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(requestTask.Result);
                        return result;
                    }
                    catch
                    {
                        throw new Exception(requestTask.Result.Replace("\"", ""));
                    }
                }
                else
                    throw new Exception(requestTask.Exception?.Message?.Replace("\"", ""));
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw e;
            }
        }
        /// <summary>
        /// Requests a reset through the "Email" receiver. On success it logs out the capture
        /// session before returning the server's text, so the old token is expired locally.
        /// </summary>
        public async Task<string> ResetPasswordForMail(string email)
        {
            try
            {
                string requestJson = JsonHelper.SerializeObjectSafe(new ResetBindingModel() { DeviceId = UserName, Receiver = new KeyValuePair<string, string>("Email", email) });
                var requestTask = _commService.Request("Account/ResetPasswordNew", requestJson, false, true);
                await TaskHelper.RunSafeNet(requestTask, true);
                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null)
                {
                    await CaptureLogout();
                    return requestTask.Result;
                }
                else
                    throw new Exception(requestTask.Exception?.Message?.Replace("\"", ""));
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw e;
            }
        }
        /// <summary>
        /// Requests an SMS reset and copies the "Code" and "Token" entries of the response into the
        /// model it sent. A missing key leaves that field null. The returned model is the type
        /// ResetPasswordFromSmsCode expects.
        /// </summary>
        public async Task<ResetBindingModel> ResetPasswordGetSmsCode(string phoneNumber)
        {
            try
            {
                ResetBindingModel resetModel = new ResetBindingModel() { DeviceId = UserName, Receiver = new KeyValuePair<string, string>("SMS", phoneNumber) };
                string requestJson = JsonHelper.SerializeObjectSafe(resetModel);
                var requestTask = _commService.Request("Account/ResetPasswordNew", requestJson, false, true);
                await TaskHelper.RunSafeNet(requestTask, true);
                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null)
                {
                    try
                    {
                        var result = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(requestTask.Result);
                        resetModel.SmsCodeValidation = result.FirstOrDefault(p => p.Key == "Code").Value;
                        resetModel.Token = result.FirstOrDefault(p => p.Key == "Token").Value;
                        return resetModel;
                    }
                    catch
                    {
                        throw new Exception(requestTask.Result);
                    }
                }
                else
                    throw new Exception(requestTask.Exception?.Message?.Replace("\"", ""));
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw e;
            }
        }

        /// <summary>
        /// Posts the whole model, including code, token and new password, to the same endpoint. On
        /// success it logs out, as the email path does.
        /// </summary>
        public async Task<string> ResetPasswordFromSmsCode(ResetBindingModel newPassword)
        {
            try
            {
                string requestJson = JsonHelper.SerializeObjectSafe(newPassword);
                var requestTask = _commService.Request("Account/ResetPasswordNew", requestJson, false, true);
                await TaskHelper.RunSafeNet(requestTask, true);
                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null)
                {
                    await CaptureLogout();
                    return requestTask.Result;
                }
                else
                    throw new Exception(requestTask.Exception?.Message?.Replace("\"", ""));
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw e;
            }
        }
        /// <summary>
        /// Success needs both a success status and a valid response. Otherwise the message comes
        /// from the result's exception when the task ran to completion, or from the task's fault,
        /// falling back to "Unknown error".
        /// </summary>
        public async Task<ValidMessageResponse> GetMoveAccountQrCode()
        {
            try
            {
                var requestTask = _commService.RequestV2<ValidMessageResponse>("Account/MoveAccount");
                await TaskHelper.RunSafeNet(requestTask, true);

                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result.IsSuccessStatus && requestTask.Result.IsValidResponse)
                    return requestTask.Result.Response;
                else
                    return new ValidMessageResponse() { isValid = false, Message = (requestTask.Status == TaskStatus.RanToCompletion ? requestTask.Result?.Exception?.Message : requestTask.Exception?.Message) ?? "Unknown error" };
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw e;
            }
        }
        /// <summary>
        /// Marks the stored token as expired now and flushes it, then recomputes the status, which
        /// gives Expired because the access token is still present. After that it notifies the
        /// server and clears the EspCapture flag. The server call goes through RunSafeNet, so local
        /// logout proceeds regardless of its outcome.
        /// </summary>
        public async Task CaptureLogout()
        {
            try
            {
                var _token = await LocalStoreService.Instance.GetRecord<TokenResponseModel>("Token");
                _token.expires = DateTime.Now; //expire token
                await LocalStoreService.Instance.PutRecord("Token", _token, ExpireDate.CacheMaxExpire);
                await LocalStoreService.Instance.Flush();

                //init authentication status
                await InitAuthenticationStatus();

                await TaskHelper.RunSafeNet(_commService.Request("Account/Logout"), true);
                
                await SetModulesActivation(AppModules.EspCapture, true);
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Reads the stored flags and ORs the given bits in, or with inverse clears them (flags
        /// &amp; ~module). It then stores and publishes the result and refreshes the menu. For
        /// example, stored 3 with inverse EspCapture gives 1, and stored 1 plus EspCapture gives 3.
        /// </summary>
        public async Task SetModulesActivation(AppModules module, bool inverse = false)
        {
            try
            {
                var _modules = await LocalStoreService.Instance.GetRecord<AppModules>("ActivatedModules");

                if (inverse)
                    _modules &= ~module;
                else
                    _modules |= module;

                await LocalStoreService.Instance.PutRecord("ActivatedModules", _modules, ExpireDate.CacheMaxExpire);
                ActivatedModules = _modules;

                SingletonBase<NavigationService>.Instance.RefreshMenu();
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        #region EspValidate

        /// <summary>
        /// Sends the activation code without a bearer token. A valid response turns on EspValidate.
        /// An invalid one with no message gets the access-code error text. When the call fails, the
        /// message is the raw result if the task ran to completion, otherwise the exception's text.
        /// </summary>
        public async Task<ValidMessageResponse> ActivateDeviceForEspValidate(string activationCode)
        {
            try
            {
                var request = new ActivationCode() { code = activationCode };
                var requestTask = _commService.Request("ESPvalidate/Activate", JsonConvert.SerializeObject(request), withoutToken: true);
                await TaskHelper.RunSafeNet(requestTask, true);

                if (requestTask.IsCompleted && !requestTask.IsFaulted && requestTask.Result != null)
                {
                    var resp = JsonConvert.DeserializeObject<ValidMessageResponse>(requestTask.Result);
                    
                    if (resp.isValid)
                        await SetModulesActivation(AppModules.EspValidate);

                    if (!resp.isValid && string.IsNullOrEmpty(resp.Message))
                        resp.Message = ESPResource.activationPageErrorAccessCode;

                    return resp;
                }
                else
                    return new ValidMessageResponse() { isValid = false, Message = (requestTask.Status == TaskStatus.RanToCompletion ? requestTask.Result : null) ?? requestTask.Exception?.ToString() };
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw e;
            }
        }

        #endregion

        /// <summary>
        /// Called without a token, so it works before login. It returns null on any failure,
        /// including an exception.
        /// </summary>
        public async Task<AppVersionCheck> CheckAppVersion()
        {
            try
            {
                var getCallTask = _commService.Request("Account/CheckAppVersion", null, withoutToken: true);
                await TaskHelper.RunSafeNet(getCallTask, true);

                if (getCallTask.IsCompleted && !getCallTask.IsFaulted && getCallTask.Result != null)
                    return JsonHelper.DeserializeObjectSafe<AppVersionCheck>(getCallTask.Result);
                else
                    return null;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                return null;
            }
        }

        /// <summary>
        /// The "Remote" value is read before the database is wiped and written back afterwards, so
        /// it survives the reset. The status is recomputed in between, against the emptied store.
        /// </summary>
        public async Task ClearAccount()
        {
            try
            {
                var _oldBaseUrl = await _storeService.GetRecordOrDefault<string>("Remote");

                //clear DB
                await _storeService.ClearDatabase();

                await InitAuthenticationStatus();

                await _storeService.PutRecord<string>("Remote", _oldBaseUrl);

            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }
    }
}
