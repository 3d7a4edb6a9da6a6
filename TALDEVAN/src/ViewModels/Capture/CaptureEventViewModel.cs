/*
 * Drives the event capture form. It gathers one group of reference events, either from existing
 * records or from fresh scans, and shows a single shared set of form values for them: event type,
 * date and time, remark, signer, GPS position, and signature and person photos. Init clears the
 * form, builds AllEventItems, loads event types from the first event and fills the form from that
 * event. Later scans, broadcast messages and edits then change the list and the form. Property
 * changes, claim rights and a debounced mandatory-field check set the visibility flags the page
 * binds to. GetEventsFromViewModel copies the form back onto every event, and Save and Submit both
 * pass through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Managers.Upload;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using TALDEVAN.Pages.Capture;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public class CaptureEventViewModel : CaptureBaseViewModel
    {
        #region Private vars

        /// <summary>
        /// Set by OnAppearing and OnDisappearing. GPS failure messages are only shown while the
        /// page is visible.
        /// </summary>
        private bool _isViewActive;
        /// <summary>
        /// True only after a recent location was obtained in UpdateGpsPosition. It is reset to
        /// false before each new attempt.
        /// </summary>
        private bool _hasGpsSignal;
        /// <summary>
        /// Set true once location permission is resolved or a location call returns. It is set
        /// false only when the platform throws FeatureNotSupportedException.
        /// </summary>
        private bool _hasGpsHardware;
        /// <summary>
        /// False when the user denied location permission or geolocation is disabled.
        /// UpdateGpsMandatoryStatus then shows the must-be-activated error instead of the plain
        /// GPS-required hint.
        /// </summary>
        private bool _isGpsUserActivated;
        /// <summary>
        /// Gate for the "EventSubmitModelUpdated" handler. A second message polls every 100 ms
        /// until the first one finishes, so updates are applied one at a time.
        /// </summary>
        private bool _isProcessingSendEventUpdated;

        /// <summary>
        /// The form date and EventTime are kept apart, and GetEventsFromViewModel only combines
        /// them into one DateTimeOffset per event.
        /// </summary>
        private DateTime _eventDate = DateTime.Now;
        private List<EventTypeModel> _eventTypes;
        private EventTypeModel _selectedEventType;

        private TimeSpan _eventTime;

        private string _remark;
        private string _signedBy;

        private Position _geoPosition;

        // Mandatory field status
        private MandatoryFieldsStatus _signedByMandatoryStatus;
        private MandatoryFieldsStatus _SignatureAttachmentMandatoryStatus;
        private MandatoryFieldsStatus _gpsDataMandatoryStatus;
        private MandatoryFieldsStatus _driverPictureMandatoryStatus;
        private MandatoryFieldsStatus _noScanItemsMandatoryStatus;
        private bool _isSignedByRequiredVisible;
        private bool _isSignatureAttachmentRequiredVisible;
        private bool _isGpsDataRequiredVisible;
        private bool _isGpsMustBeActivatedErrorVisible;
        private bool _isDriverPictureRequiredVisible;
        private bool _isEventTypeRequiredRequiredVisible;
        private bool _isNoScanItemsRequiredVisible;

        private bool _canAddAttachment = true;
        private bool _canAddSignature = true;
        private bool _isSignatureAllowed = true;
        private bool _isSignOnGlassAllowed;
        private bool _canAddDriverPicture = true;
        private bool _isAddDriverPictureAllowed = true;
        private bool _isGpsAllowed = true;
        private bool _isSubmitButtonEnabled = true;

        /// <summary>
        /// Starting bounds of the date picker. CheckEventDateTime replaces them once an event type
        /// is known.
        /// </summary>
        private DateTime _maxEventDate = DateTime.Now.AddDays(7);
        private DateTime _minEventDate = DateTime.Now.AddDays(-7);

        /// <summary>
        /// While true, CheckMandatoryFields returns at once, so filling many properties in a row
        /// does not trigger validation for each one.
        /// </summary>
        private bool _isPopulatingVm;

        /// <summary>
        /// Gate for OnItemScanned. Overlapping scans wait in 250 ms steps, so two scans of the same
        /// reference cannot both create an event.
        /// </summary>
        private bool _isProcessingOnItemScanned;

        /// <summary>
        /// Holds the pending deferred mandatory check. Each new deferred call cancels it and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// True while UpdateGpsPosition runs. GetEventsFromViewModel polls it to wait for a
        /// position before saving.
        /// </summary>
        private bool _processingGpsUpdate = false;

       #endregion

        #region Public Properties

        /// <summary>
        /// The first event of the group. Its EventsSubmitGroupId is used for logging and as the
        /// group id for newly scanned events.
        /// </summary>
        public override EventSubmitModel FirstEventOrDefault => AllEventItems?.FirstOrDefault();

        /// <summary>
        /// The reference type of the first event. OnAddOtherBarcodesExecuted checks it against
        /// "EXT" to mark scans as external references.
        /// </summary>
        public string ReferenceType { get; set; }

        public List<EventTypeModel> EventTypes
        {
            get => _eventTypes;
            set => SetPropertyChanged(ref _eventTypes, value, notifyViewModel: false);
        }

        public EventTypeModel SelectedEventType
        {
            get => _selectedEventType;
            set
            {
                // Rechecks the date range only when the value really changed, because estimate and
                // non-estimate types allow different ranges. It also rereads rights.
                if (SetPropertyChanged(ref _selectedEventType, value))
                {
                    CheckEventDateTime();
                    RefreshRights();
                }
            }
        }

        public DateTime EventDate
        {
            get => _eventDate;
            set
            {
                // A changed date may need the time pulled back to or forward to the current time,
                // as done in CheckEventDateTime.
                if (SetPropertyChanged(ref _eventDate, value))
                {
                    CheckEventDateTime();
                }
            }

        }
        public TimeSpan EventTime
        {
            get => _eventTime;
            set
            {
                if (SetPropertyChanged(ref _eventTime, value))
                {
                    CheckEventDateTime();
                }
            }
        }

        public string Remark
        {
            get => _remark;
            set => SetPropertyChanged(ref _remark, value);
        }

        public string SignedBy
        {
            get => _signedBy;
            set
            {
                // Deferred check, so typing a name character by character results in one
                // validation 500 ms after the last keystroke.
                if (SetPropertyChanged(ref _signedBy, value))
                {
                    CheckMandatoryFields(true);
                }
            }
        }

        public Position GeoPosition
        {
            get => _geoPosition;
            set
            {
                // HasGpsPositionData is derived from this value, so its change is announced
                // explicitly on the next line.
                SetPropertyChanged(ref _geoPosition, value, notifyViewModel: false);
                SetPropertyChanged(nameof(HasGpsPositionData));
            }
        }

        public MandatoryFieldsStatus SignedByMandatoryStatus
        {
            get => _signedByMandatoryStatus;
            set => SetPropertyChanged(ref _signedByMandatoryStatus, value, notifyViewModel: false);
        }

        public MandatoryFieldsStatus SignatureAttachmentMandatoryStatus
        {
            get => _SignatureAttachmentMandatoryStatus;
            set => SetPropertyChanged(ref _SignatureAttachmentMandatoryStatus, value, notifyViewModel: false);
        }

        public MandatoryFieldsStatus GpsDataMandatoryStatus
        {
            get => _gpsDataMandatoryStatus;
            set => SetPropertyChanged(ref _gpsDataMandatoryStatus, value, notifyViewModel: false);
        }

        public MandatoryFieldsStatus DriverPictureMandatoryStatus
        {
            get => _driverPictureMandatoryStatus;
            set => SetPropertyChanged(ref _driverPictureMandatoryStatus, value, notifyViewModel: false);
        }

        public MandatoryFieldsStatus NoScanItemsMandatoryStatus
        {
            get => _noScanItemsMandatoryStatus;
            set => SetPropertyChanged(ref _noScanItemsMandatoryStatus, value, notifyViewModel: false);
        }

        public bool IsSignedByRequiredVisible
        {
            get => _isSignedByRequiredVisible;
            set => SetPropertyChanged(ref _isSignedByRequiredVisible, value, notifyViewModel: false);
        }

        public bool IsSignatureAttachmentRequiredVisible
        {
            get => _isSignatureAttachmentRequiredVisible;
            set => SetPropertyChanged(ref _isSignatureAttachmentRequiredVisible, value, notifyViewModel: false);
        }

        public bool IsGpsDataRequiredVisible
        {
            get => _isGpsDataRequiredVisible;
            set => SetPropertyChanged(ref _isGpsDataRequiredVisible, value, notifyViewModel: false);
        }

        public bool IsGpsMustBeActivatedErrorVisible
        {
            get => _isGpsMustBeActivatedErrorVisible;
            set => SetPropertyChanged(ref _isGpsMustBeActivatedErrorVisible, value, notifyViewModel: false);
        }

        public bool IsDriverPictureRequiredVisible
        {
            get => _isDriverPictureRequiredVisible;
            set => SetPropertyChanged(ref _isDriverPictureRequiredVisible, value, notifyViewModel: false);
        }

        public bool IsEventTypeRequiredRequiredVisible
        {
            get => _isEventTypeRequiredRequiredVisible;
            set => SetPropertyChanged(ref _isEventTypeRequiredRequiredVisible, value, notifyViewModel: false);
        }

        public bool IsNoScanItemsRequiredVisible
        {
            get => _isNoScanItemsRequiredVisible;
            set => SetPropertyChanged(ref _isNoScanItemsRequiredVisible, value, notifyViewModel: false);
        }

        public bool CanAddAttachment
        {
            get => _canAddAttachment;
            set => SetPropertyChanged(ref _canAddAttachment, value, notifyViewModel: false);
        }

        public bool CanAddSignature
        {
            get => _canAddSignature;
            set => SetPropertyChanged(ref _canAddSignature, value, notifyViewModel: false);
        }

        public bool IsSignatureAllowed
        {
            get => _isSignatureAllowed;
            set => SetPropertyChanged(ref _isSignatureAllowed, value, notifyViewModel: false);
        }

        public bool CanAddDriverPicture
        {
            get => _canAddDriverPicture;
            set => SetPropertyChanged(ref _canAddDriverPicture, value, notifyViewModel: false);
        }

        public bool IsAddDriverPictureAllowed
        {
            get => _isAddDriverPictureAllowed;
            set => SetPropertyChanged(ref _isAddDriverPictureAllowed, value, notifyViewModel: false);
        }

        public bool IsSignOnGlassAllowed
        {
            get => _isSignOnGlassAllowed;
            set => SetPropertyChanged(ref _isSignOnGlassAllowed, value, notifyViewModel: false);
        }

        public bool IsGpsAllowed
        {
            get => _isGpsAllowed;
            set => SetPropertyChanged(ref _isGpsAllowed, value, notifyViewModel: false);
        }

        /// <summary>
        /// Enabled if IsDirty or if group contains any unsubmitted or pending with updates (e.g. gps) event 
        /// </summary>
        public bool IsSubmitButtonEnabled
        {
            get => _isSubmitButtonEnabled;
            set => SetPropertyChanged(ref _isSubmitButtonEnabled, value, notifyViewModel: false);
        }

        public override bool IsDirty
        {
            get => base.IsDirty;
            set
            {
                base.IsDirty = value; 
                // Only a true value touches the submit button. Setting IsDirty to false leaves the
                // button state to the caller, such as Init or the event-updated handler.
                if (value)
                {
                    IsSubmitButtonEnabled = true;
                }
            }
        }

        public bool HasGpsPositionData => GeoPosition != null;

        /// <summary>
        /// The max date you can select when capture a new event
        /// </summary>
        public DateTime MaxEventDate
        {
            get => _maxEventDate;

            set => SetPropertyChanged(ref _maxEventDate, value, notifyViewModel: false);
        }

        /// <summary>
        /// The min date you can select when capture a new event
        /// </summary>
        public DateTime MinEventDate
        {
            get => _minEventDate;
            set => SetPropertyChanged(ref _minEventDate, value, notifyViewModel: false);
        }

        public Command<EventSubmitModel> DeleteReferenceCommand { get; set; }

        public Command<EventSubmitModel> OnOpenPiecesCommand { get; set; }

        public Command AddOtherBarcodesCommand { get; set; }

        public ObservableCollection<EventSubmitModel> AllEventItems { get; private set; } = new ObservableCollection<EventSubmitModel>();

        #endregion

        #region CTors
        public CaptureEventViewModel()
        {
            // Replaces an event in the list when another part of the app broadcasts an updated
            // copy. It also rebuilds the attachment list when the updated event carries a
            // different set of attachment ids.
            MessagingCenter.Subscribe<EventSubmitModel>(this, "EventSubmitModelUpdated", async (e) =>
            {
                if (e == null)
                    return;

                while (_isProcessingSendEventUpdated)
                {
                    await Task.Delay(100);
                }
                _isProcessingSendEventUpdated = true;

                // Only applies the update while the capture page is in the navigation stack. The
                // busy flag is released here because this return is outside the try/finally.
                if (!await NavigationService.Instance.IsInNavigationStack(nameof(CaptureEventPage)))
                {
                    _isProcessingSendEventUpdated = false;
                    return;
                }

                try
                {
                    // Matches on PreviousId too, so an event whose Id changed after a save or sync
                    // still replaces its old entry.
                    var origEvt = AllEventItems?.FirstOrDefault(i => i.Id == e.Id || i.Id == e.PreviousId);
                    if (origEvt == null)
                        return;

                    if (AllEventItems.IndexOf(origEvt) == -1)
                        return;

                    AllEventItems[AllEventItems.IndexOf(origEvt)] = e;

                    // The button is enabled if the form is dirty or any event is neither submitted
                    // nor being processed.
                    IsSubmitButtonEnabled = AllEventItems.Any(ev => IsDirty || (!ev.IsSubmitted && !ev.IsProcessing));

                    // Skips the reload when both sides hold the same ids. For example, event ids
                    // {A,B} against loaded {B,A} is a match, while {A} against {A,B} is not.
                    if (e.AttachmentLst.All(a => Attachments.Any(vmA => vmA.Id == a)) && Attachments.All(vmA => e.AttachmentLst.Contains(vmA.Id)))
                        return;

                    Attachments.Clear();

                    // Only person photos and signatures are kept in the form list. Other
                    // attachment types on the event are left out of Attachments.
                    foreach (var attGuid in e.AttachmentLst)
                    {
                        var attachment = await LocalStoreService.Instance.GetRecord<AttachmentModel>(BaseModel<AttachmentModel>.GetKey(attGuid));
                        if (attachment.Type == AttachmentModel.AttachmentType.Person || attachment.Type == AttachmentModel.AttachmentType.Signature)
                        {
                            await LoadThumbnail(attachment);
                            Attachments.Add(attachment);
                        }
                    }


                }
                catch (Exception ex)
                {
                    AppCenterManager.Report(ex, AppCenterManager.Severity.Warning);
                }
                finally
                {
                    _isProcessingSendEventUpdated = false;
                }
            });

            DeleteReferenceCommand = new Command<EventSubmitModel>(DeleteReferenceExecuted);
            OnOpenPiecesCommand = new Command<EventSubmitModel>(OnOpenPiecesCommandExecuted);
            AddOtherBarcodesCommand = new Command(OnAddOtherBarcodesExecuted);

            // Routes property changes through ViewModel_PropertyChanged, which runs the date and
            // mandatory checks.
            PropertyChanged += ViewModel_PropertyChanged;
        }
        #endregion

        #region Page Events

        /// <summary>
        /// Default event handling for ViewModel
        /// </summary>
        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The checks use the deferred mandatory mode, so a burst of field changes leads to a
            // single validation.
            switch (e.PropertyName)
            {
                case nameof(SelectedEventType):
                    RefreshRights();
                    CheckEventDateTime();
                    CheckMandatoryFields(true);
                    break;
                case nameof(EventDate):
                case nameof(EventTime):
                    CheckEventDateTime();
                    CheckMandatoryFields(true);
                    break;
                case nameof(GeoPosition):
                case nameof(SignedBy):
                case nameof(Remark):
                    CheckMandatoryFields(true);
                    break;

                case nameof(IsDirty):
                    break;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Load page data for CaptureEventModel. Call this to initialize viewmodel
        /// </summary>
        public async Task Init(NavigationViewModel navigationModel)
        {
            // Init runs inside the scope returned by GetDirtyLocker, and IsDirty is reset
            // explicitly at the end.
            using (GetDirtyLocker())
            {
                // When returning from AirShipmentWarningPage, the current event list is copied,
                // the form is cleared, and the list is rebuilt with the collection handler
                // attached again. This keeps scans made before the warning page.
                if (navigationModel.SourceNavigationPageKey == nameof(AirShipmentWarningPage))
                {
                    var allEventItemsTmp = AllEventItems?.ToList();
                    ClearViewModel();
                    if (AllEventItems != null)
                        AllEventItems.CollectionChanged -= EventsCollectionChanged;
                    AllEventItems = new ObservableCollection<EventSubmitModel>(allEventItemsTmp);
                    AllEventItems.CollectionChanged += EventsCollectionChanged;
                }
                else
                    ClearViewModel();

                EventSubmitModel firstEvent = null;

                //Existing events
                if (navigationModel.Events.Any())
                {
                    foreach (var evt in navigationModel.Events)
                    {
                        // The first event decides the event type list and the group id. Every
                        // later event is moved into the first event's submit group, and events
                        // whose Id is already in the list are skipped.
                        if (firstEvent == null)
                        {
                            firstEvent = evt;
                            await GetCachedAndFetchLists(firstEvent);
                        }
                        evt.EventsSubmitGroupId = firstEvent.EventsSubmitGroupId;
                        if (!AllEventItems.Any(e => e.Id == evt.Id))
                            AllEventItems.Add(evt);
                    }
                }
                //New scan items
                else
                {
                    var eventType = string.Empty;
                    // Each scan yields either a stored unsubmitted event or a new one. All of them
                    // receive the event type chosen for the first scan.
                    foreach (var scanResult in navigationModel.EventScanItems)
                    {
                        // Get or create event
                        var evt = await EventService.Instance.GetNotSubmittedOrCreateEvent(scanResult.ScanResult, scanResult.SelectedEventType, scanResult.ValidationResult);


                        if (firstEvent == null)
                        {
                            firstEvent = evt;
                            await GetCachedAndFetchLists(firstEvent);
                            eventType = firstEvent.EventType;
                            // Fallback when the first event has no type. If exactly one event type
                            // is available, it is used. Otherwise the type picked at scan time is
                            // used, which may also be empty.
                            if (string.IsNullOrEmpty(eventType))
                            {
                                if (EventTypes?.Count == 1)
                                    eventType = EventTypes.Select(e => e.Key).First();
                                else
                                    eventType = scanResult.SelectedEventType;
                            }
                        }
                        evt.EventType = eventType;
                        AllEventItems.Add(evt);
                    }
                }

                // Runs only when there was at least one event or scan item. With an empty
                // navigation model, the form stays cleared.
                if (firstEvent != null)
                {
                    //Add others events
                    foreach (var eventItem in (await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>())
                        .Where(e => e.EventsSubmitGroupId == firstEvent?.EventsSubmitGroupId)
                        .OrderBy(e => e.ToString()))
                    {
                        if (!AllEventItems.Any(e => e.Id == eventItem.Id))
                        {
                            AllEventItems.Add(eventItem);
                        }
                    }
                    await PopulateVmFromModel(firstEvent);
                    RefreshRights();
                    // Starts a background GPS lookup that is not awaited. GetEventsFromViewModel
                    // can later wait for it.
                    if (!HasGpsPositionData && IsGpsAllowed)
                        UpdateGpsPosition();

                    IsDirty = false;

                    // Unlike the event-updated handler, this ignores IsDirty, which was just
                    // reset.
                    IsSubmitButtonEnabled = AllEventItems.Any(ev => !ev.IsSubmitted && !ev.IsProcessing);
                }
            }
        }

        /// <summary>
        /// Fills the form from one event. The other events of the group take these values when
        /// GetEventsFromViewModel writes the form back.
        /// </summary>
        public async Task PopulateVmFromModel(EventSubmitModel eventSubmit)
        {
            using (GetDirtyLocker())
            {
                try
                {
                    // Property setters below would otherwise start deferred mandatory checks on
                    // every assignment.
                    _isPopulatingVm = true;

                    ReferenceType = eventSubmit.RefType;

                    // Deliver event specific
                    SelectedEventType = EventTypes?.FirstOrDefault(et => et.Key == eventSubmit.EventType);
                    SealReference = eventSubmit.GroupSealReference;
                    HasSeal = !string.IsNullOrEmpty(SealReference);
                    EventDate = eventSubmit.EventDateTimeOffset.Date;
                    EventTime = eventSubmit.EventDateTimeOffset.TimeOfDay;
                    Remark = eventSubmit.EventRemark;
                    SignedBy = eventSubmit.EventSignedBy;
                    // A position already obtained by GPS is kept when the stored event has none.
                    if (eventSubmit.GeoPosition != null)
                    {
                        GeoPosition = eventSubmit.GeoPosition;
                    }

                    // Get attachment models from list
                    foreach (Guid attGuid in eventSubmit.AttachmentLst)
                    {
                        var attachment = await LocalStoreService.Instance.GetRecord<AttachmentModel>(BaseModel<AttachmentModel>.GetKey(attGuid));
                        if (attachment.Type == AttachmentModel.AttachmentType.Person || attachment.Type == AttachmentModel.AttachmentType.Signature)
                        {
                            await LoadThumbnail(attachment);
                            Attachments.Add(attachment);
                        }
                    }
                }
                finally
                {
                    _isPopulatingVm = false;
                }
            }
        }

        /// <summary>
        /// Loads the event type list for the reference type of the given event. An empty result is
        /// reported as critical, but processing continues.
        /// </summary>
        private async Task GetCachedAndFetchLists(EventSubmitModel eventModel)
        {
            try
            {
                // This will get cached event type list
                EventTypes = await EventListService.Instance.GetEventTypes(eventModel.RefType, eventModel.ValidationModel);

                // Accessing Count assumes the service returns a list, not null.
                if (EventTypes.Count == 0)
                {
                    AppCenterManager.Report(new NotSupportedException("Something wrong, EventTypes list should never be empty here. Server rights problem?"), AppCenterManager.Severity.Critical);
                }


            }
            finally
            {
                // Forces the method to yield once before returning to the caller.
                await Task.Yield();
            }
        }

        /// <summary>
        /// Resets the form to its defaults: today, the current time, a seven-day window, and no
        /// fields or hints shown. It assumes GPS is user-activated until an update proves
        /// otherwise.
        /// </summary>
        public void ClearViewModel()
        {
            try
            {
                _isPopulatingVm = true;

                // The old collection's handler is detached before it is replaced, so events from
                // the discarded list do not update this form.
                if (AllEventItems != null)
                    AllEventItems.CollectionChanged -= EventsCollectionChanged;

                //Clear old data
                AllEventItems = new ObservableCollection<EventSubmitModel>();
                AllEventItems.CollectionChanged += EventsCollectionChanged;
                Attachments.Clear();
                Thumbnails.Clear();
                SelectedEventType = null;
                SealReference = null;
                HasSeal = false;
                EventDate = DateTime.Now;
                MaxEventDate = DateTime.Now.AddDays(7);
                MinEventDate = DateTime.Now.AddDays(-7);
                EventTime = DateTime.Now.TimeOfDay;
                GeoPosition = null;
                Remark = null;
                SignedBy = null;
                IsNoScanItemsRequiredVisible = false;
                IsEventTypeRequiredRequiredVisible = false;
                IsSignedByRequiredVisible = false;
                IsSignatureAttachmentRequiredVisible = false;
                IsGpsDataRequiredVisible = false;
                IsGpsMustBeActivatedErrorVisible = false;

                _isGpsUserActivated = true;

            }
            finally
            {
                _isPopulatingVm = false;
            }
        }

        /// <summary>
        /// Deletes an event only if it is in the list and the user confirms. Removing it from the
        /// collection raises EventsCollectionChanged, which updates the no-items hint.
        /// </summary>
        public async void DeleteReferenceExecuted(EventSubmitModel eventModel)
        {

            if (AllEventItems.Any(i => i == eventModel))
            {
                if (!await DialogHelper.DisplayAlert(TALDEVANResource.captureEventPageDeleteTitle, TALDEVANResource.captureEventPageDeleteQuestion, TALDEVANResource.yes, TALDEVANResource.no))
                    return;

                await CaptureEventManager.Instance.DeleteEvent(eventModel);
                AllEventItems.Remove(eventModel);


            }

        }
        /// <summary>
        /// Opens the reference page for one event, marking this page as the source and passing
        /// along the selected event.
        /// </summary>
        public async void OnOpenPiecesCommandExecuted(EventSubmitModel eventModel)
        {
            using (new Busy(this))
            {
                var vm = new ReferenceViewModel.NavigationViewModel { SourceNavigationPageKey = nameof(CaptureEventPage), SelectedEvent = eventModel };
                await NavigationService.Instance.PushAsync(nameof(ReferencePage), vm);
            }
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshRights();
            _isViewActive = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isViewActive = false;
        }

        /// <summary>
        /// Starts continuous scanning. Each scanned item goes to OnItemScanned, and the finishing
        /// callback saves the form. The busy flag blocks a second start while the scanner is
        /// opening and is released after a delay.
        /// </summary>
        public void OnAddOtherBarcodesExecuted()
        {
            if (IsBusy)
                return;

            IsBusy = true;


            ScanManager.Instance.BeginEventMultiScanning(async l =>
            {
                await Save();
            }, async e => await OnItemScanned(e), new ScanManager.ScanConfig { ExternReferenceType = ReferenceType == "EXT", CheckCaptureAllowed = true, EventTypeCode = SelectedEventType?.Key });

            ReleaseIsBusyAfterDelay();
        }

        public async Task OnItemScanned(CaptureEventManager.EventScanResult eventScanResult)
        {
            try
            {
                // Scans without a result, or marked as not allowed for capture, are dropped
                // without touching the list.
                if ((eventScanResult?.ScanResult == null) || !eventScanResult.IsEventCaptureAllowed)
                    return;

                while (_isProcessingOnItemScanned)
                {
                    await Task.Delay(250);
                }

                if(AllEventItems == null)
                    return;

                _isProcessingOnItemScanned = true;

                // A scan matching an existing event by RefType and RefNumber is treated as an
                // extra piece of that reference rather than as a new event.
                var eventToAdd = AllEventItems.FirstOrDefault(evt => evt.RefType == eventScanResult.ScanResult.RefType && evt.RefNumber == eventScanResult.ScanResult.RefNumber);

                if (eventToAdd == null)
                {
                    // Reuses an unsubmitted stored event for this reference when one exists.
                    // Otherwise a new event is built and stored immediately.
                    eventToAdd = await EventService.Instance.GetNotSubmittedOrCreateEvent(eventScanResult.ScanResult, eventScanResult.SelectedEventType, eventScanResult.ValidationResult);
                    if (eventToAdd == null)
                    {
                        eventToAdd = CaptureEventManager.Instance.GetNewEvent(eventScanResult.ScanResult, eventScanResult.ValidationResult);
                        await LocalStoreService.Instance.PutRecord(eventToAdd.GetKey(), eventToAdd);
                    }

                    // Joins the group of the first listed event, or starts a new group when the
                    // list is empty.
                    eventToAdd.EventsSubmitGroupId = AllEventItems.FirstOrDefault()?.EventsSubmitGroupId ?? Guid.NewGuid();

                    IsDirty = true;

                    if (AllEventItems.All(e => e.Id != eventToAdd.Id))
                    {
                        AllEventItems.Add(eventToAdd);
                    }
                    await CheckMandatoryFields(true);

                }
                else
                {
                    // Only simple barcodes with a piece number can add a piece. A repeated piece
                    // number is ignored, so scanning the same label twice changes nothing.
                    var pieceModel = eventScanResult.ScanResult as ScanBarcodeSimple;
                    var pieceNumber = pieceModel?.PieceNumber;
                    if (pieceNumber == null)
                        return;

                    if (eventToAdd.Pieces.Any(p => p.PieceNumber == pieceNumber))
                        return;

                    eventToAdd.TryAddPiece(pieceModel);
                    IsDirty = true;

                }
            }
            catch (Exception ex)
            {
                AppCenterManager.Report(ex, AppCenterManager.Severity.Warning);
            }
            finally
            {
                _isProcessingOnItemScanned = false;
            }

        }

        /// <summary>
        /// Keeps the no-scan-items hint in step with the list on every add or remove. It also
        /// broadcasts the whole collection to listeners.
        /// </summary>
        private void EventsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            IsNoScanItemsRequiredVisible = !(AllEventItems?.Count > 0);
            MessagingCenter.Send<ObservableCollection<EventSubmitModel>>(AllEventItems, "EventsCollectionModified");
        }

        /// <summary>
        /// With defer, repeated calls within 500 ms collapse into one: each call cancels the
        /// previous wait, so only the last one validates.
        /// </summary>
        public async Task CheckMandatoryFields(bool defer = false)
        {
            if (_isPopulatingVm)
                return;

            // Debounce: a call three times within 500 ms cancels the first two delays, each of
            // which throws OperationCanceledException, so only the third validates.
            if (defer)
            {
                try
                {
                    // Cancel any pending checks
                    if (_cancellationTokenSource != null)
                    {
                        var token = _cancellationTokenSource.Token;
                        if (token.CanBeCanceled)
                        {
                            _cancellationTokenSource.Cancel();
                        }
                    }

                    _cancellationTokenSource = new CancellationTokenSource();

                    var ct = _cancellationTokenSource.Token;

                    await Task.Delay(500, ct);
                    if (ct.IsCancellationRequested)
                        return;
                }
                catch (OperationCanceledException e)
                {
                    Debug.WriteLine("Delay interrupted by cancellation:{0}. {1}", e.GetType().FullName, e.Message);
                    return;
                }
            }

            // The event type and at least one event are preconditions. Without them, the
            // field-level statuses are left as they were.
            IsEventTypeRequiredRequiredVisible = SelectedEventType == null;
            IsNoScanItemsRequiredVisible = !(AllEventItems?.Count > 0);

            if (IsEventTypeRequiredRequiredVisible || IsNoScanItemsRequiredVisible)
                return;

            // Writes the form values into every event first, because the mandatory rules are
            // evaluated on the events themselves.
            var events = await GetEventsFromViewModel();

            SignedByMandatoryStatus = EventFieldsManager.Instance.CheckMandatory(events, "SignedBy");
            // A hint is shown when the status has any missing soft or hard mandatory bit set.
            IsSignedByRequiredVisible = (SignedByMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;
            // Compound OR: signature input becomes allowed if any event requires it, and this step
            // never clears the flag.
            IsSignatureAllowed |= EventFieldsManager.Instance.IsMandatoryField(events, "Signature");
            SignatureAttachmentMandatoryStatus = EventFieldsManager.Instance.CheckMandatory(events, "Signature");
            IsSignatureAttachmentRequiredVisible = (SignatureAttachmentMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;

            UpdateGpsMandatoryStatus(events);

            DriverPictureMandatoryStatus = EventFieldsManager.Instance.CheckMandatory(events, "Driver");
            IsDriverPictureRequiredVisible = (DriverPictureMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;

            // Runs the per-event mandatory check on each event, after the group-level statuses
            // have been set.
            foreach (var evt in events)
            {
                EventFieldsManager.Instance.CheckAllMandatories(evt);
            }
        }

        /// <summary>
        /// GPS being mandatory for any event forces IsGpsAllowed on. The required hint is only
        /// shown when the device has GPS hardware, no signal was obtained, and the status reports
        /// something missing.
        /// </summary>
        private void UpdateGpsMandatoryStatus(List<EventSubmitModel> events)
        {
            IsGpsAllowed |= EventFieldsManager.Instance.IsMandatoryField(events, "GPS");

            GpsDataMandatoryStatus = EventFieldsManager.Instance.CheckMandatory(events, "GPS");
            IsGpsDataRequiredVisible = _hasGpsHardware && !_hasGpsSignal && (GpsDataMandatoryStatus & MandatoryFieldsStatus.MissingSoftAndHardMandatories) != 0;
            if (IsGpsDataRequiredVisible && !_isGpsUserActivated) // Are forbidden device-wide
            {
                IsGpsDataRequiredVisible = false;
                IsGpsMustBeActivatedErrorVisible = true ;
            }
            else
                IsGpsMustBeActivatedErrorVisible = false;
        }

        /// <summary>
        /// Copies the shared form state onto every listed event and returns them sorted and
        /// deduplicated. Save, Submit and CheckMandatoryFields all depend on this.
        /// </summary>
        private async Task<List<EventSubmitModel>> GetEventsFromViewModel()
        {
            IsOnline = App.IsOnline;

            var events = AllEventItems.ToList();

            // Builds a reference summary with two references per line. For example, four events
            // give "T - 1 / T - 2\nT - 3 / T - 4": odd indexes get " / " and later even indexes
            // start a new line.
            var i = 0;
            var referenceInformation = string.Empty;
            foreach (var ev in events)
            {
                if (i % 2 == 1)
                {
                    referenceInformation += " / ";
                }
                else
                {
                    if (i > 0)
                    {
                        referenceInformation += "\n";
                    }
                }

                referenceInformation += $"{ev.RefType} - {ev.RefNumber}";
                i++;
            }

            foreach (var evt in events)
            {
                evt.EventType = SelectedEventType?.Key;
                // Seconds are kept and milliseconds dropped. The offset is the device's current
                // offset, not the offset stored on the event.
                evt.EventDateTimeOffset = new DateTimeOffset(EventDate.Year, EventDate.Month, EventDate.Day,
                    EventTime.Hours, EventTime.Minutes, EventTime.Seconds, DateTimeOffset.Now.Offset);

                evt.GroupSealReference = SealReference;
                evt.EventRemark = Remark;
                evt.EventSignedBy = SignedBy;
                UpdatePositionAndDeviceStatus(evt);
                // Device status bits are only added here. Connectivity and camera flags already
                // set on an event stay set.
                if (!IsOnline)
                    evt.DeviceStatus |= DeviceStatus.NoInternet;

                if (!MediaService.Instance.IsTakePhotoSupported)
                    evt.DeviceStatus |= DeviceStatus.NoCamera;

                //Add watermark text
                evt.AttachmentsWatermarkText = string.Format("{0}\n", evt.EventDateTimeOffset);

                if (HasGpsPositionData)
                {
                    evt.AttachmentsWatermarkText += string.Format("N:{0}, E:{1}\n", GeoPosition.Latitude,
                        GeoPosition.Longitude);
                }

                evt.AttachmentsWatermarkText += referenceInformation;

                // Update each even with list of attachment ids
                evt.UpdateAttachmentFlags(this.Attachments,
                    AttachmentModel.AttachmentType.Person | AttachmentModel.AttachmentType.Signature);
            }

            // When a GPS lookup is running and GPS is still required, the save waits behind a busy
            // indicator for the lookup to finish.
            if (_processingGpsUpdate)
            {
                UpdateGpsMandatoryStatus(events);
                if (IsGpsDataRequiredVisible || IsGpsMustBeActivatedErrorVisible)
                {
                    LogManager.Instance.TrackEvent("Capture Event Form", "GPS mandatory, waiting for GPS signal for EventsSubmitGroupId " + FirstEventOrDefault?.EventsSubmitGroupId);
                    using (new Busy(this))
                    {
                        //Wait for the GPS signal for only 15 secs
                        for (var timePassed = 0; _processingGpsUpdate && timePassed < 60; timePassed++)
                        {
                            await Task.Delay(250);
                        }

                        // We gave it a chance, carry on
                        if(!_processingGpsUpdate)
                            events.ForEach(UpdatePositionAndDeviceStatus);
                    }
                }
            }

            // Sorts by scan code type index, then removes entries that EventSortingHelper treats
            // as equal.
            return events.OrderBy(EventSortingHelper.GetScanCodeTypeIndex).Distinct(new EventSortingHelper()).ToList();
        }

        /// <summary>
        /// Copies the form position onto the event, including null. Without a position, it flags
        /// missing hardware, or a missing signal when GPS was user-activated. With a position, it
        /// clears both flags.
        /// </summary>
        private void UpdatePositionAndDeviceStatus(EventSubmitModel evt)
        {
            evt.GeoPosition = GeoPosition;
            if (GeoPosition == null)
            {
                if (!_hasGpsHardware)
                {
                    evt.DeviceStatus |= DeviceStatus.NoGpsHardware;
                }

                if (!_hasGpsSignal && _isGpsUserActivated)
                {
                    evt.DeviceStatus |= DeviceStatus.NoGpsSignal;
                }
            }
            else
            {
                evt.DeviceStatus &= ~(DeviceStatus.NoGpsHardware);
                evt.DeviceStatus &= ~(DeviceStatus.NoGpsSignal);
            }
        }

        private void CheckEventDateTime()
        {
            // Estimates may only be dated from today up to seven days ahead. Other events may only
            // be dated from seven days back up to today.
            var isEstimate = SelectedEventType != null && SelectedEventType.IsEstimate;
            MaxEventDate = DateTime.Now.AddDays(isEstimate ? 7 : 0);
            MinEventDate = DateTime.Now.AddDays(isEstimate ? 0 : -7);

            if (EventDate.Date == DateTime.Now.Date)
            {
                // Compared at whole-minute precision. For a non-estimate with the time now 14:30
                // and EventTime 15:00, the time is pulled back to now. For an estimate set to
                // 14:00, it is pushed forward to now.
                if ((isEstimate && (int)EventTime.TotalMinutes < (int)DateTime.Now.TimeOfDay.TotalMinutes) ||
                    (!isEstimate && (int)EventTime.TotalMinutes > (int)DateTime.Now.TimeOfDay.TotalMinutes))
                {
                    EventTime = DateTime.Now.TimeOfDay;
                }
            }
        }
    #endregion

        #region Attachments

        /// <summary>
        /// Adds a drawn signature. Refreshing rights right after the add disables further
        /// signatures, since only one is allowed. The form is saved before the attachment id is
        /// queued for upload.
        /// </summary>
        public async void AddSignature(byte[] signature)
        {
            var signatureAtt = new AttachmentModel { BytesArray = signature, Type = AttachmentModel.AttachmentType.Signature };

            var eventItem = AllEventItems.FirstOrDefault();

            if (eventItem != null)
                LogManager.Instance.TrackEvent("Capture Event Form", $"Sign on glass {signatureAtt.Id} added to eventId {eventItem.EventsSubmitGroupId}");

            await LoadThumbnail(signatureAtt);
            Attachments.Add(signatureAtt);

            RefreshAttachmentsRights();

            // Marks the form dirty so the save below persists the new attachment.
            IsDirty = true;

            await Save();

            // Add to upload queue, no need to await
            UploadTaskManager.Instance.AddToQueue(signatureAtt.Id);
        }

      
        #endregion

        #region Rights
        /// <summary>
        /// Initialize rights to see that right GUI elements are visible to user
        /// </summary>
        private void RefreshRights()
        {
            var claims = AuthenticationService.Instance.Claims;

            // GPS
            IsGpsAllowed = claims.HasClaim("App_GUI_GPS_Force") || !claims.HasClaim("App_GUI_GPS_Hide");

            // Attachments
            RefreshAttachmentsRights();
        }

        /// <summary>
        /// Computes the signature and person photo rights from claims, then runs an immediate
        /// mandatory check so the required hints match the new attachment counts.
        /// </summary>
        protected override async void RefreshAttachmentsRights()
        {
            base.RefreshAttachmentsRights();

            var claims = AuthenticationService.Instance.Claims;
            if (claims == null)
                return;

            IsSignatureAllowed = claims.HasClaim("App_GUI_Signature_Force") || !claims.HasClaim("App_GUI_Signature_Hide");
            // Sign-on-glass additionally requires that the disabling claim is absent.
            IsSignOnGlassAllowed = IsSignatureAllowed && !claims.HasClaim("App_GUI_SignatureOnGlass_Disable");
            CanAddSignature = Attachments.Count(a => a.Type == AttachmentModel.AttachmentType.Signature) < 1;



            // test MaxCount setting, use default of 2 if missing
            if (double.TryParse(claims.FirstOrDefault(x => x?.ClaimType == "ImageMaxCountPerson")?.ClaimValue, out double maxValue))
            {
                CanAddDriverPicture = Attachments.Count(a => a.Type == AttachmentModel.AttachmentType.Person) < maxValue;
            }
            else
            {
                CanAddDriverPicture = Attachments.Count(a => a.Type == AttachmentModel.AttachmentType.Person) < Constants.MaxPerson;
            }

            await CheckMandatoryFields();
        }
        #endregion

        #region GPS

        /// <summary>
        /// Fetches one location fix in the background. The result goes into GeoPosition, which
        /// marks the form dirty, and the outcome is recorded in the GPS state flags that drive the
        /// hints and device status bits.
        /// </summary>
        public async void UpdateGpsPosition(bool userRequest = false)
        {
            Busy busy = null;
            try
            {
                // Set first so GetEventsFromViewModel knows a lookup is running. The finally block
                // always clears it again.
                _processingGpsUpdate = true;

                // Only a lookup the user started shows a busy indicator and alert dialogs.
                // Background lookups use toasts instead.
                if (userRequest)
                {
                    busy = new Busy(this);
                }


                _isGpsUserActivated = true;

                // First check the GPS rights status
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                // A first Denied status leads to one permission request. If that is denied too,
                // the device is treated as having GPS that the user turned off.
                if (status == PermissionStatus.Denied)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    if (status == PermissionStatus.Denied)
                    {
                        // Special case fore Huawei and Jolla phones, that imediatly deny permission status check
                        _hasGpsHardware = true;
                        _isGpsUserActivated = false;
                        return;
                    }
                }

                // Check permission status
                if (status == PermissionStatus.Disabled)
                {
                    if(userRequest)
                        await DialogHelper.DisplayAlert(TALDEVANResource.gpsTitle, TALDEVANResource.gpsGeolocationMustBeEnabled, TALDEVANResource.ok);
                    _hasGpsHardware = true;
                    _isGpsUserActivated = false;
                    return;
                }

                _hasGpsSignal = false;
                // Gives a user-requested lookup 10 s and a background lookup 25 s.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest { DesiredAccuracy = GeolocationAccuracy.Medium, Timeout = TimeSpan.FromSeconds(userRequest ? 10 : 25)});

                _hasGpsHardware = true;

                // Falls back to the last known location when no fresh fix arrives within the
                // timeout.
                if (location == null)
                    location = await Geolocation.GetLastKnownLocationAsync();

                // Only fixes no older than 20 minutes are accepted. A cached fix from 30 minutes
                // ago counts as no signal.
                if (location != null && location.Timestamp >= DateTimeOffset.Now.Add(TimeSpan.FromMinutes(-20)))
                {
                    GeoPosition = new Position
                    {
                        Accuracy = location.Accuracy ?? 0,
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Timestamp = location.Timestamp
                    };
                    _isGpsUserActivated = true;
                    _hasGpsSignal = true;
                    // Setting IsDirty also enables the submit button, so a new position can be
                    // saved for events already submitted.
                    IsDirty = true;
                }
                else
                {
                    _hasGpsSignal = false;
                    // Failure messages appear only while the page is visible, as a dialog for a
                    // user request or as a toast otherwise.
                    if (_isViewActive)
                    {
                        var message = TALDEVANResource.gpsUpdatePositionFailed + "\n" +TALDEVANResource.gpsGeolocationMustBeEnabled;

                        if (userRequest)
                        {
                            await DialogHelper.DisplayAlert(TALDEVANResource.gpsTitle, message, TALDEVANResource.ok);
                        }
                        else
                            message.ToToast(ToastNotificationType.Info);
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
                // FeatureNotSupportedException means the device has no usable location service.
                _hasGpsHardware = false;
                _isGpsUserActivated = false;
            }
            catch (PermissionException)
            {
                _hasGpsHardware = true;
                _isGpsUserActivated = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Unable to get location: " + ex);

                if (_isViewActive)
                {
                    var message = TALDEVANResource.gpsUpdatePositionFailed + "\n" + TALDEVANResource.gpsGeolocationMustBeEnabled;

                    if (userRequest)
                    {
                        await DialogHelper.DisplayAlert(TALDEVANResource.gpsTitle, message, TALDEVANResource.ok);
                    }
                    else
                        message.ToToast(ToastNotificationType.Info);
                }
            }
            finally
            {
                _processingGpsUpdate = false;
               
                // Hides the required hint once any position exists. The mandatory status itself is
                // recomputed by the next check.
                if (HasGpsPositionData)
                {
                    IsGpsDataRequiredVisible = false;
                }
                busy?.Dispose();
            }

            

        }
        #endregion

        /// <summary>
        /// Removes the attachment's thumbnail first. The rest runs only if the attachment is in the
        /// form list.
        /// </summary>
        public override async void DeleteAttachment(AttachmentModel attachmentToDelete,
            IAttachmentContainer attachmentContainer)
        {
            using (new Busy(this))
            {

                if (Thumbnails.ContainsKey(attachmentToDelete.Id))
                {
                    Thumbnails.Remove(attachmentToDelete.Id);
                }

                var attachment = Attachments.FirstOrDefault(a => a.Id == attachmentToDelete.Id);
                if (attachment == null)
                    return;

                LogManager.Instance.TrackEvent("Capture Event Form", $"Attachment {attachmentToDelete.Id} removed for event id {attachmentContainer?.Id}");


                // Remove all attachments ids from all events
                foreach (var evt in AllEventItems)
                {
                    evt.AttachmentLst = evt.AttachmentLst.Where(a => a != attachmentToDelete.Id).ToList();
                }

                Attachments.Remove(attachment);

                // Also removes the attachment from the base list of all event attachments.
                if (_allEventAttachments.Contains(attachment))
                    _allEventAttachments.Remove(attachment);

                IsDirty = true;

                RefreshAttachmentsRights();

                await Save();
            }
        }

        /// <summary>
        /// Persists the given events and their person and signature attachments, but only when the
        /// form is dirty. A clean form still counts as a successful save. Errors are shown as a
        /// toast and return false.
        /// </summary>
        private async Task<bool> Save(List<EventSubmitModel> eventsToSave, [CallerMemberName] string callerMemberName = null)
        {
            try
            {
                // Property change handling is locked for the duration of the save, and the finally
                // block always releases it.
                LockPropertyChanged = true;

                using (GetDirtyLocker())
                {
                    LogManager.Instance.TrackEvent("Capture Event Form", $"Save events - {callerMemberName}", AllEventItems);

                    if (IsDirty)
                    {
                        // Attachments are saved before the events that refer to their ids.
                        await CaptureEventManager.Instance.SaveEventsAttachments(eventsToSave, Attachments,
                            AttachmentModel.AttachmentType.Person | AttachmentModel.AttachmentType.Signature);

                        await CaptureEventManager.Instance.SaveEvents(eventsToSave);

                        // Broadcasts the saved list to other listeners once both saves complete.
                        MessagingCenter.Send(eventsToSave, "EventSubmitModelDuplicated");

                        IsDirty = false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                ex.Message?.ToToast(ToastNotificationType.Info);
                return false;
            }
            finally
            {
                LockPropertyChanged = false;
            }
        }
        /// <summary>
        /// Builds the events from the form first, which can wait up to 15 s for a running GPS
        /// lookup, then saves them.
        /// </summary>
        public override async Task<bool> Save([CallerMemberName] string callerMemberName = null)
        {
            var events = await GetEventsFromViewModel();

            return await Save(events, callerMemberName);
        }

        /// <summary>
        /// Validates, saves and hands the group to sync. The submit button stays disabled for the
        /// whole call and is re-enabled in finally on every path.
        /// </summary>
        public async Task<bool> Submit(Action<Managers.EventSync.EventSyncResult> onCompletedCallback = null)
        {
            try
            {
                IsSubmitButtonEnabled = false;

                // Skip unnecissary save operations
                if (!IsDirty && AllEventItems.All(e => e.IsSubmitted))
                {
                    onCompletedCallback?.Invoke(null);
                    return true;
                }

                // Missing event type or an empty list stops the submit. The hints reflect the
                // state of the last mandatory check.
                if (IsEventTypeRequiredRequiredVisible || IsNoScanItemsRequiredVisible)
                {
                    onCompletedCallback?.Invoke(null);
                    return false;
                }

                LogManager.Instance.TrackEvent("Capture Event Form", "Submit button clicked for EventsSubmitGroupId " + FirstEventOrDefault?.EventsSubmitGroupId);

                var events = await GetEventsFromViewModel();


                // All events of one submit get the same submit time.
                events.ForEach(e => e.SubmitTimeStampOffset = DateTimeOffset.Now);

                // Runs immediately rather than deferred, so the required hints are current before
                // saving.
                await CheckMandatoryFields();


                if (!await Save(events, nameof(Submit)))
                {
                    onCompletedCallback?.Invoke(null);
                    return false;
                }

                var status = await CaptureEventManager.Instance.CheckCompletionAndPrepareForSubmit(events, CaptureEventManager.SubmitType.SubmitEvents);


                // Offline counts as success without starting a sync. ReadyForSubmit starts the
                // sync, which receives the callback. Any other result returns false without
                // invoking the callback here.
                switch (status)
                {
                    case CaptureEventManager.SubmissionCheckResult.Offline:
                        return true;
                    case CaptureEventManager.SubmissionCheckResult.ReadyForSubmit:
                    {
                            await CaptureEventManager.Instance.StartEventSync(events, true, onCompletedCallback);
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                IsSubmitButtonEnabled = true;
            }
        }

        /// <summary>
        /// Carries the data for opening the capture page: either existing events or scan results,
        /// plus the key of the page it came from.
        /// </summary>
        public class NavigationViewModel
        {
            public string SourceNavigationPageKey { get; set; }

            /// <summary>
            /// Init uses Events when it is non-empty and EventScanItems otherwise.
            /// </summary>
            public List<EventSubmitModel> Events { get; } = new List<EventSubmitModel>();

            public List<CaptureEventManager.EventScanResult> EventScanItems { get; set; } = new List<CaptureEventManager.EventScanResult>();

            public NavigationViewModel(EventSubmitModel eventModel)
            {
                Events.Add(eventModel);
            }

            public NavigationViewModel(List<EventSubmitModel> eventModelList)
            {
                foreach (var eventModel in eventModelList)
                {
                    Events.Add(eventModel);
                }
            }

            /// <summary>
            /// Builds a navigation for a single scan result, leaving Events empty so Init takes the
            /// scan path.
            /// </summary>
            public NavigationViewModel(CaptureEventManager.EventScanResult scanResult)
            {
                EventScanItems = new List<CaptureEventManager.EventScanResult> { scanResult };
            }
        }
  }
}
