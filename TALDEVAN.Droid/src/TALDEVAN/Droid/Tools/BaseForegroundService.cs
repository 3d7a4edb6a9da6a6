/*
 * Base class for Android services that run one background job while showing a foreground
 * notification. OnStartCommand posts a notification built from the subclass's channel id, text and
 * notification id, then always starts Process on the thread pool. The subclasses shown call
 * StopForeground at the end of Process, which stops the service, and OnDestroy then removes the
 * notification.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;

namespace TALDEVAN.Droid.Tools
{
    public abstract class BaseForegroundService : Service
    {
        public abstract int ServiceNotificationId { get; }
        public abstract string NotificationChannelId { get; }
        public abstract string NotificationContentText { get; }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                LogManager.Instance.TrackEvent("Application", $"{this.GetType()}.OnStart", null, LogLevel.Info, "OnStartCommand");
                // Below API 21 no notification is posted, but the finally block still starts
                // Process.
                if ((int)Android.OS.Build.VERSION.SdkInt < 21)
                {
                    return StartCommandResult.Sticky;
                }

                // From Android 8 (API 26) a notification must name an existing channel, so the
                // low-importance channel is created before the notification is built.
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    NotificationChannel channel = new NotificationChannel(NotificationChannelId, "ESP Channel", NotificationImportance.Low);
                    var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                    notificationManager.CreateNotificationChannel(channel);
                }

                var notificationBuilder = new NotificationCompat.Builder(this.ApplicationContext, NotificationChannelId)
                                            .SetSmallIcon(Resource.Drawable.cloud_offline_notification)
                                            .SetColor(Xamarin.Forms.Color.FromHex("#d40511").ToAndroid())
                                            .SetCategory(NotificationCompat.CategoryService)
                                            .SetVisibility(NotificationCompat.VisibilityPrivate)
                                            .SetContentTitle(TALDEVAN.i18n.ESPResource.notificationSyncTitle)
                                            .SetContentText(this.NotificationContentText);

                var serviceNotification = notificationBuilder.Build();

                StartForeground(this.ServiceNotificationId, serviceNotification);
            }
            catch (Exception ex)
            {
                AppCenterManager.Report(ex);
            }
            finally
            {
                // Runs on every path, even after an exception above. The job is not awaited, so
                // OnStartCommand returns Sticky immediately.
                Task.Run(async () =>
                {
                    await this.Process();
                });
            }

            return StartCommandResult.Sticky;
        }

        public abstract Task Process();

        /// <summary>
        /// Despite its name, this stops the whole service through StopSelf; the notification is
        /// removed in OnDestroy through the platform's StopForeground(true).
        /// </summary>
        public void StopForeground()
        {
            try
            {
                LogManager.Instance.TrackEvent("Application", $"{this.GetType()}.Completed", null, LogLevel.Info, "StopForeground");
                StopSelf();
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
            }
        }

        /// <summary>
        /// Returning null makes this a start-only service that clients cannot bind to.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            this.StopForeground(true);
            base.OnDestroy();
        }
    }
}
