/*
 * Runs the capture app end to end on the shared device fixture and checks several features: the
 * first page, scanner and camera-picker callbacks, signature capture, event sync, cleanup at
 * start, main-thread errors and sleep and resume. Each test acts by posting work to the device's
 * main thread with OnMain or by typing console lines with Type. It then polls with Phone.Until,
 * which checks every 100 ms for up to 300 tries before asserting. All tests drive one running app,
 * so each must leave the modal stack empty and put back any global value it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Android.OS;
using Android.Runtime;
using SkiaSharp;
using TALDEVAN.Droid;
using TALDEVAN.Droid.Tools;
using TALDEVAN.Managers;
using TALDEVAN.Managers.EventSync;
using TALDEVAN.Models;
using TALDEVAN.Pages;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using TALDEVAN.Views;
using Xamarin.Forms;
using Xunit;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Tests.Droid
{
    /// <summary>
    /// Tests in this collection share the one Phone fixture, and the collection definition turns
    /// off parallel runs, so they execute one after another against the same app.
    /// </summary>
    [Collection("Phone")]
    public class DroidTests
    {
        /// <summary>
        /// One instance for the whole run: screen state, stores and logs carry over from one test
        /// to the next.
        /// </summary>
        readonly Phone _phone;

        public DroidTests(Phone phone) => _phone = phone;

        [Fact]
        public void StartsThroughTheSplashOnTheRegisterPage()
        {
            Assert.IsType<MainActivity>(DeviceHost.TopActivity);
            Assert.IsType<RegisterPage>(_phone.FirstPage);
            // FirstScreen is the screen text captured when it first began with "== ", so the page
            // title must appear in that first header.
            Assert.StartsWith($"== {_phone.FirstPage.Title} ==", _phone.FirstScreen);
        }

        /// <summary>The Zebra's imager.</summary>
        [Fact]
        public void ScanReachesScanManager()
        {
            BarcodeScannerResultModel scanned = null;
            _phone.OnMain(() => ScanManager.Instance.BeginSingleScanning(r => scanned = r));
            // Waiting until DeviceHost.Scanner exists ensures the typed scan line arrives after a
            // reader has been registered.
            Phone.Until(() => DeviceHost.Scanner != null);
            _phone.Type("scan JJD0099 qrcode");
            Phone.Until(() => scanned != null);
            // Comparing tuples checks both the data and the symbology in one assertion.
            Assert.Equal(("JJD0099", BarCodeType.QR), (scanned.Data, scanned.Symbology));
            // Waits for the scan screen to close so the next test starts with an empty modal
            // stack.
            Phone.Until(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
        }

        /// <summary>On a phone the camera picker checks the key the app set, which is not valid: it reads nothing.</summary>
        [Fact]
        public void CameraPickerRefusesTheAppsKey()
        {
            (Build.Manufacturer, Build.Model) = ("Google", "Pixel 7");
            // The build values set just above make the app see a device with no built-in imager;
            // the values set at the end restore the fixture's device for later tests.
            BarcodeScannerResultModel scanned = null;
            _phone.OnMain(() => ScanManager.Instance.BeginSingleScanning(r => scanned = r));
            Phone.Until(() => DeviceHost.ScreenText.Contains("camera: licence key not valid"));
            // Output searches start from this mark so text printed by earlier tests cannot satisfy
            // the wait.
            var mark = _phone.Output.Length;
            _phone.Type("scan MIL40021357");
            Phone.Until(() => _phone.Output.IndexOf("(no scanner is reading)", mark, System.StringComparison.Ordinal) >= 0);
            Assert.Null(scanned);
            // Number reads the bracketed index that the console screen prints in front of the Done
            // button's line.
            _phone.Type($"tap {_phone.Number("button: Done")}");
            Phone.Until(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
            (Build.Manufacturer, Build.Model) = ("Zebra Technologies", "TC57");
        }

        [Fact]
        public void DrawnSignatureComesBackAsPng()
        {
            byte[] png = null;
            _phone.OnMain(() =>
            {
                var pad = new SignaturePadFormView();
                pad.SignatureValidated += (s, signature) => png = signature;
                // The pad is pushed as a modal page so the console screen lists its drawing area
                // and buttons.
                pad.SetSignatureMode(null);
                Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Content = pad });
            });
            _phone.Type($"sign {_phone.Number("drawing area")} 40,40 200,160 320,60");
            // Clear only becomes tappable after a stroke is recorded, so waiting for it shows the
            // drawing landed before OK is tapped.
            Phone.Until(() => DeviceHost.ScreenText.Contains("Clear (tappable)"));
            _phone.Type($"tap {_phone.Number("button: " + i18n.ESPResource.ok)}");
            Phone.Until(() => png != null);
            // Requiring one pixel with nonzero alpha rules out a blank, fully transparent image.
            using (var bitmap = SKBitmap.Decode(png))
                Assert.Contains(bitmap.Pixels, p => p.Alpha > 0);
        }

        [Fact]
        public void SyncMessageRunsTheSyncService()
        {
            EventSyncResult result = null;
            var item = new EventSyncItem(new EventSubmitModel { RefType = "HBN", RefNumber = "H-2", Status = EventStatus.Transmited });
            // The callback fires when the queued message has been processed, carrying the sync
            // result.
            EventSyncTaskManager.Instance.AddToQueue(new EventSyncTaskMessage(new List<EventSyncItem> { item }, false, r => result = r));
            Phone.Until(() => result != null);
            Assert.True(item.Done && result.IsSyncSuccessful);
            // The sync notification is written to the console, so its title and message appear in
            // the captured output.
            Assert.Contains($"{i18n.ESPResource.notificationSyncTitle}: {i18n.ESPResource.notificationSyncEventsMsg}", _phone.Output);
            // Waits for the service to stop so it does not keep running into later tests.
            Phone.Until(() => !MainActivity.Instance.IsServiceRunning(MainActivity.Instance, typeof(EventSyncService)));
        }

        /// <summary>The start's cleanup drops an old sent event, but not the photo a kept draft shares with it.</summary>
        [Fact]
        public async Task CleanupKeepsAPhotoAKeptEventStillUses()
        {
            var photo = new AttachmentModel { Type = AttachmentModel.AttachmentType.Photo, BytesArray = new byte[] { 1 } };
            var sent = new EventSubmitModel { RefType = "HBN", RefNumber = "H-5", Status = EventStatus.Transmited, ChangeDate = DateTimeOffset.Now.AddDays(-6) };
            var draft = new EventSubmitModel { RefType = "HBN", RefNumber = "H-6" };
            sent.AttachmentLst.Add(photo.Id);
            draft.AttachmentLst.Add(photo.Id);
            var store = LocalStoreService.Instance;
            await store.PutRecord(photo.GetKey(), photo);
            await store.PutRecord(draft.GetKey(), draft);
            // Written as stored days ago: the app's own writes stamp the time of writing.
            await BlobCache.UserAccount.InsertObject(sent.GetKey(), sent);
            // Both events reference the same attachment id: the six-day-old sent event is removed,
            // but the photo must stay because the draft still lists it.
            await CaptureEventManager.Instance.CleanDeprecatedEvents();
            Assert.DoesNotContain(await store.GetAllRecords<EventSubmitModel>(), e => e.Id == sent.Id);
            Assert.Contains(await store.GetAllRecords<AttachmentModel>(), a => a.Id == photo.Id);
        }

        /// <summary>Main-thread work that throws is reported, and its caller goes on.</summary>
        [Fact]
        public async Task MainThreadWorkThatThrowsStillReturns()
        {
            var work = TaskHelper.RunOnMainThread(() => throw new InvalidOperationException());
            // WhenAny returns whichever task ends first without rethrowing, so this passes only if
            // the throwing work ends, faulted or not, within five seconds.
            Assert.Same(work, await Task.WhenAny(work, Task.Delay(5000)));
        }

        /// <summary>Resume starts the store again before the app logs to it.</summary>
        [Fact]
        public void AfterSleepAndResumeTheStoreKeepsWorking()
        {
            // The level is raised so the resume is logged, and it is set back to None once the
            // check is done.
            LogManager.Instance.LogLevel = LogLevel.Info;
            var mark = _phone.Output.Length;
            _phone.Type("sleep");
            Phone.Until(() => DeviceHost.Sleeping);
            _phone.Type("resume");
            Phone.Until(() => !DeviceHost.Sleeping);
            var resumed = false;
            // Once this posted action runs, all main-thread work queued before it, including
            // resume handling, has run.
            _phone.OnMain(() => resumed = true);
            Phone.Until(() => resumed);
            // Logged, or already sent on to the server with a batch.
            Phone.Until(() => Services.LocalStoreService.Instance.GetAllRecords<AppLogModel>().Result.Any(l => l.Message == "OnResume")
                || _phone.Output.IndexOf("] OnResume", mark, System.StringComparison.Ordinal) >= 0);
            LogManager.Instance.LogLevel = LogLevel.None;
            Assert.DoesNotContain("cache was shut down", _phone.Output);
            // An unregistered device is asked to log in once it has been opened before.
            _phone.OnMain(async () =>
            {
                // Pops the login page only if one was shown, since the wait below needs an empty
                // stack.
                if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    await Application.Current.MainPage.Navigation.PopModalAsync();
            });
            Phone.Until(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0);
        }
    }
}
