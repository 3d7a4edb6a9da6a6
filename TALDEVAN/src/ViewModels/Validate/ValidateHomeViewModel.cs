/*
 * Starts a single Code128 scan and, for each result, stores it as a new ScanBarcodeSimple in
 * ValidateEventManager.Instance.LastResult and opens LabelValidationPage, whose view model reads
 * that shared value. Failures in the callback are reported through MessagingCenter.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Validate
{
    public class ValidateHomeViewModel : BaseViewModel
    {
        #region Members

        private string _items2Submit;

        private bool _hasLastScan;
        private string _LblErrorCheckReference;
        #endregion

        #region Properties

        public string Items2Submit
        {
            get
            {
                return _items2Submit;
            }
            set
            {
                SetPropertyChanged(ref _items2Submit, value);
            }
        }

        public bool HasLastScan
        {
            get
            {
                return _hasLastScan;
            }
            set
            {
                SetPropertyChanged(ref _hasLastScan, value);
            }
        }

        public string LblErrorCheckReference
        {
            get
            {
                return _LblErrorCheckReference;
            }
            set
            {
                SetPropertyChanged(ref _LblErrorCheckReference, value);
            }
        }
        #endregion

        #region Command
        #endregion

        #region Constructor

        #endregion

        #region Methods

        /// <summary>
        ///     Opens the integrated scanner and wait for results
        /// </summary>
        public void ScanBarcode()
        {

            // The busy flag blocks repeated taps from opening several scanners; it is released by
            // ReleaseIsBusyAfterDelay rather than by the callback, so it does not wait for the
            // scan to finish.
            if (IsBusy)
                return;
            IsBusy = true;
            ScanManager.Instance.BeginSingleScanning(OnScanningCompleted, null, BarCodeType.Code128);
            ReleaseIsBusyAfterDelay(1000);
        }

        /// <summary>
        ///     Callback for scanner
        /// </summary>
        /// <param name="scanResult">Result of the scanner</param>
        private async void OnScanningCompleted(BarcodeScannerResultModel scanResult)
        {
            try
            {
                // A new object per scan lets LabelValidationViewModel's reference check treat
                // every scan as new, even of the same label.
                ValidateEventManager.Instance.LastResult = new ScanBarcodeSimple()
                {
                    RefNumber = scanResult.Data,
                    BarCodeType = scanResult.Symbology
                };

                await NavigationService.Instance.PushAsync("LabelValidationPage", false);
            }
            catch (Exception exception)
            {
                // The callback is async void, so exceptions must be caught here; they are sent
                // under "ExceptionOccurred" rather than to AsyncErrorHandler.
                MessagingCenter.Send(exception, "ExceptionOccurred");
            }
        }

        #endregion
    }
}
