/*
 * Drives the capture app end to end against an in-process HTTP server that is started once and
 * shared by every test in the class. The app's "Remote" store record is pointed at that server's
 * port. Screen actions go through the Phone fixture, which takes typed commands such as "tap N",
 * "type N text", "pick N i" and "scan code" and prints the screen as text. Phone.Until polls until
 * the screen, the phone output or the server state reaches the expected condition. App calls that
 * need the UI thread go through Run, and server state is read through Server under a lock. Tests
 * share one logged-in session and one static password, so Home restores the login and a fresh root
 * page before most tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Runtime;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TALDEVAN.Droid;
using TALDEVAN.Droid.Tools;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models.Validate;
using TALDEVAN.Pages;
using TALDEVAN.Pages.Navigation;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Services.WebApi.TaldevanValidate;
using TALDEVAN.Tests.Droid;
using TALDEVAN.ViewModels;
using TALDEVAN.ViewModels.Settings;
using Xamarin.Forms;
using Xunit;
using static TALDEVAN.Models.EventModel;
using static TALDEVAN.Models.GenericModel;
using static TALDEVAN.Services.WebApi.AuthenticationService;
using Stubs = TALDEVAN.Stubs;

namespace TALDEVAN.Tests.CaptureJobs
{
    /// <summary>The capture app's jobs against its server stand-in (in-process), the app's "Remote" pointed at it.</summary>
    [Collection("Phone")]
    public class ServerJobTests
    {
        /// <summary>
        /// The Lazy runs the start only on the first await, and every later test awaits the same
        /// task. Port 0 lets the system choose a free port, and a fresh temporary directory holds
        /// the server's files.
        /// </summary>
        static readonly Lazy<Task<WebApplication>> _server = new Lazy<Task<WebApplication>>(async () =>
        {
            var app = await Stubs.CaptureServer.Start("https://127.0.0.1:0", Directory.CreateTempSubdirectory().FullName);
            await LocalStoreService.Instance.PutRecord("Remote", "localhost:" + new Uri(app.Urls.First()).Port);
            return app;
        });
        /// <summary>
        /// The field is static and is reassigned by the tests that change the password, so later
        /// tests in the same run log in with the current one.
        /// </summary>
        static string _password = "Secret#12";
        readonly Phone _phone;
        /// <summary>
        /// Records the length of the phone output at the last tap, so Answer searches only the text
        /// printed after it and cannot match an older alert.
        /// </summary>
        int _mark;

        public ServerJobTests(Phone phone) => _phone = phone;

        static AuthenticationService Auth => AuthenticationService.Instance;

        /// <summary>
        /// Resolved from the server's service container. Reading Result blocks until the server has
        /// started.
        /// </summary>
        static Stubs.CaptureStore Store => _server.Value.Result.Services.GetRequiredService<Stubs.CaptureStore>();

        /// <summary>
        /// The check runs while holding the lock on the store object, so two tests reading State
        /// cannot interleave.
        /// </summary>
        static bool Server(Func<Stubs.CaptureState, bool> check)
        {
            lock (Store)
                return check(Store.State);
        }

        /// <summary>
        /// Posts the action to DeviceHost. The TaskCompletionSource carries either completion or
        /// the action's exception back, so awaiting Run rethrows in the test what failed on the
        /// device side.
        /// </summary>
        static Task Run(Func<Task> action)
        {
            var done = new TaskCompletionSource();
            DeviceHost.Post(async () =>
            {
                try
                {
                    await action();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Pops until the modal stack is empty, so a login page or dialog left by an earlier test
        /// does not cover the page the next test expects.
        /// </summary>
        static Task PopModals() => Run(async () =>
        {
            while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                await Application.Current.MainPage.Navigation.PopModalAsync();
        });

        /// <summary>Logged in (registered again when the server lost the device) on a new home page.</summary>
        async Task Home()
        {
            await _server.Value;
            await PopModals();
            await Run(async () =>
            {
                // A first login attempt is made. If the status is still not current, the device is
                // registered again, because the server may have dropped it, and the login is
                // retried once.
                if (Auth.AuthenticationStatus != LoginStatus.Current)
                    await Auth.LoginCapture(_password);
                if (Auth.AuthenticationStatus != LoginStatus.Current && await Auth.RegisterDeviceForCapture(_password, "ACME-DRV-7Q4K-2291"))
                    await Auth.LoginCapture(_password);
                // The screen text is cleared before the new root page is set, so the wait below
                // matches the freshly drawn home screen rather than old text.
                DeviceHost.ScreenText = "";
                Application.Current.MainPage = new RootPage();
            });
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Capture an Event =="));
        }

        void Tap(string text)
        {
            // The element number is looked up before the mark is moved. The mark is set before
            // typing so the tap's own result falls after it.
            var n = _phone.Number(text);
            _mark = _phone.Output.Length;
            _phone.Type($"tap {n}");
        }

        /// <summary>Answers an alert or action sheet printed since the last tap with its first option.</summary>
        void Answer(string text)
        {
            // Waits for the text at or after the mark, then types "1" to choose the first option.
            Phone.Until(() => _phone.Output.IndexOf(text, _mark, StringComparison.Ordinal) >= 0);
            _phone.Type("1");
        }

        /// <summary>Types into the entry below a label and waits for the screen to show shown.</summary>
        void Fill(string label, string text, string shown)
        {
            // The entry is numbered one after its label, hence the plus one.
            _phone.Type($"type {_phone.Number(label) + 1} {text}");
            Phone.Until(() => DeviceHost.ScreenText.Contains(shown));
        }

        void Scan(string code)
        {
            Tap("button: SCAN ANY LABEL");
            // The scan is typed only once the app has opened a scanner. Typed earlier, it would
            // have nothing to receive it.
            Phone.Until(() => DeviceHost.Scanner != null);
            _phone.Type("scan " + code);
        }

        [Fact]
        public async Task RegisterPageRegistersTheDeviceWithItsTokensClaimsInForce()
        {
            await _server.Value;
            await PopModals();
            await Run(async () =>
            {
                // App data is deleted only when the register page is not already showing, which
                // brings the app back to account creation.
                if (!(Application.Current.MainPage is RegisterPage))
                    ViewModelLocator.Instance.SettingsViewModel.DeleteAppDataCommand.Execute(null);
            });
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Create Account =="));
            // The agreement is tapped only if it is still shown, since an earlier run may already
            // have accepted it.
            if (DeviceHost.ScreenText.Contains("[f0c8] | I Agree"))
                Tap("I Agree");
            var register = ViewModelLocator.Instance.RegisterViewModel;
            Fill("label: Phone number", "+393471234567", "+39 347 123 4567");
            // A change within half a second of the last one restarts the wait, so the number is checked only after it.
            _phone.OnMain(() => register.PhoneNumber = "+39");
            await Task.Delay(400);
            _phone.OnMain(() => register.PhoneNumber = "+39347123");
            await Task.Delay(250);
            // The second change came 400 ms after the first, and the check runs 250 ms after the
            // second. Both gaps are under half a second, so no check has run yet and the warning
            // must stay hidden.
            Assert.False(register.IsInvalidPhoneNumberVisible);
            // The full number is typed again so the form ends with a valid phone number.
            Fill("label: Phone number", "+393471234567", "+39 347 123 4567");
            // Each warning shows its own text: the policy under the password, the mismatch under the confirmation.
            Fill("label: Password", "weak", "\": ***");
            // Both fields hold the same weak value, so the policy warning appears while the
            // mismatch warning does not.
            _phone.Type($"type {_phone.Number("label: Confirm password") + 1} weak");
            Phone.Until(() => DeviceHost.ScreenText.Contains("at least 7 characters") && !DeviceHost.ScreenText.Contains("does not match"));
            // Only the password changes, so the confirmation no longer matches and the mismatch
            // warning replaces the policy warning.
            Fill("label: Password", _password, "does not match");
            Assert.DoesNotContain("at least 7 characters", DeviceHost.ScreenText);
            Fill("label: Confirm password", _password, "continue.\n");
            Tap("button: Scan the code");
            Phone.Until(() => DeviceHost.Scanner != null);
            _phone.Type("scan ACME-DRV-7Q4K-2291 qrcode");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Capture an Event =="));
            // The server keeps the number in the formatted form shown on screen, not as it was
            // typed.
            Assert.True(Server(s => s.Devices[Auth.UserName].PhoneNumber == "+39 347 123 4567"));
            // The token's App_GUI_GPS_Force makes a position mandatory in this same session.
            var pickup = new EventSubmitModel { RefType = "HBN", EventType = "PUP", ValidationModel = new ShipmentValidationModel() };
            // Polled, because the claim may take effect only after the home page appears.
            Phone.Until(() => EventFieldsManager.Instance.CheckMandatory(pickup, "GPS") == MandatoryFieldsStatus.MissingHardMandatory);
        }

        [Fact]
        public async Task AlreadyRegisteredUserSignsTheDeviceInFromTheLoginPage()
        {
            await _server.Value;
            await PopModals();
            // Here app data is deleted unconditionally to start from account creation.
            await Run(async () => ViewModelLocator.Instance.SettingsViewModel.DeleteAppDataCommand.Execute(null));
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Create Account =="));
            if (DeviceHost.ScreenText.Contains("[f0c8] | I Agree"))
                Tap("I Agree");
            Tap("tappable: Already registered ?");
            // On this page the password entry is numbered itself, not one after a label.
            _phone.Type($"type {_phone.Number("entry \"Password\"")} {_password}");
            Phone.Until(() => DeviceHost.ScreenText.Contains("button: Scan the code below to continue.\n"));
            Tap("button: Scan the code");
            Phone.Until(() => DeviceHost.Scanner != null);
            _phone.Type("scan ACME-DRV-7Q4K-2291 qrcode");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Capture an Event =="));
        }

        [Fact]
        public async Task LoginRefusesAWrongPasswordAndLogsInWithTheRightOne()
        {
            await Home();
            _phone.Type("menu");
            Tap("| Settings");
            Tap("button: Logout");
            Answer(ESPResource.settingsPageAlertLogoutQuestion);
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Login (modal) =="));
            Assert.Equal(LoginStatus.Expired, Auth.AuthenticationStatus);
            // After logout the server must hold no token for this user name.
            Assert.False(Server(s => s.Tokens.Values.Any(t => t.UserName == Auth.UserName)));
            var entry = _phone.Number("entry \"Password\"");
            _phone.Type($"type {entry} Wrong#000");
            Tap("button: Authenticate");
            // The error appears as the authentication progress text. The same entry number is
            // reused for the second attempt.
            Phone.Until(() => Auth.AuthenticationProgress == "The user name or password is incorrect.");
            _phone.Type($"type {entry} {_password}");
            Tap("button: Authenticate");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Capture an Event =="));
            Assert.Equal((LoginStatus.Current, ESPResource.authClaimsSuccess), (Auth.AuthenticationStatus, Auth.AuthenticationProgress));
        }

        [Fact]
        public async Task ChangePasswordRefusesAWrongOldOneAndTheNewOneLogsIn()
        {
            await Home();
            // Both change attempts run on the device side in one Run. The wrong old password must
            // be refused before the right one changes it.
            ValidMessageResponse wrong = null, right = null;
            await Run(async () =>
            {
                wrong = await Auth.ChangePassword("Wrong#000", "Changed#42");
                right = await Auth.ChangePassword(_password, "Changed#42");
                await Auth.CaptureLogout();
                await Auth.LoginCapture("Changed#42");
            });
            // The static password is updated only after the successful change, so later tests use
            // the new one.
            _password = "Changed#42";
            Assert.Equal((false, "\nIncorrect password.", true, LoginStatus.Current), (wrong.isValid, wrong.Message, right.isValid, Auth.AuthenticationStatus));
        }

        [Fact]
        public async Task ResetPasswordByMailSendsANewPassword()
        {
            await Home();
            var vm = new SettingsResetPassViewModel();
            // The mark is set before the reset, so the regex below reads only the e-mail printed
            // by this reset.
            _mark = _phone.Output.Length;
            await Run(async () =>
            {
                await vm.Init();
                await vm.ResetForReceiver(vm.ReceiverList.Single(r => r.Key == "Email"));
            });
            // A reset ends the current session, so the status is expired until the new password is
            // used.
            Assert.Equal(LoginStatus.Expired, Auth.AuthenticationStatus);
            // The new password is the first non-space token after "is" in the printed e-mail line.
            var sent = Regex.Match(_phone.Output.Substring(_mark), @"\[e-mail to \S+\] Your new password for \S+ is (\S+)");
            Assert.True(sent.Success);
            _password = sent.Groups[1].Value;
            await Run(() => Auth.LoginCapture(_password));
            Assert.Equal(LoginStatus.Current, Auth.AuthenticationStatus);
            await PopModals();
        }

        [Fact]
        public async Task MovedAccountSendsTheAppBackToRegister()
        {
            await Home();
            var vm = ViewModelLocator.Instance.MoveAccountViewModel;
            var old = Auth.UserName;
            // Starting the move fills QrCode with the token that a second device presents when it
            // registers.
            await Run(vm.StartMovingAccount);
            _mark = _phone.Output.Length;
            using (var http = new HttpClient())
            {
                // Registering another device with that token moves the account away from this
                // phone.
                var other = JsonSerializer.Serialize(new { DeviceId = "Android@TC57@other-device", Password = "Other#123", AccessToken = vm.QrCode });
                var url = (await _server.Value).Urls.First() + "/mobile/Account/Register";
                (await http.PostAsync(url, new StringContent(other, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }
            Answer(ESPResource.moveAccountPageAlertDisconnectInfo);
            Phone.Until(() => Application.Current.MainPage is RegisterPage);
            // The old user name must be gone from the server's devices. Home then registers this
            // phone again.
            Assert.False(Server(s => s.Devices.ContainsKey(old)));
            await Home();
        }

        [Fact]
        public async Task ScannedReferenceOpensTheActionChoiceOrTheError()
        {
            await Home();
            Scan("MIL40021357");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Select Action =="));
            // The action page names the reference type and number of the scanned code.
            Assert.Contains("HBN / MIL40021357", DeviceHost.ScreenText);
            _phone.Type("back");
            Scan("MIL99999999");
            Phone.Until(() => DeviceHost.ScreenText.Contains("HBN MIL99999999 is not a known reference."));
            Tap("button: End scanning");
            Phone.Until(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
        }

        [Fact]
        public async Task ManualSearchFromHomeShowsTheErrorOrOpensTheActionChoice()
        {
            await Home();
            Tap("tappable: OR");
            // The first reference type is picked, and the search entry is the element right after
            // the picker.
            _phone.Type($"pick {_phone.Number("picker \"Reference Type\"")} 1");
            Fill("picker \"Reference Type\"", "MIL99999999", ": MIL99999999");
            Tap("button: SEARCH");
            Phone.Until(() => DeviceHost.ScreenText.Contains("label: HBN MIL99999999 is not a known reference."));
            Fill("picker \"Reference Type\"", "MIL40021357", ": MIL40021357");
            Tap("button: SEARCH");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Select Action ==") && DeviceHost.ScreenText.Contains("HBN / MIL40021357"));
            _phone.Type("back");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Capture an Event =="));
        }

        [Fact]
        public async Task CapturedEventWithSignatureReachesTheServer()
        {
            await Home();
            Scan("MIL40021357");
            Tap("button: Capture an Event");
            // Option 2 of the event picker is the one shown as Departed.
            _phone.Type($"pick {_phone.Number("picker")} 2");
            Phone.Until(() => DeviceHost.ScreenText.Contains(": Departed"));
            Tap("[f14b]");
            Answer("Sign on Glass");
            // Draws a stroke through three points, which enables the signature's Clear control.
            _phone.Type($"sign {_phone.Number("drawing area")} 40,40 200,160 320,60");
            Phone.Until(() => DeviceHost.ScreenText.Contains("Clear (tappable)"));
            Tap("button: OK");
            // The signature's upload, tried before the event is sent, has to end first (a start meanwhile is dropped).
            Phone.Until(() => _phone.Output.IndexOf(ESPResource.notificationSyncAttachmentsMsg, _mark, StringComparison.Ordinal) >= 0
                && !MainActivity.Instance.IsServiceRunning(MainActivity.Instance, typeof(UploadService)));
            Tap("button: SUBMIT");
            Answer("1 = Confirm");
            // The event is accepted only once the server holds a DEP event with a signature whose
            // attachment id names an upload with its file on disk.
            Phone.Until(() => Server(s => s.Events.Values.Any(e => e.EventType == "DEP" && (bool)e.Event["HasSignature"]
                && e.Event["AttachmentLst"].AsArray().Any(a => s.Uploads.TryGetValue(Guid.Parse((string)a), out var u) && File.Exists(Path.Combine(Store.Dir, u.File))))));
            // Waits for both background services to stop, so the next test does not start while an
            // upload or sync is still running.
            Phone.Until(() => !new[] { typeof(UploadService), typeof(EventSyncService) }.Any(t => MainActivity.Instance.IsServiceRunning(MainActivity.Instance, t)));
        }

        [Fact]
        public async Task ContainerLeftBlankAndCancelledStaysAsItWas()
        {
            await Home();
            Scan("GOA70551208");
            Tap("button: Capture an Event");
            Tap("button: Yes");
            Tap("tappable: [f044]");
            // Typing a blank over the container number empties the entry and brings up the
            // required-field message.
            _phone.Type($"type {_phone.Number("entry \"\": MSCU4829172")} ");
            Phone.Until(() => DeviceHost.ScreenText.Contains("label: is required."));
            Tap("button: Validate");
            Tap("button: Cancel");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Select Containers =="));
            var container = ViewModelLocator.Instance.ContainerSelectionViewModel.ContainersList.First();
            // After cancelling, the container keeps its number and stays unselected.
            Assert.Equal((false, "MSCU4829172"), (container.IsSelected, container.Container.Number));
        }

        [Fact]
        public async Task ShipmentDetailsShowTheShipment()
        {
            await Home();
            // The details page is pushed directly with a model holding only the reference, so the
            // page must load the shipment itself.
            await Run(() => NavigationService.Instance.Navigation.PushAsync(new ShipmentDetails(new EventSubmitModel { RefType = "HBN", RefNumber = "FCO30077420" })));
            Phone.Until(() => DeviceHost.ScreenText.Contains("label: Dubai"));
            Assert.Contains("Booked", DeviceHost.ScreenText);
            _phone.Type("back");
            Phone.Until(() => DeviceHost.ScreenText.StartsWith("== Capture an Event =="));
        }

        [Fact]
        public async Task ValidateUploadsLabelPhotosAndActivatesWithACode()
        {
            await Home();
            var upload = new EspValidateUpload { image1 = new byte[] { 1, 2, 3 }, image2 = new byte[] { 4, 5 } };
            await Run(() => TransmitPhotoService.Instance.AddToQueue(upload));
            // The second image is stored under the upload id with suffix "_2.jpg".
            Phone.Until(() => File.Exists(Path.Combine(Store.Dir, "validate", upload.Id + "_2.jpg")));
            // Waits for the queue to drain, so the activation below does not run during uploads.
            Phone.Until(() => TransmitPhotoService.Instance.ItemsRemaining().Result == 0);
            var vm = new ActivationViewModel { ActivationCode = "VAL-0000-XX" };
            await Run(vm.Activate);
            // A refused code leaves its message in LblError and does not activate the module.
            Assert.Equal("The activation code is not valid.", vm.LblError);
            vm.ActivationCode = "VAL-5521-KQ";
            await Run(vm.Activate);
            Assert.True(Auth.ActivatedModules.HasFlag(AppModules.EspValidate));
            // The module activation is set again through Auth before Home resets the page.
            await Run(() => Auth.SetModulesActivation(AppModules.EspValidate, true));
            await Home();
        }

        [Theory]
        [InlineData("FCO30077420", "VALMERIA_ALL", true, "PUP DEP", false)]
        [InlineData("GOA70551208", "DEP", true, "DEP", true)]
        [InlineData("MIL99999999", "PUP", false, "", false)]
        public async Task CheckEventTellsWhichEventsAShipmentHas(string reference, string code, bool valid, string events, bool completed)
        {
            await Home();
            EventCheckModel check = null;
            await Run(async () => check = await CaptureEventManager.Instance.CheckEvent(new ScanBarcodeSimple { RefNumber = reference }, new List<string> { code }));
            // The event codes are joined with spaces, so an unknown reference with no events is
            // expected as the empty string together with false validity.
            Assert.Equal((valid, events, completed), (check.ValidReference, string.Join(" ", check.Events.Select(e => e.EventCode)), check.IsCompleted));
        }
    }
}
