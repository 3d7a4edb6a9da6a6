/*
 * Keeps the device's activation state as a shared singleton. On construction it reads the app
 * release string from the platform's IDeviceInfo. It then loads the stored activation flag on a
 * background task and sets IsInitialized when the load is done. ActivateDevice posts a code
 * through CommunicationService.Request2, stores the server's verdict in the local store with no
 * expiry and returns it, so a later construction starts from that flag.
 */
using TALDEVAN.Interfaces;
using TALDEVAN.Models;
using static TALDEVAN.Models.GenericModel;
using ModernHttpClient;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using TALDEVAN.i18n;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TALDEVAN.Services
{
    public class AuthenticationService : BaseViewModel
    {
        public enum LoginStatus { Never, Expired, Current };

        private static AuthenticationService _instance;
        public static AuthenticationService Instance => _instance ?? (_instance = new AuthenticationService());

        CommunicationService _commService => CommunicationService.Instance;
        LocalStoreService _storeService => LocalStoreService.Instance;

        public bool IsInitialized { get; private set; }
        public string AppVersion { get; set; }
        public bool IsUserActivated { get; set; }

        public AuthenticationService()
        {
            var device = DependencyService.Get<IDeviceInfo>(DependencyFetchTarget.GlobalInstance);
            AppVersion = device.AppRelease;

            // This runs off the calling thread, so IsUserActivated reads false until the load
            // finishes; if the store read throws, IsInitialized stays false.
            Task.Run(async () =>
            {
                //Check if user already has been activated
                IsUserActivated = await _storeService.GetRecordDefault<bool?>("IsUserActivated") ?? false; ;

                IsInitialized = true;
            });
        }

        public async Task<ValidMessageResponse> ActivateDevice(string activationCode)
        {
            // Disposed on every return path, including the early failure return below.
            using (new Busy(this))
            {
                //Build activation code object for Json conversion
                var activationObject = new ActivationCode
                {
                    code = activationCode
                };

                //Build payload
                String jsonPayload = (JsonConvert.SerializeObject(activationObject)).ToString();


                var authenticationTask = _commService.Request2("ESPvalidate/Activate", jsonPayload);

                await RunSafeNet(authenticationTask, true, "ActivateDevice");

                // Every failed path returns isValid false. If the request ran to completion, the
                // message is the server body, which is null when there is no result; otherwise it
                // is the task's exception text.
                if (!authenticationTask.IsCompleted || authenticationTask.IsFaulted || authenticationTask.Result == null || !authenticationTask.Result.IsSuccess)
                    return new ValidMessageResponse
                    {
                        isValid = false,
                        Message = (authenticationTask.Status == TaskStatus.RanToCompletion ? authenticationTask.Result?.Message : null) ?? authenticationTask.Exception?.ToString()
                    };

                var result = JsonConvert.DeserializeObject<ValidMessageResponse>(authenticationTask.Result.Message);

                // Written whether the code was accepted or not, so a rejected code overwrites an
                // earlier activation.
                await _storeService.PutRecord("IsUserActivated", result.isValid, ExpireDate.CacheInfinite);

                if (!result.isValid && string.IsNullOrEmpty(result.Message))
                    result.Message = ESPResource.activationPageErrorAccessCode;

                return result;
            }
        }
    }
}
