using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

using TALDEVAN.Framework;
using TALDEVAN.Models.Validate;
using TaldevanValidateUpload = TALDEVAN.Models.Validate.EspValidateUpload;
using static TALDEVAN.Models.GenericModel;
using TALDEVAN.Tools;
using TALDEVAN.i18n;

namespace TALDEVAN.Services.WebApi.TaldevanValidate
{
    public class EventValidationService : SingletonBase<EventValidationService>
    {

        private CommunicationService _commService => CommunicationService.Instance;

        //------------------------------------------------------------------------------------
        /// <summary>
        /// Takes the ESPvalidate event info and sends it to the web api
        /// </summary>
        /// <param name="validateUpload"></param>
        /// <returns></returns>
        public async Task<ValidMessageResponse> Submit(TaldevanValidateUpload validateUpload)
        {

            try
            {

                // Call the communications service to send the submission to the server
                var requestTask = _commService.Request("ESPvalidate/UploadFiles",
                                 JsonConvert.SerializeObject(validateUpload),
                                  true);

                // RunSafeNet is awaited only to let the request finish. Its state is checked
                // below, so Result is only read on a completed, non-faulted task with a non-empty
                // body.
                await TaskHelper.RunSafeNet(requestTask);

                if (requestTask.IsCompleted && !requestTask.IsFaulted && !string.IsNullOrEmpty(requestTask.Result))
                {
                    // The server's JSON is trusted to match ValidMessageResponse. A valid reply
                    // with an empty message is returned as is.
                    var res = JsonConvert.DeserializeObject<ValidMessageResponse>(requestTask.Result);

                    // Make sure we always have a message
                    if (!res.isValid && string.IsNullOrEmpty(res.Message))
                        res.Message = TALDEVANResource.validationPageSubmissionFailed;

                    return res;

                }
                else
                {
                    // A failed or empty request gives isValid false and an empty message. The
                    // worker treats this as "not uploaded" and leaves the record stored.
                    return new ValidMessageResponse() { Message = "", isValid = false };
                }
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                // The error is logged and then rethrown, so the caller's own catch decides what
                // happens next.
                throw;
            }

        }


    }// End of submit event publish service
}
