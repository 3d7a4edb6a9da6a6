/*
 * Shows scan errors one at a time on a modal page and holds later ones in a queue until the user
 * deals with the current one. Errors arrive through MessagingCenter from ScanManager. The first
 * one pauses scanning and opens the page, while further ones only join the queue. Resuming,
 * forcing an invalid reference or going back consumes the current error, and CheckNoErrorInQueue
 * either reports the queue empty or switches the page to the next error. The queue is cleared when
 * a new scan session starts or scanning is stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Scanning
{
    public class ErrorScanningViewModel : BaseViewModel
    {
        /// <summary>
        /// The error now on screen; it stays in the queue until the user acts on it.
        /// </summary>
        private ScanManager.ScanItemError _currentError;
        private string _reference;
        private string _errorMessage;
        private string _innerErrorMessage;
        private bool _isReferenceInvalid;


        public string Reference
        {
            get => _reference;
            set => SetPropertyChanged(ref _reference, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetPropertyChanged(ref _errorMessage, value);
        }

        public string InnerErrorMessage
        {
            get => _innerErrorMessage;
            set => SetPropertyChanged(ref _innerErrorMessage, value);
        }

        public bool IsReferenceInvalid
        {
            get => _isReferenceInvalid;
            set => SetPropertyChanged(ref _isReferenceInvalid, value);
        }

        /// <summary>
        /// Pending errors in arrival order; the first entry is the one on screen, so a count above
        /// one means the page is already open.
        /// </summary>
        private List<ScanManager.ScanItemError> _errorsQueue = new List<ScanManager.ScanItemError>();

        public ErrorScanningViewModel()
        {
            // A new session discards errors left over from the previous one.
            MessagingCenter.Subscribe<ScanManager>(this, MessageKeys.ScanStartNewSession, o => { _errorsQueue.Clear(); });
            MessagingCenter.Subscribe<ScanManager, ScanManager.ScanItemError>(this, MessageKeys.ScanError, OnScanError);
        }

        private async void OnScanError(ScanManager sender, ScanManager.ScanItemError error)
        {
            // Reset before the early returns while no error is on screen, so a rejected error
            // still clears the invalid-reference flag bound to the page.
            if(!_errorsQueue.Any())
                IsReferenceInvalid = false;
            // Errors raised while the manual search view is active are dropped without being
            // queued or shown.
            if(sender.IsManualSearchViewActive)
                return;
            _errorsQueue.Add(error);
            // Only the first error opens the page; later ones wait until CheckNoErrorInQueue
            // reaches them.
            if(_errorsQueue.Count > 1)
                return;
            _currentError = error;
            IScanCodeResult scanCodeResult = error.ScanCodeResult;
            Reference = scanCodeResult != null ? $"{scanCodeResult.RefType} - {scanCodeResult.RefNumber}" : null;
            ErrorMessage = error.ErrorMessage;
            // True only when a validation model is present and reports the reference as not valid;
            // a missing model leaves it false.
            IsReferenceInvalid = error.ShipmentValidationModel?.ValidReference == false;
            // Scanning stays paused while the error page is shown, until ResumeScanning or the
            // back button resumes it.
            ScanManager.Instance.PauseScanning();
            await NavigationService.Instance.PushModalAsync("ErrorScanningScanningPage", false);
        }

        public async Task StopScan()
        {
            try
            {
                _errorsQueue.Clear();
                await ScanManager.Instance.StopScanning();
                await NavigationService.Instance.PopModalAsync();
            }
            catch (Exception exception)
            {
                AppCenterManager.Report(exception, AppCenterManager.Severity.Warning);
            }
        }

        public async Task ResumeScanning()
        {
            try
            {
                // Scanning stays paused when another queued error has just been put on screen.
                if(!await CheckNoErrorInQueue())
                    return;
                await NavigationService.Instance.PopModalAsync();
                ScanManager.Instance.ResumeScanning();
            }
            catch (Exception exception)
            {
                AppCenterManager.Report(exception);
            }
        }

        protected override void OnBackButtonPressed()
        {
            // The shown error and any others still queued are dropped while scanning resumes.
            _errorsQueue.Clear();
            ScanManager.Instance.ResumeScanning();
            base.OnBackButtonPressed();
        }

        public async Task<bool> CheckNoErrorInQueue()
        {
            try
            {
                // Drops the error the user just handled; with errors A and B queued, removing A
                // leaves B, which becomes current and is shown, and false is returned.
                _errorsQueue.Remove(_currentError);
                if(!_errorsQueue.Any())
                    return true;
                _currentError = _errorsQueue.FirstOrDefault();
                // The page is closed and opened again so that it shows the next error's details.
                await NavigationService.Instance.PopModalAsync();
                IScanCodeResult scanCodeResult = _currentError.ScanCodeResult;
                Reference = scanCodeResult != null ? $"{scanCodeResult.RefType} - {scanCodeResult.RefNumber}" : null;
                ErrorMessage = _currentError.ErrorMessage;
                IsReferenceInvalid = _currentError.ShipmentValidationModel?.ValidReference == false;
                await NavigationService.Instance.PushModalAsync("ErrorScanningScanningPage", false);
                return false;
            }
            catch (Exception exception)
            {
                AppCenterManager.Report(exception);
            }

            // A failure counts as errors remaining, so callers neither close the page nor resume
            // scanning.
            return false;
        }

        public async Task ForceReferenceUsage()
        {
            _errorsQueue.Remove(_currentError);
            // The current error's validation model and scan result are passed on so the invalid
            // reference is accepted.
            ScanManager.Instance.ForceInvalidReferenceUsage(_currentError.ShipmentValidationModel, _currentError.ScanCodeResult);
            // CheckNoErrorInQueue leaves the page open when the queue is empty, so the page is
            // closed here.
            if(await CheckNoErrorInQueue())
                await NavigationService.Instance.PopModalAsync();
        }
    }
}
