/*
 * Drives a container selection screen for a scanned shipment. Init accepts either a stored
 * EventSubmitModel or a fresh scan result as the navigation parameter, then fills the bindable
 * state from the validation model's ContainerSelection. An optional yes/no step comes first, and
 * No sends the user back to the capture page with the original input. Done turns each selected
 * container into its own event, stores it locally under a shared group id, and then either syncs
 * the events (when opened from the history page) or opens the capture page with them. Item view
 * models and the edit page reach this instance through the ViewModelLocator singleton to refresh
 * DoneCommand and to add items.
 */
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public class ContainerSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so Done can check whether the screen was opened from "HistoryPage", which changes
        /// how events are built and where navigation goes afterwards.
        /// </summary>
        private NavigationItem _navigationSource;
        /// <summary>
        /// Non-null only when the parameter was an EventSubmitModel; it controls the group id
        /// reuse, the cloning from history, the deletion of the old record and where No navigates.
        /// </summary>
        private EventSubmitModel _existingEventModel;
        /// <summary>
        /// Set only when the parameter is not an EventSubmitModel; it is the input that No passes
        /// back to the capture page.
        /// </summary>
        private CaptureEventManager.EventScanResult _inputScanResult;
        private ShipmentValidationModel _validationResult;
        /// <summary>
        /// Kept with _validationResult so Done can ask CaptureEventManager for a fresh event per
        /// container.
        /// </summary>
        private IScanCodeResult _scanCode;
        private bool _isStep1Visible;

        public bool IsStep1Visible
        {
            get => _isStep1Visible;
            set => SetPropertyChanged(ref _isStep1Visible, value);
        }

        private bool _isAddManualAllowed;

        public bool IsAddManualAllowed
        {
            get => _isAddManualAllowed;
            set => SetPropertyChanged(ref _isAddManualAllowed, value);
        }

        private string _referenceNumber;

        public string ReferenceNumber
        {
            get => _referenceNumber;
            set => SetPropertyChanged(ref _referenceNumber, value);
        }

        private string _masterNumber;

        public string MasterNumber
        {
            get => _masterNumber;
            set => SetPropertyChanged(ref _masterNumber, value);
        }

        private bool _isMasterNumberEnabled;

        public bool IsMasterNumberEnabled
        {
            get => _isMasterNumberEnabled;
            set => SetPropertyChanged(ref _isMasterNumberEnabled, value);
        }

        private bool _allowMultiContainerSelection;

        public bool AllowMultiContainerSelection
        {
            get => _allowMultiContainerSelection;
            set => SetPropertyChanged(ref _allowMultiContainerSelection, value);
        }

        private bool _isMultipleNotAllowedErrorVisible;

        public bool IsMultipleNotAllowedErrorVisible
        {
            get => _isMultipleNotAllowedErrorVisible;
            set => SetPropertyChanged(ref _isMultipleNotAllowedErrorVisible, value);
        }

        private ContainerSelection _containerSelection;

        public ContainerSelection ContainerSelection
        {
            get => _containerSelection;
            set => SetPropertyChanged(ref _containerSelection, value);
        }

        private ObservableCollection<ContainerItemViewModel> _containersList = new ObservableCollection<ContainerItemViewModel>();

        public ObservableCollection<ContainerItemViewModel> ContainersList
        {
            get => _containersList;
            set => SetPropertyChanged(ref _containersList, value);
        }

        public Command DoneCommand { get; set; }

        public Command CancelCommand { get; set; }

        public Command AddContainerNumberCommand { get; set; }

        public Command NoCommand { get; set; }

        public Command YesCommand { get; set; }

        /// <summary>
        /// DoneCommand has a can-execute check that also updates the multiple-selection error flag
        /// as a side effect.
        /// </summary>
        public ContainerSelectionViewModel()
        {
            NoCommand = new Command(OnNoCommandExecuted);
            YesCommand = new Command(OnYesCommandExecuted);
            AddContainerNumberCommand = new Command(OnAddContainerNumberExecuted);
            CancelCommand = new Command(OnCancelExecuted);
            DoneCommand = new Command(OnDoneExecuted, OnDoneCommandCanExecute);

            SetPropertyChanged(nameof(NoCommand));
            SetPropertyChanged(nameof(YesCommand));
            SetPropertyChanged(nameof(AddContainerNumberCommand));
            SetPropertyChanged(nameof(CancelCommand));
            SetPropertyChanged(nameof(DoneCommand));
        }

        /// <summary>
        /// A null item or parameter returns before any field is touched, so state from an earlier
        /// Init stays in place.
        /// </summary>
        public void Init(NavigationItem navigationItem)
        {
            if (navigationItem?.Parameter == null)
                return;

            _navigationSource = navigationItem;

            // An EventSubmitModel takes precedence; the scan-result cast is only tried when this
            // cast fails.
            _existingEventModel = navigationItem.Parameter as EventSubmitModel;

            _inputScanResult = null;

            if (_existingEventModel != null)
            {
                Init(_existingEventModel.ScanResult, _existingEventModel.ValidationModel);
                return;
            }

            _inputScanResult = navigationItem.Parameter as CaptureEventManager.EventScanResult;
            if (_inputScanResult == null)
                return;

            Init(_inputScanResult.ScanResult, _inputScanResult.ValidationResult);
        }

        /// <summary>
        /// Both arguments must be non-null, otherwise nothing is loaded.
        /// </summary>
        private void Init(IScanCodeResult scanCode, ShipmentValidationModel validationResult)
        {
            if (scanCode == null || validationResult == null)
                return;

            _scanCode = scanCode;
            _validationResult = validationResult;

            ContainerSelection = validationResult.ContainerSelection;

            ReferenceNumber = scanCode.RefNumber;

            // Prefers the scanned second reference and falls back to the file reference's number:
            // with RefNumber2 blank and FileReference.Number "X", MasterNumber is "X"; with
            // neither present it is null.
            MasterNumber = string.IsNullOrWhiteSpace(scanCode.RefNumber2)
                ? ContainerSelection.FileReference?.Number
                : scanCode.RefNumber2;

            // The master number can be edited only when neither source supplied one.
            IsMasterNumberEnabled = string.IsNullOrWhiteSpace(MasterNumber);

            AllowMultiContainerSelection = ContainerSelection.AllowMultiContainerSelection;

            // Forced selection skips the yes/no step and shows the list directly.
            IsStep1Visible = !ContainerSelection.ForceContainerSelection;

            IsAddManualAllowed = ContainerSelection.IsManualAllowed;

            var list = new List<ContainerItemViewModel>();
            foreach (var cont in ContainerSelection.Containers)
                list.Add(new ContainerItemViewModel(cont));
            // The collection is replaced, and the new one gets a handler so items added or
            // reinserted by the edit page re-evaluate Done; selection toggles do not raise
            // CollectionChanged, so the items call ChangeCanExecute themselves.
            ContainersList = new ObservableCollection<ContainerItemViewModel>(list);
            ContainersList.CollectionChanged +=
                (o, e) => { DoneCommand.ChangeCanExecute(); };
        }

        private void OnYesCommandExecuted(object obj)
        {
            IsStep1Visible = false;
        }

        /// <summary>
        /// Closes this page first and then reopens the capture page with whichever input Init
        /// received.
        /// </summary>
        private async void OnNoCommandExecuted(object obj)
        {
            await SingletonBase<NavigationService>.Instance.PopAsync();

            if (_existingEventModel != null)
            {
                await SingletonBase<NavigationService>.Instance.PushAsync("CaptureEventPage",
                    new CaptureEventViewModel.NavigationViewModel(_existingEventModel));
            }
            else
            {
                await SingletonBase<NavigationService>.Instance.PushAsync("CaptureEventPage",
                    new CaptureEventViewModel.NavigationViewModel(_inputScanResult));
            }
        }

        private async void OnCancelExecuted(object obj)
        {
            await SingletonBase<NavigationService>.Instance.PopAsync();
        }

        /// <summary>
        /// Sets the error flag as well as returning: with multi-selection off and two items
        /// selected it shows the error and returns false, with one selected it returns true, and
        /// with none it returns false without the error.
        /// </summary>
        private bool OnDoneCommandCanExecute(object arg)
        {
            IsMultipleNotAllowedErrorVisible = !AllowMultiContainerSelection &&
                                               ContainersList.Count(c => c.IsSelected) > 1;

            return !IsMultipleNotAllowedErrorVisible &&
                   ContainersList.Any(c => c.IsSelected);
        }

        private async void OnDoneExecuted(object obj)
        {
            using (new Busy(this))
            {
                var itemsToProcess = ContainersList.Where(c => c.IsSelected).Select(c => c.Container).ToList();
                if (itemsToProcess.Count == 0)
                    return;

                var newEvents = new List<EventSubmitModel>();

                // A new group id is used unless an existing event is being replaced, in which case
                // its group id is reused.
                var groupId = Guid.NewGuid();

                if (_existingEventModel != null)
                {
                    groupId = _existingEventModel.EventsSubmitGroupId;
                }

                foreach (var item in itemsToProcess)
                {
                    var containerNumber = item.Number;
                    // A fresh event is requested on every pass, even when the history branch below
                    // replaces it with a clone.
                    var newEvent = SingletonBase<CaptureEventManager>.Instance.GetNewEvent(_scanCode, _validationResult);

                    // When re-processing an event from history, the stored event is cloned under a
                    // new Id, its scan result is switched to the container ("CN") with any
                    // simple-barcode piece number cleared, the original reference is kept in the
                    // *Original fields, and the clone is reset to ReadyForValidation.
                    if (_existingEventModel != null && _navigationSource.SourcePageKey == "HistoryPage")
                    {
                        newEvent = JsonHelper.Clone(_existingEventModel);

                        newEvent.Id = Guid.NewGuid();

                        if (newEvent.ScanResult != null)
                        {
                            newEvent.ScanResult.RefType = "CN";
                            newEvent.ScanResult.RefNumber = containerNumber;
                            if (newEvent.ScanResult is ScanBarcodeSimple scan)
                                scan.PieceNumber = null;
                        }
                        newEvent.RefTypeOriginal = _existingEventModel.RefType;
                        newEvent.RefNumberOriginal = _existingEventModel.RefNumber;
                        newEvent.SubmitTimeStampOffset = DateTimeOffset.Now;
                        newEvent.Status = EventStatus.ReadyForValidation;
                    }

                    // Each container event counts as exactly one piece.
                    newEvent.EventsSubmitGroupId = groupId;
                    newEvent.PiecesProcessed = 1;
                    newEvent.ValidationModel.TotalPieces = 1;

                    // The shared FileReference is created or updated with MasterNumber on every
                    // pass, and that same object is added to every event's references.
                    if (ContainerSelection.FileReference == null)
                    {
                        ContainerSelection.FileReference = new ReferenceType()
                        {
                            Kind = ReferenceKind.Secondary,
                            Number = MasterNumber,
                            Type = "BOLN"
                        };
                    }
                    else
                    {
                        ContainerSelection.FileReference.Number = MasterNumber;
                    }

                    // Old secondary references are dropped so that only the current file reference
                    // remains as the secondary.
                    newEvent.References.RemoveAll(x => x.Kind == ReferenceKind.Secondary);

                    // Keeping the primary reference leaves the event's RefNumber as it is and
                    // records the container in RefNumber2; otherwise the container becomes the
                    // primary reference number, the master number moves to RefNumber2, and only
                    // Primary-kind references survive before the container and file references are
                    // added.
                    if (ContainerSelection.MaintainPrimaryReferenceWhenSelected)
                    {
                        newEvent.RefNumber2 = containerNumber;
                        newEvent.References.Add(item);
                        newEvent.References.Add(ContainerSelection.FileReference);
                    }
                    else
                    {
                        newEvent.RefType = "CN";
                        newEvent.RefNumber = containerNumber;
                        newEvent.RefNumber2 = MasterNumber;
                        newEvent.References.RemoveAll(x => x.Kind != ReferenceKind.Primary);
                        newEvent.References.Add(item);
                        newEvent.References.Add(ContainerSelection.FileReference);
                    }

                    // Each event is saved under its own key before any sync or navigation.
                    await LocalStoreService.Instance.PutRecord(newEvent.GetKey(), newEvent);

                    newEvents.Add(newEvent);
                }

                if (_navigationSource.SourcePageKey == "HistoryPage")
                {
                    await SingletonBase<CaptureEventManager>.Instance.StartEventSync(newEvents);
                }
                // The replaced record is deleted only after all the new events have been stored.
                if (_existingEventModel != null)
                    await LocalStoreService.Instance.DeleteRecord(_existingEventModel.GetKey());

                await SingletonBase<NavigationService>.Instance.PopAsync();

                // From history the user just returns to the list; otherwise the capture page opens
                // with the new events.
                if (_navigationSource.SourcePageKey == "HistoryPage")
                    return;

                await SingletonBase<NavigationService>.Instance.PushAsync("CaptureEventPage",
                    new CaptureEventViewModel.NavigationViewModel(newEvents));
            }
        }

        /// <summary>
        /// Opens the editor on a blank "CN" item that is not yet in the list; the editor appends it
        /// on a valid save.
        /// </summary>
        private async void OnAddContainerNumberExecuted(object obj)
        {
            await SingletonBase<NavigationService>.Instance.PushModalAsync("EditContainerNumberPage",
                    new ContainerItemViewModel(new ReferenceType() { Type = "CN" }));
        }

        /// <summary>
        /// Wraps one container reference with a selection flag for the list.
        /// </summary>
        public class ContainerItemViewModel : BaseNotify
        {
            private ReferenceType _container;
            private bool _isSelected;

            public ReferenceType Container
            {
                get => _container;
                set => SetPropertyChanged(ref _container, value);
            }

            public bool IsSelected
            {
                get => _isSelected;
                set => SetPropertyChanged(ref _isSelected, value);
            }

            public Command ToggleContainerSelectionCommand { get; set; }

            public Command EditContainerCommand { get; set; }

            public ContainerItemViewModel(ReferenceType container)
            {
                Container = container;

                // Tapping an item with no number opens the editor instead of toggling, so a blank
                // container cannot be selected directly.
                ToggleContainerSelectionCommand = new Command(o =>
                {
                    if (String.IsNullOrEmpty(Container.Number))
                    {
                        OnEditContainerExecuted(this);
                        return;
                    }
                    IsSelected = !IsSelected;
                    // Done is refreshed through the locator's instance, so this item must belong
                    // to that instance's list.
                    SingletonBase<ViewModelLocator>.Instance.ContainerSelectionViewModel.DoneCommand.ChangeCanExecute();
                });

                EditContainerCommand = new Command(OnEditContainerExecuted);
            }

            private async void OnEditContainerExecuted(object obj)
            {
                await SingletonBase<NavigationService>.Instance.PushModalAsync("EditContainerNumberPage",
                    this);
            }
        }
    }
}
