/*
 * Uploads validation data to the server and reports whether it was accepted. Submit serializes the
 * upload to JSON, posts it to ESPvalidate/UploadFiles through CommunicationService.Request2 and
 * deserializes the body into a ValidMessageResponse.
 */
using System;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using Newtonsoft.Json;
using System.Threading.Tasks;
using static TALDEVAN.Models.GenericModel;

namespace TALDEVAN.Services
{
    public class EventValidationService : BaseViewModel
    {
        private static EventValidationService _instance;

        public static EventValidationService Instance => _instance ?? (_instance = new EventValidationService());

        CommunicationService _commService => CommunicationService.Instance;
        LocalStoreService _storeService => LocalStoreService.Instance;

        public async Task<ValidMessageResponse> Submit(ESPvalidateUpload validateUpload)
        {
            // Disposed on every return path, including the early failure return.
            using (new Busy(this))
            {
                var validateBulkTask = _commService.Request2("ESPvalidate/UploadFiles", JsonConvert.SerializeObject(validateUpload));

                await RunSafeNet(validateBulkTask, true, "Submit");

                // Unlike ActivateDevice, any transport failure or non-success status yields an
                // empty message, so the server's error text is not passed on.
                if (!validateBulkTask.IsCompleted || validateBulkTask.IsFaulted || validateBulkTask.Result == null || !validateBulkTask.Result.IsSuccess)
                {
                    return new ValidMessageResponse
                    {
                        isValid = false,
                        Message = ""
                    };
                }

                var result = JsonConvert.DeserializeObject<ValidMessageResponse>(validateBulkTask.Result.Message);

                // A rejection with no text gets the localized submission-failed message; both
                // branches return the same object.
                if (!result.isValid && string.IsNullOrEmpty(result.Message))
                {
                    result.Message = i18n.ESPResource.validationPageSubmissionFailed;
                    return result;
                }
                else
                    return result;
            }
        }
    }
}
