// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core): NotificationCompat.Builder and FileProvider.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    /// <summary>
    /// Fills one Notification in place, so each Build returns the same object, unlike AndroidX,
    /// which builds a new one.
    /// </summary>
    public static class NotificationCompat
    {
        /// <summary>Builds a notification for a channel.</summary>
        public class Builder
        {
            private readonly Notification _notification;

            public Builder(Context context, string channelId)
            {
                _notification = new Notification { ChannelId = channelId };
            }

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

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetShowWhen(bool show)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Shares app files through content URIs (root-path: the URI path is the file's absolute path).</summary>
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = System.IO.Path.GetFullPath(file.Path);
            // This stub has no configured-path check, unlike AndroidX, which throws for files
            // outside those paths.
            return Android.Net.Uri.Parse(string.Format("content://{0}/root{1}", authority, path));
        }
    }
}
