/*
 * Validates shipment references and events against the web API and records the outcome on locally
 * stored events. CheckReference serves ShipmentValidationModel results from LocalStoreService and
 * calls CheckReferenceJson when nothing is cached. CheckEvent(EventSubmitModel) uses that result
 * to set the event's status and then stores the event. The other CheckEvent overload and
 * CheckMissingAttachments post to the server directly, with no caching. Every method passes
 * exceptions to AsyncErrorHandler and rethrows them.
 */
using TALDEVAN.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Managers;
using System.Threading.Tasks;

namespace TALDEVAN.Services.WebApi
{
    public class CheckEventService : BaseViewModel
    {
        private static CheckEventService _instance;
        /// <summary>
        /// Created on first access and shared by all callers after that.
        /// </summary>
        public static CheckEventService Instance => _instance ?? (_instance = new CheckEventService());

        private CommunicationService _commService => CommunicationService.Instance;

        public async Task<ShipmentValidationModel> CheckReference(EventQueryPayloadModel search)
        {
            // The key keeps results apart by reference type, number and event type; for example
            // RefType "BL", RefNumber "123" and EventType "LOAD" give
            // "ShipmentValidationModelBL#123#LOAD".
            string CacheKey = "ShipmentValidationModel" + search.RefType + "#" + search.RefNumber + "#" + search.EventType;
            try
            {
                // Grab cache
                ShipmentValidationModel cachedShipmentValidationModel =
                    await LocalStoreService.Instance.GetRecord<ShipmentValidationModel>(CacheKey);
                // Removing a cached result that recorded an unavailable server makes
                // GetOrFetchRecord below ask the server again instead of reusing that failure; the
                // delete is also issued when no record was found.
                if (cachedShipmentValidationModel == null || cachedShipmentValidationModel.IsServerUnavailable)
                    await LocalStoreService.Instance.DeleteRecord(CacheKey);

                // Returns the stored record if there is one; otherwise it runs CheckReferenceJson
                // and stores its result with the short cache expiry.
                return await LocalStoreService.Instance.GetOrFetchRecord(
                    CacheKey, async () => await this.CheckReferenceJson(search), ExpireDate.CacheShortExpire);
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }


        /// <summary>
        /// Returns the deserialized server answer, a fallback model when the request task faulted,
        /// or null when the task completed without a usable body.
        /// </summary>
        private async Task<ShipmentValidationModel> CheckReferenceJson(EventQueryPayloadModel search)
        {
            try
            {
                ShipmentValidationModel returnModel;

                Task<string> requestTask = _commService.Request("Event/CheckReference", search.SerializeObjectSafe(), false, true, false);

                await RunSafeNet(requestTask);

                // Result is read only after these checks, so a faulted task never reaches the
                // Result access here.
                if ((requestTask != null) && (requestTask.IsCompleted) && (!requestTask.IsFaulted) && (requestTask.Result != null))
                {
                    ShipmentValidationModel retModel = requestTask.Result.DeserializeObjectSafe<ShipmentValidationModel>();
                    if (retModel != null)
                        return retModel;
                }

                if (requestTask.IsFaulted)
                {
                    AppCenterManager.Report(new Exception($"Event/CheckReference faulted with: {requestTask.Exception?.Message}"), AppCenterManager.Severity.Error);
                    // The fallback still allows capture, but it marks the reference invalid and
                    // carries the server's error message in ServerException.
                    returnModel = new ShipmentValidationModel { EventCaptureAllowed = true, EventPlace = "", ValidReference = false, ServerException = new Exception(requestTask.Exception?.Message) };
                }
                else
                {
                    returnModel = null;
                }

                return returnModel;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        public async Task CheckEvent(EventSubmitModel eventToSubmit)
        {
            try
            {
                // Builds the reference query from the event, so the lookup uses the same cache key
                // fields as CheckReference.
                EventQueryPayloadModel CheckRefModel = new EventQueryPayloadModel { RefType = eventToSubmit.RefType, RefNumber = eventToSubmit.RefNumber, EventType = eventToSubmit.EventType, References = eventToSubmit.References };

                ShipmentValidationModel ValidationModel = await CheckReference(CheckRefModel);

                try
                {
                    // A missing result or an unreachable validation service puts off the decision:
                    // the event waits as ReadyForValidation instead of being failed.
                    if ((ValidationModel == null) || (ValidationModel.ValidationServiceDown) || (ValidationModel.IsServerUnavailable))
                        { eventToSubmit.Status = EventStatus.ReadyForValidation; }
                    else if (ValidationModel.EventCaptureAllowed) 
                    {
                        // Container selection is needed when it is enabled and the event has no
                        // container reference. With MaintainPrimaryReferenceWhenSelected false,
                        // only the primary RefType counts; with it true, only the References list
                        // counts. For example, RefType "BL" with no "CN" entries gives
                        // ContainerSelectionPending either way, and RefType "CN" with the flag
                        // true and no "CN" references still does.
                        if (ValidationModel.IsContainerSelectionEnabled &&
                            ((eventToSubmit.RefType != "CN" && !ValidationModel.ContainerSelection.MaintainPrimaryReferenceWhenSelected) ||
                            (eventToSubmit.References.All(x => x.Type != "CN") && ValidationModel.ContainerSelection.MaintainPrimaryReferenceWhenSelected)))
                        {
                            eventToSubmit.Status = EventStatus.ContainerSelectionPending;
                        }
                        else
                        {
                            eventToSubmit.Status = EventStatus.ReadyForTransmit;
                        }
                    }
                    else
                        { eventToSubmit.Status = EventStatus.ValidationFailed; }
                }
                finally
                {
                    // The event is always stored, even if setting its status fails.
                    eventToSubmit.ValidationModel = ValidationModel;
                    // Stored under the event's own key, so later reads by GetKey find the updated
                    // status and validation model.
                    await LocalStoreService.Instance.PutRecord(eventToSubmit.GetKey(), eventToSubmit);
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        public async Task<EventCheckModel> CheckEvent(EventCheckPayloadModel search)
        {
            try
            {
                Task<string> requestTask = _commService.Request("Event/CheckEvent", search.SerializeObjectSafe());

                await RunSafeNet(requestTask);

                if ((requestTask != null) && (requestTask.IsCompleted) && (!requestTask.IsFaulted) && (requestTask.Result != null))
                {
                    EventCheckModel retModel = requestTask.Result.DeserializeObjectSafe<EventCheckModel>();
                    if (retModel == null)
                        return null;
                    // The reference is copied from the query onto the result so callers can match
                    // each result to its search.
                    retModel.RefType = search.RefType;
                    retModel.RefNumber = search.RefNumber;
                    return retModel;
                }

                return null;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Posts the event ids and returns the server's AttachmentLists, or null when the request
        /// did not produce a body.
        /// </summary>
        public async Task<AttachmentLists> CheckMissingAttachments(List<Guid> eventIds)
        {
            try
            {
                Task<string> requestTask = _commService.Request("FileUpload/CheckMissingAttachments", eventIds.SerializeObjectSafe());

                await RunSafeNet(requestTask);

                if ((requestTask != null) && (requestTask.IsCompleted) && (!requestTask.IsFaulted) && (requestTask.Result != null))
                {
                    return requestTask.Result.DeserializeObjectSafe<AttachmentLists>();
                }

                return null;
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

    }
}
