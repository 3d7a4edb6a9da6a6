/*
 * Drives process-led event capture: the user drills down a tree of process codes until reaching a
 * leaf, which then collects scanned items as events. LoadEventProcessList seeds the tree either
 * from a scan's validation result or from the service root. OnEventProcessSelected replaces the
 * shown list with the chosen code's steps and pushes this page again for each level. At a leaf,
 * items come either from the single input scan or from a multi-scan session, and OnItemScanned
 * turns them into stored events grouped under one submit id. OnScanningCompleted then opens the
 * capture page, unless container selection has taken over, which _cancelOnScanningCompleted
 * signals.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using static TALDEVAN.Managers.CaptureEventManager;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels.Capture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALDEVAN.ViewModels.ProcessDriven
{
    public class EventProcessSelectionViewModel : BaseViewModel
    {
        private EventScanResult _inputScanResult;
        private List<EventProcessCode> _eventProcessCodesList;
        private string _title;
        // metodo perche' datatrigger va in crash con command.parameter nullo se bindato direttamente sul datatemplate
        public Xamarin.Forms.Command<EventProcessCode> SelectEventProcessCommand;
        // parametri di uscita
        public EventProcessCode SelectedEventProcessCode { get; set; }

        /// <summary>
        /// Holds the events gathered during one leaf selection, one per RefNumber, and is cleared
        /// on load and on reaching a leaf.
        /// </summary>
        private List<EventSubmitModel> ScannedItems { get; } = new List<EventSubmitModel>();

        /// <summary>
        /// Set when container selection takes over, so the later scan-completed callback does
        /// nothing. Each new scan resets it.
        /// </summary>
        private bool _cancelOnScanningCompleted;

        /// <summary>
        /// Serializes OnItemScanned, whose async void calls can overlap while the scanner keeps
        /// delivering, so the same RefNumber is not created twice.
        /// </summary>
        private readonly SemaphoreSlim _scanLock = new SemaphoreSlim(1, 1);

        public List<EventProcessCode> EventProcessCodesList
        {
            get => _eventProcessCodesList;
            set => SetPropertyChanged(ref _eventProcessCodesList, value);
        }

        public string Title
        {
            get => _title;
            set => SetPropertyChanged(ref _title, value);
        }

        public EventProcessSelectionViewModel()
        {
            SelectEventProcessCommand = new Xamarin.Forms.Command<EventProcessCode>(OnEventProcessSelected);

        }

        public async Task LoadEventProcessList(EventScanResult inputScanResult = null)
        {
            // Clears the capture view model, collected items and previous selection first, so a
            // reused instance starts clean.
            ViewModelLocator.Instance.CaptureEventViewModel.ClearViewModel();
            this.ScannedItems.Clear();
            this._inputScanResult = inputScanResult;
            this.SelectedEventProcessCode = null;

            //preload di EventProcessCodesList da validationResult. eventualmente viene mostrata la pagina di selezione processo
            if (inputScanResult?.ValidationResult != null)
            {
                EventProcessCodesList = inputScanResult.ValidationResult.ProcessCodesList;
            }
            else //altrimenti slezione processo da root
            {
                EventProcessCodesList = await EventListService.Instance.GetEventProcessRoot();
            }
            //eventualmente selezione automatica dell'unico processo disponibile
            if (EventProcessCodesList?.Count == 1)
            {
                // With exactly one code it is selected at once, unless IsBusy is already set.
                // OnEventProcessSelected sets SelectedEventProcessCode before its first await, so
                // the title below already reflects it. Example: a validation result listing one
                // process shows that process's Value as title instead of the generic one.
                OnEventProcessSelected(EventProcessCodesList[0]);
            }

            Title = string.IsNullOrEmpty(SelectedEventProcessCode?.Value) ? TALDEVANResource.processSelectionPageTitle : SelectedEventProcessCode.Value;
        }

        public async void OnEventProcessSelected(EventProcessCode selectedCode)
        {
            if (selectedCode == null)
                return;

            // IsBusy ignores further taps while a push is awaited, and finally clears it on every
            // path.
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                this.SelectedEventProcessCode = selectedCode;
                // Showing the selected code's steps is how the list drills down one level.
                EventProcessCodesList = selectedCode.Steps;

                //mustvalidate
                if (selectedCode.Steps.Count == 0)
                {
                    // A code with no steps is a leaf, and capture starts fresh here.
                    // "Event_Proc_Check" opens the completeness check page instead. With an input
                    // scan, the scan gets the leaf's key as its event type and goes straight to
                    // OnItemScanned. Otherwise a multi-scan session is started without awaiting
                    // it, calling OnItemScanned per item and OnScanningCompleted at the end.
                    ViewModelLocator.Instance.CaptureEventViewModel.ClearViewModel();
                    this.ScannedItems.Clear();
                    if (selectedCode.Key == "Event_Proc_Check")
                    {
                        await NavigationService.Instance.PushAsync("CheckEventsCompletenessPage", true);
                        return;
                    }

                    //mustvalidate
                    if (_inputScanResult != null)
                    {
                        //set event type
                        if (_inputScanResult.ValidationResult != null) _inputScanResult.ValidationResult.EventType = selectedCode.Key;
                        //feed scanned item
                        OnItemScanned(_inputScanResult);
                    }
                    else
                    {
                        //alimenta la griglia fino a scanner chiuso
                        ScanManager.Instance.BeginEventMultiScanning(OnScanningCompleted, OnItemScanned, new ScanManager.ScanConfig() { CheckCaptureAllowed = true, ProcessCode = selectedCode.Key, FromProcessDriven = true });
                    }
                }
                else
                {
                    // A non-leaf pushes this page again under the same key to show the next level
                    // of steps.
                    Title = string.IsNullOrEmpty(selectedCode.Value) ? TALDEVANResource.processSelectionPageTitle : selectedCode.Value;
                    await NavigationService.Instance.PushAsync("EventProcessSelectionPage", true);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region mustvalidate

        //alimenta la pagina dal validator
        public async void OnItemScanned(EventScanResult eventScanResult)
        {
            _cancelOnScanningCompleted = false;

            // Scans without a result, or with capture not allowed, are dropped before the lock is
            // taken.
            if (eventScanResult?.ScanResult == null || !eventScanResult.IsEventCaptureAllowed)
                return;

            await _scanLock.WaitAsync();
            try
            {
                //seleziona/crea
                var eventToCapture = ScannedItems.FirstOrDefault(evt => evt.RefNumber == eventScanResult.ScanResult.RefNumber);
                // Scans are matched by RefNumber. An unseen number gets an unsubmitted event,
                // either reloaded or newly created, while a known one can only add a piece.
                if (eventToCapture == null)
                {
                    eventToCapture = await EventService.Instance.GetNotSubmittedOrCreateEvent(eventScanResult.ScanResult, eventScanResult.ValidationResult?.EventType, eventScanResult.ValidationResult);
                    // Every event of this run shares the first item's EventsSubmitGroupId, and the
                    // first event gets a new Guid.
                    eventToCapture.EventsSubmitGroupId = ScannedItems.FirstOrDefault()?.EventsSubmitGroupId ?? Guid.NewGuid();
                    // The event is stored under its own key before it is added to the capture list
                    // and ScannedItems.
                    await LocalStoreService.Instance.PutRecord(eventToCapture.GetKey(), eventToCapture);
                    //add on capture viewmodel's EventItems if not already in
                    if (ViewModelLocator.Instance.CaptureEventViewModel.AllEventItems.All(e => e.Id != eventToCapture.Id))
                        ViewModelLocator.Instance.CaptureEventViewModel.AllEventItems.Add(eventToCapture);
                    IsDirty = true;
                    ScannedItems.Add(eventToCapture);

                    //mostra pagina container selection se previsto start condizionato al check container disponibili
                    if (eventScanResult.ValidationResult != null && (eventScanResult.ValidationResult.ProcessCodesList == null && eventScanResult.ValidationResult.ContainerSelection != null && eventScanResult.ValidationResult.ContainerSelection.ForceContainerSelection
                       || (SelectedEventProcessCode != null && SelectedEventProcessCode.ContainerSelectionRequired && eventScanResult.ValidationResult.IsContainerSelectionEnabled)))
                    {
                        // Container selection is shown in two cases: the validation result has no
                        // process list and forces it, or the selected process requires it and the
                        // result enables it. An event whose validation model has no container
                        // selection returns here, already stored and added, without navigating.
                        if (eventToCapture.ValidationModel?.ContainerSelection == null)
                            return;

                        eventToCapture.ValidationModel.ContainerSelection.ForceContainerSelection = SelectedEventProcessCode.ContainerSelectionRequired || (eventScanResult.ValidationResult.ContainerSelection != null && eventScanResult.ValidationResult.ContainerSelection.ForceContainerSelection);

                        //per evitare che OnScanningCompleted venga chiamato anche dopo ContainerSelection
                        _cancelOnScanningCompleted = true;
                        // The flag is set before the scanner is stopped, so any completion
                        // callback that follows returns early.
                        if (ScanManager.Instance.IsRunning)
                            await ScanManager.Instance.StopScanning();
                        await NavigationService.Instance.PushAsync(new NavigationItem("EventProcessSelectionPage", "ContainerSelectionPage", eventToCapture), true);
                    }
                    else
                    {
                        //mustvalidate
                        if (_inputScanResult != null)
                        {
                            // In the single input-scan flow no scanner runs, so completion is
                            // called directly with that one result.
                            OnScanningCompleted(new List<EventScanResult>() { _inputScanResult });
                        }
                    }
                }
                //inserimento pezzi
                else if (eventScanResult.ScanResult is ScanBarcodeSimple scanBarcodeSimple && scanBarcodeSimple.PieceNumber != null)
                {
                    //evita doppi inserimenti a db
                    if (eventToCapture.Pieces.Any(p => p.PieceNumber == scanBarcodeSimple.PieceNumber))
                        return;

                    //crea il pezzo come grappolo del non-submitted
                    var piece = new EventPieceModel(eventToCapture, scanBarcodeSimple);
                    // The piece is added to the event in memory, and a repeated PieceNumber has
                    // already been skipped above.
                    eventToCapture.Pieces.Add(piece);
                }
            }
            finally
            {
                // Released on every path, including the early returns inside the try.
                _scanLock.Release();
            }
        }

        private async void OnScanningCompleted(List<EventScanResult> scanItems)
        {
            // Returns on an empty result, or after container selection has taken over.
            if (scanItems.Count == 0 || _cancelOnScanningCompleted)
                return;

            // Either page already on the stack means the flow has moved on, so a second completion
            // cannot push the capture page twice.
            if (await NavigationService.Instance.GetFromNavigationStack("CaptureEventPage") != null)
                return;

            //mustvalidate
            if (await NavigationService.Instance.GetFromNavigationStack("ContainerSelectionPage") != null)
                return;

            // The capture page receives the collected events, with this page's key as its source.
            await NavigationService.Instance.PushAsync("CaptureEventPage", new CaptureEventViewModel.NavigationViewModel(this.ScannedItems) { SourceNavigationPageKey = "EventProcessSelectionPage" }, false);
        }
        #endregion
    }

}
