/*
 * Foreground service that wakes the upload task manager, waits until its tasks complete and then
 * stops itself.
 */
using Android.Content;
using TALDEVAN.Managers;
using TALDEVAN.Managers.Upload;
using TALDEVAN.Tools;
using System;
using System.Threading.Tasks;

namespace TALDEVAN.Droid.Tools
{
    [Android.App.Service]
    public class UploadService : BaseForegroundService
    {
        private static int _serviceNotificationId = 20000;
        public override string NotificationChannelId => "esp_channel_id_02";
        public override string NotificationContentText => i18n.ESPResource.notificationSyncAttachmentsMsg;
        public override int ServiceNotificationId => _serviceNotificationId;

        public override async Task Process()
        {
            UploadTaskManager.Instance.WakeUpProcessingTasks();
            await UploadTaskManager.Instance.WaitCompletion();
            StopForeground();
            // Ids start at 20000, apart from the event sync service's range starting at 10000, and
            // go up by one with each completed run.
            _serviceNotificationId++;
        }
    }
}
