/*
 * Shows, one at a time, the event-completeness results that CheckEventsCompletenessViewModel
 * publishes under the "NewCheckEventResult" message, queuing any that arrive while another is on
 * screen. Each result becomes a reference line and an ordered checklist of its events, where an
 * item counts as done once it has an event date and time. When every item is done and the stored
 * "CheckEventsAutoClose" setting is on, the page waits until it is visible, pauses two seconds,
 * then moves on by itself unless a command cancels the pending tasks first. Moving on shows the
 * next queued result, or closes the modal and resumes scanning once the queue is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel.EventCheckModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.ProcessDriven
{
    public class CheckEventsResultViewModel : BaseViewModel
    {
        private string _eventReference;

        public string EventReference
        {
            get => _eventReference;
            set => SetPropertyChanged(ref _eventReference, value);
        }

        /// <summary>
        /// Rebuilt for each result shown, ordered by each event's Order value.
        /// </summary>
        private List<EventCheckListItemViewModel> _checkList;

        public List<EventCheckListItemViewModel> CheckList
        {
            get => _checkList;
            set => SetPropertyChanged(ref _checkList, value);
        }

        private bool _requiredMissing;

        public bool RequiredMissing
        {
            get => _requiredMissing;
            set => SetPropertyChanged(ref _requiredMissing, value);
        }

        private bool _requiredDone;

        public bool RequiredDone
        {
            get => _requiredDone;
            set => SetPropertyChanged(ref _requiredDone, value);
        }

        private bool _autoClose;

        public bool AutoClose
        {
            get => _autoClose;
            set => SetPropertyChanged(ref _autoClose, value);
        }

        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetPropertyChanged(ref _isVisible, value);
        }
        
        public Command DismissCommand { get; set; }
        public Command DoneCommand { get; set; }
        public Command KeepOpenCommand { get; set; }
        
        /// <summary>
        /// One checklist row; it keeps the whole result it came from so that editing can reuse that
        /// result's scan data.
        /// </summary>
        public class EventCheckListItemViewModel : BaseViewModel
        {

            private CheckEventsCompletenessViewModel.CheckEventResult _eventCheckResult;
            public EventCheckList Source { get; set; } = null;
            public string EventName { get; set; } = null;
            public bool IsEventOk { get; set; } = false;


            public Command EditEventCommand;

            public EventCheckListItemViewModel(CheckEventsCompletenessViewModel.CheckEventResult eventCheckResult, EventCheckList source)
            {
                _eventCheckResult = eventCheckResult;
                EditEventCommand = new Command(OnEditExecuted);
                Source = source;
                EventName = Source.EventCode + " - " + Source.EventName;
                // A row is complete only when its event has a date and time recorded; a null date
                // marks it as missing.
                IsEventOk = Source.EventDateTime != null;
                
                SetPropertyChanged(nameof(EventName));
                SetPropertyChanged(nameof(Source));
                SetPropertyChanged(nameof(EditEventCommand));
            }

            /// <summary>
            /// IsBusy stops a second tap from pushing the capture page twice while the first push
            /// is still running.
            /// </summary>
            private async void OnEditExecuted()
            {
                if (IsBusy)
                    return;
                
                IsBusy = true;

                var activeScanResult = _eventCheckResult.EventScanResult;
                // Writes this row's event code into the scan result shared by every row of the
                // same result, so the capture page opens set to that event type.
                activeScanResult.ValidationResult.EventType = Source.EventCode;

                await NavigationService.Instance.PushAsync("CaptureEventPage", new Capture.CaptureEventViewModel.NavigationViewModel(activeScanResult)
                {
                    SourceNavigationPageKey = "EventProcessSelectionPage"
                }, true);

                IsBusy = false;
            }
        }
        /// <summary>
        /// Holds results waiting to be shown; the result currently on screen is kept in
        /// _processingItem instead.
        /// </summary>
        private BlockingCollection<CheckEventsCompletenessViewModel.CheckEventResult> _eventsCheckQueue = new BlockingCollection<CheckEventsCompletenessViewModel.CheckEventResult>();
        
        public CheckEventsResultViewModel()
        {
            DismissCommand = new Command(OnResumeExecuted);
            DoneCommand = new Command(OnDoneExecuted);
            KeepOpenCommand = new Command(OnKeepOpenExecuted);
            
            // Every result published under this message passes through OnNewCheckEventResult,
            // which queues it.
            Xamarin.Forms.MessagingCenter.Subscribe<CheckEventsCompletenessViewModel, CheckEventsCompletenessViewModel.CheckEventResult>(this, "NewCheckEventResult", OnNewCheckEventResult);
            
            SetPropertyChanged(nameof(DoneCommand));
            SetPropertyChanged(nameof(DismissCommand));
            SetPropertyChanged(nameof(KeepOpenCommand));
        }
        private async void OnResumeExecuted(object obj)
        {
            CancelTasks();

            await ResumeOrDequeueNextEvent();
        }
        private async void OnDoneExecuted(object obj)
        {
            CancelTasks();
            await NavigationService.Instance.PopModalAsync();
            await ScanManager.Instance.StopScanning();

            // Clearing the current item before draining the queue means the next published result
            // starts a fresh display.
            _processingItem = null;

            while (_eventsCheckQueue.Count > 0)
            {
                _eventsCheckQueue.Take();
            }
        }

        private void OnKeepOpenExecuted(object obj)
        {
            CancelTasks();
            AutoClose = false;
        }


        /// <summary>
        /// Null while nothing is on screen; OnNewCheckEventResult checks it to decide whether to
        /// start showing results at once.
        /// </summary>
        private CheckEventsCompletenessViewModel.CheckEventResult _processingItem;

        public async void OnNewCheckEventResult(CheckEventsCompletenessViewModel source, CheckEventsCompletenessViewModel.CheckEventResult newEventCheckResult)
        {
            // Results without scan data are dropped, since the duplicate check below reads
            // RefNumber from it.
            if (newEventCheckResult?.EventScanResult?.ScanResult == null)
                return;
            
            // Only results still waiting in the queue are compared, so a result matching the one
            // on screen can still be queued again.
            if (_eventsCheckQueue.Any(e => e.EventScanResult.ScanResult.RefNumber == newEventCheckResult.EventScanResult.ScanResult.RefNumber))
                return;
            
            _eventsCheckQueue.Add(newEventCheckResult);
            
            // When a result is already on screen, the new one waits until that result is dismissed
            // or closes by itself.
            if (_processingItem == null)
                await DequeueNextEvent();
        }

        private async Task DequeueNextEvent()
        {
            // Take blocks while the queue is empty; both callers reach this point only right after
            // an Add or once Count is above zero.
            _processingItem = _eventsCheckQueue.Take();
            
            if (_processingItem != null)
            {
                EventReference = _processingItem.EventCheckModel.RefType + " - " + _processingItem.EventCheckModel.RefNumber;
                CheckList = _processingItem.EventCheckModel.Events.OrderBy(e => e.Order).Select(e => new EventCheckListItemViewModel(_processingItem, e)).ToList();
                // For example, a checklist with three done items and one missing item gives false,
                // and the stored setting is then not read.
                bool allOk = CheckList.All(cl => cl.IsEventOk);

                if (allOk)
                    allOk = await LocalStoreService.Instance.GetRecord<bool>("CheckEventsAutoClose");

                AutoClose = allOk;
                
                if (AutoClose)
                    await AutoClosePage();
            }
        }
        private async Task AutoClosePage()
        {
            // Gets a fresh token so that a later CancelTasks from Dismiss, Keep open, Done or Back
            // can stop this timer.
            GetNewCancellationToken();

            await Task.Yield();

            // Polls every 250 ms until the page is visible, so the two-second delay only starts
            // counting once the result can be seen.
            while (IsVisible == false)
            {
                await Task.Delay(250);
            }
        
            await Task.Delay(2000);

            // Checked only after both waits, so a command that cancels during either wait stops
            // the page from moving on by itself.
            if (IsCancellationRequested())
                return;

            await ResumeOrDequeueNextEvent();
        }

        private async Task ResumeOrDequeueNextEvent()
        {
            if (_eventsCheckQueue.Count > 0)
            {
                await DequeueNextEvent();
            }
            else
            {
                await NavigationService.Instance.PopModalAsync();
                ScanManager.Instance.ResumeScanning();
                _processingItem = null;
            }
        }

        /// <summary>
        /// Cancels any pending auto-close, then advances exactly as Dismiss does, before the base
        /// back handling runs.
        /// </summary>
        protected override async void OnBackButtonPressed()
        {
            CancelTasks();
            await ResumeOrDequeueNextEvent();
            base.OnBackButtonPressed();
        }
    }
}
