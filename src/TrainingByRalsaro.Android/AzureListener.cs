/*
 * Turns each Azure Notification Hubs push message into a local Android notification showing its
 * title and body, posted on the TrainingApp channel. Tapping it opens MainActivity with ClearTop,
 * which closes activities above an existing instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.Net;
using WindowsAzure.Messaging.NotificationHubs;
using AndroidX.Core.App;
using static AndroidX.Core.App.NotificationCompat;
using static Android.Provider.Settings;

namespace TrainingByRalsaro.Droid
{
    public class AzureListener : Java.Lang.Object, INotificationListener
    {
        public void OnPushNotificationReceived(Context context, INotificationMessage
        message)
        {
            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            PendingIntent pendingIntent = null;

            // Android 12 (S) and later require an explicit mutability flag on a PendingIntent, so
            // Immutable is set there; older versions use OneShot, which lets the intent fire once.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.OneShot);
            }

            var notificationBuilder = new Builder(context, "TrainingApp")
            .SetContentTitle(message.Title)
            .SetSmallIcon(Resource.Drawable.launcher_icon)
            .SetContentText(message.Body)
            .SetAutoCancel(true)
            .SetShowWhen(false)
            .SetContentIntent(pendingIntent);

            var objNotification = NotificationManager.FromContext(context);
            // A fixed id of 0 makes each new push replace the previously shown notification.
            objNotification.Notify(0, notificationBuilder.Build());
        }
    }
}
