/*
 * Backs the screen shown after a scan, built on the last result held by the CaptureEventManager
 * singleton. Load turns that result into display text and visibility flags, and the two commands
 * send the user on to event process selection or to event capture. The result is read from the
 * singleton on every access, so Load must run before the flags mean anything. Direction and
 * shipment visibility also depend on IsOnline, which network changes update.
 */
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Scanning
{
    public class ChooseScanActionViewModel : BaseViewModel
    {
        public ChooseScanActionViewModel()
        {
            SelectEventCommand = new Command(SelectEventCommandExecuted);
            CaptureEventCommand = new Command(CaptureEventCommandExecuted);
        }

        private string _referenceNumber;

        private bool _showDirection;

        private bool _showShipment;

        private bool _isBtnSelectEventVisible;

        /// <summary>
        /// Re-read from the singleton on every access rather than cached, so the commands act on
        /// whatever LastResult holds when they run, not necessarily the result Load used.
        /// </summary>
        private CaptureEventManager.EventScanResult _eventScanResult
            => SingletonBase<CaptureEventManager>.Instance.LastResult;

        public string ReferenceNumber
        {
            get => _referenceNumber;
            set => SetPropertyChanged(ref _referenceNumber, value);
        }

        public bool ShowDirection
        {
            // Both the stored flag and IsOnline must be true; OnNetworkChangedOccurred re-raises
            // this property so bindings recompute when connectivity changes.
            get => _showDirection && IsOnline;
            set => SetPropertyChanged(ref _showDirection, value);
        }

        public bool ShowShipment
        {
            get => _showShipment && IsOnline;
            set => SetPropertyChanged(ref _showShipment, value);
        }

        /// <summary>
        /// False when there is no scan result yet, or when the result has no ValidationResult.
        /// </summary>
        public bool AllowEventCapture => _eventScanResult?.ValidationResult != null && _eventScanResult.ValidationResult.EventCaptureAllowed;

        /// <summary>
        /// Null when there is no result or no validation; otherwise the validation's Reason,
        /// whether or not capture is allowed.
        /// </summary>
        public string LblEventCaptureNotAllowedReason => _eventScanResult?.ValidationResult?.Reason;

        public bool IsBtnSelectEventVisible
        {
            get => _isBtnSelectEventVisible;
            set => SetPropertyChanged(ref _isBtnSelectEventVisible, value);
        }

        public Command SelectEventCommand { get; set; }

        public Command CaptureEventCommand { get; set; }

        public void Load()
        {
            // With no scan result, Load returns before setting anything, so every property keeps
            // its previous value.
            if (_eventScanResult?.ScanResult == null)
            {
                return;
            }

            var scanResult = _eventScanResult.ScanResult;
            // For example, RefType "X" and RefNumber "123" give "X / 123".
            ReferenceNumber = scanResult.RefType + " / " + scanResult.RefNumber;

            // Only a QR scan whose Adress is non-null shows direction; other scan types always
            // hide it.
            ShowDirection = scanResult is ScanBarcodeQR scanQR && scanQR.Adress != null;

            var validation = _eventScanResult.ValidationResult;
            // Without validation, ShowShipment and IsBtnSelectEventVisible keep their earlier
            // values and AllowEventCapture is not re-notified.
            if (validation == null)
            {
                return;
            }

            ShowShipment = validation.ValidReference && scanResult.RefType != "EXT";
            // Visible for two or more process codes, or for exactly one code with more than one
            // step; a single code with one step, an empty list or a null list hides it.
            IsBtnSelectEventVisible = validation.ProcessCodesList != null &&
                                      (validation.ProcessCodesList.Count > 1 ||
                                       validation.ProcessCodesList.Count == 1 && validation.ProcessCodesList[0].Steps.Count > 1);

            // AllowEventCapture has no setter to raise its own notification, so it is raised here
            // once a new result is loaded.
            SetPropertyChanged(nameof(AllowEventCapture));
        }

        private async void SelectEventCommandExecuted(object obj)
        {
            // Requires LastResult and its ValidationResult to be non-null when the command runs.
            if (_eventScanResult.ValidationResult.ProcessCodesList == null)
            {
                return;
            }

            // The shared selection view model is filled before the page is pushed, so the page
            // finds the list already loaded.
            await SingletonBase<ViewModelLocator>.Instance.EventProcessSelectionViewModel.LoadEventProcessList(_eventScanResult);
            await NavigationService.Instance.PushAsync("EventProcessSelectionPage", true);
        }

        private async void CaptureEventCommandExecuted(object obj)
        {
            // Clears EventType on the shared result object itself, so every holder of LastResult
            // sees it cleared before capture starts.
            _eventScanResult.ValidationResult.EventType = null;
            if (_eventScanResult.ValidationResult.IsContainerSelectionEnabled)
            {
                // When container selection is enabled, the result goes to that page along with
                // this page's key as the source.
                await NavigationService.Instance.PushAsync(new NavigationItem("ChooseScanActionPage", "ContainerSelectionPage", _eventScanResult), true);
            }
            else
            {
                // Otherwise the result is wrapped in a navigation model that records this page as
                // the source.
                var vm = new CaptureEventViewModel.NavigationViewModel(_eventScanResult)
                         {
                             SourceNavigationPageKey = "ChooseScanActionPage",
                         };

                await NavigationService.Instance.PushAsync("CaptureEventPage", vm, true);
            }
        }

        protected override void OnNetworkChangedOccurred(App app, bool isConnected)
        {
            IsOnline = isConnected;
            SetPropertyChanged(nameof(ShowDirection));
            SetPropertyChanged(nameof(ShowShipment));
        }
    }
}
