/*
 * Buffers application log entries in the local store and pushes them to the log web service in
 * batches. AddToEspLogQueue builds an entry and passes it to AddLogToQueue, which stores and
 * counts it. Once more than 50 are counted and no push is running, ProcessEspLogQueue sends every
 * stored entry and then deletes them.
 */
using TALDEVAN.Framework;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TALDEVAN.Managers
{
    public class EspLogManager : SingletonBase<EspLogManager>, ISingletonManageable
    {
        /// <summary>
        /// Set while ProcessEspLogQueue runs, so a store write that finishes during a push does not
        /// start a second one.
        /// </summary>
        private bool _isPushingLog;

        public LogLevel LogLevel { get; set; }
        /// <summary>
        /// Counts entries written since the last successful push and starts at zero, so entries
        /// stored in an earlier run are not counted.
        /// </summary>
        public int QueuedItemsCounter { get; private set; }

        public void AddToEspLogQueue(string area, string message, object obj, LogLevel logLevel = LogLevel.Info, [CallerMemberName] string callerName = null)
        {
            try
            {
                // LogLevel.None turns off queueing here, and ProcessEspLogQueue checks it the same
                // way.
                if (LogLevel == LogLevel.None)
                    return;

                var applog = new AppLogModel()
                {
                    Message = message,
                    Area = area,
                    CallerName = callerName,
                    Data = obj != null ? JsonHelper.SerializeObjectSafe(obj) : null,
                    UserName = AuthenticationService.Instance.UserName,
                };

                AddLogToQueue(applog);
            }
            catch { }
        }

        public async Task ProcessEspLogQueue()
        {
            try
            {
                if (LogLevel == LogLevel.None)
                    return;

                _isPushingLog = true;

                // Reads every AppLogModel record in the store, not only the ones counted in
                // QueuedItemsCounter.
                var list = (await LocalStoreService.Instance.GetAllRecords<AppLogModel>()).ToList();

                await AppLogService.Instance.TransmitAppLog(list);

                // Records are deleted only after TransmitAppLog returns, so a failed send leaves
                // them stored for the next push and keeps the counter as it is.
                foreach (var applog in list)
                    await LocalStoreService.Instance.DeleteRecord(applog.Id);

                QueuedItemsCounter = 0;
            }
            catch (Exception ex)
            {
                AppCenterManager.Report(ex, AppCenterManager.Severity.Error);
            }
            finally
            {
                _isPushingLog = false;
            }
        }

        /// <summary>
        /// Async void, so callers cannot await the store write or the push; failures are reported
        /// here, since they never reach the try in AddToEspLogQueue.
        /// </summary>
        private async void AddLogToQueue(AppLogModel applog)
        {
            try
            {
                await LocalStoreService.Instance.PutRecord(applog.Id, applog);
                QueuedItemsCounter++;

                // For example, the 51st entry raises the counter to 51 and starts a push, unless
                // one is already under way.
                if (QueuedItemsCounter > 50 && !_isPushingLog)
                    await ProcessEspLogQueue();
            }
            catch (Exception ex)
            {
                AppCenterManager.Report(ex, AppCenterManager.Severity.Error);
            }
        }
    }
}
