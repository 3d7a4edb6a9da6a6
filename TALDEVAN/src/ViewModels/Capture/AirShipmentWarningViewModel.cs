/*
 * Drives a warning page for a scanned air shipment: it chooses an event type, loads or creates the
 * capture event with its pieces, shows which reference and piece fields are still required, and
 * then either goes on scanning or opens piece entry. Init must run first; it fills the navigation
 * item and event types that OnAppearing reads. OnAppearing runs SelectedEventTypeChanged, which
 * fills _currentEvent and the required-field labels. The commands and the back button then use
 * _currentEvent. Resume saves the event and returns control to ScanManager, either resuming
 * continuous scanning or stopping it. _resumeDelay and _activeViewCount coordinate the delayed
 * automatic resume with user actions and the page's visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public class AirShipmentWarningViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved lazily in Init on its first use, then reused for later scans.
        /// </summary>
        private IVibrationService _vibrationService;

        /// <summary>
        /// Set by Init; a null value makes OnAppearing and SelectedEventTypeChanged do nothing.
        /// </summary>
        private NavigationViewModel _currentNavigationItem;

        /// <summary>
        /// Only set when the scan result is a ScanBarcodeSimple; otherwise null, and piece entry
        /// falls back to the event's first piece.
        /// </summary>
        private int? _selectedPieceNumber;
        /// <summary>
        /// Reset to null by Init, so the first SelectedEventTypeChanged after each Init loads or
        /// creates the event again.
        /// </summary>
        private EventSubmitModel _currentEvent;
        /// <summary>
        /// True when SelectedEventTypeChanged had to create the event because no stored one
        /// matched; only then is IsCompleted recomputed.
        /// </summary>
        private bool _isNewEvent;
        /// <summary>
        /// Incremented on appearing and decremented on disappearing; a value above zero means the
        /// page is shown, so Resume may pop it and property changes are handled.
        /// </summary>
        private int _activeViewCount;
        /// <summary>
        /// Milliseconds left before a delayed Resume proceeds; a non-delayed Resume call sets it to
        /// zero to end the countdown.
        /// </summary>
        private int _resumeDelay;

        #region data binding

        private string _title;
        public string Title {
            get { return _title; }
            set { SetPropertyChanged(ref _title, value); }
        }

        private string _shipmentInfos;
        public string ShipmentInfos
        {
            get { return _shipmentInfos; }
            set { SetPropertyChanged(ref _shipmentInfos, value); }
        }

        private string _scanPieceInformations;
        public string ScanPieceInformations {
            get { return _scanPieceInformations; }
            set { SetPropertyChanged(ref _scanPieceInformations, value); }
        }

        private List<EventTypeModel> _eventTypes;
        public List<EventTypeModel> EventTypes {
            get { return _eventTypes; }
            set { SetPropertyChanged(ref _eventTypes, value); }
        }

        private EventTypeModel _selectedEventType;
        public EventTypeModel SelectedEventType {
            get { return _selectedEventType; }
            set {
                // IsEventTypeSelected is computed, so its change is raised by hand here.
                SetPropertyChanged(ref _selectedEventType, value);
                SetPropertyChanged(nameof(IsEventTypeSelected));
            }
        }

        public bool IsEventTypeSelected => _selectedEventType != null;

        private bool _isEventTypeEnabled;
        public bool IsEventTypeEnabled {
            get { return _isEventTypeEnabled; }
            set { SetPropertyChanged(ref _isEventTypeEnabled, value); }
        }

        private bool _isPiecesInfoRequiredVisible;
        public bool IsPiecesInfoRequiredVisible {
            get { return _isPiecesInfoRequiredVisible; }
            set { SetPropertyChanged(ref _isPiecesInfoRequiredVisible, value); SetPropertyChanged(nameof(IsReferenceOrPiecesInfoRequiredVisible)); }
        }

        private bool _isReferenceInfoRequiredVisible;
        public bool IsReferenceInfoRequiredVisible
        {
            get { return _isReferenceInfoRequiredVisible; }
            set { SetPropertyChanged(ref _isReferenceInfoRequiredVisible, value); SetPropertyChanged(nameof(IsReferenceOrPiecesInfoRequiredVisible)); }
        }

        /// <summary>
        /// Each of its two source setters raises a change for this combined flag.
        /// </summary>
        public bool IsReferenceOrPiecesInfoRequiredVisible => IsReferenceInfoRequiredVisible || IsPiecesInfoRequiredVisible;

        private string _lblPiecesInfoRequired;
        public string LblPiecesInfoRequired {
            get { return _lblPiecesInfoRequired; }
            set { SetPropertyChanged(ref _lblPiecesInfoRequired, value); }
        }

        private string _lblReferenceInfoRequired;
        public string LblReferenceInfoRequired {
            get { return _lblReferenceInfoRequired; }
            set { SetPropertyChanged(ref _lblReferenceInfoRequired, value); }
        }

        private string _resumeCommandTitle;
        public string ResumeCommandTitle
        {
            get { return _resumeCommandTitle; }
            set { SetPropertyChanged(ref _resumeCommandTitle, value); }
        }
        #endregion

        #region commands definition
        public Command EnterPieceInformationCommand { get; set; }
        public Command DoItLaterCommand { get; set; }
        public Command ResumeCommand { get; set; }
        #endregion

        /// <summary>
        /// Commands are bound once here; the page data is filled later by Init.
        /// </summary>
        public AirShipmentWarningViewModel()
        {
            //commands
            EnterPieceInformationCommand = new Command(EnterPieceInformationCommandExecuted);
            DoItLaterCommand = new Command(DoItLaterCommandExecuted);
            ResumeCommand = new Command(ResumeCommandExecuted);
        }

        /// <summary>
        /// Init page
        /// </summary>
        /// <returns>The init.</returns>
        /// <param name="navigationItem">Navigation item.</param>
        public async Task Init(NavigationViewModel navigationItem)
        {
            try
            {
                // Clears the previous event so that a reused view model does not keep a stale
                // event from an earlier scan.
                _currentEvent = null;

                if (navigationItem != null)
                {
                    // Both values are read throughout the page; failing here reports the error
                    // through the catch block and rethrows it to the caller.
                    if (navigationItem.ShipmentValidation == null || navigationItem.ScanCodeResult == null)
                    {
                        throw new Exception("ShipmentValidation and ScanResult must be filled");
                    }

                    if (_vibrationService == null)
                    {
                        _vibrationService = DependencyService.Get<IVibrationService>();
                    }

                    // The stored ScanSettingBeep flag picks beep or vibration to signal the
                    // warning.
                    _vibrationService.BeepOrVibrate(await LocalStoreService.Instance.GetRecord<bool>("ScanSettingBeep"));

                    _currentNavigationItem = navigationItem;
                    EventTypes = await EventListService.Instance.GetEventTypes(navigationItem.ScanCodeResult.RefType, navigationItem.ShipmentValidation);
                    // The modal is popped, but execution continues, so the remaining properties
                    // are still set with no event type selected and the picker disabled.
                    if (EventTypes.Count == 0)
                    {
                        AppCenterManager.Report(new NotSupportedException("Something wrong, EventTypes list should never be empty here. Sercer rights problem?"), AppCenterManager.Severity.Critical);
                        await SingletonBase<NavigationService>.Instance.PopModalAsync(true);
                    }

                    // A Secure handling code picks the secure title; every other handling code
                    // gets the generic air title.
                    Title = (navigationItem.ShipmentValidation.Handling == HandlingCode.Secure) ? ESPResource.airViewOrSecureWarningPageAirSecureTitle : ESPResource.airViewOrSecureWarningPageAirViewTitle;
                    ShipmentInfos = navigationItem.ScanCodeResult.ToString();
                    // In continuous scanning the button resumes the scanner; in single scan mode
                    // it only closes the page.
                    ResumeCommandTitle = _currentNavigationItem.IsContinuousScan ? ESPResource.airViewOrSecureWarningPageResumeBtn : ESPResource.close;

                    var scanBarcodeSimple = (navigationItem.ScanCodeResult as ScanBarcodeSimple);
                    _selectedPieceNumber = scanBarcodeSimple?.PieceNumber;

                    // Shows a text meaning unknown piece when the barcode carries no piece number.
                    var pieceNumber = _selectedPieceNumber?.ToString() ?? ESPResource.pieceNumberUnknown;
                    var totalPieces = navigationItem.ShipmentValidation.GetPiecesCount();
                    ScanPieceInformations = string.Format(ESPResource.airViewOrSecureWarningPagePieceLbl, pieceNumber) + " - " + string.Format(ESPResource.airViewOrSecureWarningPageTotalPiecesLbl, totalPieces);

                    // The priority is the event type already stored on the validation, then the
                    // only type when just one exists, then the type matching the navigation item's
                    // EventTypeCode. Example: with types A and B, no stored type and EventTypeCode
                    // B, B is selected. No match gives null.
                    SelectedEventType = (!string.IsNullOrEmpty(navigationItem.ShipmentValidation.EventType))
                                            ? EventTypes.FirstOrDefault(e => e.Key == navigationItem.ShipmentValidation.EventType)
                                            : (EventTypes.Count == 1)
                                                ? EventTypes.FirstOrDefault()
                                                : EventTypes.FirstOrDefault(t => t.Key == navigationItem.EventTypeCode);

                    // With a single event type there is nothing to choose, so the picker is
                    // disabled.
                    IsEventTypeEnabled = EventTypes.Count > 1;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown so that the awaiting caller still sees
                // the failure.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Resume the scanning process according to scan manager and few checking
        /// </summary>
        private async Task Resume(bool withDelay, bool addPieceRequiredToSkipList = false)
        {
            try
            {
                // Does nothing until SelectedEventTypeChanged has produced an event for a selected
                // type.
                if (SelectedEventType != null && _currentEvent != null)
                {
                    // Locks the event type picker so the type cannot change while the event is
                    // being saved and navigation runs.
                    IsEventTypeEnabled = false;
                    //disable some stuffs
                    if (!withDelay && _resumeDelay > 0)
                    {
                        // A non-delayed call that arrives during a countdown only cuts the
                        // countdown short and returns; the waiting call does the saving and
                        // navigation. Example: with 3000 ms left, the button sets 0, and the
                        // delayed call proceeds after its current 250 ms wait.
                        _resumeDelay = 0;
                        return;
                    }
                    else
                    {
                        // A delayed resume waits 4000 ms, which is sixteen 250 ms steps.
                        _resumeDelay = withDelay ? 4000 : 0;
                    }

                    while (_resumeDelay > 0)
                    {
                        await Task.Delay(250); //Sleep 250ms
                        _resumeDelay = _resumeDelay - 250;
                    }

                    // The event is saved before any navigation so that it is in local storage
                    // whichever branch follows.
                    await LocalStoreService.Instance.PutRecord(_currentEvent.GetKey(), _currentEvent);

                    // The modal is popped only while the page is still shown, so a countdown that
                    // ends after the page has disappeared does not pop another page.
                    if (_activeViewCount > 0)
                    {
                        await SingletonBase<NavigationService>.Instance.PopModalAsync(true);
                    }

                    if (_currentNavigationItem.IsContinuousScan)
                    {
                        // Set only by the do-it-later path, which adds this scan result to
                        // ScanManager.AirPieceList before scanning resumes.
                        if (addPieceRequiredToSkipList)
                        {
                            ScanManager.AirPieceList.Add(_currentNavigationItem.ScanCodeResult);
                        }

                        // Scanning restarts, and the same scan is raised again as scanned, this
                        // time with the chosen event type attached.
                        SingletonBase<ScanManager>.Instance.ResumeScanning();
                        var scanEventItem = new CaptureEventManager.EventScanResult()
                        {
                            ScanResult = _currentNavigationItem.ScanCodeResult,
                            ValidationResult = _currentNavigationItem.ShipmentValidation,
                            SelectedEventType = SelectedEventType?.Key
                        };
                        SingletonBase<ScanManager>.Instance.InvokeItemScanned(scanEventItem);
                    }
                    else
                    {
                        // In single scan mode the result, with the chosen type, is left on
                        // CaptureEventManager.LastResult and scanning stops instead of resuming.
                        _currentNavigationItem.ScanManagerResult.SelectedEventType = SelectedEventType?.Key;
                        SingletonBase<CaptureEventManager>.Instance.LastResult = _currentNavigationItem.ScanManagerResult;
                        await SingletonBase<ScanManager>.Instance.StopScanning();
                    } 
                } 
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        #region EventHandlers

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Counted before the early return so that OnDisappearing's decrement stays balanced.
            _activeViewCount++;

            if (_currentNavigationItem?.ShipmentValidation == null)
            {
                return;
            }

            // Selection is repeated here with the same priority as in Init, because the
            // validation's EventType may have been set by piece entry since then.
            if (!string.IsNullOrEmpty(_currentNavigationItem.ShipmentValidation.EventType))
            {
                SelectedEventType = EventTypes.FirstOrDefault(e => e.Key == _currentNavigationItem.ShipmentValidation.EventType);
            }
            else
            {
                SelectedEventType = (EventTypes.Count == 1)
                    ? EventTypes.FirstOrDefault()
                    : EventTypes.FirstOrDefault(t => t.Key == _currentNavigationItem.EventTypeCode);
            }

            // Called directly because the handler is subscribed only on the next line; setting
            // SelectedEventType above therefore does not trigger a second run.
            await SelectedEventTypeChanged();
            // Subscribed on each appearance and removed on each disappearance, so the handler is
            // attached at most once while the page is shown.
            PropertyChanged += OnPropertyChanged;
            // When no piece information is required, the page closes itself after the 4 second
            // countdown unless the user acts first.
            if (SelectedEventType != null && !IsPiecesInfoRequiredVisible)
            {
                IsPiecesInfoRequiredVisible = false;
                await Resume(true, false);
            }
        }

        protected override void OnDisappearing()
        {
            _activeViewCount--;
            PropertyChanged -= OnPropertyChanged;
            base.OnDisappearing();
        }

        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores changes made while the page is not shown, such as the selection made in
            // Init.
            if (_activeViewCount <= 0)
            {
                return;
            }

            if (e.PropertyName == nameof(SelectedEventType))
            {
                await SelectedEventTypeChanged();
            }
        }

        private async void ResumeCommandExecuted(object obj)
        {
            // Resumes at once or, during a countdown, ends it early.
            await Resume(false);
        }

        private async void DoItLaterCommandExecuted(object obj)
        {
            // Both are needed because the pieces and the event are what gets saved.
            if (SelectedEventType == null || _currentEvent == null)
            {
                return;
            }

            // Each piece is saved under its own key before the event is saved and the page
            // resumes.
            foreach (var piece in _currentEvent.Pieces)
            {
                await LocalStoreService.Instance.PutRecord(piece.GetKey(), piece);
            }
            await LocalStoreService.Instance.PutRecord(_currentEvent.GetKey(), _currentEvent);

            // The true argument adds the scan to ScanManager.AirPieceList when scanning is
            // continuous.
            await Resume(false, true);
        }

        private async void EnterPieceInformationCommandExecuted(object obj)
        {
            if (SelectedEventType == null || _currentEvent == null)
            {
                return;
            }

            // Recomputed because the piece state may have changed since SelectedEventTypeChanged;
            // completed means pieces are off or no piece information is missing.
            if (_isNewEvent)
            {
                _currentEvent.IsCompleted = !_currentEvent.PiecesEnabled || !_currentEvent.IsPieceInformationMissing;
            }

            using (new Busy(this))
            {
                // Writing the key to the validation lets a later Init or OnAppearing select the
                // same type again.
                _currentNavigationItem.ShipmentValidation.EventType = SelectedEventType.Key;
                EventPieceModel selectedPiece;
                // The piece matching the scanned number is preselected; with no number the first
                // piece is used, and with no pieces the value is null.
                if (_selectedPieceNumber != null)
                {
                    selectedPiece = _currentEvent.Pieces.FirstOrDefault(p => p.PieceNumber == _selectedPieceNumber);
                }
                else
                {
                    selectedPiece = _currentEvent.Pieces.FirstOrDefault();
                }

                foreach (var piece in _currentEvent.Pieces)
                {
                    await LocalStoreService.Instance.PutRecord(piece.GetKey(), piece);
                }
                await LocalStoreService.Instance.PutRecord(_currentEvent.GetKey(), _currentEvent);

                var isSingleScan = !_currentNavigationItem.IsContinuousScan;

                // The capture event page is pushed only when it is not already in the navigation
                // stack, so it lies beneath the piece page without being duplicated.
                if ((await SingletonBase<NavigationService>.Instance.GetFromNavigationStack("CaptureEventPage") == null))
                {
                    var pageViewModel = new CaptureEventViewModel.NavigationViewModel(_currentEvent)
                    {
                        SourceNavigationPageKey = "AirShipmentWarningPage"
                    };

                    await SingletonBase<NavigationService>.Instance.PushAsync(
                        "CaptureEventPage",
                        pageViewModel,
                        false
                    );
                }

                // The scan is raised to the scan manager with the chosen type before the piece
                // page opens.
                var scanEventItem = new CaptureEventManager.EventScanResult()
                {
                    ScanResult = _currentNavigationItem.ScanCodeResult,
                    ValidationResult = _currentNavigationItem.ShipmentValidation,
                    SelectedEventType = SelectedEventType?.Key
                };

                SingletonBase<ScanManager>.Instance.InvokeItemScanned(scanEventItem);

                // The resume scanning option is shown only in continuous mode.
                var initVm = new EventPieceViewModel.NavigationViewModel()
                {
                    SourceNavigationPageKey = "AirShipmentWarningPage",
                    SelectedEvent = _currentEvent,
                    SelectedPiece = selectedPiece,
                    IsResumeScanningVisible = !isSingleScan
                };

                // In continuous mode this modal is replaced by a modal piece page. In single scan
                // mode scanning stops first, the piece page is pushed onto the normal stack, and
                // then the remaining modal is popped.
                if (!isSingleScan)
                {
                    await SingletonBase<NavigationService>.Instance.PopModalAsync();

                    await SingletonBase<NavigationService>.Instance.PushModalAsync("EventPiecePage", initVm, false);
                }
                else
                {
                    await SingletonBase<ScanManager>.Instance.StopScanning();

                    await SingletonBase<NavigationService>.Instance.PopAsync();

                    await SingletonBase<NavigationService>.Instance.PushAsync("EventPiecePage", initVm, false);

                    await SingletonBase<NavigationService>.Instance.PopModalAsync(); //CaptureEventPageModal
                }
            }
        }

        /// <summary>
        /// Builds the event for the selected type and sets the required-field flags and labels. The
        /// event is loaded or created only while _currentEvent is null; a later type change only
        /// updates EventType on that same event before the mandatory checks run again.
        /// </summary>
        private async Task SelectedEventTypeChanged()
        {
            try
            {
                if (SelectedEventType != null && _currentNavigationItem != null)
                {
                    using (new Busy(this))
                    {
                        if (_currentEvent == null)
                        {
                            _isNewEvent = false;
                            // An event already stored for this scan, event type and validation is
                            // reused and counts as not new.
                            _currentEvent = await EventService.Instance.GetExistingEvent(_currentNavigationItem.ScanCodeResult, SelectedEventType.Key, _currentNavigationItem.ShipmentValidation);

                            if (_currentEvent == null)
                            {
                                _isNewEvent = true;
                                _currentEvent = SingletonBase<CaptureEventManager>.Instance.GetNewEvent(_currentNavigationItem.ScanCodeResult, _currentNavigationItem.ShipmentValidation, false);
                                // The new event takes the submit group id of the first event in
                                // the capture list, so they are submitted together; with an empty
                                // list a fresh Guid starts a new group.
                                var current = SingletonBase<ViewModelLocator>.Instance.CaptureEventViewModel.AllEventItems.FirstOrDefault();
                                _currentEvent.EventsSubmitGroupId = current?.EventsSubmitGroupId ?? Guid.NewGuid();
                            }

                            // Pieces are added only when the validation knows the total piece
                            // count.
                            if (_currentNavigationItem.ShipmentValidation.TotalPieces != null)
                            {
                                // An event with no pieces gets one piece per expected piece.
                                // Example: TotalPieces 3 gives pieces numbered 1, 2 and 3.
                                if (!_currentEvent.Pieces.Any())
                                {
                                    for (var i = 0; i < _currentNavigationItem.ShipmentValidation.TotalPieces; i++)
                                    {
                                        _currentEvent.TryAddPiece(_currentNavigationItem.ScanCodeResult).PieceNumber = i + 1;
                                    }
                                }
                                else
                                {
                                    // For an event that already has pieces, the scanned piece is
                                    // added, and it is numbered one past the piece count only when
                                    // it has no number.
                                    var piece = _currentEvent.TryAddPiece(_currentNavigationItem.ScanCodeResult);
                                    if (piece.PieceNumber == null)
                                    {
                                        piece.PieceNumber = _currentEvent.Pieces.Count() + 1;
                                    }
                                }
                            }
                        }

                        _currentEvent.EventType = SelectedEventType.Key;

                        // Runs the mandatory checks before IsPieceInformationMissing and
                        // IsReferenceInformationMissing are read below.
                        SingletonBase<EventFieldsManager>.Instance.CheckAllMandatories(_currentEvent);
                        if (_currentEvent.IsPieceInformationMissing)
                        {
                            _currentEvent.PiecesEnabled = true;
                        }

                        // Reused by the field checks below so that the mandatory field list is
                        // built only once.
                        var mandatories = SingletonBase<EventFieldsManager>.Instance.GetAllMandatoryFields(_currentEvent);

                        // PieceRequiredAutoClose hides both required-information notices even when
                        // information is missing.
                        IsReferenceInfoRequiredVisible = _currentEvent.IsReferenceInformationMissing && !_currentNavigationItem.PieceRequiredAutoClose;
                        var toShowRefInformationHeader = new List<string>();
                        // Each reference field is listed when its CheckMandatory result, taken as
                        // an int, is above zero or when it is in the mandatory list; the Driver
                        // field appears under the identification label.
                        if ((int)SingletonBase<EventFieldsManager>.Instance.CheckMandatory(_currentEvent, EventSubmitModel.FieldName.SignedBy) > 0 || mandatories.Any(m => m.FieldName == EventSubmitModel.FieldName.SignedBy))
                        {
                            toShowRefInformationHeader.Add(ESPResource.airViewOrSecureWarningPageSignedBy);
                        }
                        if ((int)SingletonBase<EventFieldsManager>.Instance.CheckMandatory(_currentEvent, EventSubmitModel.FieldName.GPS) > 0 || mandatories.Any(m => m.FieldName == EventSubmitModel.FieldName.GPS))
                        {
                            toShowRefInformationHeader.Add(ESPResource.airViewOrSecureWarningPageGPS);
                        }
                        if ((int)SingletonBase<EventFieldsManager>.Instance.CheckMandatory(_currentEvent, EventSubmitModel.FieldName.Driver) > 0 || mandatories.Any(m => m.FieldName == EventSubmitModel.FieldName.Driver))
                        {
                            toShowRefInformationHeader.Add(ESPResource.airViewOrSecureWarningPageIdentification);
                        }
                        // Example: when signed-by and GPS are required, the label is those two
                        // texts joined with a comma and a space.
                        LblReferenceInfoRequired = string.Join(", ", toShowRefInformationHeader.ToArray());

                        // Setting this flag also refreshes the combined visibility flag that
                        // OnAppearing and the back button logic depend on.
                        IsPiecesInfoRequiredVisible = _currentEvent.IsPieceInformationMissing && !_currentNavigationItem.PieceRequiredAutoClose;
                        var toShowPieceInformationHeader = new List<string>();
                        // The required photo count is the Amount of the Picture mandatory field,
                        // or 0 when that field is not mandatory, which leaves the photo text out.
                        int requiredPictureCount = SingletonBase<EventFieldsManager>.Instance.GetMandatoryFieldOrNull(_currentEvent, "Picture")?.Amount ?? 0;
                        if (requiredPictureCount > 0)
                        {
                            toShowPieceInformationHeader.Add(string.Format(ESPResource.airViewOrSecureWarningPageXPhoto, requiredPictureCount));
                        }
                        // Weight is matched by the EventPieceModel property name.
                        if (mandatories.Any(m => m.FieldName == nameof(EventPieceModel.Weight)))
                        {
                            toShowPieceInformationHeader.Add(ESPResource.airViewOrSecureWarningPageWeight);
                        }
                        LblPiecesInfoRequired = string.Join(", ", toShowPieceInformationHeader.ToArray());

                        // A loaded event keeps its stored completion state; only a new event gets
                        // one here.
                        if (_isNewEvent)
                        {
                            _currentEvent.IsCompleted = !_currentEvent.PiecesEnabled || !_currentEvent.IsPieceInformationMissing;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// While piece information is required, back acts like do it later, saving the pieces and
        /// adding the scan to AirPieceList; otherwise it resumes at once.
        /// </summary>
        protected override async void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            if (IsPiecesInfoRequiredVisible)
            {
                DoItLaterCommandExecuted(null);
            }
            else
            {
                await Resume(false);
            }            
        }

        #endregion

        #region model

        /// <summary>
        /// Carries one scan into the page; Init requires both the scan result and the validation to
        /// be present.
        /// </summary>
        public class NavigationViewModel
        {
            public CaptureEventManager.EventScanResult ScanManagerResult { get; set; }
            /// <summary>
            /// Both this and ShipmentValidation are read through ScanManagerResult, so it must be
            /// set before either is used.
            /// </summary>
            public IScanCodeResult ScanCodeResult => ScanManagerResult.ScanResult;
            public ShipmentValidationModel ShipmentValidation => ScanManagerResult.ValidationResult;
            public bool IsContinuousScan { get; set; }
            public string EventTypeCode { get; set; }
            /// <summary>
            /// When true, the required-information notices stay hidden and OnAppearing's automatic
            /// resume is not blocked by missing pieces.
            /// </summary>
            public bool PieceRequiredAutoClose { get; set; }
        }
        #endregion
    }
}
