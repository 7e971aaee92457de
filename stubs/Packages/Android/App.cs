// Stand-in for Mono.Android's Android.App (Application, Activity, attributes, AlertDialog, notifications,
// PendingIntent) and Android.OS (Bundle, Build). The host (stubs/Device) creates the launcher activity and drives its
// life cycle with PerformCreate / PerformPause / PerformResume and OnBackPressed, as Android would.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>Marks an activity; the host launches the one with MainLauncher = true.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary>Marks a service class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    /// <summary>The application object; Application.Context is its context.</summary>
    public class Application : Context
    {
        private static readonly Application _current = new Application();

        /// <summary>The application's context.</summary>
        public static Context Context => _current;

        public override Context ApplicationContext => _current;

        public override string PackageName => "com.ralsaro.trainingbyralsaro";
    }

    /// <summary>An activity and its life cycle.</summary>
    public class Activity : Context
    {
        /// <summary>The application that owns this activity.</summary>
        public Application Application => (Application)Application.Context;

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>The back key; the default finishes the activity.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
            HostEvents.Raise("activity", "finish " + GetType().Name);
        }

        /// <summary>Host: creates the activity; the app's files directory exists, as Android makes it at install
        /// (Environment.SpecialFolder.Personal, that is $HOME/Documents).</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            OnCreate(savedInstanceState);
        }

        /// <summary>Host: the activity goes to the background.</summary>
        public void PerformPause()
        {
            OnPause();
        }

        /// <summary>Host: the activity comes back to the foreground.</summary>
        public void PerformResume()
        {
            OnResume();
        }
    }

    /// <summary>Native dialog; shown by the host.</summary>
    public class AlertDialog
    {
        private AlertDialog(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }

        public class Builder
        {
            private string _title;
            private string _message;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this;
            }

            public AlertDialog Show()
            {
                var dialog = new AlertDialog(_title, _message);
                HostEvents.Raise("alert", string.Format("{0}: {1}", _title, _message));
                return dialog;
            }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000
    }

    /// <summary>An intent kept for later (a notification's tap).</summary>
    public class PendingIntent
    {
        private PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = intent;
        }

        public Context Context { get; }
        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }
    }

    /// <summary>A built notification.</summary>
    public class Notification
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    /// <summary>A notification channel (Android 8+).</summary>
    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>Posts notifications to the host's notification shade; a channel must exist first.</summary>
    public class NotificationManager
    {
        private static readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private static readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();

        /// <summary>Host: the notifications in the shade (one an id: a new one replaces the one of its id).</summary>
        public static IReadOnlyList<Notification> Shown
        {
            get
            {
                lock (_shown)
                {
                    return new List<Notification>(_shown.Values);
                }
            }
        }

        /// <summary>Host: the user taps a notification; it leaves the shade when it cancels itself (AutoCancel).</summary>
        public static void Tapped(Notification notification)
        {
            lock (_shown)
            {
                foreach (var pair in new List<KeyValuePair<int, Notification>>(_shown))
                {
                    if (pair.Value == notification && notification.AutoCancel)
                    {
                        _shown.Remove(pair.Key);
                    }
                }
            }
        }

        public static NotificationManager FromContext(Context context)
        {
            return new NotificationManager();
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                _channels[channel.Id] = channel;
            }
        }

        public void Notify(int id, Notification notification)
        {
            bool hasChannel;
            lock (_channels)
            {
                hasChannel = notification.ChannelId != null && _channels.ContainsKey(notification.ChannelId);
            }
            if (!hasChannel)
            {
                HostEvents.Raise("log", "No Channel found for notification " + notification.ChannelId);
                return;
            }
            lock (_shown)
            {
                _shown[id] = notification;
            }
            HostEvents.Raise("notification", string.Format("{0}: {1}", notification.Title, notification.Text));
        }
    }
}

namespace Android.OS
{
    /// <summary>Saved state handed to OnCreate.</summary>
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        S = 31
    }

    /// <summary>The device's Android version: the host stands in for an Android 12 device.</summary>
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }
}
