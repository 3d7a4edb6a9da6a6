/*
 * Manages captured events and their attachments in LocalStoreService, from scan to server sync. A
 * scan is checked with CheckReference or CheckEvent, turned into an EventSubmitModel by
 * GetNewEvent, and persisted by SaveEvents or SavePieces, which share Save. Save turns already
 * submitted events into new versions through DuplicateEvent. CheckCompletionAndPrepareForSubmit
 * runs mandatory checks and user dialogs, then marks events Offline or ReadyForValidation.
 * StartEventSync picks up stored events, resets failed states and queues ready ones on
 * EventSyncTaskManager. Start must run before LastResult is read, and CleanDeprecatedEvents and
 * DeleteEvent keep attachments that other events still reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers.EventSync;
using TALDEVAN.Managers.Upload;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.Managers
{
    /// <summary>
    /// The only instance state declared here is the last scan result and the initialization flag.
    /// Events, pieces and attachments are read from and written back to LocalStoreService on each
    /// call under the keys returned by their GetKey methods, so separate calls see each other's
    /// changes only through the store.
    /// </summary>
    public class CaptureEventManager : SingletonBase<CaptureEventManager>, ISingletonManageable
    {
        /// <summary>
        /// Result type for submission validation
        /// </summary>
        public enum SubmissionCheckResult
        {
            /// <summary>
            /// Returned when the combined events lack a hard mandatory field, or when pieces lack
            /// one during a piece submission, whether or not a dialog was shown.
            /// </summary>
            HardMandatoryMissing,
            /// <summary>
            /// Returned when the user declines a confirmation dialog. Background sync also returns
            /// it, with no dialog, when soft-mandatory piece data is missing, and the event status
            /// is left unchanged.
            /// </summary>
            UserCancelled,
            /// <summary>
            /// Returned after every event has been stored with status Offline. StartEventSync
            /// passes such events back through the preparation step later.
            /// </summary>
            Offline,
            /// <summary>
            /// Returned after every event has been stored as ReadyForValidation, and also straight
            /// away for a null or empty list without touching the store.
            /// </summary>
            ReadyForSubmit
        }

        /// <summary>
        /// Type of submission, either to submit events or pieces
        /// </summary>
        public enum SubmitType
        {
            /// <summary>
            /// Used by CheckCompletionAndPrepareForSubmit. Hard mandatory gaps in pieces block only
            /// SubmitPieces, and soft piece gaps set IsCompleted to false for SubmitEvents but to
            /// true for SubmitPieces.
            /// </summary>
            SubmitEvents = 0,
            SubmitPieces = 1
        }

        /// <summary>
        /// Scan result contains Scan validation result, and scan model from Migma
        /// </summary>
        public class EventScanResult
        {
            /// <summary>
            /// Filled from the server's reference check. Both flag properties below read false
            /// while either this or ScanResult is null.
            /// </summary>
            public ShipmentValidationModel ValidationResult { get; set; }

            public IScanCodeResult ScanResult { get; set; }
            
            /// <summary>
            /// Selected event type during scan
            /// </summary>
            public string SelectedEventType { get; set; }
            
            /// <summary>
            /// Raw scan data
            /// </summary>
            public string Data { get; set; }

            /// <summary>
            /// True if validation result is a valid reference
            /// </summary>
            public bool IsValidReference => ScanResult != null && ValidationResult != null && ValidationResult.ValidReference;
            /// <summary>
            /// True if validation allows event capture
            /// </summary>
            public bool IsEventCaptureAllowed => ScanResult != null && ValidationResult != null && ValidationResult.EventCaptureAllowed;
            /// <summary>
            /// Error message to display. Will be null if reference is valid
            /// </summary>
            public string ErrorMessage => ValidationResult?.Reason;
        }

        /// <summary>
        /// Last scan result
        /// </summary>
        private EventScanResult _lastResult;
        /// <summary>
        /// Last scan result accessor
        /// </summary>
        public EventScanResult LastResult
        {
            // Reading throws until Start has completed, even when the stored value would be null,
            // so HasLastScan also throws before Start.
            get
            {
                if (!_isInitialized)
                {
                    throw new NotSupportedException("ScanManager not started. Call Start method first before using it");
                }

                return _lastResult;
            }
            // Setting works before Start, but a later Start does not overwrite it, because Start
            // returns early once initialized.
            set
            {
                _lastResult = value;
                // Persisted with the cache's maximum expiry so that Start can restore it in a
                // later session.
                LocalStoreService.Instance.PutRecord("LastScanResult", value, ExpireDate.CacheMaxExpire);
            }
        }

        /// <summary>
        /// Returns true if there is a last scan result
        /// </summary>
        public bool HasLastScan => LastResult?.ScanResult != null;

        /// <summary>
        /// Logged user claims
        /// </summary>
        private ClaimListModel _claims => AuthenticationService.Instance.Claims;

        /// <summary>
        /// Flags if ScanManager has been initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Start function to setup all base functionality, generally should be run at login
        /// </summary>
        public async Task Start()
        {
            // Any exception is logged and rethrown. Because the flag is set only after the restore
            // and the fields manager start succeed, a failed Start can be called again.
            try
            {
                // Repeated calls are no-ops once initialization has finished.
                if (_isInitialized)
                    return;

                // Restores the scan saved by the LastResult setter, or the default when no record
                // exists.
                _lastResult = await LocalStoreService.Instance.GetRecordOrDefault<EventScanResult>("LastScanResult");

                // The fields manager is started before the flag is set, so mandatory checks are
                // available as soon as LastResult becomes readable.
                EventFieldsManager.Instance.Start();

                // Set before cleanup, so a failure during cleanup does not leave the manager
                // uninitialized.
                _isInitialized = true;

                // Cleanup needs no initialized state of its own and works only on stored events
                // and attachments.
                CleanDeprecatedEvents();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Clean old events that are no longer needed from local storage
        /// </summary>
        public async Task CleanDeprecatedEvents()
        {
            // Clean old events or submitted events that never got completed due to failures
            try
            {
                // Clean everything that has been in the system for more than 5 days+, respecting the non expirable state in events
                // (some events might not be submitted yet)
                var events = (await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>()).ToList();

                // With no stored events there is nothing to clean, and the attachment records are
                // not even loaded.
                if (events.Count > 0)
                {
                    // Loaded once and passed to every DeleteEvent call, so that each deletion does
                    // not reload the whole attachment store.
                    var attachments = (await LocalStoreService.Instance.GetAllRecords<AttachmentModel>()).ToList();

                    // First pass: only events whose last change is older than the configured
                    // number of days and that are submitted, in error or processing. An
                    // unsubmitted event that is in none of these states is kept however old it is.
                    var evtsToDelete = events.Where(x =>
                            x.ChangeDate.AddDays(Constants.HistoryCleanErrorAfterXDays) <= DateTimeOffset.Now &&
                            (x.IsSubmitted || x.IsError || x.IsProcessing)).ToList();

                    foreach (var e in evtsToDelete)
                    {
                        // All loaded events are passed as allEvents, so attachments are kept while
                        // any other event still uses them.
                        await DeleteEvent(e, events, attachments);
                    }


                    // Reloaded after the first pass, so the size limit below counts only the
                    // events that survived it.
                    events = (await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>()).ToList();

                    if (events.Count > 0)
                    {
                        // Candidates are submitted or completed events that have a sync time older
                        // than the configured number of hours. They are sorted oldest sync first,
                        // so Take below removes the oldest ones.
                        var evtsToCheck = events.Where(x => (x.IsSubmitted || x.IsCompleted) && x.SyncTimeStampOffset != null && x.SyncTimeStampOffset.Value.AddHours(Constants.HistoryClearSubmittedAfterXHours) <= DateTimeOffset.Now)
                            .OrderBy(x => x.SyncTimeStampOffset).ToList();

                        // If over 100 Events then clean oldest ones
                        if (evtsToCheck.Count - Constants.HistoryMaxDeprecatedSubmitted > 0)
                        {
                            // Deletes only the excess over the limit. For example, with a limit of
                            // 100 and 130 candidates, the 30 oldest are removed and the newest 100
                            // are kept.
                            foreach (var e in evtsToCheck.Take(evtsToCheck.Count - Constants.HistoryMaxDeprecatedSubmitted))
                            {
                                // Delete everything that has already been signaled as completed and has been submitted for more than 100 EVENTS to prevent storage overload
                                await DeleteEvent(e, events, attachments);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so that a caller such as Start surfaces the failure.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Async method to validate references, if reference is valid user should be allowed to create an event for the
        /// requested reference
        /// </summary>
        /// <param name="scanCode">Reference to use in event creation</param>
        /// <returns>Shipment Validation to check if user should be allowed to create an event or not and feedback to the user</returns>
        public async Task<ShipmentValidationModel> CheckReference(IScanCodeResult scanCode, string eventType = null)
        {
            // Unlike most methods here, failures are not rethrown but turned into a negative
            // validation model.
            try
            {
                // The scanned reference is sent both as top-level type and number and as a single
                // Original reference. A null eventType is passed through unchanged.
                var referenceCheckModel = new EventQueryPayloadModel()
                {
                    RefType = scanCode.RefType,
                    RefNumber = scanCode.RefNumber,
                    EventType = eventType,

                    References = new List<ReferenceType>()
                    {
                        new ReferenceType
                        {
                            // Only the Original kind is sent here. GetNewEvent is what adds the
                            // Primary reference later.
                            Kind = ReferenceKind.Original,
                            Type = scanCode.RefType,
                            Number = scanCode.RefNumber
                        }
                    }
                };
                // The service's model is returned as is. EventScanResult reads its ValidReference,
                // EventCaptureAllowed and Reason.
                return await CheckEventService.Instance.CheckReference(referenceCheckModel);
            }
            catch (Exception ex)
            {
                // Any exception is broadcast as "ExceptionOccurred" and replaced by a model that
                // forbids capture. The exception text becomes Reason, which
                // EventScanResult.ErrorMessage shows.
                MessagingCenter.Send(ex, "ExceptionOccurred");
                return new ShipmentValidationModel()
                {
                    EventCaptureAllowed = false,
                    ValidReference = false,
                    Reason = ex.Message
                };
            }
        }

        /// <summary>
        /// Mutates the caller's scanCode. When its References list has no Primary entry, a Primary
        /// copy of the top-level type and number is appended before the model is built, so the list
        /// must not be null.
        /// </summary>
        public EventSubmitModel GetNewEvent(IScanCodeResult scanCode, ShipmentValidationModel validationModel, bool checkAllMandatories = true)
        {
            //Make sure that there at least one Primary Reference inside (in case none came within the command)
            if (scanCode.References.All(x => x.Kind != ReferenceKind.Primary))
                scanCode.References.Add(new ReferenceType()
                {
                    Kind = ReferenceKind.Primary,
                    Type = scanCode.RefType,
                    Number = scanCode.RefNumber
                });

            // The model is built from the scan after the Primary reference has been ensured, so
            // the event always carries one.
            var evtModel = new EventSubmitModel(scanCode, validationModel);
            // The status returned by CheckAllMandatories is discarded here. Callers pass false to
            // skip the check, for example when fields will be checked later at submission.
            if (checkAllMandatories)
            {
                // Called for its effect on the new model. CheckCompletionAndPrepareForSubmit runs
                // the same check again and combines its results.
                EventFieldsManager.Instance.CheckAllMandatories(evtModel);
            }

            // The event is not stored here. Nothing is persisted until SaveEvents or SavePieces is
            // called.
            return evtModel;

        }

        /// <summary>
        /// Async method to validate references, if reference is valid user should be allowed to create an event for the
        /// requested reference
        /// </summary>
        /// <param name="scanCode">Reference to use in event creation</param>
        /// <param name="codes2Check">Additional codes to check. ex. Decodes ids are send to server so they can check if a sub reference is being used already</param>
        /// <returns>Event check result from the server</returns>
        public async Task<EventCheckModel> CheckEvent(IScanCodeResult scanCode, List<string> codes2Check)
        {
            // Unlike CheckReference, failures here are logged and rethrown to the caller.
            try
            {
                // Only the reference number and type are sent. The References list of the scan is
                // not used by this check.
                var refNumber = scanCode.RefNumber;
                // codes2Check is passed on unchanged, including when it is null.
                var referenceCheckModel = new EventCheckPayloadModel()
                {
                    RefNumber = refNumber,
                    RefType = scanCode.RefType,
                    Codes2Check = codes2Check
                };

                // Returns the server's check model without further processing.
                return  await CheckEventService.Instance.CheckEvent(referenceCheckModel);
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the caller must handle the failure itself.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Makes the given collection the piece's full attachment set. For example, a piece holding
        /// [A, B] that is saved with [B, C] has A deleted from the store, B and C written, and its
        /// list becomes [B, C].
        /// </summary>
        public async Task SavePieceAttachments(EventPieceModel pieceModel, ObservableCollection<AttachmentModel> attachments)
        {
            // The order of the steps below matters: the old list is read before it is replaced.
            try
            {
                // This deferred query is evaluated in the loop below, before AttachmentLst is
                // reassigned, so it still compares the old ids with the new collection.
                var attToDelete = pieceModel.AttachmentLst.Where(aId => attachments.All(att => att.Id != aId));

                // Each removed attachment record is deleted from the store, whether or not another
                // piece or event still lists it.
                foreach (var aDel in attToDelete)
                {
                    // Records are addressed by the static GetKey for an id, because only the id of
                    // a removed attachment is known here.
                    await LocalStoreService.Instance.DeleteRecord(AttachmentModel.GetKey(aDel));
                }

                // Every attachment in the collection is written, whether new or unchanged.
                foreach (var att in attachments)
                {
                    // Written under the attachment's own key, so a second save of the same
                    // attachment overwrites it.
                    await LocalStoreService.Instance.PutRecord(att.GetKey(), att);
                }

                // The piece's list now holds exactly the ids of the given collection, in its
                // order.
                pieceModel.AttachmentLst = attachments.Select(a => a.Id).ToList();
                // The piece is stored as its own record, separate from its parent event's record.
                await LocalStoreService.Instance.PutRecord(pieceModel.GetKey(), pieceModel);
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Applies one shared set of attachments to every event in the list. Only attachment types
        /// included in the attachmentTypes flags are added, removed or deleted.
        /// </summary>
        public async Task SaveEventsAttachments(List<EventSubmitModel> events,
                                                ObservableCollection<AttachmentModel> attachments,
                                                AttachmentModel.AttachmentType attachmentTypes)
        {
            // Attachment records are written before any event is updated, so the events never list
            // ids that have no record.
            try
            {
                // A null event list or attachment collection makes the call a no-op.
                if (events != null && attachments != null)
                {
                    // attachmentTypes is a flags value. An attachment is saved only when its Type
                    // is one of the flags set in it.
                    var attachmentsToSave = attachments.Where(a => attachmentTypes.HasFlag(a.Type)).ToList();

                    // Each selected attachment is written once, however many events will reference
                    // it.
                    foreach (var att in attachmentsToSave)
                    {
                        // Written under the attachment's own key, replacing any earlier record
                        // with the same id.
                        await LocalStoreService.Instance.PutRecord(att.GetKey(), att);
                    }

                    // Each event is updated and stored in turn, so a failure partway leaves
                    // earlier events already saved.
                    foreach (var evt in events)
                    {
                        // Adds only the ids the event does not have yet, so saving twice creates
                        // no duplicates.
                        attachmentsToSave.ForEach(id =>
                        {
                            // Contains is a linear search on the event's list, and the order of
                            // existing ids is kept.
                            if (!evt.AttachmentLst.Contains(id.Id))
                            {
                                evt.AttachmentLst.Add(id.Id);
                            }
                        });

                        // Remove all pieces attachments since they are not processed here
                        var attachmentsToRemove = evt.AttachmentLst
                                                     .Where(attachmentId => 
                                                     attachmentsToSave.All(s => s.Id != attachmentId))
                                                     .ToList();

                        // Goes over the event's ids that are not in the saved set, which is the
                        // set of candidates for removal.
                        foreach (var rEvt in attachmentsToRemove)
                        {
                            // The record may be missing. A missing record is still removed from
                            // the event's list below.
                            var attachment = await LocalStoreService.Instance.GetRecordOrDefault<AttachmentModel>(AttachmentModel.GetKey(rEvt));

                            // Attachments of a type outside the mask, such as those handled
                            // elsewhere, stay on the event untouched.
                            if (attachment != null && !attachmentTypes.HasFlag(attachment.Type))
                                continue;

                            // The id is removed from the event's list even when the record is kept
                            // for other events.
                            evt.AttachmentLst.Remove(rEvt);

                            // The record itself is deleted only when every related event is in
                            // this batch, and also when RelatedEvents is empty, since All is true
                            // for an empty list. For example, related events {E1, E2} with a batch
                            // of only E1 keeps the record.
                            if (attachment != null && attachment.RelatedEvents.All(relatedId => events.Any(e => e.Id == relatedId)))
                            {
                                await LocalStoreService.Instance.DeleteRecord(AttachmentModel.GetKey(rEvt));
                            }
                        }

                        // Flags are recomputed from the saved set after the list has been changed.
                        evt.UpdateAttachmentFlags(attachmentsToSave, attachmentTypes);
                        // The event is stored after its attachments, so its record reflects the
                        // final list.
                        await LocalStoreService.Instance.PutRecord(evt.GetKey(), evt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Wraps a single event in a list. anyEventChanges is false, so in Save only events that
        /// are both submitted and completed are turned into new versions, and their attachment ids
        /// stay shared.
        /// </summary>
        public async Task SavePieces(EventSubmitModel evtModel)
        {
            try
            {
                // Changes are always broadcast for piece saves.
                await Save(new List<EventSubmitModel>() { evtModel }, false, true);
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// anyEventChanges is true, so every submitted event is versioned with a deep copy of its
        /// attachments.
        /// </summary>
        public async Task SaveEvents(List<EventSubmitModel> eventsToSave, bool notifyChanges = true)
        {
            try
            {
                // notifyChanges controls the per-event "EventSubmitModelUpdated" messages.
                await Save(eventsToSave, true, notifyChanges);
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Shared by SaveEvents and SavePieces. A null or empty list stores nothing and sends no
        /// messages.
        /// </summary>
        private async Task Save(List<EventSubmitModel> eventsToSave, bool anyEventChanges, bool notifyChanges)
        {
            // The steps below run in order: versioning, collecting shared attachments, setting the
            // group id, then storing.
            try
            {
                // Use duplicate flagged events and check if any of them are submitted, if true
                // duplicate and submit new event
                if (eventsToSave != null && eventsToSave.Count != 0)
                {
                    // Selects the events that must become new versions. Any submitted event
                    // qualifies when the event data changed, but for piece saves only events that
                    // are both submitted and completed do.
                    var eventsToDuplicate = eventsToSave.Where(e => e.IsSubmitted   &&
                                                                   (anyEventChanges ||
                                                                    e.IsCompleted)).ToList();

                    // With nothing to version, the list is saved in place.
                    if (eventsToDuplicate.Count > 0)
                    {
                        // DuplicateEvent changes these same objects in place, so the events in
                        // eventsToSave now carry new ids and a shared new group id.
                        await DuplicateEvent(eventsToDuplicate, anyEventChanges);
                    }

                    // Check if any of them were not duplicated, which probably happens
                    // because submitted events cannot be changed (except for the ones we allow)
                    var retoqueAttachments = new List<Guid>();

                    // True when some events were versioned and at least one event in the batch was
                    // not. Ids are compared after duplication, which works because both lists hold
                    // the same objects.
                    var hasDups = eventsToDuplicate.Any() && eventsToSave.Any(e => eventsToDuplicate.All(dup => dup.Id != e.Id));
                    
                    // Only in this mixed case are signature and person attachments shared from a
                    // versioned event.
                    if (hasDups)
                    { 
                        // The first versioned event's list already holds the copied attachment ids
                        // when a deep copy was made.
                        var dupEvt = eventsToDuplicate.First();
                        // Each attachment on that event is looked up to find its type.
                        foreach (var att in dupEvt.AttachmentLst)
                        {
                            // GetRecord is used rather than GetRecordOrDefault, so every id on the
                            // versioned event must have a stored record.
                            var id = await LocalStoreService.Instance.GetRecord<AttachmentModel>(AttachmentModel.GetKey(att));

                            // Only the Signature and Person types are shared with the events that
                            // were not versioned.
                            if (id.Type == AttachmentModel.AttachmentType.Signature ||
                                id.Type == AttachmentModel.AttachmentType.Person)
                            {
                                // These ids are added to every non-versioned event in the loop
                                // below.
                                retoqueAttachments.Add(att);
                            }
                        }

                    }

                    // Generate submit Group Id here, and keep it only to the new versions created
                    Guid submitGroupId = eventsToDuplicate.FirstOrDefault()?.EventsSubmitGroupId ?? Guid.Empty;

                    // Every event in the batch gets the same group id, which is stored and
                    // broadcast below.
                    foreach (var evtModel in eventsToSave)
                    {
                        // With no versioned event, the group id is taken from the first event in
                        // the list. For example, three unsubmitted events with ids G1, G2 and G3
                        // all end up with G1.
                        if (submitGroupId == Guid.Empty)
                        {
                            // Any later event then keeps that first group id, because it is no
                            // longer empty.
                            submitGroupId = evtModel.EventsSubmitGroupId;
                        }

                        // Assigned to every event, so the whole batch shares one submit group.
                        evtModel.EventsSubmitGroupId = submitGroupId;

                        // Only for events not versioned in a batch where others were. Their
                        // Signature and Person attachments are replaced by the versioned event's
                        // ones.
                        if (eventsToDuplicate.Any() && !eventsToDuplicate.Contains(evtModel))
                        {
                        
                            // Loops over a copy, so removing ids from the live list inside the
                            // loop is allowed.
                            foreach (var sharedAttId in evtModel.AttachmentLst.ToList())
                            {
                                // The shared ids are kept, and the lookup below is skipped for
                                // them.
                                if (retoqueAttachments.Contains(sharedAttId))
                                {
                                    // Moves straight to the next id without touching the store.
                                    continue;
                                }

                                // Shared attachment not available, remove from list.
                                // Probably was moved from pieces and was not batch
                                // saved.
                                var att = await LocalStoreService.Instance.GetRecordOrDefault<AttachmentModel>(AttachmentModel.GetKey(sharedAttId));

                                // Ids without a stored record are dropped, as are Signature and
                                // Person attachments that are not the shared ones.
                                if (att == null ||
                                    att.Type == AttachmentModel.AttachmentType.Signature ||
                                    att.Type == AttachmentModel.AttachmentType.Person)
                                {
                                    // Only the id is removed from the event. The attachment record
                                    // is not deleted here.
                                    evtModel.AttachmentLst.Remove(sharedAttId);
                                }
                            }

                            // Adds each shared id once, so the event and the versioned one
                            // reference the same signature and person records.
                            retoqueAttachments.ForEach(sharedAttId =>
                            { 
                                // Skips ids already on the event, so no duplicates are added.
                                if (!evtModel.AttachmentLst.Contains(sharedAttId))
                                {
                                    evtModel.AttachmentLst.Add(sharedAttId);
                                }
                            }); 
                        }

                        // Stored under the current key, which for versioned events is already the
                        // new id's key.
                        await LocalStoreService.Instance.PutRecord(evtModel.GetKey(), evtModel);
                        // When disabled, the event is still stored but no listener is told about
                        // it.
                        if (notifyChanges)
                        {
                            // Sent once per event, after that event has been stored.
                            MessagingCenter.Send(evtModel, "EventSubmitModelUpdated");
                        }
                    }

                    // Refresh pending counter
                    UpdateSyncCountingBadge();
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Turns each given event into a new version in place. The old id moves to PreviousId, a
        /// new id is assigned, status and timestamps are reset, and the pieces are relinked. The
        /// stored record moves from the old key to the new one.
        /// </summary>
        public async Task DuplicateEvent(List<EventSubmitModel> eventsToDuplicate, bool deepCopy)
        {
            // Any failure is logged and rethrown. Events handled before it keep their new records.
            try
            {
                // One group id is shared by every event versioned in this call.
                var duplicateKey = Guid.NewGuid();
                // Maps each original attachment id to its copy across all events and pieces in
                // this call, so an attachment shared by several of them is copied once and every
                // copy points to the same new id.
                Dictionary<Guid, Guid> dupAttLink = new Dictionary<Guid, Guid>();
                foreach (var eventToDup in eventsToDuplicate)
                {
                    // Remember this event key, to delete it later
                    var deleteKey = eventToDup.GetKey();

                    // Duplicate event
                    eventToDup.PreviousId = eventToDup.Id;
                    // GetKey is read before this line, so the old record can still be deleted
                    // after the id changes.
                    eventToDup.Id = Guid.NewGuid();
                    // Overrides any earlier group, and Save then applies this group to the whole
                    // batch.
                    eventToDup.EventsSubmitGroupId = duplicateKey;
                    // Resets the status, so the new version has to go through preparation and sync
                    // again.
                    eventToDup.Status = EventStatus.None;
                    // Completed unless pieces are enabled and piece information is missing. For
                    // example, pieces enabled with data missing gives false, and pieces disabled
                    // always gives true.
                    eventToDup.IsCompleted = !eventToDup.PiecesEnabled || !eventToDup.IsPieceInformationMissing;
                    // The new version takes the current time as its timestamp.
                    eventToDup.TimeStampOffset = DateTimeOffset.Now;
                    // Reset any submit status here
                    eventToDup.SubmitTimeStampOffset = null;
                    // With sync time cleared, the new version is not counted as synced by the
                    // cleanup or the badge logic.
                    eventToDup.SyncTimeStampOffset = null;

                    // Create a copy of all pieces
                    foreach (var piece in eventToDup.Pieces)
                    {
                        // Each piece keeps a link to its previous id.
                        piece.PreviousId = piece.Id;
                        // A new id is assigned to every piece, whether or not a deep copy is made.
                        piece.Id = Guid.NewGuid();
                        // The pieces now point at the event's new id rather than the old one.
                        piece.EventSubmitModelId = eventToDup.Id;

                        // Reset any submit status here
                        piece.SyncTimeStampOffset = null;
                    }

                    // Without a deep copy, the event and its pieces keep referencing the same
                    // attachment ids as before.
                    if (deepCopy)
                    {                    
                        // Now duplicate all attachments associated with the event as well as the ones from pieces
                        List<Guid> dupEvtAttLst = new List<Guid>();
                        // Event attachments are copied whether or not they have been submitted.
                        foreach (var att in eventToDup.AttachmentLst)
                        {
                            // Receives either an existing copy's id or a newly created one.
                            Guid dupAttId;

                            // When the same id was already copied in this call, its copy is reused
                            // instead of being copied again.
                            if (!dupAttLink.TryGetValue(att, out dupAttId))
                            {
                                // The id under which the copy is stored.
                                dupAttId = Guid.NewGuid();
                                
                                // Duplicate Attachment
                                var originalAttachment = await LocalStoreService.Instance.GetRecord<AttachmentModel>(AttachmentModel.GetKey(att));
                                // The loaded record is stored again under a new id. The record
                                // under the original key is not deleted here.
                                var duplicateAttachment = originalAttachment;
                                // Setting the id changes the record's key for the write below.
                                duplicateAttachment.Id = dupAttId;
                                // With sync time cleared, the copy has to be uploaded again.
                                duplicateAttachment.SyncTimeStampOffset = null;
                                // Written before the link is added, so a failure leaves no entry
                                // in the map.
                                await LocalStoreService.Instance.PutRecord(duplicateAttachment.GetKey(), duplicateAttachment);

                                // Add link 
                                dupAttLink.Add(att, duplicateAttachment.Id);
                            }

                            // The event's new list keeps the original order of its ids.
                            dupEvtAttLst.Add(dupAttId);
                        }

                        // Replaces the event's list with the copied ids.
                        eventToDup.AttachmentLst = dupEvtAttLst;

                        // Piece attachments share the same map, so an attachment on both the event
                        // and a piece is copied once.
                        foreach (var piece in eventToDup.Pieces)
                        {
                            // Holds the copied ids for this piece.
                            var dupPieceAttLst = new List<Guid>();

                            // Each of the piece's attachment ids is mapped to a copy.
                            foreach (var att in piece.AttachmentLst)
                            {
                                // Receives either an existing copy's id or a newly created one.
                                Guid dupAttId;

                                // A copy already made in this call is reused.
                                if (!dupAttLink.TryGetValue(att, out dupAttId))
                                {
                                    // The id under which the copy is stored.
                                    dupAttId = Guid.NewGuid();

                                    // Duplicate Attachment
                                    var originalAttachment = await LocalStoreService.Instance.GetRecord<AttachmentModel>(AttachmentModel.GetKey(att));
                                    // A piece attachment not yet submitted is not copied, and its
                                    // id is left out of the piece's new list.
                                    if (!originalAttachment.IsSubmitted)
                                    {
                                        // Attachment not submitted yet, skip
                                        continue;
                                    }

                                    // As for event attachments, the loaded record is stored again
                                    // under the new id.
                                    var duplicateAttachment = originalAttachment;
                                    // Setting the id changes the record's key for the write below.
                                    duplicateAttachment.Id = dupAttId;
                                    // The copy has to be synced again.
                                    duplicateAttachment.SyncTimeStampOffset = null;
                                    // Written before the link is added.
                                    await LocalStoreService.Instance.PutRecord(duplicateAttachment.GetKey(), duplicateAttachment);

                                    // Add link 
                                    dupAttLink.Add(att, duplicateAttachment.Id);
                                }

                                // Keeps the piece's order of attachment ids.
                                dupPieceAttLst.Add(dupAttId);
                            }

                            // Replaces the piece's list with the copied ids.
                            piece.AttachmentLst = dupPieceAttLst;
                        }
                    }

                    // Save and delete with new Keys here
                    await LocalStoreService.Instance.PutRecord(eventToDup.GetKey(), eventToDup);
                    // The new record is written before the old key is deleted, so a failure
                    // between the two leaves both versions rather than neither.
                    await LocalStoreService.Instance.DeleteRecord(deleteKey);
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs mandatory checks and confirmation dialogs, then sets each event to Offline or
        /// ReadyForValidation and stores it. With comingFromSyncEventsToServer set, no dialog is
        /// shown and every check that would ask the user returns right away.
        /// </summary>
        public async Task<SubmissionCheckResult> CheckCompletionAndPrepareForSubmit(List<EventSubmitModel> events, SubmitType submitType, bool comingFromSyncEventsToServer = false)
        {
            // Any failure is logged and rethrown.
            try
            {
                // Nothing to check, and nothing is stored or shown.
                if (events == null || events.Count == 0)
                {
                    return SubmissionCheckResult.ReadyForSubmit;
                }

                // Null entries are dropped before the statuses are combined.
                events = events.Where(e => e != null).ToList();

                // Both start at MandatoryOk and collect flags by bitwise OR over all events.
                MandatoryFieldsStatus mandatoryFieldStatus = MandatoryFieldsStatus.MandatoryOk;
                MandatoryFieldsStatus piecesMandatoryStatus = MandatoryFieldsStatus.MandatoryOk;

                // Logs the whole batch before any check runs.
                LogManager.Instance.TrackEvent("Capture Event Form", "Saving events", events);

                // Make sure it won't be downgrade due to previous
                // validation.
                if (App.IsOnline)
                {
                    // Check for Mandatories regardless of the Status, given that submit button will display the issue
                    // (was already created)
                    foreach (var e in events)
                    {
                        // Flags from all events are combined. For example, one event missing a
                        // soft field and another missing a hard field give both flags, and the
                        // hard check below wins.
                        mandatoryFieldStatus |= EventFieldsManager.Instance.CheckAllMandatories(e);
                        // Piece statuses are combined across events in the same way.
                        piecesMandatoryStatus |= e.PiecesMandatoryStatus;
                    }

                    // Check Hard Mandatories
                    if (mandatoryFieldStatus.HasFlag(MandatoryFieldsStatus.MissingHardMandatory))
                    {
                        // Background sync returns without a dialog, leaving each event's status
                        // unchanged.
                        if (comingFromSyncEventsToServer)
                            return SubmissionCheckResult.HardMandatoryMissing;

                        // We alert user that there are mandatories missing

                        await DialogHelper.DisplayAlert(ESPResource.captureEventPageEventSubmitTitle, ESPResource.captureEventPageFillMandatoriesMessage, ESPResource.ok);
                        // Returned after the alert, and nothing is stored.
                        return SubmissionCheckResult.HardMandatoryMissing;
                    }

                    // Check Soft Mandatories
                    if (!comingFromSyncEventsToServer && (mandatoryFieldStatus.HasFlag(MandatoryFieldsStatus.MissingSoftMandatory) || mandatoryFieldStatus.HasFlag(MandatoryFieldsStatus.MissingDamageImageSoftMandatory) || piecesMandatoryStatus.HasFlag(MandatoryFieldsStatus.MissingDamageImageSoftMandatory)))
                    {
                        // DisplayAlert returns true for the force-submit button. Cancel stops the
                        // whole submission.
                        if (!await DialogHelper.DisplayAlert(ESPResource.captureEventPageEventSubmitTitle, ESPResource.captureEventPageConfirmIncompleteMessage, ESPResource.captureEventPageConfirmIncompleteForceSubmitBtn, ESPResource.cancel))
                        {
                            // Nothing is stored when the user cancels.
                            return SubmissionCheckResult.UserCancelled;
                        }
                    }

                    // Check if all mandatories have been fullfilled
                    if (submitType == SubmitType.SubmitPieces && piecesMandatoryStatus.HasFlag(MandatoryFieldsStatus.MissingHardMandatory))
                    {
                        // Piece hard mandatories block only piece submissions, and background sync
                        // returns without a dialog.
                        if (comingFromSyncEventsToServer)
                            return SubmissionCheckResult.HardMandatoryMissing;

                        // The alert is shown, and nothing is stored.
                        await DialogHelper.DisplayAlert(ESPResource.captureEventPagePieceSubmitTitle, ESPResource.captureEventPageFillMandatoriesMessage, ESPResource.ok);
                        // Nothing is stored for this result.
                        return SubmissionCheckResult.HardMandatoryMissing;
                    }
                }

                // Ask the user to confirm the piece count
                if (!comingFromSyncEventsToServer && _claims != null && !_claims.HasClaim("App_GUI_PieceCount_Alert_Disable"))
                {
                    // Total processed pieces across all events. The confirmation runs before the
                    // offline check, so it is also shown when offline.
                    var pcs = events.Sum(e => e.PiecesProcessed);

                    // The singular text is used for zero or one piece.
                    string msg = ESPResource.captureEventPagePieceCountConfirm;

                    // For more than one piece, the plural text is used with the count inserted.
                    if (pcs > 1)
                        msg = string.Format(ESPResource.captureEventPagePiecesCountConfirm, pcs);

                    // Cancelling here stops the submission before anything is stored.
                    if (!await DialogHelper.DisplayAlert(ESPResource.captureEventPagePieceSubmitTitle, msg, ESPResource.confirm, ESPResource.cancel))
                    {
                        // Nothing is stored when the user cancels.
                        return SubmissionCheckResult.UserCancelled;
                    }
                }

                // The online checks above were skipped in this case, so offline events are stored
                // without any mandatory check.
                if (!App.IsOnline)
                {
                    // Offline, notify request
                    foreach (var evt in events)
                    {
                        // Offline events are picked up later by StartEventSync, which prepares
                        // them again.
                        evt.Status = EventStatus.Offline;
                        // Stored at once, so the Offline status survives a restart.
                        await LocalStoreService.Instance.PutRecord(evt.GetKey(), evt);
                    }

                    // Background sync does not show the offline alert.
                    if (!comingFromSyncEventsToServer)
                    {
                        // The user is told the events were stored for later sending.
                        await DialogHelper.DisplayAlert(ESPResource.captureEventPageEventSubmitTitle, ESPResource.captureEventPageOfflineMessage, ESPResource.ok);
                    }

                    // ReadyForValidation is not set for these events.
                    return SubmissionCheckResult.Offline;
                }

                // Check for soft mandatories

                if (piecesMandatoryStatus.HasFlag(MandatoryFieldsStatus.MissingSoftMandatory))
                {
                    // For an event submission, the user chooses between submitting now and filling
                    // in the pieces first.
                    if (submitType == SubmitType.SubmitEvents)
                    {
                        // Background sync never decides this on the user's behalf.
                        if (comingFromSyncEventsToServer)
                        {
                            // The events stay as they were.
                            return SubmissionCheckResult.UserCancelled;
                        }

                        // true means submit now, false means go back and fill in the pieces.
                        var response = await DialogHelper.DisplayAlert(ESPResource.captureEventPageEventSubmitTitle, ESPResource.captureEventPagePiecesInformationMissingMsg, ESPResource.captureEventPagePiecesInformationMissingSubmitNowBtn, ESPResource.captureEventPagePiecesInformationMissingFillPiecesBtn);
                        // Nothing is stored when the user goes back.
                        if (!response) 
                        {
                            // Nothing is stored.
                            return SubmissionCheckResult.UserCancelled;
                        }

                        // Flag events to pieces completed (close do not submit pieces)
                        events.ForEach(e => { e.IsCompleted = false; });
                    }
                    else if (submitType == SubmitType.SubmitPieces)
                    {
                        // Background sync never decides this on the user's behalf.
                        if (comingFromSyncEventsToServer)
                        {
                            // The events stay as they were.
                            return SubmissionCheckResult.UserCancelled;
                        }

                        // true forces the pieces to close despite the missing data.
                        var response = await DialogHelper.DisplayAlert(ESPResource.captureEventPagePiecesSubmitTitle, ESPResource.captureEventPagePiecesFoceCloseMsg, ESPResource.captureEventPagePiecesFoceCloseBtn, ESPResource.captureEventPagePiecesInformationMissingFillPiecesBtn);
                        // Nothing is stored when the user goes back.
                        if (!response)
                        {
                            // Nothing is stored.
                            return SubmissionCheckResult.UserCancelled;
                        }
                        else
                        {
                            // Flag events to completed (complete)
                            events.ForEach(e => { e.IsCompleted = true; });
                        }
                    }
                }
                else
                {
                    // Flag close and submit
                    events.ForEach(e => { e.IsCompleted = true; });
                }
            

                // Send all valid references to the server to validate them
                // in the background
                foreach (EventSubmitModel evt in events)
                {
                    // Every remaining event is marked ready and stored, so the sync step can pick
                    // it up.
                    evt.Status = EventStatus.ReadyForValidation;
                    // Stored one event at a time, so a failure partway leaves earlier events
                    // already marked.
                    await LocalStoreService.Instance.PutRecord(evt.GetKey(), evt);
                }

                // Every event was stored with ReadyForValidation.
                return SubmissionCheckResult.ReadyForSubmit;
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Delete an event
        /// </summary>
        /// <param name="eventToDelete">Event to Delete</param>
        public async Task DeleteEvent(EventSubmitModel eventToDelete, List<EventSubmitModel> allEvents = null, List<AttachmentModel> allAttachments = null)
        {
            // A null event is a no-op. The event record is deleted after its attachment records,
            // whether or not any of those are kept.
            try
            {
                // Nothing is deleted and the badge is not updated.
                if (eventToDelete != null)
                {
                    // Ids returned by GetAllAttachmentIds are the candidates for deletion.
                    var evtAttachments = eventToDelete.GetAllAttachmentIds();
                    // Delete attachments that are not used in other events
                    if (allEvents == null)
                    {
                        // Loaded from the store only when the caller did not pass the list.
                        allEvents = (await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>()).ToList();
                    }

                    if (allAttachments == null)
                    {
                        // The same applies to the attachments.
                        allAttachments = (await LocalStoreService.Instance.GetAllRecords<AttachmentModel>()).ToList();
                    }

                    // An attachment is a candidate when the event lists it and no other event in
                    // allEvents does. Null records are skipped.
                    var attToDelete = allAttachments.Where(a =>
                                                     a != null &&
                                                     evtAttachments.Contains(a.Id) &&
                                                     !allEvents.Any(e => e.Id != eventToDelete.Id &&
                                                                          e.HasAttachment(a.Id)));

                    // Each candidate faces one more check before its record is deleted.
                    foreach (var a in attToDelete)
                    {

                        // Kept when RelatedEvents names any other event. For example, related {E1,
                        // E2} while deleting E1 keeps the record, even if E2 was not in allEvents.
                        var useRefs = a.RelatedEvents.Any(e => e != eventToDelete.Id);

                        // The record stays for the other event.
                        if (useRefs)
                            continue;

                        // Deleted only after both checks pass.
                        await LocalStoreService.Instance.DeleteRecord(a.GetKey());

                    }

                    // Delete from database and remove from list container
                    var key = eventToDelete.GetKey();
                    // The event record is removed whatever happened to its attachments.
                    await LocalStoreService.Instance.DeleteRecord(key);

                    // Update badge once items have been deleted
                    UpdateSyncCountingBadge();
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Queues events for sync. An explicit list is sent as given, and a null list means every
        /// pending stored event is gathered, reset and prepared first. When offline or not logged
        /// in, a completed message marked offline is sent instead.
        /// </summary>
        public async Task StartEventSync(List<EventSubmitModel> itemsToSubmit = null, bool notifyToast = false, Action<EventSyncResult> onCompletedCallback = null)
        {
            // Any failure is logged and rethrown.
            try
            {
                // Check migration for old state
                var offlineState = await LocalStoreService.Instance.GetRecordOrDefault<string>("patchOfflineStatus");

                // One-time migration: while the marker record is empty, TransmissionFailed events
                // that have no validation reason are set to Transmited, and the marker is then
                // written, so the patch runs once per store.
                if (string.IsNullOrEmpty(offlineState))
                {
                    var eventsOfflineRejected = (await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>())
                                                                .Where(x => x.Status == EventStatus.TransmissionFailed &&
                                                                            string.IsNullOrEmpty(x.ValidationModel?.Reason));

                    // Patch already processed events with bad state
                    foreach (var evt in eventsOfflineRejected)
                    {
                        // Only events matching the filter above are changed.
                        evt.Status = EventStatus.Transmited;

                        // Each patched event is stored before the marker is written.
                        await LocalStoreService.Instance.PutRecord(evt.GetKey(), evt);
                    }

                    // Written after all patched events are stored, so a failure before this line
                    // makes the patch run again.
                    await LocalStoreService.Instance.PutRecord("patchOfflineStatus", "done");
                }

                // The badge is refreshed even when the sync ends early below.
                UpdateSyncCountingBadge();
                // Any login status other than Current is treated like being offline.
                if (!App.IsOnline || AuthenticationService.Instance.AuthenticationStatus != AuthenticationService.LoginStatus.Current)
                {
                    // For this message we set offline so that nothing get updated
                    // and send to notify of a failure.
                    EventSyncTaskMessage noop = new EventSyncTaskMessage(null, notifyToast, onCompletedCallback);
                    // Marked offline, so listeners of the completed message can tell that nothing
                    // was synced.
                    noop.SetIsOffline(true);

                    // Sent with no items, still carrying the callback and toast flag.
                    MessagingCenter.Send(noop, "EventSyncTaskCompleted");

                    // Nothing is queued.
                    return;
                }

                // A caller-supplied list skips the gathering, resetting and preparation below.
                var items = itemsToSubmit?.Select(i => new EventSyncItem(i))?.ToList();

                // Only a null list triggers the gathering step. An empty list is sent on as it is.
                if (items == null)
                {
                    // All stored events are loaded for filtering.
                    var evts = await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>();
                    // A concrete list, so the filters below work on the same snapshot.
                    var allEvents = evts.ToList();
                    // Only incomplete or unsubmitted events changed in the last 24 hours are
                    // retried.
                    var pendingEvts = allEvents.Where(x => (!x.IsSubmitted || !x.IsCompleted) &&
                                                               x.ChangeDate >= DateTimeOffset.Now.AddHours(-Constants.SyncRetryFailedForXHours))
                                                               .ToList();

                    // Errored events, and processing events that UploadTaskManager is not
                    // handling, are moved back to a ready state by status so that they are
                    // retried.
                    pendingEvts.Where(e => e.IsError || (e.IsProcessing && !UploadTaskManager.Instance.IsProcessingEvent(e)))
                               .ToList()
                               .ForEach(i =>
                               {
                                   // Statuses not listed keep their value.
                                   switch(i.Status)
                                   {
                                       // Validation states are reset only under the condition
                                       // below.
                                       case EventStatus.Validating:
                                       case EventStatus.ValidationFailed:
                                           // A null ValidationModel or ValidReference counts as
                                           // true, so such events keep their status. Only an
                                           // explicit false is reset.
                                           if (!(i.ValidationModel?.ValidReference??true))
                                           {
                                               // This is only for validation, SubmitForValidation
                                               // will perform only this check in here and just this one
                                               // that is for connectivity. Any other errors will be
                                               // handled by the server calls.
                                               i.Status = EventStatus.ReadyForValidation;
                                           }
                                           // Validation states need no further handling.
                                           break;
                                       case EventStatus.Transmiting:
                                       case EventStatus.TransmissionFailed:
                                            // Both transmission states retry transmission.
                                            i.Status = EventStatus.ReadyForTransmit;
                                            // Nothing more to do for this status.
                                            break;
                                       case EventStatus.AttachmentsInUpload:
                                       case EventStatus.AttachmentsUploadFailed:
                                           // Both upload states retry the attachment upload.
                                           i.Status = EventStatus.ReadyForAttachmentsUpload;
                                           // Nothing more to do for this status.
                                           break;
                                       // These states keep their value.
                                       case EventStatus.ContainerSelectionPending:
                                       case EventStatus.ReadyForTransmit:
                                       case EventStatus.Transmited:
                                           // Nothing to change.
                                           break;
                                       default:
                                           // Any other status is left unchanged.
                                           break;
                                   }
                               });

                    // Offline events go back through preparation in background mode, so no dialog
                    // is shown and, being online here, they can move to ReadyForValidation. The
                    // result is not used.
                    await CheckCompletionAndPrepareForSubmit(pendingEvts.Where(e => e.Status == EventStatus.Offline).ToList(),
                                                             SubmitType.SubmitEvents,
                                                             true);

                    // Only events now in a ready state are queued.
                    items = pendingEvts.Where(i => i.IsReadyState).Select(i => new EventSyncItem(i)).ToList();
                }

                // The callback and toast flag travel with the message to the task manager.
                var evtSync = new EventSyncTaskMessage(items, notifyToast, onCompletedCallback);

                // Just notify because all are completed but need to trigger count update just in case
                if (evtSync.SyncItems.Count == 0)
                {
                    // An empty set still sends the completed message, so the callback and
                    // listeners run.
                    MessagingCenter.Send(evtSync, "EventSyncTaskCompleted");
                    // Nothing is queued.
                    return;
                }

                // Update state for all events being processed right away
                EventSyncTaskManager.Instance.AddToQueue(evtSync);
            }
            catch (Exception ex)
            {
                // Logged and rethrown to the caller.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }

        }

        /// <summary>
        /// Update pending events badge inside tab button for events
        /// </summary>
        public async void UpdateSyncCountingBadge()
        {
            // Always reset badge just in case
            var evts = await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>();

            // A null result sends no badge message.
            if (evts == null)
                return;

            // Counts events that are not submitted, not in error and not waiting for container
            // selection.
            var pendingEventCount = evts.Count(a => !a.IsSubmitted && !a.IsError && a.Status != EventStatus.ContainerSelectionPending);
            
            // The count is sent as the argument of "UpdateBadge", with a new object as the sender.
            MessagingCenter.Send(new object(), "UpdateBadge", pendingEventCount);
        }
    }
}
