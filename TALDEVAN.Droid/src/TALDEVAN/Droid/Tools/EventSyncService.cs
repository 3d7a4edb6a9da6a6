/*
 * Foreground service that wakes the event sync task manager, waits for it to finish and then stops
 * itself.
 */
using Android.Content;
using TALDEVAN.Managers;
using TALDEVAN.Managers.EventSync;
using TALDEVAN.Tools;
using System;
using System.Threading.Tasks;

namespace TALDEVAN.Droid.Tools
{
    [Android.App.Service]
    public class EventSyncService : BaseForegroundService
    {
        public static int _serviceNotificationId = 10000;

        public override string NotificationChannelId => "esp_channel_id_01";
        public override string NotificationContentText => i18n.ESPResource.notificationSyncEventsMsg;
        public override int ServiceNotificationId => _serviceNotificationId;
        
        public override async Task Process()
        {
            EventSyncTaskManager.Instance.WakeUpProcessingTasks();
            await EventSyncTaskManager.Instance.WaitCompletion();
            StopForeground();
            // Each completed run moves to the next notification id, so runs post as 10000, 10001
            // and so on.
            _serviceNotificationId++;
        }
    }
}
