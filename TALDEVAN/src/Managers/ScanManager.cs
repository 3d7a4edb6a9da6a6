/*
 * Runs barcode scanning sessions for event capture. A session starts with
 * BeginEventSingleScanning, BeginEventMultiScanning or BeginManual, each of which resets the
 * shared session state (CurrentScanConfig, _scannedItems, SessionLastResult and the running,
 * paused and manual flags) and shows a modal scanner or manual search page. Scans from either
 * scanner instance arrive in OnItemScanned, which pauses scanning, converts the barcode, validates
 * it through ValidateScanCodeResult, records accepted results and notifies listeners through
 * MessagingCenter and the session callbacks. A single session stops after one accepted item, while
 * a continuous one resumes unless an air shipment warning page is pushed. StopScanning hands the
 * collected list to the completion callback, and BeginSingleScanning is a separate path that
 * returns raw scanner results without validation or session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Pages;
using TALDEVAN.Pages.Modal;
using TALDEVAN.Services;
using TALDEVAN.ViewModels;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using TALDEVAN.Services.WebApi;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TALDEVAN.Tools;
using static TALDEVAN.Managers.CaptureEventManager;

namespace TALDEVAN.Managers
{
    /// <summary>
    /// Shared through SingletonBase, so all session state lives in these instance fields, and each
    /// new Begin call replaces the callbacks and clears the items of any earlier session.
    /// </summary>
    public class ScanManager : SingletonBase<ScanManager>, ISingletonManageable
    {
        /// <summary>
        /// Options for one session, read during validation. EventTypeCode takes priority over
        /// ProcessCode when references are checked, and ValidateScanCodeResult fills it from the
        /// first validation result when it is empty.
        /// </summary>
        public class ScanConfig
        {
            public string ProcessCode { get; set; }
            public string EventTypeCode { get; set; }
            public bool CheckCaptureAllowed { get; set; }
            /// <summary>
            /// CheckAirShipment defaults to true, so the air shipment warning appears unless a
            /// caller turns it off. AutoResume defaults to true, so a continuous session restarts
            /// by itself after each accepted scan.
            /// </summary>
            public bool CheckAirShipment { get; set; } = true;
            public bool FromProcessDriven { get; set; }
            /// <summary>
            /// When set, every scan is taken as reference type "EXT" with the raw barcode data, and
            /// it skips both conversion and server validation.
            /// </summary>
            public bool ExternReferenceType { get; set; }
            public bool AutoResume { get; set; } = true;
        }

        /// <summary>
        /// Payload of the ScanError and ManualScanError messages. The validation model and scan
        /// result stay null for errors that do not come from validation, such as an unknown barcode
        /// or an exception.
        /// </summary>
        public class ScanItemError
        {
            public string ErrorMessage { get; set; }
            public ShipmentValidationModel ShipmentValidationModel { get; set; }
            public IScanCodeResult ScanCodeResult { get; set; }
        }

        /// <summary>
        /// Static list of keys shared across sessions and cleared only by Reset, which
        /// OnScanCompleted calls. Each key is RefType followed directly by RefNumber, so type "A"
        /// with number "123" gives the key "A123".
        /// </summary>
        public static class AirPieceList
        {
            private static List<string> _referencesSkipPiece = new List<string>();

            /// <summary>
            /// Adding the same reference twice stores a duplicate, but IsSkip only checks whether a
            /// key is present, so its answer does not change.
            /// </summary>
            public static void Add(IScanCodeResult scanresult)
            {
                _referencesSkipPiece.Add(scanresult.RefType + scanresult.RefNumber);
            }

            /// <summary>
            /// OnItemScanned uses this answer to set PieceRequiredAutoClose on the air shipment
            /// warning.
            /// </summary>
            public static bool IsSkip(IScanCodeResult scanresult)
            {
                var isSkip = _referencesSkipPiece.Any(x => x == scanresult.RefType + scanresult.RefNumber);
                return isSkip;
            }

            public static void Reset()
            {
                _referencesSkipPiece = new List<string>();
            }
        }

        /// <summary>
        /// Resolved through ViewModelLocator on each access. Its IsBusy flag makes BeginScanning
        /// and OnOpenManualSearch return early while another Busy scope is open.
        /// </summary>
        private BaseViewModel _applicationViewModel => ViewModelLocator.Instance.ApplicationViewModel;

        /// <summary>
        /// Stays null until the first event session picks a scanner, which is why ApplicationSleep
        /// and PauseScanning use a null check. Configure compares it with _evsanix to decide
        /// whether to ask for camera permission.
        /// </summary>
        private IBarcodeScanner _activeScanner;
        private IEvsanix _evsanix;
        private IEmdkScanner _emdkScanner;
        private ScannerPage _scannerPage;
        private Action<List<EventScanResult>> _onScanningCompleted;
        private Action<EventScanResult> _onItemScanned;
        /// <summary>
        /// The same list instance is passed to _onScanningCompleted and then cleared when the next
        /// session starts, so a caller that keeps the reference will see it emptied.
        /// </summary>
        private List<EventScanResult> _scannedItems = new List<EventScanResult>();
        private EventScanResult _sessionLastResult;
        private bool _isManualOnly = false;
        /// <summary>
        /// Set while one scan is being validated, so that scans arriving in the meantime are
        /// dropped.
        /// </summary>
        private bool _onProcessingItemScanned = false;

        public ScanConfig CurrentScanConfig { get; private set; }
        /// <summary>
        /// A valid result is also copied to CaptureEventManager.LastResult. Setting null or an
        /// invalid result leaves that copy unchanged.
        /// </summary>
        public EventScanResult SessionLastResult { get { return _sessionLastResult; } set { _sessionLastResult = value; if (value != null) { if (value.IsValidReference) { SingletonBase<CaptureEventManager>.Instance.LastResult = value; } } } }
        public bool HasSessionLastScan { get { return SessionLastResult?.ScanResult != null &&  SessionLastResult.IsValidReference; } }
        public bool IsManualSearchViewActive { get; private set; }
        public bool IsContinuousScan { get; private set; }
        public bool IsPaused { get; private set; }
        /// <summary>
        /// IsRunning means the scanner was started or resumed by this manager. IsPaused means
        /// PauseScanning ran and ResumeScanning has not yet cleared it.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Both scanners are created once and feed the same three handlers. BeginScanning then
        /// chooses which one is actually driven.
        /// </summary>
        public ScanManager()
        {
            _evsanix = DependencyService.Get<IEvsanix>(DependencyFetchTarget.NewInstance);
            _evsanix.OnItemScanned += OnItemScanned;
            _evsanix.OnOpenManualSearch += OnOpenManualSearch;
            _evsanix.OnDoneTapped += OnScanCompleted;

            _emdkScanner = DependencyService.Get<IEmdkScanner>(DependencyFetchTarget.NewInstance);
            _emdkScanner.OnItemScanned += OnItemScanned;
            _emdkScanner.OnOpenManualSearch += OnOpenManualSearch;
            _emdkScanner.OnDoneTapped += OnScanCompleted;
        }

        public void Init()
        {
            
        }

        /// <summary>
        /// Creates fresh scanner instances on every call and wires lambdas to them, not the session
        /// handlers. The raw result goes straight to onItemScanned without validation, and
        /// onScanCompleted runs after an item, after Done, or after Back.
        /// </summary>
        public async void BeginSingleScanning(Action<BarcodeScannerResultModel> onItemScanned, Action onScanCompleted = null, BarCodeType barcodeType = BarCodeType.All)
        {
            IEmdkScanner emdkScanner = DependencyService.Get<IEmdkScanner>(DependencyFetchTarget.NewInstance);
            
            // Uses the _evsanix type unless the EMDK scanner reports UseZebraHardware.
            var activeScanner = !emdkScanner.UseZebraHardware ? (IBarcodeScanner)DependencyService.Get<IEvsanix>(DependencyFetchTarget.NewInstance) : emdkScanner;
            activeScanner.OnItemScanned += (i) =>
            {
                activeScanner.Stop();
                onItemScanned?.Invoke(i);
                onScanCompleted?.Invoke();
            };

            activeScanner.OnDoneTapped += () =>
            {
                activeScanner.Stop();
                onScanCompleted?.Invoke();
            };

            var scannerPage = new ScannerPage();
            scannerPage.BackPressed += () =>
            {
                activeScanner.Stop();
                onScanCompleted?.Invoke();
            };

            var scanSelectedScanType = await LocalStoreService.Instance.GetRecord<ScanType>("ScanSelectedScanType");
            var barCodeConfig = new BarcodeScannerConfigModel(barcodeType, scanSelectedScanType)
            {
                VibrateEnabled = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingVibrate"),
                BeepEnabled = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingBeep"),
                ScanContinuous = false,
                InfoText = ESPResource.barcodeScannerTopLabel,
                AllowManualEntry = false
            };
            
            activeScanner.Configure(barCodeConfig);
            // Marks any event session as not running, so PauseScanning ignores calls while this
            // standalone scanner is shown.
            IsRunning = false;
            activeScanner.BeginScanSingle(scannerPage);
            await NavigationService.Instance.Navigation.PushModalAsync(scannerPage);
        }

        /// <summary>
        /// Builds the scanner configuration from local settings and the authorized barcode types.
        /// InfoText shows the multi instruction only for a continuous session while the continuous
        /// setting is off: IsContinuousScan true and the setting false gives !true || false, which
        /// is false. Errors are logged and rethrown to BeginScanning.
        /// </summary>
        public async Task Configure(bool allowManual = true)
        {
            try
            {
                // Camera permission is requested only for the _evsanix scanner, and the outcome of
                // that request is not checked here.
                if (_activeScanner == _evsanix)
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                    if (status != PermissionStatus.Granted)
                    {
                        await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    }
                }

                var configContinuousScan = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingContinuos");

                var barCodeType = AuthenticationService.Instance.Claims.GetAuthorizedBarCodeTypes();
                var scanSelectedScanType = await LocalStoreService.Instance.GetRecord<ScanType>("ScanSelectedScanType");
                
                var barCodeConfig = new BarcodeScannerConfigModel(barCodeType, scanSelectedScanType)
                {
                    ScanContinuous = configContinuousScan,
                    VibrateEnabled = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingVibrate"),
                    BeepEnabled = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingBeep"),
                    InfoText = !IsContinuousScan || configContinuousScan
                        ? ESPResource.barcodeScannerTopLabel
                        : ESPResource.barcodeScannerMultiInstruction,
                    AllowManualEntry = allowManual
                };

                _activeScanner.Configure(barCodeConfig);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Starts a session that stops after the first accepted item.
        /// </summary>
        public void BeginEventSingleScanning(Action<List<EventScanResult>> onScanningCompleted, ScanConfig scanConfig)
        {
            BeginScanning(false, scanConfig, onScanningCompleted);
        }

        /// <summary>
        /// Starts a continuous session. scanConfig may be null, in which case BeginScanning uses
        /// default options.
        /// </summary>
        public void BeginEventMultiScanning(Action<List<EventScanResult>> onScanningCompleted, Action<EventScanResult> onItemScanned = null, ScanConfig scanConfig = null)
        {
            BeginScanning(true, scanConfig, onScanningCompleted, onItemScanned);
        }

        /// <summary>
        /// async void, so callers cannot await it, and failures are sent as ExceptionOccurred
        /// messages instead. If the app is already busy, the call returns silently. State is reset
        /// before Configure runs because Configure reads IsContinuousScan.
        /// </summary>
        private async void BeginScanning(bool continuousScan, ScanConfig scanConfig, Action<List<EventScanResult>> onScanningCompleted = null, Action<EventScanResult> onItemScanned = null)
        {
            if (_applicationViewModel.IsBusy)
            {
                return;
            }
            using (new Busy(_applicationViewModel))
            {
                try
                {
                    _isManualOnly = false;
                    IsContinuousScan = continuousScan;
                    CurrentScanConfig = scanConfig ?? new ScanConfig();
                    IsPaused = false;
                    IsRunning = true;
                    SessionLastResult = null;
                    _scannedItems.Clear();
                    _onScanningCompleted = onScanningCompleted;
                    _onItemScanned = onItemScanned;
                    // Selects the same scanner type as BeginSingleScanning, but uses the instances
                    // the constructor already subscribed to.
                    _activeScanner = !_emdkScanner.UseZebraHardware ? (IBarcodeScanner)_evsanix : _emdkScanner;
                    await Configure(); ;

                    MessagingCenter.Send(this, "ScanStartNewSession");
                    // A new page is made for each session and kept, so ResumeScanning can restart
                    // the scanner on it.
                    _scannerPage = new ScannerPage();
                    if (continuousScan)
                    {
                        _activeScanner.BeginScanMulti(_scannerPage);
                    }
                    else
                    {
                        _activeScanner.BeginScanSingle(_scannerPage);
                    }
                    await NavigationService.Instance.Navigation.PushModalAsync(_scannerPage);
                }
                catch(Exception ex)
                {
                    MessagingCenter.Send(ex, "ExceptionOccurred");
                }
                
            }
        }

        /// <summary>
        /// Starts a session that uses only manual search. _isManualOnly makes ResumeScanning do
        /// nothing and lets StopScanning invoke the callback even though IsRunning is false. No
        /// scanner is chosen, so _activeScanner keeps whatever an earlier session set.
        /// </summary>
        public async Task BeginManual(Action<List<EventScanResult>> onScanningCompleted = null)
        {
            try
            {
                _isManualOnly = true;
                IsContinuousScan = false;
                CurrentScanConfig = new ScanConfig();
                IsPaused = false;
                IsRunning = false;
                SessionLastResult = null;
                _scannedItems.Clear();
                _onScanningCompleted = onScanningCompleted;
                _onItemScanned = null;


                MessagingCenter.Send(this, "ScanStartNewSession");

                await NavigationService.Instance.PushModalAsync("ManualSearchPage", true, true);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "ExceptionOccurred");
            }

        }

        /// <summary>
        /// Handler for Done on either scanner. It finishes the session and clears the air piece
        /// keys.
        /// </summary>
        private async void OnScanCompleted()
        {
            await StopScanning();
            AirPieceList.Reset();
            _scannerPage = null;
        }

        /// <summary>
        /// Ignored in manual-only mode, when not paused, or while an ErrorScanningPage is on the
        /// modal stack, so the user has to dismiss the error first. If the scanner is not running
        /// and is not the EMDK scanner, scanning restarts on the stored page. Otherwise it is
        /// resumed.
        /// </summary>
        public void ResumeScanning()
        {
            if (_isManualOnly)
            {
                return;
            }
            if (!IsPaused)
                return;
            
            if (NavigationService.Instance.ModalStack.Any(p => p is ErrorScanningPage))
            {
                return;
            }

            if (!IsRunning && _activeScanner != _emdkScanner)
            {
                if (IsContinuousScan)
                {
                    _activeScanner.BeginScanMulti(_scannerPage);
                }
                else
                {
                    _activeScanner.BeginScanSingle(_scannerPage);
                }
            }
            else
            {
                _activeScanner.Resume();
            }
            IsPaused = false;
            IsRunning = true;
        }

        /// <summary>
        /// IsPaused is left as it is, so a later ResumeScanning after a pause goes down the restart
        /// path.
        /// </summary>
        public void ApplicationSleep()
        {
            _activeScanner?.Stop();
            IsRunning = false;
        }

        /// <summary>
        /// Does nothing unless a session is running, such as after ApplicationSleep or
        /// StopScanning.
        /// </summary>
        public void PauseScanning()
        {
            if (!IsRunning)
                return;

            IsPaused = true;
            _activeScanner?.Pause();
        }

        /// <summary>
        /// Only a running or manual-only session is stopped and reported, so a repeat call after a
        /// scanner session ends does nothing. In manual-only mode every call invokes the callback
        /// again.
        /// </summary>
        public async Task StopScanning()
        {
            try
            {
                if(IsRunning || _isManualOnly)
                {
                    if (_activeScanner != null)
                    {
                        await _activeScanner.Stop();
                    }
                    IsPaused = false;
                    IsRunning = false;
                    _onScanningCompleted?.Invoke(_scannedItems);
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
            
        }

        /// <summary>
        /// Needs a prior Begin call to set CurrentScanConfig. "EXT" references are accepted without
        /// validation. A null validation result (server unavailable) returns null. Results that are
        /// rejected or not allowed are returned without being recorded, so the caller can show the
        /// reason. Unlike OnItemScanned, this method does not stop the session or show the air
        /// shipment warning.
        /// </summary>
        public async Task<EventScanResult> ExecuteManualSearch(string referenceNumber, string referenceType)
        {
            try
            {
                if (CurrentScanConfig == null)
                {
                    throw new Exception("Scan config cannot be null, start action with BeginScan...");
                }
                LogManager.Instance.TrackEvent("ScanManager", $"ExecuteManualSearch Ref:{referenceNumber} Type:{referenceType}");
                // True only while this call runs. The finally block clears it on every exit.
                IsManualSearchViewActive = true;
                using (new Busy(_applicationViewModel))
                {
                    var simpleScanData = new ScanBarcodeSimple { BarCodeType = BarCodeType.Manual, RefType = referenceType, RefNumber = referenceNumber?.Trim(), PieceNumber = null };

                    simpleScanData.References.Add(new ReferenceType() { Kind = ReferenceKind.Original, Type = referenceType, Number = referenceNumber?.Trim() });

                    ShipmentValidationModel result;
                    if (referenceType == "EXT")
                    {
                        result = new ShipmentValidationModel { EventCaptureAllowed = true, ValidReference = true };
                    }
                    else
                    {
                        result = await ValidateScanCodeResult(simpleScanData, true);
                    }

                    if (result == null)
                    {
                        return null;
                    }

                    var resultModel = new EventScanResult()
                    {
                        ScanResult = simpleScanData,
                        ValidationResult = result,
                        SelectedEventType = CurrentScanConfig.EventTypeCode
                    };

                    if (CurrentScanConfig.CheckCaptureAllowed && !result.EventCaptureAllowed)
                    {
                        return resultModel;
                    }

                    if (result.ValidReference)
                    {
                        SessionLastResult = resultModel;
                        _scannedItems.Add(resultModel);
                        InvokeItemScanned(resultModel);
                    }

                    return resultModel;
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
            finally
            {
                IsManualSearchViewActive = false;
            }
        }

        /// <summary>
        /// async void handler for both scanners. Pauses first, converts and validates the scan,
        /// records accepted results, then shows the air shipment warning, stops, or resumes. Any
        /// exception is reported as a ScanError.
        /// </summary>
        private async void OnItemScanned(BarcodeScannerResultModel barcodeScannerResult)
        {
            try
            {
                // Drops any scan that arrives while an earlier one is still being validated, and
                // any scan outside a session started by a BeginScan method or BeginManual, since
                // only those set CurrentScanConfig.
                if (_onProcessingItemScanned || CurrentScanConfig == null)
                {
                    return;
                }

                _onProcessingItemScanned = true;
                LogManager.Instance.TrackEvent("ScanManager", "OnItemScanned", barcodeScannerResult, LogLevel.Full, "OnItemScanned");

                // Pausing before validation keeps the scanner from delivering more codes during
                // the server call.
                PauseScanning();

                using (new Busy(_applicationViewModel))
                {
                    var data = barcodeScannerResult.Data;
                    IScanCodeResult barcode;
                    if (CurrentScanConfig.ExternReferenceType)
                    {
                        barcode = new ScanBarcodeSimple { RefType = "EXT", RefNumber = data, BarCodeType = barcodeScannerResult.Symbology };
                    }
                    else
                    {
                        barcode = BarcodeConverter.ConvertBarcode(barcodeScannerResult);
                        if (barcode == null)
                        {
                            // The scanner stays paused after this error. The finally block still
                            // clears the processing flag.
                            SendScanError(ESPResource.barcodeScannerUnknownBarcode);
                            return;
                        }
                    }

                    ShipmentValidationModel result;
                    if (CurrentScanConfig.ExternReferenceType)
                    {
                        result = new ShipmentValidationModel { EventCaptureAllowed = true, ValidReference = true };
                    }
                    else
                    {
                        result = await ValidateScanCodeResult(barcode);
                    }

                    // ValidateScanCodeResult has already sent the error or server message for each
                    // of these cases, so this method just returns and leaves the scanner paused.
                    if (result == null || !result.ValidReference || (CurrentScanConfig.CheckCaptureAllowed && !result.EventCaptureAllowed))
                    {
                        return;
                    }

                    var resultModel = new EventScanResult()
                    {
                        ScanResult = barcode,
                        ValidationResult = result,
                        SelectedEventType = CurrentScanConfig.EventTypeCode,
                        Data = data
                    };

                    // The item is added before the air shipment branch, so it appears in the
                    // completion list even when the warning page takes over and InvokeItemScanned
                    // is not called here.
                    _scannedItems.Add(resultModel);

                    if (!CurrentScanConfig.ExternReferenceType && CurrentScanConfig.CheckAirShipment && result.EventCaptureAllowed)
                    {
                        // Only Secure or View handling triggers the warning. Other handling codes
                        // continue to the normal notification.
                        if (result.Handling == HandlingCode.Secure || result.Handling == HandlingCode.View)
                        {
                            var navModel = new AirShipmentWarningViewModel.NavigationViewModel()
                            {
                                ScanManagerResult = resultModel,
                                IsContinuousScan = IsContinuousScan,
                                EventTypeCode = CurrentScanConfig.EventTypeCode,
                                PieceRequiredAutoClose = AirPieceList.IsSkip(barcode)
                            };
                            
                            PauseScanning();
                            await NavigationService.Instance.PushModalAsync("AirShipmentWarningPage", navModel);
                            return;
                        }
                    }

                    InvokeItemScanned(resultModel);
                    // SessionLastResult is updated only when the scan has a non-blank reference
                    // type.
                    if (!string.IsNullOrWhiteSpace(resultModel.ScanResult.RefType))
                    {
                        SessionLastResult = resultModel;
                    }

                    // A single session ends here, and StopScanning delivers the list.
                    if (!IsContinuousScan)
                    {
                        await StopScanning();
                        return;
                    }

                    if (CurrentScanConfig.AutoResume)
                    {
                        ResumeScanning();
                    }

                }
            }
            catch (Exception e)
            {
                SendScanError(e.Message);
            }
            finally
            {
                _onProcessingItemScanned = false;
            }
        }

        /// <summary>
        /// Runs on the thread pool, so both the ScanItemValidated message and _onItemScanned reach
        /// their subscribers on a background thread, and the caller returns without waiting.
        /// </summary>
        public void InvokeItemScanned(EventScanResult itemResult)
        {
            Task.Run(() =>
            {
                MessagingCenter.Send(this, "ScanItemValidated", itemResult);
                _onItemScanned?.Invoke(itemResult);
            });
        }

        /// <summary>
        /// Pauses the scanner before pushing the manual search page. Nothing happens while the app
        /// is busy.
        /// </summary>
        private async void OnOpenManualSearch()
        {
            if (_applicationViewModel.IsBusy)
            {
                return;
            }
            using (new Busy(_applicationViewModel))
            {
                PauseScanning();
                await NavigationService.Instance.PushModalAsync("ManualSearchPage", false, true);
            }
        }

        /// <summary>
        /// Sends ManualScanError for manual searches and ScanError otherwise.
        /// </summary>
        private void SendScanError(string errorMessage, ShipmentValidationModel shipmentValidationModel = null, IScanCodeResult scanCodeResult = null, bool manualScan = false)
        {
            MessagingCenter.Send(this, manualScan ? "ManualScanError" : "ScanError", new ScanItemError { ErrorMessage = errorMessage, ShipmentValidationModel = shipmentValidationModel, ScanCodeResult = scanCodeResult });
        }
        

        /// <summary>
        /// Offline, every scan is accepted, with EventPlace taken from a QR code. A null or
        /// server-unavailable result triggers the Server500 message and is passed back. If the
        /// validation service is down, the scan is accepted and flagged. Invalid references get a
        /// default reason, and both invalid and not-allowed results send an error.
        /// </summary>
        private async Task<ShipmentValidationModel> ValidateScanCodeResult(IScanCodeResult scanCodeResult, bool manualScan = false)
        {
            var qrcode = scanCodeResult as ScanBarcodeQR;

            // if not online mode, dirty: set Event-capture-allowed by default to true.
            if (!App.IsOnline)
            {
                return new ShipmentValidationModel
                {
                    EventCaptureAllowed = true,
                    EventPlace = qrcode?.EventPlace,
                    ValidReference = true
                };
            }

            // EventTypeCode is used when set, otherwise ProcessCode.
            var result = await SingletonBase<CaptureEventManager>.Instance.CheckReference(scanCodeResult, CurrentScanConfig.EventTypeCode ?? CurrentScanConfig.ProcessCode);            
            if (result == null || result.IsServerUnavailable)
            {
                MessagingCenter.Send(Application.Current as App, "Server500ExceptionOccured", new Framework.ServerException(result?.ServerException.Message, System.Net.HttpStatusCode.InternalServerError));
                return result;
            }
            if (result.ValidationServiceDown)
            {
                return new ShipmentValidationModel()
                {
                    EventCaptureAllowed = true,
                    EventPlace = qrcode?.EventPlace,
                    ValidReference = true,
                    ValidationServiceDown = true
                };
            }

            if (!result.ValidReference)
            {
                if (string.IsNullOrEmpty(result.Reason))
                {
                    result.Reason = ESPResource.barcodeScannerUnknownBarcode;
                }
                SendScanError(result.Reason, result, scanCodeResult, manualScan);
            }
            else if (CurrentScanConfig.CheckCaptureAllowed && !result.EventCaptureAllowed)
            {
                SendScanError(result.Reason, result, scanCodeResult, manualScan);
            }

            // Runs for invalid references too, so the first checked scan fixes the event type for
            // the rest of the session.
            if (string.IsNullOrEmpty(CurrentScanConfig.EventTypeCode))
            {
                CurrentScanConfig.EventTypeCode = result.EventType;
            }
            return result;
        }

        /// <summary>
        /// Lets a reference that failed validation be used anyway. It changes the passed model so
        /// it is marked invalid but allowed with no reason, records and announces it, and sets
        /// CaptureEventManager.LastResult directly, because the SessionLastResult setter skips
        /// invalid results. A continuous session calls Resume directly, so IsPaused stays true.
        /// </summary>
        public async void ForceInvalidReferenceUsage(ShipmentValidationModel shipmentValidationModel, IScanCodeResult scancodeResult)
        {
            try
            {
                shipmentValidationModel.ValidReference = false;
                shipmentValidationModel.EventCaptureAllowed = true;
                shipmentValidationModel.Reason = null;
                var resultModel = new EventScanResult()
                {
                    ScanResult = scancodeResult,
                    ValidationResult = shipmentValidationModel,
                    SelectedEventType = CurrentScanConfig.EventTypeCode
                };

                _scannedItems.Add(resultModel);

                InvokeItemScanned(resultModel);
                SingletonBase<CaptureEventManager>.Instance.LastResult = resultModel;

                if (IsContinuousScan)
                {
                    _activeScanner.Resume();
                }

                else
                {
                    await StopScanning();
                }
            }
            catch (Exception e)
            {
                SendScanError(e.Message);
            }
        }

        /// <summary>
        /// Reads the last result kept by CaptureEventManager and acts only on a QR code that has an
        /// address. The street, city and country are joined with spaces and opened in the
        /// platform's maps app. Other platforms do nothing, and launcher failures are swallowed by
        /// the inner catch.
        /// </summary>
        public async Task GetDirectionsFromLastScan()
        {
            try
            {
                var qrcode = SingletonBase<CaptureEventManager>.Instance.LastResult?.ScanResult as ScanBarcodeQR;
                if (qrcode?.Adress != null)
                {
                    try
                    {
                        var address = qrcode.Adress.Street + " " + qrcode.Adress.City + " " + qrcode.Adress.Country;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                                // On Android the URI is passed as a string. The UWP and iOS cases
                                // wrap it in a Uri first.
                                await Launcher.TryOpenAsync("geo:0,0?q=" + WebUtility.UrlEncode(address));
                                break;
                            case Device.UWP:
                                await Launcher.TryOpenAsync(new Uri("bingmaps:?where=" + Uri.EscapeDataString(address)));
                                break;
                            case Device.iOS:
                                await Launcher.TryOpenAsync(new Uri("http://maps.apple.com/?q=" + WebUtility.UrlEncode(address)));
                                break;
                        }
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }
    }
}
