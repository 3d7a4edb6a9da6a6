/*
 * Runs queued event submissions through validation, transmission and attachment-upload preparation
 * on up to five background workers. AddToQueue splits a caller's message into one message per
 * event, all tagged with the caller's MessageId as SyncGroupId. WakeUpProcessingTasks must then be
 * called to start workers, which drain the queue and exit once it is empty. The queue, the
 * in-flight message list and the in-flight event list are shared by all workers, and an event is
 * claimed by one worker at a time. When the last message of a group finishes, completion and
 * upload-start notifications are sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers.Upload;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.Managers.EventSync
{
    /// <summary>
    /// Wraps one event with its outcome for this run; EventId falls back to Guid.Empty when no
    /// model is set, and the claim check in ProcessEvent compares by that value.
    /// </summary>
    public class EventSyncItem
    {
        public Guid EventId => EventSubmitModel?.Id ?? Guid.Empty;
        public EventSubmitModel EventSubmitModel { get; set; }
        public bool Done { get; set; }
        public Exception Exception { get; set; }
        public EventSyncItem(EventSubmitModel evt)
        {
            EventSubmitModel = evt;
        }
    }
    
    public class EventSyncResult
    {
        public Guid MessageId { get; }
        /// <summary>
        /// Success means only that no exception is stored, so IsOffline alone does not make a
        /// result fail.
        /// </summary>
        public bool IsSyncSuccessful { get { return Exception == null; } }
        public bool IsOffline { get; set; }
        public Exception Exception { get; set; }
        public EventSyncResult(Guid messageId)
        {
            MessageId = messageId;
        }
    }
    
    public sealed class EventSyncTaskManager : SingletonBase<EventSyncTaskManager>, ISingletonManageable
    {
        /// <summary>
        /// One slot per worker; a slot is set to null when its worker exits, which lets
        /// WakeUpProcessingTasks start a new one there.
        /// </summary>
        private readonly Task[] _runningTasks = new Task[RunningTasksCount];
        private readonly BlockingCollection<EventSyncTaskMessage> _messageQueue = new BlockingCollection<EventSyncTaskMessage>();
        /// <summary>
        /// Messages taken from the queue but not yet finished; together with the queue it is
        /// counted to tell whether a sync group still has work.
        /// </summary>
        private readonly List<EventSyncTaskMessage> _processingSyncMessages = new List<EventSyncTaskMessage>();
        /// <summary>
        /// Events currently claimed by some worker, guarded by its own lock, so the same EventId is
        /// not processed by two workers at once.
        /// </summary>
        private readonly List<EventSyncItem> _processingSyncItems = new List<EventSyncItem>();
        private const int RunningTasksCount = 5;

        /// <summary>
        /// Queuing alone starts no worker. A message with three items becomes three queued messages
        /// sharing one SyncGroupId; a null SyncItems throws in GetSingleMessages before anything is
        /// queued.
        /// </summary>
        public void AddToQueue(EventSyncTaskMessage eventSyncTask)
        {

            foreach (var singleMessage in eventSyncTask.GetSingleMessages())
            {
                _messageQueue.Add(singleMessage);
            }

            MessagingCenter.Send(eventSyncTask, "EventSyncTaskStart");
        }

        public void WakeUpProcessingTasks()
        {
            for (int i = 0; i < RunningTasksCount; i++)
            {
                // Copies the loop index so each lambda captures its own slot number; capturing i
                // directly would let the tasks see a later value.
                var taskId = i;
                var t = _runningTasks[i];
                // Only a null or finished slot gets a new task, so a worker that is still running
                // is left alone.
                if (t == null || t.IsProcessingDone())
                {
                    _runningTasks[i] = Task.Run(() => ProcessEvent(taskId));
                }
            }
        }

        /// <summary>
        /// Takes messages without blocking and returns once the queue is empty, so work queued
        /// after that needs another WakeUpProcessingTasks call.
        /// </summary>
        private async Task ProcessEvent(int taskId)
        {
            try
            {
                // take sync item message and add it to processing list in one step
                while (TryTakeMessage(out var syncMessage))
                {
                    try
                    {
                        // process sync events messages
                        List<EventSyncItem> claimedSyncItems;
                        lock (_processingSyncItems)
                        {
                            // Keeps only items whose EventId no in-flight item has; e.g. if event
                            // A is being handled by worker 2, a new message for A claims nothing
                            // and this message does not process A.
                            claimedSyncItems = syncMessage.SyncItems.Where(i => _processingSyncItems.All(p => p != null && p.EventId != i.EventId)).ToList();
                            // When every event is already in progress nothing is claimed here, but
                            // the message still counts toward group completion below.
                            if (claimedSyncItems.Count != 0) _processingSyncItems.AddRange(claimedSyncItems);
                        }

                        foreach (var syncItem in claimedSyncItems)
                        {
                            var eventItem = syncItem.EventSubmitModel;
                            try
                            {
                                try
                                {
                                    // The continue still runs the finally below, so a skipped
                                    // event is marked Done and released.
                                    if (eventItem.IsHardMandatoryMissing) continue;

                                    DebugManager.WriteLine($"{nameof(EventSyncTaskManager)} Task {taskId} is processing event {eventItem.Id} ({eventItem.RefNumber}).", DebugManager.TraceType.TaskManager);

                                    SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Start processing event {eventItem.Id} ({eventItem.RefNumber}) with status {eventItem.Status}", eventItem, LogLevel.Info);

                                    // The stage checks are separate ifs in order, so if a step
                                    // leaves the status at the value a later check expects, the
                                    // event moves on in the same pass.
                                    if (eventItem.Status == EventStatus.ReadyForValidation)
                                    {
                                        SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Start validating event {eventItem.Id}", eventItem, LogLevel.Info);
                     
                                        // Status is set and broadcast before the awaited call so
                                        // listeners see the in-progress state, and broadcast again
                                        // afterwards to show whatever the call left.
                                        eventItem.Status = EventStatus.Validating;
                                        MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");
                                        await CheckEventService.Instance.CheckEvent(eventItem);
                                        MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");
                                    }

                                    // TransmissionFailed is accepted here, so queuing a failed
                                    // event again sends it again.
                                    if (eventItem.Status == EventStatus.ReadyForTransmit || eventItem.Status == EventStatus.TransmissionFailed)
                                    {
                                        SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Start event transmission {eventItem.Id}", eventItem, LogLevel.Info);

                                        eventItem.Status = EventStatus.Transmiting;
                                        MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");

                                        var eventTransmitResult = await EventService.Instance.EventTransmit(eventItem);
                                        MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");

                                        // A failed transmission is only logged; the event keeps
                                        // whatever status EventTransmit left on it.
                                        if (!eventTransmitResult.isValid)
                                        {
                                            SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Event transmission failed for {eventItem.Id} with {eventTransmitResult.Message}", eventItem, LogLevel.Info);
                                        }
                                    }

                                    if (eventItem.Status == EventStatus.ReadyForAttachmentsUpload || eventItem.Status == EventStatus.AttachmentsUploadFailed)
                                    {
                                        // The event's own and its pieces' attachment ids are
                                        // gathered here only to be counted and logged.
                                        var attachments = new List<Guid>();
                                        attachments.AddRange(eventItem.AttachmentLst);
                                        List<Guid> piecesAttachments = new List<Guid>();
                                        piecesAttachments.AddRange(eventItem.Pieces.SelectMany(s => s.AttachmentLst));

                                        SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Event {eventItem.Id} transmitted. New status: {Enum.GetName(typeof(EventStatus), eventItem.Status)}", eventItem, LogLevel.Info);

                                        // With no attachments at all the event goes straight to
                                        // Transmited and is saved; continue skips the upload
                                        // status below.
                                        if (attachments.Count == 0 && piecesAttachments.Count == 0)
                                        {
                                            SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"No attachments for event {eventItem.Id}", eventItem, LogLevel.Info);
                                            eventItem.Status = EventStatus.Transmited;
                                            await LocalStoreService.Instance.PutRecord(eventItem.GetKey(), eventItem);
                                            MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");
                                            continue;
                                        }

                                        SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Event {eventItem.Id} has {attachments.Count} attachments and {piecesAttachments.Count} pieces attachments to upload", eventItem, LogLevel.Info);

                                        // Marks the event as waiting on uploads and saves it; no
                                        // upload is started at this point.
                                        eventItem.Status = EventStatus.AttachmentsInUpload;
                                        await LocalStoreService.Instance.PutRecord(eventItem.GetKey(), eventItem);
                                        MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures stay per item: the exception is stored on the item,
                                    // the event is saved with the status it reached, and the loop
                                    // moves to the next item without failing the message.
                                    syncItem.Exception = ex;
                                    AppCenterManager.Report(new Exception($"SyncEventsToServer failed for {eventItem.RefNumber} with: {ex.Message}. Event status: {Enum.GetName(typeof(EventStatus), eventItem.Status)}", ex));
                                    DebugManager.WriteLine($"{nameof(EventSyncTaskManager)} Task {taskId} failed for item {eventItem.Id} ({eventItem.RefNumber}). Error: {ex.Message}", DebugManager.TraceType.TaskManager);

                                    await LocalStoreService.Instance.PutRecord(eventItem.GetKey(), eventItem);
                                    MessagingCenter.Send(eventItem, "EventSubmitModelUpdated");
                                }
                            }
                            finally
                            {
                                // Runs on success, failure and skip alike, releasing the claim so
                                // a later message can process the same event, and refreshing the
                                // badge count.
                                syncItem.Done = true;
                                lock (_processingSyncItems)
                                {
                                    _processingSyncItems.Remove(syncItem);
                                }
                                SingletonBase<CaptureEventManager>.Instance.UpdateSyncCountingBadge();
                            }
                        }

                        int leftMessages = 0;
                        lock (_processingSyncMessages)
                        {
                            _processingSyncMessages.Remove(syncMessage);
                            // Counts group siblings still in flight or still queued; e.g. in a
                            // group of three whose other two are already finished, this gives zero
                            // and this worker reports completion.
                            leftMessages += _processingSyncMessages.Count(m => m != null && m.SyncGroupId == syncMessage.SyncGroupId);
                            // The queue count is taken under the same lock as taking a message, so
                            // only one worker can see zero for a group.
                            leftMessages += _messageQueue.Count(m => m != null && m.SyncGroupId == syncMessage.SyncGroupId);
                        }

                        // Completion is sent with this single message, whose SyncGroupId names the
                        // caller's original message, followed by the upload start.
                        if (leftMessages == 0)
                        {
                            SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Sync group {syncMessage.SyncGroupId} completed. ", syncMessage.SyncGroupId, LogLevel.Info);
                            MessagingCenter.Send(syncMessage, "EventSyncTaskCompleted");
                            MessagingCenter.Send(UploadTaskManager.Instance, "UploadTaskStart");
                        }
                        else
                        {
                            SingletonBase<LogManager>.Instance.TrackEvent(nameof(EventSyncTaskManager), $"Sync group {syncMessage.SyncGroupId} remaining items: {leftMessages}", syncMessage.SyncGroupId, LogLevel.Info);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Only errors outside the per-item handling land here; they are stored on
                        // this single message's result, not on the caller's message.
                        syncMessage.SetException(ex);
                    }
                }
            }
            finally
            {
                // Clearing the slot marks this worker as gone for WakeUpProcessingTasks and
                // WaitCompletion.
                _runningTasks[taskId] = null;
            }
        }

        /// <summary>
        /// Taking and registering happen under the same lock the group count takes, so a count
        /// never runs while a message is in neither collection.
        /// </summary>
        private bool TryTakeMessage(out EventSyncTaskMessage syncMessage)
        {
            lock (_processingSyncMessages)
            {
                if (!_messageQueue.TryTake(out syncMessage)) return false;
                _processingSyncMessages.Add(syncMessage);
                return true;
            }
        }

        /// <summary>
        /// Polls every 250 ms until no slot holds an unfinished task, then sends UploadTaskStart;
        /// with every slot empty it sends at once.
        /// </summary>
        public async Task WaitCompletion()
        {
            while (_runningTasks.Any(t => t != null && !t.IsProcessingDone()))
            {
                await Task.Delay(250);
            }
            MessagingCenter.Send(UploadTaskManager.Instance, "UploadTaskStart");
        }
    }

    public class EventSyncTaskMessage
    {
        private readonly EventSyncResult _syncResult;
        /// <summary>
        /// Each instance, including each split message, gets its own new MessageId.
        /// </summary>
        public Guid MessageId { get; } = Guid.NewGuid();
        /// <summary>
        /// Empty on a caller's message; on split messages it holds the caller's MessageId, which
        /// ProcessEvent uses to group them.
        /// </summary>
        public Guid SyncGroupId { get; set; }
        public IList<EventSyncItem> SyncItems { get; }
        public bool NotifyToast { get; }

        public EventSyncTaskMessage(IList<EventSyncItem> syncItems = null, bool notifyToast = false, Action<EventSyncResult> onCompletedCallback = null)
        {
            OnCompletedCallback = onCompletedCallback;
            SyncItems = syncItems;
            NotifyToast = notifyToast;
            _syncResult = new EventSyncResult(MessageId);
        }

        /// <summary>
        /// Each copy shares NotifyToast and the callback but has its own EventSyncResult, so an
        /// exception or offline flag set on a copy does not reach this message's result.
        /// </summary>
        public IList<EventSyncTaskMessage> GetSingleMessages()
        {
            var list = new List<EventSyncTaskMessage>();

            foreach (var item in SyncItems)
            {
                list.Add(new EventSyncTaskMessage(new List<EventSyncItem>() { item }, NotifyToast, OnCompletedCallback) { SyncGroupId = MessageId });
            }

            return list;
        }

        public void SetException(Exception ex)
        {
            _syncResult.Exception = ex;
        }

        public void SetIsOffline(bool isOffline)
        {
            _syncResult.IsOffline = isOffline;
        }

        public Action<EventSyncResult> OnCompletedCallback { get; }

        public void InvokeOnCompletedCallback()
        {
            OnCompletedCallback?.Invoke(_syncResult);
        }

        /// <summary>
        /// Checks run in order: stored exception first, then offline, then success only if
        /// SyncItems is null or every event is submitted or in upload with no validation reason;
        /// anything else gives the failure toast.
        /// </summary>
        public void ProcessToast()
        {
            if (!NotifyToast) return;

            if (!_syncResult.IsSyncSuccessful)
            {
                var ex = _syncResult.Exception;
                // ex is non-null here because IsSyncSuccessful is false only when an exception is
                // stored.
                ex.Message?.ToToast(ToastNotificationType.Warning);
                AppCenterManager.Report(new Exception($"StartEventSync failed with: {ex.Message}", ex));
            }
            else if (_syncResult.IsOffline)
            {
                ESPResource.captureEventPageOfflineMessage.ToToast(ToastNotificationType.Info);
            }
            else if (SyncItems == null || SyncItems.All(i => i.EventSubmitModel != null && (i.EventSubmitModel.IsSubmitted || i.EventSubmitModel.Status == EventStatus.AttachmentsInUpload) && string.IsNullOrEmpty(i.EventSubmitModel.ValidationModel?.Reason)))
            {
                ESPResource.captureEventPageSendSuccesfull.ToToast(ToastNotificationType.Success);
            }
            else
            {
                ESPResource.captureEventPageSendFailed.ToToast(ToastNotificationType.Warning);
            }
        }
    }
}
