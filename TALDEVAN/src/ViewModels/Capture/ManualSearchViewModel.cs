/*
 * View model for a modal where the user types a reference number and picks a reference type to
 * find an event by hand instead of scanning it. Init loads the reference types, filters them by
 * whether the view was opened from the scanner, and restores the last chosen type from local
 * storage. ManualSearch hands the number and type key to ScanManager and closes the modal when the
 * result passes its checks. The last result is kept so that ForceReferenceClicked can push an
 * invalid reference through afterwards. Error text arrives through MessagingCenter.
 */
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public class ManualSearchViewModel : BaseViewModel
    {
        /// <summary>
        /// Result of the latest ManualSearch; ForceReferenceClicked reads it and then clears it.
        /// </summary>
        private CaptureEventManager.EventScanResult _manualSearchResult;

        private bool _isFromScanner;
        private List<ReferenceTypeModel> _referenceTypes;
        private ReferenceTypeModel _selectedReferenceType;

        private string _referenceNumber;

        private string _lblErrorCheckReference;
        private bool _isReferenceInvalid;

        public bool IsFromScanner
        {
            get { return _isFromScanner; }
            set { SetPropertyChanged(ref _isFromScanner, value); }
        }

        public List<ReferenceTypeModel> ReferenceTypes
        {
            get => _referenceTypes;
            set => SetPropertyChanged(ref _referenceTypes, value);
        }

        public ReferenceTypeModel SelectedReferenceType
        {
            get => _selectedReferenceType;
            set
            {
                // The key is stored only when the value changes and is not null, so choosing null
                // leaves the previously stored key in place.
                if (SetPropertyChanged(ref _selectedReferenceType, value))
                {
                    if (value != null)
                        LocalStoreService.Instance.PutRecord("SelectedReferenceType", value.Key);
                }
            }
        }

        public string ReferenceNumber
        {
            get => _referenceNumber;
            set
            {
                SetPropertyChanged(ref _referenceNumber, value);
                // The error label is cleared on every assignment, even one that leaves the number
                // unchanged.
                LblErrorCheckReference = null;
            }
        }

        public string LblErrorCheckReference
        {
            get => _lblErrorCheckReference;
            set => SetPropertyChanged(ref _lblErrorCheckReference, value);
        }

        public bool IsReferenceInvalid
        {
            get => _isReferenceInvalid;
            set => SetPropertyChanged(ref _isReferenceInvalid, value);
        }

        public ManualSearchViewModel()
        {
            MessagingCenter.Subscribe<ScanManager, ScanManager.ScanItemError>(
                this,
                "ManualScanError",
                OnManualScanError
            );
        }

        public async Task Init(object parameter = null)
        {
            // A null or false parameter means the view came from the scanner; Init(true) sets
            // IsFromScanner to false.
            IsFromScanner = !((bool?)parameter ?? false);

            var result = await EventListService.Instance.GetReferenceTypes();

            await Task.Yield();

            var list = result.Where(p => p.Key != null).ToList();

            if (IsFromScanner)
            {
                // With an external reference type configured, only EXT entries remain; otherwise
                // the first EXT entry is dropped, so HBN, EXT becomes HBN.
                if (ScanManager.Instance.CurrentScanConfig.ExternReferenceType)
                    list.RemoveAll(r => r.Key != "EXT");
                else
                {
                    var ext = list.FirstOrDefault(r => r.Key == "EXT");
                    if (ext != null)
                        list.Remove(ext);
                }
            }

            ReferenceTypes = list;

            await Task.Delay(500);

            if (ReferenceTypes != null && ReferenceTypes.Any())
            {
                var selectedRefType = await LocalStoreService.Instance.GetRecordOrDefault<string>("SelectedReferenceType");

                // HBN is the default; if no loaded type has the key, SelectedReferenceType becomes
                // null.
                if (String.IsNullOrEmpty(selectedRefType))
                    selectedRefType = "HBN";

                SelectedReferenceType = ReferenceTypes?.FirstOrDefault(t => t.Key == selectedRefType);
            }

            IsReferenceInvalid = false;
            LblErrorCheckReference = null;
            ReferenceNumber = null;
        }

        public async Task ManualSearch()
        {
            _manualSearchResult = await ScanManager.Instance.ExecuteManualSearch(
                ReferenceNumber,
                SelectedReferenceType?.Key
            );

            // A null result does not count as invalid, but the check below then keeps the modal
            // open.
            IsReferenceInvalid = _manualSearchResult?.IsValidReference == false;

            if (!IsReferenceInvalid)
            {
                // The modal closes when a result exists and the capture check is off or capture is
                // allowed; scanning stops unless it is continuous.
                if (_manualSearchResult != null && 
                    (!ScanManager.Instance.CurrentScanConfig.CheckCaptureAllowed || _manualSearchResult.IsEventCaptureAllowed))
                {
                    await NavigationService.Instance.PopModalAsync();

                    if (!ScanManager.Instance.IsContinuousScan)
                        await ScanManager.Instance.StopScanning();
                }
            }
        }

        public async Task ForceReferenceClicked()
        {
            try
            {
                if (_manualSearchResult != null)
                {
                    ScanManager.Instance.ForceInvalidReferenceUsage(
                        _manualSearchResult.ValidationResult,
                        _manualSearchResult.ScanResult
                    );

                    await NavigationService.Instance.PopModalAsync();
                }

                // Cleared even when nothing was forced, so a repeat click does nothing until the
                // next search.
                _manualSearchResult = null;
            }
            catch (Exception ex)
            {
                // Failures are reported as warnings and not rethrown, so the modal stays open.
                AppCenterManager.Report(ex, AppCenterManager.Severity.Warning);
            }
        }

        void OnManualScanError(ScanManager arg1, ScanManager.ScanItemError error)
        {
            // Messages that arrive while the manual search view is not active are ignored.
            if (!ScanManager.Instance.IsManualSearchViewActive)
                return;

            LblErrorCheckReference = error.ErrorMessage;
        }

        protected override void OnBackButtonPressed()
        {
            // Scanning resumes before the base back handling runs.
            ScanManager.Instance.ResumeScanning();
            base.OnBackButtonPressed();
        }
    }
}
