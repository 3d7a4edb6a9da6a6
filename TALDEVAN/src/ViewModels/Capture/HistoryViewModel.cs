/*
 * Keeps the history screen's list of stored event submissions and wraps each one in a
 * HistoryItemViewModel so bindings can read its status. When the screen appears, the view model
 * subscribes to update and duplicate messages and loads the list from the local store; when it
 * disappears, it unsubscribes. Loading hides completed submissions whose sync time plus the
 * history time limit has passed, sorts the rest newest first, and deletes the expired records from
 * the store. Commands open, delete or resend a single item, and Synchronize and Submit hand events
 * to the capture event manager only when online and not busy. A flag shared by loading and the
 * update handler keeps updates from being applied while the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    /// <summary>
    /// Wraps one stored submission for display; HistoryViewModel replaces the model in place when
    /// an update message arrives.
    /// </summary>
    public class HistoryItemViewModel : BaseViewModel
    {
        private EventSubmitModel _eventSubmit;
        public EventSubmitModel EventSubmit
        {
            get => _eventSubmit;
            set => SetPropertyChanged(ref _eventSubmit, value);
        }
        /// <summary>
        /// Falls back to None when no model is set, so bindings get a value instead of a null
        /// reference.
        /// </summary>
        public EventStatus Status => _eventSubmit?.Status ?? EventStatus.None;

        /// <summary>
        /// Assigns the field directly, so no change notification is raised during construction.
        /// </summary>
        public HistoryItemViewModel(EventSubmitModel eventSubmit)
        {
            _eventSubmit = eventSubmit;
        }
    }

    public class HistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// InitViewModel replaces the whole collection through the property setter, so bindings see
        /// a new instance rather than a cleared one.
        /// </summary>
        private ObservableCollection<HistoryItemViewModel> _allSubmittedEvents;

        public ObservableCollection<HistoryItemViewModel> AllSubmittedEvents
        {
            get => _allSubmittedEvents;
            private set => SetPropertyChanged(ref _allSubmittedEvents, value);
        }

        /// <summary>
        /// Set while InitViewModel runs; both InitViewModel and OnEventUpdated poll it every 500 ms
        /// until a running load ends.
        /// </summary>
        private bool _isProcessingInit;

        public Command<HistoryItemViewModel> DeleteReferenceCommand { get; set; }
        public Command<HistoryItemViewModel> OpenEventCommand { get; set; }
        public Command<HistoryItemViewModel> SyncItemCommand { get; set; }

        /// <summary>
        /// Kept as a field because the sync completion callback disposes it, not the end of
        /// Synchronize.
        /// </summary>
        private Busy _syncBusy;

        public HistoryViewModel()
        {
            DeleteReferenceCommand = new Command<HistoryItemViewModel>(OnDeleteReferenceCommandExecuted);
            OpenEventCommand = new Command<HistoryItemViewModel>(OnOpenEventCommandExecuted);
            SyncItemCommand = new Command<HistoryItemViewModel>(OnSyncItemCommandExecuted);
        }

        /// <summary>
        /// Subscribing before loading means a message that arrives mid-load waits on the init flag
        /// instead of being missed.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<EventSubmitModel>(this, "EventSubmitModelUpdated", OnEventUpdated);
            MessagingCenter.Subscribe<List<EventSubmitModel>>(this, "EventSubmitModelDuplicated", OnEventDuplicated);

            // The Busy scope keeps IsBusy set for the whole load, so opening, submitting and
            // synchronizing return early until it ends.
            using (new Busy(this))
            {
                await InitViewModel();
            }
        }

        /// <summary>
        /// Pairs with the subscriptions in OnAppearing so repeated appearances do not stack
        /// handlers.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<EventSubmitModel>(this, "EventSubmitModelUpdated");
            MessagingCenter.Unsubscribe<List<EventSubmitModel>>(this, "EventSubmitModelDuplicated");
        }

        /// <summary>
        /// Matches the changed submission to a row by Id and updates that row; when no row matches,
        /// it inserts a new row at the top.
        /// </summary>
        private async void OnEventUpdated(EventSubmitModel changedItem)
        {
            if (changedItem == null || AllSubmittedEvents == null) return;

            // Wait until initialization is done since it might override it!
            while (_isProcessingInit)
            {
                await Task.Delay(500);
            }

            // The null-conditional chain skips rows with no model; an unmatched Id yields null,
            // and IndexOf then yields -1.
            var item = AllSubmittedEvents.FirstOrDefault(x => x?.EventSubmit?.Id == changedItem.Id);
            var index = AllSubmittedEvents.IndexOf(item);
            if (item == null || index < 0)
            {
                AllSubmittedEvents.Insert(0, new HistoryItemViewModel(changedItem));
                return;
            }

            // Status is computed from the model, so its change is raised explicitly along with
            // EventSubmit.
            item.EventSubmit = changedItem;
            // Notify changes so bindings are updated
            item.SetPropertyChanged(nameof(item.EventSubmit));
            item.SetPropertyChanged(nameof(item.Status));
        }

        /// <summary>
        /// Reloads the whole list from the store.
        /// </summary>
        private async void OnEventDuplicated(List<EventSubmitModel> events)
        {
            await InitViewModel();
        }

        /// <summary>
        /// Resends an item only when it has a reference type and is not yet transmitted; Submit
        /// then checks the online, busy and already-submitted conditions.
        /// </summary>
        private async void OnSyncItemCommandExecuted(HistoryItemViewModel item)
        {
            var record = item.EventSubmit;

            if (record == null) return;

            if (record.RefType.Length > 0 && record.Status != EventStatus.Transmited)
            {
                await Submit(record);
            }
        }

        private async void OnOpenEventCommandExecuted(HistoryItemViewModel selectedItem)
        {
            var eventSubmitModel = selectedItem?.EventSubmit;

            // Don't open model not containing ScanResult
            // this should ony happen if no validation process was taken
            if (eventSubmitModel?.ScanResult == null || eventSubmitModel.ValidationModel == null) return;
            if (IsBusy) return;

            var containerSelection = eventSubmitModel.ValidationModel.ContainerSelection;

            // When container selection is enabled, only navigate when:
            // -Not in combination with CN
            // -Contains CNs only (nothing else should be selected)
            if (eventSubmitModel.ValidationModel.IsContainerSelectionEnabled)
            {
                // Example: with RefType "BL" and MaintainPrimaryReferenceWhenSelected false, the
                // first test holds and the app goes to container selection; with the flag true, it
                // goes there only if no reference is a CN. All other cases fall through to the
                // capture page.
                if ((eventSubmitModel.RefType != "CN" && !containerSelection.MaintainPrimaryReferenceWhenSelected)
                    || (eventSubmitModel.References.All(x => x.Type != "CN") && containerSelection.MaintainPrimaryReferenceWhenSelected))
                {
                    await NavigationService.Instance.PushAsync(new NavigationItem("HistoryPage", "ContainerSelectionPage", eventSubmitModel), animated: true);
                    return;
                }
            }

            using (new Busy(this))
            {
                // Other rows from the same submit group are attached so they are synchronized
                // together; a row qualifies if it is not transmitted or shares the opened item's
                // status, and the opened item itself is excluded by Id.
                var vm = new CaptureEventViewModel.NavigationViewModel(eventSubmitModel)
                {
                    SourceNavigationPageKey = "HistoryPage"
                };

                // add other events which should be synchronized as well
                var eventsToSync = AllSubmittedEvents
                    .Where(ev => {
                        var item = ev.EventSubmit;
                        return item.EventsSubmitGroupId == eventSubmitModel.EventsSubmitGroupId
                            && (ev.Status != EventStatus.Transmited || ev.Status == eventSubmitModel.Status)
                            && item.Id != eventSubmitModel.Id;
                    })
                    .ToList();

                foreach (var ev in eventsToSync)
                {
                    vm.Events.Add(ev.EventSubmit);
                }

                await NavigationService.Instance.PushAsync("CaptureEventPage", vm, true);
            }
        }

        /// <summary>
        /// Asks for confirmation first and changes nothing on "no"; the row leaves the screen
        /// before the store delete is awaited.
        /// </summary>
        private async void OnDeleteReferenceCommandExecuted(HistoryItemViewModel itemToRemove)
        {
            if (!(await DialogHelper.DisplayAlert(ESPResource.historyPageAlertDeleteTitle, ESPResource.historyPageAlertDeleteQuestion, ESPResource.historyPageAlertDeleteYes, ESPResource.historyPageAlertDeleteNo)))
            {
                return;
            }

            // Update screen
            AllSubmittedEvents.Remove(itemToRemove);

            // Remove from database
            await CaptureEventManager.Instance.DeleteEvent(itemToRemove.EventSubmit);
        }

        /// <summary>
        /// The wait loop and flag keep loads from overlapping; exceptions go to the async error
        /// handler, so callers are not interrupted by a failed load.
        /// </summary>
        public async Task InitViewModel()
        {
            try
            {
                while (_isProcessingInit)
                {
                    await Task.Delay(500);
                }

                _isProcessingInit = true;

                var records = (await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>()).ToList();

                // An empty store still yields an empty collection, so bindings see an empty list
                // after a load.
                if (records.Count == 0)
                {
                    AllSubmittedEvents = new ObservableCollection<HistoryItemViewModel>();
                    return;
                }
                // Rows are ordered by event time, newest first, and ties are ordered by reference
                // number.
                var items = new List<HistoryItemViewModel>();

                // Show items only if disappear date or now - created not over timelimit
                var itemsToShow = records
                    .Where(x => {
                        // Example: a submitted, completed record synced at 10:00 with a 24-hour
                        // limit stays visible until 10:00 the next day; a record missing any of
                        // the three conditions always stays visible.
                        if (x.IsSubmitted && x.IsCompleted && x.SyncTimeStampOffset.HasValue)
                        {
                            return x.SyncTimeStampOffset.Value.AddHours(Constants.HistoryClearSubmittedAfterXHours) >= DateTimeOffset.Now;
                        }
                        return true;
                    })
                    .OrderByDescending(x => x.EventDateTimeOffset)
                    .ThenBy(x => x.RefNumber);

                foreach (var sub in itemsToShow)
                {
                    items.Add(new HistoryItemViewModel(sub));
                }

                AllSubmittedEvents = new ObservableCollection<HistoryItemViewModel>(items);

                // Remove items with visibility time over
                var itemsToRemove = records
                    .Where(x => {
                        // The delete test is wider than the display test, because submitted or
                        // completed is enough; without a sync time the lifted comparison is false,
                        // so such records are kept.
                        if (x.IsSubmitted || x.IsCompleted)
                        {
                            return x.SyncTimeStampOffset?.AddHours(Constants.HistoryClearSubmittedAfterXHours) <= DateTimeOffset.Now;
                        }
                        return false;
                    });

                foreach (var evModel in itemsToRemove)
                {
                    // Deletes by the store key that GetKey builds from the record's Id.
                    await LocalStoreService.Instance.DeleteRecord(BaseModel<EventSubmitModel>.GetKey(evModel.Id));
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
            finally
            {
                // Cleared in finally, so the early empty-store return and failed loads also
                // release anyone waiting.
                _isProcessingInit = false;
            }

        }

        /// <summary>
        /// Starts a full sync only when online, not busy, and at least one row is unsubmitted; when
        /// offline it shows a warning toast instead.
        /// </summary>
        public async Task Synchronize()
        {
            try
            {

                if (IsOnline)
                {
                    if (!IsBusy && AllSubmittedEvents.Any(item => !item.EventSubmit.IsSubmitted))
                    {
                        // The sync callback disposes this Busy, so IsBusy stays set until the
                        // manager reports completion rather than until this method returns.
                        _syncBusy = new Busy(this);

                        // Update list before sync since it might get delayed
                        await InitViewModel();

                        // Passes null for the event list, while Submit passes a one-element list.
                        await CaptureEventManager.Instance.StartEventSync(null, true, r => {
                            _syncBusy?.Dispose();
                        });
                    }
                }
                else
                {
                    ESPResource.historyPageOfflineAlert.ToToast(ToastNotificationType.Warning);
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Sends one record; it does nothing if the app is busy or the record is already submitted,
        /// and shows a toast if the app is offline.
        /// </summary>
        public async Task Submit(EventSubmitModel record)
        {
            try
            {
                if (IsOnline)
                {
                    if (!IsBusy)
                    {
                        if (record.IsSubmitted)
                        {
                            return;
                        }
                        // A record with hard mandatory values missing gets an alert and is not
                        // sent.
                        if (record.IsHardMandatoryMissing)
                        {
                            await DialogHelper.DisplayAlert(ESPResource.captureEventPageEventSubmitTitle, ESPResource.captureEventPageFillMandatoriesMessage, ESPResource.ok);
                        }
                        else
                        {
                            // Stamps the submit time and marks the record ReadyForValidation
                            // before the sync receives it.
                            record.SubmitTimeStampOffset = DateTimeOffset.Now;
                            record.Status = EventStatus.ReadyForValidation;
                            await CaptureEventManager.Instance.StartEventSync(new List<EventSubmitModel> { record }, true);
                        }
                    }
                }
                else
                {
                    ESPResource.historyPageOfflineAlert.ToToast(ToastNotificationType.Warning);
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }
        }
    }
}
