/*
 * Queues attachment IDs for upload and drains them with a fixed set of worker slots,
 * RunningTasksCount of them (five by default). WakeUpProcessingTasks first asks the server which
 * attachments of recent submitted events are still missing, queues them and marks events with
 * nothing missing as Transmited, then starts a worker in every idle slot. Each worker takes IDs
 * off the queue, watermarks and compresses image attachments to a resolution that depends on the
 * network, then uploads directly on Android or hands an instruction message to the iOS transfer
 * code, whose result comes back through OniOsTransferFinished. After each upload result,
 * CheckAndUpdateEventStatus moves the related events out of AttachmentsInUpload. The slot arrays,
 * the pending iOS set and the static heartbeat are shared by the workers, the message handler and
 * WaitCompletion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALDEVAN.Managers.Upload
{
    public class UploadTaskManager : SingletonBase<UploadTaskManager>, ISingletonManageable
    {
        /// <summary>
        /// The slot arrays below are sized from this value when the instance is built, and
        /// WakeUpProcessingTasks loops up to it, so the two must agree.
        /// </summary>
        public static int RunningTasksCount = 5;
        /// <summary>
        /// Minutes without a heartbeat after which WaitCompletion stops waiting for the workers.
        /// </summary>
        private static int _uploadItemTimeout = 5;
        private readonly IPhotoHelper _photoHelper;
        private ClaimListModel _claims => AuthenticationService.Instance.Claims;
        /// <summary>
        /// Refreshed when a wake-up starts and each time a worker takes an item; WaitCompletion
        /// measures its timeout from it.
        /// </summary>
        private static DateTime _lastHeartbeat;
        /// <summary>
        /// One task per worker slot; a null entry or a finished task marks the slot as free for a
        /// new worker.
        /// </summary>
        private readonly Task[] _runningTasks = new Task[RunningTasksCount];
        /// <summary>
        /// Attachment ID each slot is handling, Guid.Empty when none; workers skip any ID found
        /// here so two slots never upload the same attachment at once.
        /// </summary>
        private readonly Guid[] _runningTasksAttachment = new Guid[RunningTasksCount];
        /// <summary>
        /// Only TryTake is used on this queue, so it never blocks a worker; an empty queue simply
        /// ends the worker loop.
        /// </summary>
        private readonly BlockingCollection<Guid> _uploadQueue = new BlockingCollection<Guid>();
        /// <summary>
        /// Used as a set of attachments handed to the iOS transfer and not yet reported back; the
        /// bool value is never read.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _iOsTransfers = new ConcurrentDictionary<Guid, bool>();

        public UploadTaskManager()
        {
            _photoHelper = DependencyService.Get<IPhotoHelper>();

            // The handler runs whenever the iOS transfer code reports a finished transfer,
            // independently of the worker loop.
            MessagingCenter.Subscribe<TransferFinishedMessage>(this, MessageKeys.TransferFinishedMessage,
                async m => await OniOsTransferFinished(m));
        }

        /// <summary>
        /// Callers that queue many IDs pass false and start the workers themselves, as
        /// QueueEventAndPiecesAttachments does before WakeUpProcessingTasks starts the slots.
        /// </summary>
        public void AddToQueue(Guid attachmentId, bool fireStartUpload = true)
        {
            // An ID already waiting is ignored; an ID already taken by a worker can be queued
            // again and is then skipped by the worker check if still in progress.
            if (_uploadQueue.Contains(attachmentId)) return;
            _uploadQueue.Add(attachmentId);
            LogManager.Instance.TrackEvent("EventSyncTaskManager", $"Attachment upload {attachmentId} added to queue",
                attachmentId, LogLevel.Info, "AddToQueue");
            if (fireStartUpload)
                MessagingCenter.Send(this, "UploadTaskStart");
        }

        private async Task QueueEventAndPiecesAttachments()
        {
            try
            {
                var submitted = await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>();
                // Candidates are non-null events flagged for attachment upload and changed within
                // the last 120 hours, so an event changed six days ago is no longer checked.
                var evtList = submitted.Where(x => x != null && x.IsAttachmentUploadCandidate && x.ChangeDate >= DateTimeOffset.Now.AddHours(-120)).ToList();

                if (evtList.Count == 0)
                    return;

                // The server receives the candidate event IDs and answers with the event-level and
                // piece-level attachment IDs it still lacks.
                AttachmentLists missingAttachments = await CheckEventService.Instance.CheckMissingAttachments(
                    evtList.Select(e => e.Id).ToList());

                // Without an answer nothing is queued and no event status changes.
                if (missingAttachments == null)
                    return;

                missingAttachments.EventAttachments?.ForEach(a => AddToQueue(a, false));
                missingAttachments.PieceAttachments?.ForEach(pa => AddToQueue(pa, false));

                foreach (var evt in evtList)
                {
                    // An event counts as complete when none of its own or its pieces' attachments
                    // appear in the server's missing lists. A null list counts as having no
                    // missing attachments.
                    if (evt != null
                        && evt.AttachmentLst.All(a => missingAttachments.EventAttachments?.Contains(a) != true)
                        && evt.Pieces.All(p => p.AttachmentLst.All(a => missingAttachments.PieceAttachments?.Contains(a) != true)))
                    {
                        // The log line is written for any status, but only events still in
                        // AttachmentsInUpload are changed below.
                        LogManager.Instance.TrackEvent("EventSyncTaskManager", $"No missing attachments for event {evt.Id}, set status to Transmitted", evt, LogLevel.Info, "QueueEventAndPiecesAttachments");

                        //if no more missing attachments (that were all correctly uploaded), we can backup the shipment / event
                        if (evt.Status == EventStatus.AttachmentsInUpload)
                        {
                            // Saved to the local store before the message is sent, so listeners
                            // that reload the event see the new status.
                            evt.Status = EventStatus.Transmited;
                            await LocalStoreService.Instance.PutRecord(evt.GetKey(), evt);
                            MessagingCenter.Send(evt, "EventSubmitModelUpdated");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed so that the wake-up still restarts the
                // workers afterwards.
                AppCenterManager.Report(ex, AppCenterManager.Severity.Error);
            }
        }

        /// <summary>
        /// Callers cannot await this method; they use WaitCompletion to wait for the workers it
        /// starts.
        /// </summary>
        public async void WakeUpProcessingTasks()
        {
            // Resetting the heartbeat here keeps WaitCompletion from timing out while the server
            // check is still running.
            _lastHeartbeat = DateTime.Now;
            await QueueEventAndPiecesAttachments();

            DebugManager.WriteLine($"{GetType()}.WakeUpProcessingTasks with {_uploadQueue.Count} upload item(s) in queue.", DebugManager.TraceType.TaskManager);

            //wake up not running and current task
            for (var taskId = 0; taskId < TALDEVAN.Managers.Upload.UploadTaskManager.RunningTasksCount; ++taskId)
            {
                // The loop variable is shared by every iteration of a for loop, so each lambda
                // needs its own copy or it would see the final value.
                var currentTaskId = taskId;
                var currentTask = _runningTasks[taskId];
                // A slot with a live worker is left alone, so each slot never has more than one
                // worker.
                if(currentTask == null || currentTask.IsProcessingDone())
                    _runningTasks[taskId] = Task.Run(() => this.ProcessUpload(currentTaskId));
            }
        }

        /// <summary>
        /// Run through Task.Run, which unwraps the returned Task, so the Task stored in
        /// _runningTasks finishes when the loop ends; the finally also resets the slot to null.
        /// </summary>
        private async Task ProcessUpload(int taskId)
        {
            try
             {
                // The worker ends as soon as the queue is empty instead of waiting for new items.
                while (_uploadQueue.TryTake(out var attachmentId))
                {
                    _lastHeartbeat = DateTime.Now;

                    // A skipped ID is dropped from the queue rather than put back, including one
                    // that is still pending an iOS transfer.
                    if (_runningTasksAttachment.Any(a => a == attachmentId) || _iOsTransfers.ContainsKey(attachmentId))
                        continue;

                    // The slot is claimed before the first await so other workers see the ID from
                    // now on.
                    _runningTasksAttachment[taskId] = attachmentId;

                    //run logic
                    try
                    {
                        LogManager.Instance.TrackEvent("EventSyncTaskManager", $"Start processing upload attachmentId {attachmentId} (task {taskId})", DebugManager.TraceType.TaskManager, LogLevel.Info, "ProcessUpload");

                        AttachmentModel attachment =
                            await LocalStoreService.Instance.GetRecord<AttachmentModel>(BaseModel<AttachmentModel>.GetKey(attachmentId));

                        // A missing record frees the slot and drops the item without any status
                        // change.
                        if (attachment == null)
                        {
                            LogManager.Instance.TrackEvent("EventSyncTaskManager", $"No attachment {attachmentId} found in local store", attachmentId, LogLevel.Info, "ProcessUpload");
                            _runningTasksAttachment[taskId] = Guid.Empty;
                            continue;
                        }

                        // Reads every event to find those that list this attachment directly or
                        // through one of their pieces.
                        var evtSubmitModel = await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>();
                        List<EventSubmitModel> attachmentEvents = evtSubmitModel.Where(e => e.AttachmentLst.Contains(attachmentId) || e.Pieces.Any(p => p.AttachmentLst.Contains(attachmentId))).ToList();

                        if (attachmentEvents == null || attachmentEvents.Count == 0)
                        {
                            // An attachment no event refers to is dropped without being uploaded.
                            LogManager.Instance.TrackEvent("EventSyncTaskManager", $"No event found in local store for attachment {attachmentId}", attachmentId, LogLevel.Info, "ProcessUpload");
                            _runningTasksAttachment[taskId] = Guid.Empty;
                            continue;
                        }


                        // Related events ID
                        attachment.RelatedEvents = attachmentEvents.Select(a => a.Id).ToList();

                        // Get max resolution for image by available network
                        var isOnWifiNetwork = Connectivity.ConnectionProfiles.Any(p => p == ConnectionProfile.WiFi);
                        // The claim types are compared exactly, case included, and the device
                        // counts as on Wi-Fi when any of its connection profiles is Wi-Fi.
                        string resolutionValue = _claims?.FirstOrDefault(x =>
                            x.ClaimType == (isOnWifiNetwork ? "imageMaxPixelsWifi" : "ImageMaxPixelsMobile"))?.ClaimValue;
                        int maxResolution;
                        // A missing, empty or non-numeric claim value, such as "abc", falls back
                        // to the default for the current network.
                        if (string.IsNullOrEmpty(resolutionValue) || !int.TryParse(resolutionValue, out maxResolution))
                            maxResolution = isOnWifiNetwork ? Constants.DefaultImageMaxPixelsWifi : Constants.DefaultImageMaxPixelsMobile;

                        // Upload attachment
                        var withoutWatermarkAttachment = attachment.BytesArray;
                        // Piece attachments get the piece's watermark text, photos, signatures and
                        // persons get the first related event's text, and all of them then
                        // continue into the upload under None; any other type throws, which the
                        // outer catch reports.
                        switch (attachment.Type)
                        {
                            case AttachmentModel.AttachmentType.Piece:
                                try
                                {
                                    // The piece is looked for only in the first related event;
                                    // when none there lists the attachment, the exception below is
                                    // caught and the original bytes are uploaded.
                                    var piece = attachmentEvents.First().Pieces.FirstOrDefault(p =>
                                        p.AttachmentLst.Contains(attachmentId));
                                    if (piece == null) throw new System.Exception($"Cannot process watermark: piece not found for attachment id {attachment.Id}");
                                    var imageSize = await _photoHelper.GetImageSizeAsync(attachment.BytesArray);
                                    // The watermarked bitmap is encoded as JPEG at quality 100 and
                                    // then recompressed to the attachment quality, the resolution
                                    // chosen above and the size limit.
                                    using (var skBitmap =
                                        SkiaSharpHelper.AddBottomRightWatermark(attachment.BytesArray, imageSize,
                                            piece.AttachmentsWatermarkText))
                                    using (var skData = skBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 100))
                                    using (var stream = skData.AsStream())
                                    using (var output = await _photoHelper.CompressImageAsync(stream, Constants.AttachmentQuality,
                                        maxResolution, Constants.MaxAttachmentMbSize))
                                    {
                                        // BytesArray is replaced only when the whole chain
                                        // succeeds; the original bytes stay in
                                        // withoutWatermarkAttachment either way.
                                        attachment.BytesArray = output.ToArray();
                                    }
                                }
                                catch (System.Exception watermarkException)
                                {
                                    // A watermark failure is only reported; the upload still goes
                                    // ahead with the unchanged bytes.
                                    AppCenterManager.Report(
                                        new System.Exception("Failed to add watermark on piece attachment", watermarkException)
                                        , AppCenterManager.Severity.Error);
                                }
                                // C# has no implicit fall-through between cases, so goto case is
                                // what continues into the upload.
                                goto case AttachmentModel.AttachmentType.None;
                            case AttachmentModel.AttachmentType.Photo:
                            case AttachmentModel.AttachmentType.Signature:
                            case AttachmentModel.AttachmentType.Person:
                                try
                                {
                                    var imageSize = await _photoHelper.GetImageSizeAsync(attachment.BytesArray);
                                    // When several events list the attachment, only the first
                                    // one's watermark text is used.
                                    using (var skBitmap =
                                        SkiaSharpHelper.AddBottomRightWatermark(attachment.BytesArray, imageSize,
                                            attachmentEvents.First().AttachmentsWatermarkText))
                                    using (var skData = skBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 100))
                                    using (var stream = skData.AsStream())
                                    using (var output = await _photoHelper.CompressImageAsync(stream, Constants.AttachmentQuality,
                                        maxResolution, Constants.MaxAttachmentMbSize))
                                    { attachment.BytesArray = output.ToArray(); }
                                }
                                catch (System.Exception watermarkException)
                                {
                                    AppCenterManager.Report(new System.Exception("Failed to add watermark on event attachment", watermarkException), AppCenterManager.Severity.Error);
                                }
                                goto case AttachmentModel.AttachmentType.None;
                            case AttachmentModel.AttachmentType.None:
                                // On any platform other than iOS or Android nothing is sent.
                                switch (Xamarin.Forms.Device.RuntimePlatform)
                                {
                                    case "iOS":
                                        // The timestamp set here is overwritten by
                                        // OniOsTransferFinished with the completion time on
                                        // success, or cleared on failure.
                                        attachment.SyncTimeStampOffset = DateTimeOffset.Now;
                                        // Marked as pending before the message goes out so no
                                        // worker picks the same ID again while the transfer runs.
                                        _iOsTransfers[attachmentId] = true;
                                        // Result blocks this worker thread until the base address
                                        // is available.
                                        var baseUri = CommunicationService.Instance.GetBaseUri().Result;
                                        // Piece attachments and all other types go to separate
                                        // endpoints.
                                        var url = attachment.Type == AttachmentModel.AttachmentType.Piece
                                            ? new Uri(baseUri + "/mobile/FileUpload/UploadPieceFile").ToString()
                                            : new Uri(baseUri + "/mobile/FileUpload/UploadEventFile").ToString();
                                        // The worker does not wait for the transfer; its result
                                        // arrives as a TransferFinishedMessage handled by
                                        // OniOsTransferFinished.
                                        MessagingCenter.Send(
                                            new TransferInstructionMessage(attachmentId)
                                            {
                                                JsonLoad = attachment.SerializeObjectSafe(),
                                                Url = url
                                            }, "TransferInstructionMessage");
                                        break;
                                    case "Android":
                                        // The original bytes are passed alongside the watermarked
                                        // attachment; the outcome is read back from UploadError on
                                        // the same object afterwards.
                                        await (attachment.Type == AttachmentModel.AttachmentType.Piece
                                            ? EventService.Instance.UploadPieceFile(attachment, withoutWatermarkAttachment)
                                            : EventService.Instance.UploadEventFile(attachment, withoutWatermarkAttachment));
                                        LogManager.Instance.TrackEvent("EventSyncTaskManager",
                                            string.IsNullOrEmpty(attachment.UploadError)
                                                ? $"Attachment {attachment.Id} successfully uploaded"
                                                : $"Attachment {attachment.Id} upload failed with: {attachment.UploadError}",
                                            attachment, LogLevel.Info, "ProcessUpload");
                                        MessagingCenter.Send(attachment, "AttachmentUpdated");
                                        // The event status is updated before the slot is released,
                                        // so the attachment stays claimed until its events are
                                        // settled.
                                        await CheckAndUpdateEventStatus(attachment);
                                        _runningTasksAttachment[taskId] = Guid.Empty;
                                        break;
                                }

                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failing item is reported as a warning and the loop moves on to the
                        // next ID.
                        AppCenterManager.Report(exception, AppCenterManager.Severity.Warning);
                    }
                }
            }
            finally
            {
                _runningTasks[taskId] = null;
            }
        }

        /// <summary>
        /// When no event list is given, the events referring to the attachment are reloaded from
        /// the store.
        /// </summary>
        private async Task CheckAndUpdateEventStatus(AttachmentModel attachment, List<EventSubmitModel> attachmentEvents = null)
        {
            if (attachmentEvents == null)
            {
                var evtSubmitModel = await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>();
                attachmentEvents = evtSubmitModel
                    .Where(e => e.AttachmentLst.Contains(attachment.Id)
                                || e.Pieces.Any(p => p.AttachmentLst.Contains(attachment.Id))).ToList();
            }

            var allAttachments = new List<Guid>();
            // IDs are collected across all related events, event-level first and piece-level
            // second; an ID present in both lists is simply checked twice.
            allAttachments.AddRange(attachmentEvents.SelectMany(s => s.AttachmentLst).Distinct().ToList());
            allAttachments.AddRange(attachmentEvents.SelectMany(p => p.Pieces).SelectMany(s => s.AttachmentLst).Distinct().ToList());
            var allAttachmentIsSubmitted = new List<Tuple<Guid, bool>>();

            // Each ID costs one local store read, so events with many attachments make this loop
            // slower.
            foreach (var id in allAttachments)
            {
                var a = await LocalStoreService.Instance.GetRecord<AttachmentModel>(BaseModel<AttachmentModel>.GetKey(id));
                // A listed attachment missing from the local store has nothing to upload and is
                // left out of the status check.
                if (a == null)
                    continue;
                allAttachmentIsSubmitted.Add(new Tuple<Guid, bool>(a.Id, a.IsSubmitted));
            }

            foreach (var attachmentEvent in attachmentEvents)
            {
                // Only events still waiting on attachment uploads change status; events in any
                // other state are left as they are.
                if (attachmentEvent.Status != EventStatus.AttachmentsInUpload)
                    continue;

                var transmitted = false;

                if (attachmentEvent.ValidationModel == null)
                    attachmentEvent.ValidationModel = new ShipmentValidationModel();

                if (attachment.IsSubmitted)
                {
                    // An event completes only when every stored attachment it has is submitted;
                    // with A submitted and B not yet, the event stays in AttachmentsInUpload.
                    if (allAttachmentIsSubmitted.Where(a => attachmentEvent.HasAttachment(a.Item1)).ToList().All(a => a.Item2))
                    {
                        attachmentEvent.ValidationModel.Reason = null;
                        attachmentEvent.Status = EventStatus.AttachmentsCompleted;
                        transmitted = true;
                    }
                }
                else
                {
                    // A single failed attachment marks every related waiting event as failed, with
                    // that attachment's error as the reason.
                    attachmentEvent.ValidationModel.Reason = attachment.UploadError;
                    attachmentEvent.Status = EventStatus.AttachmentsUploadFailed;
                    transmitted = true;
                }

                // Events whose status did not change are neither saved nor announced.
                if (transmitted)
                {
                    await LocalStoreService.Instance.PutRecord(attachmentEvent.GetKey(), attachmentEvent);
                    MessagingCenter.Send(attachmentEvent, "EventSubmitModelUpdated");
                }
            }
            // Update shipment list counting badge
            CaptureEventManager.Instance.UpdateSyncCountingBadge();
        }

        /// <summary>
        /// Runs from the message subscription, so exceptions are caught here rather than passed to
        /// a caller.
        /// </summary>
        private async Task OniOsTransferFinished(TransferFinishedMessage message)
        {
            try
            {
                AttachmentModel attachment = await LocalStoreService.Instance.GetRecord<AttachmentModel>(BaseModel<AttachmentModel>.GetKey(message.ObjectId));
                if(attachment != null)
                {
                    DebugManager.WriteLine($"Transfer finished for attachmentId {attachment.Id} / Succeeded: {message.Succeeded} / Error: {message.Error}", DebugManager.TraceType.TaskManager);

                    if (message.Succeeded)
                    {
                        attachment.UploadError = null;
                        attachment.SyncTimeStampOffset = DateTimeOffset.Now;
                        LogManager.Instance.TrackEvent("EventSyncTaskManager", $"Attachment {attachment.Id} successfully uploaded", attachment, LogLevel.Info, "OniOsTransferFinished");
                    }
                    else
                    {
                        // A failure is always recorded with a non-null error text, even when the
                        // message carries none.
                        attachment.UploadError = message.Error ?? "Failed but exception is empty";
                        attachment.SyncTimeStampOffset = null;
                        LogManager.Instance.TrackEvent("EventSyncTaskManager", $"Attachment {attachment.Id} upload failed with: {attachment.UploadError}", attachment, LogLevel.Info, "OniOsTransferFinished");
                    }

                    // Saved first because CheckAndUpdateEventStatus reads each related attachment,
                    // this one included, back from the store.
                    await LocalStoreService.Instance.PutRecord(attachment.GetKey(), attachment);
                    MessagingCenter.Send(attachment, "AttachmentUpdated");
                    await CheckAndUpdateEventStatus(attachment);
                }
            }
            catch (Exception ex)
            {
                AppCenterManager.Report(ex, AppCenterManager.Severity.Error);
            }
            finally
            {
                // Runs even when the record is missing or handling fails, so the ID can be queued
                // and uploaded again; IndexOf gives -1 when no slot holds it.
                _iOsTransfers.TryRemove(message.ObjectId, out _);
                var index = _runningTasksAttachment.IndexOf(message.ObjectId);
                if (index >= 0)
                    _runningTasksAttachment[index] = Guid.Empty;
            }
        }

        /// <summary>
        /// True only while one of the event's or its pieces' attachments is still waiting in the
        /// queue; items already taken by a worker or pending on iOS do not count.
        /// </summary>
        public bool IsProcessingEvent(EventSubmitModel evt)
        {
            // A null event-level list is treated as empty, while each piece is expected to have
            // its own list.
            var allEvtAtt = evt.AttachmentLst?.ToList() ?? new List<Guid>();
            foreach (var p in evt.Pieces)
            {
                allEvtAtt.AddRange(p.AttachmentLst);
            }
            return _uploadQueue.Any(id => allEvtAtt.Contains(id));
        }

        public async Task WaitCompletion()
        {
            // Polls once a second while any slot still holds an unfinished worker.
            while (_runningTasks.Any(t => t != null && !Extensions.IsProcessingDone(t)))
            {
                // With the last heartbeat at 10:00 and a five-minute timeout, the wait stops at
                // the first check after 10:05 even if workers are still running.
                if (DateTime.Now > _lastHeartbeat.AddMinutes(_uploadItemTimeout))
                {
                    LogManager.Instance.TrackEvent("EventSyncTaskManager", "UploadTaskManager execution timed out", null, LogLevel.Info, "WaitCompletion");
                    break;
                }
                await Task.Delay(1000);
            }

            //cleanup
            for (var i = 0; i < _runningTasks.Length; i++)
            {
                _runningTasks[i] = null;
                _runningTasksAttachment[i] = Guid.Empty;
            }
            _iOsTransfers.Clear();
        }
    }
}
