using TALDEVAN.Models;
using TALDEVAN.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TALDEVAN.Services.WebApi
{
    /// <summary>
    /// Provides Web API access for logging app events.
    /// </summary>
    public class AppLogService : BaseService<AppLogService>, Framework.ISingletonManageable
    {
        /// <summary>
        /// Access to the core communication service.
        /// </summary>
        private CommunicationService _commService => CommunicationService.Instance;

        /// <summary>
        /// Sends a list containing an app log to the web API.
        /// </summary>
        /// <param name="appLog">List of log entries.</param>
        public async Task<bool> TransmitAppLog(IList<AppLogModel> appLog)
        {
            // The list is serialized into the request here, so changes made to it after this call
            // do not alter what is sent; an empty list is still transmitted.
            var request = _commService.Request("Log/App", JsonHelper.SerializeObjectSafe(appLog), false, false, false);
            await RunSafeNet(request);
            // Reports only whether the request finished after the awaited run, not any value
            // returned by the service.
            return request.IsCompleted;
        }
    }
}
