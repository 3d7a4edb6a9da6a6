/*
 * Drives the capture home screen. Init fetches reference types from EventListService and reads the
 * user's authentication claims, which decide which buttons show and what they say. A scan starts
 * from ScanBarcodeCommand or EnterManually. Both pass OnScanningCompleted to ScanManager as the
 * callback, block repeat starts with IsBusy, and clear IsBusy through ReleaseIsBusyAfterDelay.
 * OnScanningCompleted reads the first result, sets or clears the error label and opens
 * ChooseScanActionPage. The two bool-driven buttons stay hidden until Init has run, because their
 * fields start as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Pages;
using TALDEVAN.Pages.Capture;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// The constructor subscribes OnScanningCompleted to this event, so results raised through
        /// it take the same error-label and navigation path as camera or manual scans.
        /// </summary>
        public event Action<List<CaptureEventManager.EventScanResult>> ManualItemScanned;

        #region ObservedProperty

        private ListReferenceTypesModel _referenceTypes;
        private string _referenceNumber;
        private string _referenceType;
        private bool _hasLastScan;
        private ReferenceTypeModel _selectedReferenceType;
        private string _lblErrorCheckReference;
        private string _btnScanBarcode;
        private bool _isBtnScanNonDravarioBarcodeVisible;
        private bool _isBtnSelectEventVisible;
        private bool _isBtnCheckEventCompletenessVisible;
        private string _btnCheckEventCompletenessText;

        public ListReferenceTypesModel ReferenceTypes
        {
            get { return _referenceTypes; }
            set { SetPropertyChanged(ref _referenceTypes, value, false); }
        }
        public string ReferenceNumber
        {
            get { return _referenceNumber; }
            set { SetPropertyChanged(ref _referenceNumber, value, false); }
        }
        public string ReferenceType
        {
            get { return _referenceType; }
            set { SetPropertyChanged(ref _referenceType, value, false); }
        }
        public bool HasLastScan
        {
            get { return _hasLastScan; }
            set { SetPropertyChanged(ref _hasLastScan, value, false); }
        }
        public ReferenceTypeModel SelectedReferenceType 
        {
            get { return _selectedReferenceType; }
            set {  SetPropertyChanged(ref _selectedReferenceType, value, false); }
        }
        public string LblErrorCheckReference
        {
            get { return _lblErrorCheckReference; }
            set { SetPropertyChanged(ref _lblErrorCheckReference, value, false); }
        }
        public string BtnScanBarcode
        {
            get { return _btnScanBarcode; }
            set { SetPropertyChanged(ref _btnScanBarcode, value, false); }
        }
        public bool IsBtnScanNonDravarioBarcodeVisible
        {
            get { return _isBtnScanNonDravarioBarcodeVisible; }
            set { SetPropertyChanged(ref _isBtnScanNonDravarioBarcodeVisible, value, false); }
        }
        public bool IsBtnSelectEventVisible
        {
            get { return _isBtnSelectEventVisible; }
            set { SetPropertyChanged(ref _isBtnSelectEventVisible, value, false); }
        }
        public bool IsBtnCheckEventCompletenessVisible
        {
            get { return _isBtnCheckEventCompletenessVisible; }
            set { SetPropertyChanged(ref _isBtnCheckEventCompletenessVisible, value, false); }
        }
        public string BtnCheckEventCompletenessText
        {
            get { return _btnCheckEventCompletenessText; }
            set { SetPropertyChanged(ref _btnCheckEventCompletenessText, value, false); }
        }

        #endregion

        #region Commands

        public Command ScanBarcodeCommand { get; set; }
        public Command SelectEventCommand { get; set; }
        public Command CheckEventCompletenessCommand { get; set; }

        #endregion

        public HomeViewModel()
        {
            // Hooked here so the handler is in place before anything can raise ManualItemScanned.
            ManualItemScanned += OnScanningCompleted;

            ScanBarcodeCommand = new Command(ScanBarcodeExecuted);
            SelectEventCommand = new Command(SelectEventExecuted);
            CheckEventCompletenessCommand = new Command(CheckEventCompletenessExecuted);
        }

        #region Methods

        public async Task Init()
        {
            try
            {
                // The result can be null, which the next check handles. On null or an empty list,
                // SelectedReferenceType, the button label and the non-Dravario flag keep their
                // earlier values.
                ReferenceTypes = await EventListService.Instance.GetReferenceTypes();

                if (ReferenceTypes != null && ReferenceTypes.Any())
                {
                    // The first reference type the server returns becomes the default selection.
                    SelectedReferenceType = ReferenceTypes?.FirstOrDefault();
                    // The non-Dravario scan button appears only when the server lists a reference
                    // type with key "EXT", and the main scan button's label changes to match.
                    IsBtnScanNonDravarioBarcodeVisible = ReferenceTypes.Any(r => r.Key == "EXT");
                    BtnScanBarcode = IsBtnScanNonDravarioBarcodeVisible
                        ? ESPResource.getShipmentPageBtnScanDravario
                        : ESPResource.getShipmentPageBtnScan;
                }

                // The match is on ClaimValue, not the claim type. Any claim whose value is
                // "ProcessDrivenEnabled" shows the select-event button.
                IsBtnSelectEventVisible =
                    AuthenticationService.Instance.Claims.Any(c => c.ClaimValue == "ProcessDrivenEnabled");

                var eventProcCheckClaim =
                    AuthenticationService.Instance.Claims.FirstOrDefault(c => c.ClaimValue == "Proc_Check");

                // The label comes from the static resource property "Event_Proc_Check" via
                // reflection. If that property is missing, GetProperty returns null and the label
                // becomes null instead of throwing. Without the claim the label is null as well.
                BtnCheckEventCompletenessText = eventProcCheckClaim == null
                    ? null
                    : typeof(ESPResource).GetProperty("Event_Proc_Check")?.GetValue(null, null)?.ToString();

                IsBtnCheckEventCompletenessVisible = eventProcCheckClaim != null;

                // IsOnline is not assigned here. Raising its change lets bindings re-read it once
                // Init finishes.
                SetPropertyChanged("IsOnline");
                SetPropertyChanged("BtnCheckEventCompletenessText");
            }
            catch (Exception exception)
            {
                // Any failure, including the reference-type fetch, ends up here. Properties
                // assigned before the exception keep their new values, and later ones stay
                // unchanged.
                AsyncErrorHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// A parameter whose text is "EXT" scans external references. Null or any other value runs
        /// the default scan with air-shipment checking turned off.
        /// </summary>
        public void ScanBarcodeExecuted(object parameter)
        {
            if (IsBusy)
            {
                return;
            }

            // Set before scanning starts, so a second tap arriving before the delayed release is
            // ignored by the guard above.
            IsBusy = true;

            ScanManager.Instance.BeginEventSingleScanning(
                OnScanningCompleted,
                new ScanManager.ScanConfig
                {
                    CheckAirShipment = false,
                    ExternReferenceType = parameter?.ToString() == "EXT"
                });
            // IsBusy is released on a delay after the call returns, not when OnScanningCompleted
            // runs.
            ReleaseIsBusyAfterDelay();
        }

        private async void SelectEventExecuted(object obj)
        {
            // The process list is loaded with a null argument before navigating, so the selection
            // page opens with its data already in place.
            await ViewModelLocator.Instance.EventProcessSelectionViewModel.LoadEventProcessList(null);
            await NavigationService.Instance.PushAsync(nameof(EventProcessSelectionPage));
        }

        private async void CheckEventCompletenessExecuted(object obj)
        {
            await NavigationService.Instance.PushAsync(nameof(CheckEventsCompletenessPage));
        }

        public async Task EnterManually()
        {
            try
            {
                // The check sits inside the try block, so the early return also skips the handler.
                // If BeginManual throws, the handler below clears IsBusy.
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                // The manual flow is awaited. The delayed release therefore starts only after
                // BeginManual completes.
                await ScanManager.Instance.BeginManual(OnScanningCompleted);

                ReleaseIsBusyAfterDelay();
            }
            catch (Exception exception)
            {
                IsBusy = false;
                AsyncErrorHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Declared async void so it fits the Action callback that ScanManager and
        /// ManualItemScanned expect. An empty list returns at once, leaving the label unchanged and
        /// skipping navigation.
        /// </summary>
        public async void OnScanningCompleted(List<CaptureEventManager.EventScanResult> scannedItems)
        {
            if (scannedItems.Count == 0)
            {
                return;
            }
           
            // Only the first result is used. Any further items in the list are ignored here.
            var scannedItem = scannedItems[0];
            // A valid reference clears any earlier error text, and an invalid one shows its
            // ErrorMessage. The label is set before the page is pushed, so it is current when
            // ChooseScanActionPage appears.
            LblErrorCheckReference = scannedItem.IsValidReference ? null : scannedItem.ErrorMessage;
            
            await NavigationService.Instance.PushAsync(nameof(ChooseScanActionPage));
        }

        #endregion
    }
}
