/*
 * Starts the Android side of the app. On creation it sets up Xamarin.Forms, the popup plugin and
 * Xamarin.Essentials, and creates the analytics service exposed through the static property. It
 * then registers the notification channel and starts the Azure notification hub, and only after
 * all that loads the shared App. Back presses go through the popup plugin first.
 */
using Android.App;
using Android.Gms.Analytics;
using Android.OS;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Forms;

namespace TrainingByRalsaro.Droid
{
    /// <summary>
    /// The activity Android launches: initialises the plugins, analytics and notifications, then loads the app.
    /// </summary>
    [Activity(Label = "Training by Ralsaro", Icon = "@drawable/launcher_icon", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Gets the Google Analytics service the GoogleAnalyticsHelper tracks with.
        /// </summary>
        public static GaService CurrentGaService { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Forms must be initialised before any Forms page or the App is built in
            // LoadApplication below.
            Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            CurrentGaService = new GaService(this, Constants.GOOGLE_ANALYTICS_TRACKING_ID);

            CreateNotificationChannel();
            // The listener is set before Start so that it is already in place when the hub begins
            // handing over messages.
            NotificationHub.SetListener(new AzureListener());
            NotificationHub.Start(Application, Constants.NOTIFICATION_HUB_NAME, Constants.LISTEN_CONNECTION_STRING);

            LoadApplication(new App());
        }

        public override void OnBackPressed()
        {
            // Open popups get the first chance to handle Back; base.OnBackPressed is passed as the
            // fallback the plugin calls when no popup takes it.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        /// <summary>
        /// Creates the notification channel (Android 8+).
        /// </summary>
        private void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8 (API 26); on older versions there is
            // nothing to create.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var channel = new NotificationChannel(Constants.NOTIFICATION_CHANNEL_ID, Constants.NOTIFICATION_CHANNEL_NAME, NotificationImportance.Default);
            NotificationManager.FromContext(this).CreateNotificationChannel(channel);
        }
    }
}
