/*
 * Downloads six reference lists from the server and caches each one in LocalStoreService under a
 * fixed key with ExpireDate.CacheMaxExpire: event processes, reference types, event codes, damage
 * codes, the mandatory-field matrix and check event types. Each list has three methods. A private
 * *Json method requests an endpoint through CommunicationService, awaits it via RunSafeNet and
 * deserializes the body. A public Update method stores that result only while the login status is
 * Current and the result is non-null. A public Get method reads the cache and, when it finds
 * nothing, calls Update once and reads again. LoadLists refreshes all six in turn and then
 * broadcasts "EventListsLoaded".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Models;
using TALDEVAN.Tools;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Services.WebApi
{
    public class EventListService : BaseViewModel
    {
        private static EventListService _instance;

        public static EventListService Instance
        {
            // Created on first access; every later access returns that same instance.
            get { return _instance ?? (_instance = new EventListService()); }
        }


        /// <summary>
        /// Looked up on every access instead of stored, so each request goes through whatever
        /// CommunicationService.Instance is at call time.
        /// </summary>
        private CommunicationService _commService
        {
            get
            {
                return CommunicationService.Instance;
            }
        }

        /// <summary>
        /// Updates run one after another, each awaited before the next starts. If one throws, the
        /// later lists are not refreshed, the exception is rethrown to the caller, and the loaded
        /// message is not sent.
        /// </summary>
        public async Task LoadLists()
        {
            try
            {
                await UpdateEventProcessList();
                await UpdateReferenceTypes();
                await UpdateEventCodes();
                await UpdateDamages();
                await UpdateEventMandatoryFields();
                await UpdateCheckEventTypeList();

                // Sent only after all six updates return without throwing. An update quietly does
                // nothing when the user is not logged in as Current, so this message can arrive
                // even though no list was actually refreshed.
                Xamarin.Forms.MessagingCenter.Send<EventListService>(this, "EventListsLoaded");

            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                // The exception is first passed to AsyncErrorHandler, then rethrown with its
                // original stack trace, so callers must still handle it. Every method below
                // follows the same pattern.
                throw;
            }
        }

        public async Task UpdateEventCodes()
        {
            try
            {
                // Any status other than Current skips the request entirely and leaves the cached
                // record untouched; the method still returns normally.
                if (AuthenticationService.Instance.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                {
                    var eventcode = await GetEventCodesJson();

                    // A null result from a failed request, a faulted request, a null body or a
                    // null deserialization keeps the previously cached list instead of overwriting
                    // it with nothing.
                    if (eventcode != null)
                        await LocalStoreService.Instance.PutRecord("EventTypes", eventcode, ExpireDate.CacheMaxExpire);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the event codes usable for a reference type, narrowed by the shipment's
        /// validation. A null shipmentValidation, or one with EventCaptureAllowed false, leaves
        /// both eventType and eventPlace null, so filtering is by referenceType alone.
        /// </summary>
        public async Task<List<EventTypeModel>> GetEventTypes(string referenceType, ShipmentValidationModel shipmentValidation)
        {
            try
            {
                string eventType = null;
                string eventPlace = null;
                if (shipmentValidation?.EventCaptureAllowed ?? false)
                {
                    eventPlace = shipmentValidation.EventPlace;
                    eventType = shipmentValidation.EventType;
                }


                var eventTypes = await GetEventCodes();
                // When the shipment names an event type, the result is the codes whose Key equals
                // it. Both referenceType and eventPlace are then ignored. For example, an
                // EventType of "A" returns only the entries keyed "A".
                if (eventType != null)
                {
                    return eventTypes.Where(e => e.Key == eventType).ToList();
                }
                // Keeps codes whose ReferenceCodeList contains referenceType and whose place fits.
                // For example, with eventPlace "P", entries with EventPlace "P" or a blank
                // EventPlace are kept, and entries with "Q" are dropped. With no eventPlace, every
                // place passes. A null code list yields null.
                return eventTypes?.Where(x => x.ReferenceCodeList.Contains(referenceType) 
                                                && ( string.IsNullOrEmpty(eventPlace)
                                                    || x.EventPlace == eventPlace
                                                    || string.IsNullOrWhiteSpace(x.EventPlace)
                                                    )).ToList();
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }

        }

        /// <summary>
        /// Cache-first read. A missing record and an empty list are treated alike, so an empty list
        /// stored from the server triggers a fresh request on every call.
        /// </summary>
        public async Task<ListEventTypesModel> GetEventCodes()
        {
            try
            {
                var eventCodesList = await LocalStoreService.Instance.GetRecord<ListEventTypesModel>("EventTypes");

                if (eventCodesList == null || eventCodesList.Count == 0)
                {

                    // Only one refresh is attempted. If the user is not logged in or the request
                    // fails, the second read can still return null or an empty list, and that
                    // value is returned to the caller.
                    await UpdateEventCodes();

                    eventCodesList = await LocalStoreService.Instance.GetRecord<ListEventTypesModel>("EventTypes");

                }

                return eventCodesList;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Request event codes from the server
        /// </summary>
        /// <returns>Deserialized event codes, or null</returns>
        private async Task<ListEventTypesModel> GetEventCodesJson()
        {
            try
            {
                // The request task is created first, then awaited through RunSafeNet. Its own
                // state is inspected afterwards rather than letting the await produce the value.
                var data = _commService.Request("Event/EventCodeList");
                await RunSafeNet(data, true);

                // Checking IsCompleted and !IsFaulted before touching Result avoids reading Result
                // from a faulted task, which would throw. Such a request produces null here
                // instead of an exception.
                if (data.IsCompleted && !data.IsFaulted && data.Result != null)
                {
                    return JsonHelper.DeserializeObjectSafe<ListEventTypesModel>(data.Result);
                }
                return null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task UpdateReferenceTypes()
        {
            try
            {
                if (AuthenticationService.Instance.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                {
                    var refCodeList = await GetReferenceTypesJson();

                    if (refCodeList != null)
                        await LocalStoreService.Instance.PutRecord("ReferenceTypes", refCodeList, ExpireDate.CacheMaxExpire);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Holds whatever the most recent GetReferenceTypes call returned, including null. It stays
        /// null until that method has run once, and no other method sets it.
        /// </summary>
        public ListReferenceTypesModel ReferenceTypes { get; private set; }

        public async Task<ListReferenceTypesModel> GetReferenceTypes()
        {
            try
            {
                var refCodeList = await LocalStoreService.Instance.GetRecord<ListReferenceTypesModel>("ReferenceTypes");

                if (refCodeList == null || refCodeList.Count == 0)
                {

                    await UpdateReferenceTypes();
                    refCodeList = await LocalStoreService.Instance.GetRecord<ListReferenceTypesModel>("ReferenceTypes");

                }

                // Assigned even when the refreshed read still came back null or empty, so the
                // property always mirrors the last result returned.
                ReferenceTypes = refCodeList;
                return refCodeList;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Request reference types from the server
        /// </summary>
        /// <returns>Deserialized reference types, or null</returns>
        private async Task<ListReferenceTypesModel> GetReferenceTypesJson()
        {
            try
            {
                var data = _commService.Request("Event/RefCodeList");
                await RunSafeNet(data, true);

                if (data.IsCompleted && !data.IsFaulted && data.Result != null)
                {
                    return JsonHelper.DeserializeObjectSafe<ListReferenceTypesModel>(data.Result);
                }
                return null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task UpdateDamages()
        {
            try
            {
                if (AuthenticationService.Instance.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                {
                    var damageList = await GetDamagesJson();

                    if (damageList != null)
                        await LocalStoreService.Instance.PutRecord("Damages", damageList, ExpireDate.CacheMaxExpire);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<ListDamagesModel> GetDamages()
        {
            try
            {
                var damageList = await LocalStoreService.Instance.GetRecord<ListDamagesModel>("Damages");

                // Same empty-or-missing rule as the other lists: an empty damage list causes a
                // refetch on each call.
                if (damageList == null || damageList.Count == 0)
                {

                    await UpdateDamages();
                    damageList = await LocalStoreService.Instance.GetRecord<ListDamagesModel>("Damages");

                }

                return damageList;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Request damage codes from the server
        /// </summary>
        /// <returns>Deserialized damage codes, or null</returns>
        private async Task<ListDamagesModel> GetDamagesJson()
        {
            try
            {
                var data = _commService.Request("Event/DamageCodeList ");
                await RunSafeNet(data, true);

                if (data.IsCompleted && !data.IsFaulted && data.Result != null)
                {
                    return JsonHelper.DeserializeObjectSafe<ListDamagesModel>(data.Result);
                }
                return null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task UpdateEventProcessList()
        {
            try
            {
                if (AuthenticationService.Instance.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                {
                    var EventProcessesList = await GetEventProcessListJson();

                    if (EventProcessesList != null)
                        await LocalStoreService.Instance.PutRecord("EventProcesses", EventProcessesList, ExpireDate.CacheMaxExpire);

                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other Get methods, only a null record triggers a refresh. An empty process
        /// list is returned as-is without contacting the server.
        /// </summary>
        public async Task<List<EventProcessCode>> GetEventProcessRoot()
        {
            try
            {
                var EventProcessesList = await LocalStoreService.Instance.GetRecordOrDefault<List<EventProcessCode>>("EventProcesses");

                // After the refresh, the reread uses GetRecord rather than GetRecordOrDefault. Its
                // result is returned unchanged, even when it is null.
                if (EventProcessesList == null)
                {
                    await UpdateEventProcessList();
                    EventProcessesList = await LocalStoreService.Instance.GetRecord<List<EventProcessCode>>("EventProcesses");
                }

                return EventProcessesList;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Request the event process list from the server
        /// </summary>
        /// <returns>Deserialized event processes, or null</returns>
        private async Task<List<EventProcessCode>> GetEventProcessListJson()
        {
            try
            {
                var data = _commService.Request("Event/EventProcessList");
                await RunSafeNet(data, true);

                if (data.IsCompleted && !data.IsFaulted && data.Result != null)
                {
                    return JsonHelper.DeserializeObjectSafe<List<EventProcessCode>>(data.Result);
                }
                return null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task UpdateEventMandatoryFields()
        {
            try
            {
                if (AuthenticationService.Instance.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                {
                    var mandatoryFieldsList = await GetEventMandatoryFieldsJson();

                    if (mandatoryFieldsList != null)
                        await LocalStoreService.Instance.PutRecord("EventMandatoryFields", mandatoryFieldsList, ExpireDate.CacheMaxExpire);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<EventMandatoryFieldsMatrix> GetEventMandatoryFields()
        {
            try
            {
                // The matrix is a collection, since its Count is checked; zero entries counts as
                // missing and causes one refresh attempt.
                var mandatoryFieldsMatrix = await LocalStoreService.Instance.GetRecord<EventMandatoryFieldsMatrix>("EventMandatoryFields");

                if (mandatoryFieldsMatrix == null || mandatoryFieldsMatrix.Count == 0)
                {
                    await UpdateEventMandatoryFields();
                    mandatoryFieldsMatrix = await LocalStoreService.Instance.GetRecord<EventMandatoryFieldsMatrix>("EventMandatoryFields");
                }
                return mandatoryFieldsMatrix;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Request the mandatory field matrix from the server
        /// </summary>
        /// <returns>Deserialized mandatory field matrix, or null</returns>
        private async Task<EventMandatoryFieldsMatrix> GetEventMandatoryFieldsJson()
        {
            try
            {
                var data = _commService.Request("Event/MandatoryFieldList");
                await RunSafeNet(data, true);

                if (data.IsCompleted && !data.IsFaulted && data.Result != null)
                {
                    return JsonHelper.DeserializeObjectSafe<EventMandatoryFieldsMatrix>(data.Result);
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
        /// Same model type as the event codes, but fetched from its own endpoint and cached under
        /// its own key. The two lists are refreshed and read independently.
        /// </summary>
        public async Task UpdateCheckEventTypeList()
        {
            try
            {
                if (AuthenticationService.Instance.AuthenticationStatus == AuthenticationService.LoginStatus.Current)
                {
                    var checkEventTypeList = await GetCheckEventTypeListJson();

                    if (checkEventTypeList != null)
                        await LocalStoreService.Instance.PutRecord("CheckEventTypeList", checkEventTypeList, ExpireDate.CacheMaxExpire);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<ListEventTypesModel> GetCheckEventTypeList()
        {
            try
            {
                // Reads the "CheckEventTypeList" record, not "EventTypes", so GetEventTypes
                // filtering never sees these entries.
                var CheckEventTypeList = await LocalStoreService.Instance.GetRecord<ListEventTypesModel>("CheckEventTypeList");

                if (CheckEventTypeList == null || CheckEventTypeList.Count == 0)
                {

                    await UpdateCheckEventTypeList();
                    CheckEventTypeList = await LocalStoreService.Instance.GetRecord<ListEventTypesModel>("CheckEventTypeList");
                }

                return CheckEventTypeList;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Request the check event types from the server
        /// </summary>
        /// <returns>Deserialized check event types, or null</returns>
        private async Task<ListEventTypesModel> GetCheckEventTypeListJson()
        {
            try
            {
                var data = _commService.Request("Event/CheckEventTypeList");
                await RunSafeNet(data, true);

                if (data.IsCompleted && !data.IsFaulted && data.Result != null)
                {
                    return JsonHelper.DeserializeObjectSafe<ListEventTypesModel>(data.Result);
                }
                return null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }
    }
}
