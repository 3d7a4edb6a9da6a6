/*
 * Wraps the server calls for captured events. It finds or creates a locally stored event for a
 * scanned code, fetches shipment details through a short-lived local cache, transmits events, and
 * uploads or checks attachment files. Each request goes through the shared CommunicationService
 * instance and is awaited with TaskHelper.RunSafeNet; the task's state and a deserialized
 * ValidMessageResponse then decide the outcome. Outcomes are written onto the passed-in model and
 * stored in LocalStoreService under the model's key. Methods with a try block report exceptions to
 * AsyncErrorHandler and rethrow them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using static TALDEVAN.Models.GenericModel;
using TALDEVAN.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TALDEVAN.Services.WebApi
{
    /// <summary>
    /// Handle all communication for Event Submitting: Upload JSON, File Attachments and Piece's picture.
    /// Work in collaboration with CaptureEventManager which contains logic for ScanCode type and Event type.
    /// </summary>
    public class EventService
    {
        /// <summary>
        /// Backing field for the shared instance; the first read of Instance creates it and later
        /// reads return the same object.
        /// </summary>
        private static EventService _instance;

        public static EventService Instance => _instance ?? (_instance = new EventService());

        /// <summary>
        /// Expression-bodied, so it reads CommunicationService.Instance again on every use rather
        /// than keeping a copy.
        /// </summary>
        private CommunicationService _commService => CommunicationService.Instance;

        /// <summary>
        /// Returns the newest stored event, by ChangeDate, whose RefNumber and RefType match the
        /// scan code, or null when none match; the branch on eventType picks which events qualify.
        /// </summary>
        public async Task<EventSubmitModel> GetExistingEvent(IScanCodeResult scanCode, string eventType, ShipmentValidationModel validationModel)
        {
            try
            {
                Func<EventSubmitModel, bool> filter;
                // With a null or empty eventType, only events with Status None match, whatever
                // their EventType. With a given type, such as a manifest form's, the EventType
                // must be equal and IsSubmitted false, whatever the Status.
                if (string.IsNullOrEmpty(eventType))
                {
                    // Return the last event without given EventType.
                    // We're in normal mode, event type may be assigned later.
                    filter = e =>
                        e.RefNumber == scanCode.RefNumber &&
                        e.RefType == scanCode.RefType &&
                        e.Status == EventStatus.None;
                }
                else
                {
                    // Return the last non-submited event - with given EventType.
                    // We're on the OP ManifestForm in Capture
                    filter = e =>
                        e.RefNumber == scanCode.RefNumber &&
                        e.RefType == scanCode.RefType &&
                        e.EventType == eventType &&
                        !e.IsSubmitted;
                }

                // Every stored event record is loaded and the filter runs in memory.
                var allEvents = await LocalStoreService.Instance.GetAllRecords<EventSubmitModel>();

                var existingEvent = allEvents
                    .Where(filter)
                    .OrderByDescending(e => e.ChangeDate)
                    .FirstOrDefault();

                // A null validationModel keeps the stored one. A replacement only changes the
                // returned object, because nothing is written back to the store here.
                if (existingEvent != null && validationModel != null)
                {
                    // Override the stored ValidationModel
                    existingEvent.ValidationModel = validationModel;
                }

                return existingEvent;
            }
            catch (Exception ex)
            {
                // HandleException reports the error; the bare throw then passes the same exception
                // to the caller with its stack trace intact.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Reuses a matching stored event or builds a new one through CaptureEventManager. It fills
        /// in a missing event type and stores the model only in the piece case below.
        /// </summary>
        public async Task<EventSubmitModel> GetNotSubmittedOrCreateEvent(IScanCodeResult scanCode, string eventType, ShipmentValidationModel validationModel)
        {
            try
            {
                var existingEvent = await GetExistingEvent(scanCode, eventType, validationModel);
                // Only when no stored event matched is a new event created, with the same
                // validation model.
                var eventModel = existingEvent ??
                    SingletonBase<CaptureEventManager>.Instance.GetNewEvent(scanCode, validationModel, true);

                // A type already on the event is never overwritten; an empty one takes the
                // caller's eventType if one was given.
                if (string.IsNullOrEmpty(eventModel.EventType) && !string.IsNullOrEmpty(eventType))
                {
                    eventModel.EventType = eventType;
                }

                // The as cast yields null for other scan code types, so the null-conditional check
                // skips the store for them. For a simple barcode with piece 3 and event pieces 1
                // and 2, All is true and the event is stored. If piece 3 is already present, it is
                // not. Empty Pieces also makes All true.
                var simpleBarCode = scanCode as ScanBarcodeSimple;
                if (simpleBarCode?.PieceNumber != null &&
                    eventModel.Pieces.All(p => p.PieceNumber != simpleBarCode.PieceNumber))
                {
                    await LocalStoreService.Instance.PutRecord(eventModel.GetKey(), eventModel);
                }

                return eventModel;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Retrieve shipment data from local store or from web the first time.
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public Task<ShipmentDetailModel> GetShipmentData(EventQueryPayloadModel search)
        {
            // The key joins the type name, RefType and RefNumber; RefType X with RefNumber 123
            // gives "ShipmentDetailModelX#123", so each shipment reference gets its own cache
            // entry.
            var cacheKey = $"{nameof(ShipmentDetailModel)}{search.RefType}#{search.RefNumber}";

            // The fetch delegate runs GetShipmentJson on a thread-pool thread and waits on its
            // Result; CacheShortExpire is passed as the record's expiry.
            return LocalStoreService.Instance.GetOrFetchRecord(cacheKey,
                () => Task.Run(() => GetShipmentJson(search).Result),
                ExpireDate.CacheShortExpire);
        }

        /// <summary>
        /// Posts the search payload to the shipment-details endpoint. It returns the parsed model,
        /// or null when the request gives no usable result.
        /// </summary>
        private async Task<ShipmentDetailModel> GetShipmentJson(EventQueryPayloadModel search)
        {
            try
            {
                var taskShipmentDetail = _commService.Request("Event/GetShipmentDetails",
                    JsonHelper.SerializeObjectSafe(search));

                await TaskHelper.RunSafeNet(taskShipmentDetail, true);

                // All three checks must hold before the response text is parsed; otherwise control
                // falls through to the null return.
                if (taskShipmentDetail.IsCompleted && !taskShipmentDetail.IsFaulted && taskShipmentDetail.Result != null)
                {
                    var microsoftDateFormatSettings = new JsonSerializerSettings();
                    microsoftDateFormatSettings.Converters.Add(new IsoDateTimeConverter
                    {
                        Culture = new CultureInfo("en"),
                        DateTimeFormat = "yyyy-MM-dd HH:mm",
                        DateTimeStyles = DateTimeStyles.AssumeLocal
                    });

                    var shipmentDetail = JsonHelper.DeserializeObjectSafe<ShipmentDetailModel>(taskShipmentDetail.Result);

                    // A ShipmentId of zero or less, as from an empty or default response, is
                    // treated as no shipment found.
                    if (shipmentDetail != null && shipmentDetail.ShipmentId > 0)
                    {
                        return shipmentDetail;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends a copy of the event, then records the result on the original: a new Status, and on
        /// failure a ValidationModel carrying the reason. It stores the event and returns the
        /// server's response.
        /// </summary>
        public async Task<ValidMessageResponse> EventTransmit(EventSubmitModel eventToSubmit)
        {
            try
            {
                // The send-time stamps go on a clone, so the caller's event is only changed once
                // the outcome is known.
                var eventCopy = JsonHelper.Clone(eventToSubmit);
                eventCopy.SyncTimeStampOffset = DateTimeOffset.Now;
                foreach (var piece in eventCopy.Pieces)
                    piece.SyncTimeStampOffset = DateTimeOffset.Now;

                var task = _commService.Request("Event/Transmit", JsonHelper.SerializeObjectSafe(eventCopy));

                await TaskHelper.RunSafeNet(task);

                ValidMessageResponse validation = null;

                if (task.IsCompleted && !task.IsFaulted && task.Result != null)
                {
                    // If the body cannot be parsed, a placeholder response with only a Message is
                    // used. Its isValid keeps its default, so the event takes the rejected branch
                    // below.
                    validation = JsonHelper.DeserializeObjectSafe<ValidMessageResponse>(task.Result)
                        ?? new ValidMessageResponse { Message = "ValidMessageResponse deserialization failed" };

                    // Acceptance moves the event to ReadyForAttachmentsUpload, and the original
                    // gets fresh timestamps taken after the copy's.
                    if (validation.isValid)
                    {
                        // Keep the last SyncTimeStampOffset
                        eventToSubmit.SyncTimeStampOffset = DateTimeOffset.Now;
                        eventToSubmit.Status = EventStatus.ReadyForAttachmentsUpload;
                        foreach (var piece in eventToSubmit.Pieces)
                            piece.SyncTimeStampOffset = DateTimeOffset.Now;
                    }
                    else
                    {
                        // A rejection keeps the server's message as the Reason and marks capture
                        // as not allowed.
                        eventToSubmit.Status = EventStatus.TransmissionFailed;
                        eventToSubmit.ValidationModel = new ShipmentValidationModel
                        {
                            EventCaptureAllowed = validation.isValid,
                            Reason = validation.Message
                        };
                    }
                }
                else
                {
                    // A little customization to show error message in a special place.
                    validation = new ValidMessageResponse
                    {
                        isValid = false, Message = task.IsFaulted ? task.Exception.Message : ""
                    };

                    // With no usable result, the Reason is the task's exception message when it
                    // faulted, or an empty string otherwise.
                    eventToSubmit.Status = EventStatus.TransmissionFailed;
                    eventToSubmit.ValidationModel = new ShipmentValidationModel
                    {
                        EventCaptureAllowed = validation.isValid,
                        Reason = validation.Message
                    };
                }

                // The event is stored in every outcome before any rethrow, so a TransmissionFailed
                // status is kept even when the call faulted.
                var newRecordKey = eventToSubmit.GetKey();
                await LocalStoreService.Instance.PutRecord(newRecordKey, eventToSubmit);

                if (task.IsFaulted)
                {
                    // This throws the task's AggregateException, which the catch below reports and
                    // rethrows.
                    throw task.Exception;
                }

                return validation;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the attachment metadata to the event-file endpoint. A null UploadError with a set
        /// SyncTimeStampOffset marks success; on failure the error text is kept and the stamp is
        /// cleared.
        /// </summary>
        public async Task UploadEventFile(AttachmentModel attachment, byte[] attachmentBinaries)
        {
            try
            {
                // The stamp is set before sending, so it is serialized with the request and stays
                // on success.
                attachment.SyncTimeStampOffset = DateTimeOffset.Now;
                var task = _commService.Request("FileUpload/UploadEventFile",
                    JsonHelper.SerializeObjectSafe(attachment),
                    false, true, true);
                await TaskHelper.RunSafeNet(task);

                if (task.IsCompleted && !task.IsFaulted && task.Result != null)
                {
                    ValidMessageResponse validation = JsonHelper.DeserializeObjectSafe<ValidMessageResponse>(task.Result);
                    if (validation != null && validation.isValid)
                    {
                        attachment.UploadError = null;
                    }
                    else
                    {
                        attachment.UploadError = validation?.Message ?? "ValidMessageResponse deserialization failed";
                        attachment.SyncTimeStampOffset = null; // Try again next time.
                    }
                }
                else
                {
                    attachment.UploadError = task.Exception?.Message ?? "Task exception is empty";
                    attachment.SyncTimeStampOffset = null; // Try again next time.
                }

                // Supplied bytes are put on the model before it is stored; a null argument leaves
                // any BytesArray already on the model unchanged.
                if (attachmentBinaries != null)
                {
                    attachment.BytesArray = attachmentBinaries;
                }

                // The attachment is stored whether the upload succeeded or failed, so its error
                // and stamp survive for a later retry.
                await LocalStoreService.Instance.PutRecord(attachment.GetKey(), attachment);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Same flow as UploadEventFile, sent to the piece-file endpoint; success and failure leave
        /// the same marks on the model.
        /// </summary>
        public async Task UploadPieceFile(AttachmentModel attachment, byte[] attachmentBinaries)
        {
            try
            {
                attachment.SyncTimeStampOffset = DateTimeOffset.Now;
                var task = _commService.Request("FileUpload/UploadPieceFile",
                    JsonHelper.SerializeObjectSafe(attachment),
                    false, true, true);

                await TaskHelper.RunSafeNet(task);

                if (task.IsCompleted && !task.IsFaulted && task.Result != null)
                {
                    ValidMessageResponse validation = JsonHelper.DeserializeObjectSafe<ValidMessageResponse>(task.Result);
                    if (validation != null && validation.isValid)
                    {
                        attachment.UploadError = null;
                    }
                    else
                    {
                        attachment.UploadError = validation?.Message ?? "ValidMessageResponse deserialization failed";
                        attachment.SyncTimeStampOffset = null; // Try again next time.
                    }
                }
                else
                {
                    attachment.UploadError = task.Exception?.Message ?? "Task exception is empty";
                    attachment.SyncTimeStampOffset = null; // Try again next time.
                }

                if (attachmentBinaries != null)
                {
                    attachment.BytesArray = attachmentBinaries;
                }

                await LocalStoreService.Instance.PutRecord(attachment.GetKey(), attachment);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends only the attachment's Id. Returns true only when the server's response parses and
        /// is valid; a failed request, an empty body or a rejection gives false.
        /// </summary>
        public async Task<bool> PieceFileValidForUpload(AttachmentModel attachment)
        {
            try
            {
                var task = _commService.Request("FileUpload/PieceFileValidForUpload",
                    JsonHelper.SerializeObjectSafe(attachment.Id), 
                    false, true, false);

                await TaskHelper.RunSafeNet(task);

                if (task.IsCompleted && !task.IsFaulted && task.Result != null)
                {
                    ValidMessageResponse validation = JsonHelper.DeserializeObjectSafe<ValidMessageResponse>(task.Result);
                    if (validation != null && validation.isValid)
                    {
                        return validation.isValid;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }
    }
}
