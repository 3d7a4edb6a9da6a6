// Stand-in for AndroidX.Core.App.NotificationCompat (Xamarin.AndroidX.Core): builds the notification the
// device's console shows.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const string CategoryService = "service";
        public const int VisibilityPrivate = 0;

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            /// <summary>
            /// These setters, like the constructor, ignore their arguments. Only the title and text
            /// reach the built notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetCategory(string category) => this;

            public Builder SetVisibility(int visibility) => this;

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Notification Build() => _notification;
        }
    }
}
