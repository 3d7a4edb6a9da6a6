/*
 * Queues app log entries in the local store and sends them in batches to AppLogService. TrackEvent
 * builds an entry and hands it to AddLogToQueue. AddLogToQueue stores it and starts ProcessQueue
 * once more than Constants.LogMaxQueueSize entries are queued and no flush is running.
 * ProcessQueue sends every stored entry, deletes them and resets the counter. Failures in the
 * queue path are caught, so they do not reach callers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;

namespace TALDEVAN.Managers
{
    public class LogManager : SingletonBase<LogManager>, ISingletonManageable
    {
        /// <summary>
        /// Set only while ProcessQueue runs, so a write that crosses the size limit during a flush
        /// does not start another one.
        /// </summary>
        private bool _isPushingLog;
        public LogLevel LogLevel { get; set; }
        /// <summary>
        /// Counts entries put since the last successful flush; entries already in the store at
        /// startup are not included.
        /// </summary>
        public int QueuedItemsCounter { get; private set; }


        public void TrackEvent<T>(string area, string message, Dictionary<string, T> values, LogLevel logLevel = LogLevel.Info)
            => TrackEvent(area, message, (object)values, LogLevel.Info);

        public void TrackEvent(string area, string message, object obj = null, LogLevel logLevel = LogLevel.Info, [CallerMemberName] string callerName = null)
        {
            try
            {
                // Only LogLevel.None is checked here; any other level queues the entry.
                if (LogLevel == LogLevel.None)
                    return;

                var applog = new AppLogModel
                {
                    Message = message,
                    Area = area,
                    CallerName = callerName,
                    Data = obj != null ? JsonHelper.SerializeObjectSafe(obj) : null,
                    UserName = AuthenticationService.Instance.UserName
                };

                AddLogToQueue(applog);
            }
            catch (System.Exception)
            {
                // We don't want to crash or interrupt the execution by dealing with logging
            }
        }

        public async Task ProcessQueue()
        {
            try
            {
                if (LogLevel == LogLevel.None)
                    return;
                _isPushingLog = true;

                // Reads every stored entry, including ones left over from earlier sessions.
                var applogs = (await LocalStoreService.Instance.GetAllRecords<AppLogModel>()).ToList();

                // If transmission throws, nothing is deleted and the counter is kept, so the same
                // entries are sent on the next flush.
                await AppLogService.Instance.TransmitAppLog(applogs);

                foreach (var applog in applogs)
                {
                    await LocalStoreService.Instance.DeleteRecord(applog.Id);
                }

                QueuedItemsCounter = 0;
                applogs = null;
            }
            catch (System.Exception ex)
            {
                AppCenterManager.Report(ex, AppCenterManager.Severity.Error);
            }
            finally
            {
                _isPushingLog = false;
            }
        }

        /// <summary>
        /// Fire-and-forget: callers do not wait for the write; errors are dropped here, where
        /// TrackEvent cannot catch them.
        /// </summary>
        private async void AddLogToQueue(AppLogModel applog)
        {
            try
            {
                await LocalStoreService.Instance.PutRecord(applog.Id, applog);

                QueuedItemsCounter++;
                // The comparison is strictly greater, so with a limit of N, the put that brings
                // the count to N+1 triggers the flush.
                if (QueuedItemsCounter > Constants.LogMaxQueueSize && _isPushingLog == false)
                    await ProcessQueue();
            }
            catch (System.Exception)
            {
                // We don't want to crash or interrupt the execution by dealing with logging
            }
        }

        /// <summary>
        /// Moves the log files left in the cache folder, which the system may clear, into the
        /// app's data folder.
        /// </summary>
        public Task TransferLogFilesFromCacheFolderToPersistentFolder()
        {
            return Task.Run(() =>
            {
                // Overwrite is true, so a file with the same name already in the data folder is
                // replaced.
                foreach (var file in System.IO.Directory.GetFiles(Xamarin.Essentials.FileSystem.CacheDirectory, "*.log"))
                    System.IO.File.Move(file, System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, System.IO.Path.GetFileName(file)), true);
            });
        }
    }
}
