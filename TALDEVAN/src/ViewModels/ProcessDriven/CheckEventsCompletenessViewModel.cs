/*
 * View model for a screen where the user picks event types, then scans items and has each one
 * checked for event completeness. LoadCheckList fills the selectable list and restores two display
 * toggles from the local store. Both check commands start multi-scanning with the same config and
 * differ only in the _checkAllMandatory flag, which OnItemScanned reads to choose the type keys it
 * sends to CheckEvent. The select and unselect commands keep _selectedEventTypes up to date and
 * refresh whether the check-selected command can run. Each checked scan either goes to a result
 * page through MessagingCenter or shows a toast and resumes scanning.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using static TALDEVAN.Managers.CaptureEventManager;
using static TALDEVAN.Managers.ScanManager;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.ProcessDriven
{
    public class CheckEventsCompletenessViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Pairs a scan with its check outcome so the result page receives both in one message.
        /// </summary>
        public class CheckEventResult
        {
            public EventCheckModel EventCheckModel { get; }
            public EventScanResult EventScanResult { get; }

            public CheckEventResult(EventScanResult evtScanResult, EventCheckModel evtCheckModel)
            {
                EventCheckModel = evtCheckModel;
                EventScanResult = evtScanResult;
            }
        }

        private string _title;
        private ListEventTypesModel _eventCheckList;
        private bool _isShowResultViewActivated;
        private bool _isAutoCloseResultActivated;
        public Command<EventTypeModel> SelectEventTypeCommand;
        public Command<EventTypeModel> UnselectEventTypeCommand;
        private Command _checkAllMandatoryCommand;
        private Command _checkSelectedEventsCommand;
        private bool _isCheckAllRequiredVisible;
        /// <summary>
        /// Keys of the chosen event types, kept free of duplicates; while it is empty, the
        /// can-execute predicate disables CheckSelectedEventsCommand.
        /// </summary>
        private readonly List<string> _selectedEventTypes = new List<string>();
        private bool _checkAllMandatory;
        /// <summary>
        /// Shared by both check commands, with all three options off; with AutoResume off,
        /// OnItemScanned calls ResumeScanning itself on the toast path.
        /// </summary>
        private readonly ScanConfig _evsanixConfig = new ScanConfig()
        {
            CheckCaptureAllowed = false,
            CheckAirShipment = false,
            AutoResume = false
        };
        /// <summary>
        /// Makes overlapping OnItemScanned calls wait, so only one CheckEvent call runs at a time.
        /// </summary>
        private bool _isProcessing;

        public string Title
        {
            get => _title;
            set => SetPropertyChanged(ref _title, value);
        }

        public ListEventTypesModel EventCheckList
        {
            get => _eventCheckList;
            set => SetPropertyChanged(ref _eventCheckList, value);
        }

        public bool IsShowResultViewActivated
        {
            get => _isShowResultViewActivated;
            // Every change is written to the local store, and switching it off also switches
            // auto-close off, so auto-close is never left on without the result view.
            set
            {
                SetPropertyChanged(ref _isShowResultViewActivated, value);
                LocalStoreService.Instance.PutRecord("CheckEventsShowResult", value);
                if (!value)
                {
                    IsAutoCloseResultActivated = false;
                }
            }
        }
        public bool IsAutoCloseResultActivated
        {
            get => _isAutoCloseResultActivated;
            set
            {
                SetPropertyChanged(ref _isAutoCloseResultActivated, value);
                LocalStoreService.Instance.PutRecord("CheckEventsAutoClose", value);
            }
        }

        public Command CheckAllMandatoryCommand
        {
            get => _checkAllMandatoryCommand;
            set => SetPropertyChanged(ref _checkAllMandatoryCommand, value);
        }

        public Command CheckSelectedEventsCommand
        {
            get => _checkSelectedEventsCommand;
            set => SetPropertyChanged(ref _checkSelectedEventsCommand, value);
        }

        public bool IsCheckAllRequiredVisible
        {
            get => _isCheckAllRequiredVisible;
            set => SetPropertyChanged(ref _isCheckAllRequiredVisible, value);
        }

        #endregion

        #region Constructor - Destructor
        public CheckEventsCompletenessViewModel()
        {
            SelectEventTypeCommand = new Command<EventTypeModel>(OnCheckEventTypeSelected);
            UnselectEventTypeCommand = new Command<EventTypeModel>(OnCheckEventTypeUnselected);
            CheckSelectedEventsCommand = new Command(OnCheckSelectedEventsExecuted,
              () => _selectedEventTypes.Count > 0);
            CheckAllMandatoryCommand=new Command(OnCheckAllMandatoryExecuted);
        }
        #endregion

        #region Methods
        public async Task LoadCheckList()
        {
            var l = await EventListService.Instance.GetCheckEventTypeList();
            // "VALMERIA_ALL" is taken out of the selectable list and used only as the marker for
            // checking all mandatory events; its presence decides whether that button is shown.
            var item = l.FirstOrDefault(i => i.Key == "VALMERIA_ALL");
            if (item != null)
            {
                l.Remove(item);
            }
            IsCheckAllRequiredVisible = item != null;
            EventCheckList = l;
            // Auto-close is restored first: if the stored show-result value is false, its setter
            // then turns auto-close off and stores that.
            IsAutoCloseResultActivated = await LocalStoreService.Instance.GetRecord<bool>("CheckEventsAutoClose");
            IsShowResultViewActivated = await LocalStoreService.Instance.GetRecord<bool>("CheckEventsShowResult");

        }

        private void OnCheckAllMandatoryExecuted()
        {
            // While IsBusy is true, a repeated tap is dropped.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            // OnItemScanned reads this for every later scan until the other command sets it again.
            _checkAllMandatory = true;
            ScanManager.Instance.BeginEventMultiScanning(null, OnItemScanned,
            _evsanixConfig);
            ReleaseIsBusyAfterDelay(1000);
        }

        private void OnCheckSelectedEventsExecuted()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            _checkAllMandatory = false;
            ScanManager.Instance.BeginEventMultiScanning(null, OnItemScanned,
                _evsanixConfig);
            ReleaseIsBusyAfterDelay(1000);
        }

        private void OnCheckEventTypeSelected(EventTypeModel evtType)
        {
            // The Contains check stops a repeated selection from adding the same key twice.
            if (!_selectedEventTypes.Contains(evtType.Key))
            {
                _selectedEventTypes.Add(evtType.Key);
            }

            CheckSelectedEventsCommand.ChangeCanExecute();
        }

        private void OnCheckEventTypeUnselected(EventTypeModel evtType)
        {
            // An unknown key changes nothing, but ChangeCanExecute still runs so the button tracks
            // a list that may now be empty.
            var selectedType = _selectedEventTypes.FirstOrDefault(e => e == evtType.Key);
            if (selectedType != null)
            {
                _selectedEventTypes.Remove(selectedType);
            }

            CheckSelectedEventsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// An async void scanner callback, so its caller does not await it; the finally block
        /// resets the processing flag even when CheckEvent throws.
        /// </summary>
        private async void OnItemScanned(EventScanResult scanResult)
        {
            // Polls every 250 ms until the previous scan has finished, so results are handled in
            // arrival order, one at a time.
            while (_isProcessing)
            {
                await Task.Delay(250);
            }
            try
            {
                _isProcessing = true;

                var item = await CaptureEventManager.Instance.CheckEvent(scanResult.ScanResult,
                    _checkAllMandatory ? new List<string> { "VALMERIA_ALL" } : _selectedEventTypes);
                // A null result shows nothing and does not resume scanning here.
                if (item == null)
                {
                    return;
                }

                var isCompleted = item.IsCompleted;

                // The result page opens when the user asked to see results, when the item is
                // incomplete, or when validation is down. For example, a complete item with the
                // view off and the service up gets only a toast.
                if (IsShowResultViewActivated || !isCompleted || item.ValidationServiceDown)
                {
                    var evtResultModel = new CheckEventResult(scanResult, item);
                    MessagingCenter.Send(this, "NewCheckEventResult", evtResultModel);

                    // The page is pushed only once; later results reach the open page through the
                    // message above.
                    if (!await NavigationService.Instance.IsInNavigationStack("CheckEventsResultPage"))
                    {
                        await NavigationService.Instance.PushModalAsync("CheckEventsResultPage", false);
                    }
                }
                else
                {
                    string.Format(ESPResource.eventCompletenessSuccessfulItem,
                        scanResult.ScanResult.ToString())
                        .ToToast(ToastNotificationType.Info, null);
                    // On the success path, scanning has to be restarted here because AutoResume is
                    // off in the config.
                    ScanManager.Instance.ResumeScanning();
                }
            }
            finally
            {
                // Cleared in finally so that waiting callbacks are never left looping.
                _isProcessing = false;
            }
        }
        #endregion
    }
}
