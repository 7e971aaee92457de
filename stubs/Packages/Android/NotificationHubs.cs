// Stand-in for the notification SDKs: Microsoft.Azure.NotificationHubs (the hub's REST client, used by
// NotificationHelper.Register), WindowsAzure.Messaging.NotificationHubs (the Android SDK: a listener receives the
// pushes; the host delivers them with NotificationHub.Receive) and Firebase.Messaging (the registration token handed to
// the app's messaging service at start).
// No hub service exists beside the app: the REST client keeps the hub's registrations itself (per hub path, for the
// life of the process), so the app's registration runs; nothing is pushed from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Microsoft.Azure.NotificationHubs
{
    public class RegistrationDescription
    {
        public string RegistrationId { get; set; }
        public ISet<string> Tags { get; set; }
    }

    public class FcmTemplateRegistrationDescription : RegistrationDescription
    {
        public FcmTemplateRegistrationDescription(string fcmRegistrationId, string jsonPayload)
        {
            FcmRegistrationId = fcmRegistrationId;
            BodyTemplate = jsonPayload;
        }

        public string FcmRegistrationId { get; }
        public string BodyTemplate { get; }
        public string TemplateName { get; set; }
    }

    public class CollectionQueryResult<T> : IEnumerable<T>
    {
        private readonly List<T> _items;

        public CollectionQueryResult(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>Client of a hub given by its connection string and path.</summary>
    public class NotificationHubClient
    {
        private NotificationHubClient(string connectionString, string notificationHubPath)
        {
            ConnectionString = connectionString;
            Path = notificationHubPath;
        }

        public string ConnectionString { get; }
        public string Path { get; }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
        {
            if (string.IsNullOrEmpty(connectionString) || !connectionString.Contains("Endpoint="))
                throw new ArgumentException("Invalid connection string", nameof(connectionString));
            return new NotificationHubClient(connectionString, notificationHubPath);
        }

        public Task<CollectionQueryResult<RegistrationDescription>> GetRegistrationsByChannelAsync(string pnsHandle, int top)
        {
            lock (Hubs)
            {
                var found = Registrations.Where(r => r is FcmTemplateRegistrationDescription fcm && string.Equals(fcm.FcmRegistrationId, pnsHandle, StringComparison.OrdinalIgnoreCase)).Take(top);
                return Task.FromResult(new CollectionQueryResult<RegistrationDescription>(found));
            }
        }

        public Task DeleteRegistrationAsync(RegistrationDescription registration)
        {
            lock (Hubs)
            {
                Registrations.RemoveAll(r => r.RegistrationId == registration.RegistrationId);
            }
            return Task.CompletedTask;
        }

        public Task<string> CreateRegistrationIdAsync()
        {
            return Task.FromResult(Guid.NewGuid().ToString("N"));
        }

        public Task<T> CreateOrUpdateRegistrationAsync<T>(T registration) where T : RegistrationDescription
        {
            lock (Hubs)
            {
                Registrations.RemoveAll(r => r.RegistrationId == registration.RegistrationId);
                Registrations.Add(registration);
            }
            return Task.FromResult(registration);
        }

        /// <summary>The registrations of this client's hub.</summary>
        private List<RegistrationDescription> Registrations
        {
            get
            {
                if (!Hubs.TryGetValue(Path ?? "", out var list))
                    Hubs[Path ?? ""] = list = new List<RegistrationDescription>();
                return list;
            }
        }

        private static readonly Dictionary<string, List<RegistrationDescription>> Hubs = new Dictionary<string, List<RegistrationDescription>>();
    }
}

namespace WindowsAzure.Messaging.NotificationHubs
{
    /// <summary>A push message.</summary>
    public interface INotificationMessage
    {
        string Title { get; }
        string Body { get; }
        IDictionary<string, string> Data { get; }
    }

    /// <summary>Receives the push messages.</summary>
    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    /// <summary>The Android SDK's entry point.</summary>
    public static class NotificationHub
    {
        private static INotificationListener _listener;

        public static string HubName { get; private set; }

        public static void Start(Application application, string hubName, string connectionString)
        {
            HubName = hubName;
            Firebase.Messaging.FirebaseMessagingService.DeliverToken();
        }

        public static void SetListener(INotificationListener listener)
        {
            _listener = listener;
        }

        /// <summary>Host: a push message arrives (as FCM hands it to the SDK); false when no listener is set.</summary>
        public static bool Receive(string title, string body)
        {
            var listener = _listener;
            if (listener == null)
                return false;
            listener.OnPushNotificationReceived(Application.Context, new Message(title, body));
            return true;
        }

        private class Message : INotificationMessage
        {
            public Message(string title, string body)
            {
                Title = title;
                Body = body;
                Data = new Dictionary<string, string> { { "title", title }, { "message", body } };
            }

            public string Title { get; }
            public string Body { get; }
            public IDictionary<string, string> Data { get; }
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>The base of the app's messaging service (a [Service] class): Firebase hands it each new registration token.</summary>
    public class FirebaseMessagingService
    {
        public virtual void OnNewToken(string token)
        {
        }

        /// <summary>
        /// Firebase on the device: the installation's registration token (made once, kept under $HOME like Firebase's
        /// own data) is handed on a background thread to every [Service] of the app deriving from this class, as the
        /// manifest's messaging services get it. Started by the notification hub SDK's Start.
        /// </summary>
        internal static void DeliverToken()
        {
            Task.Run(() =>
            {
                var folder = System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Firebase");
                var file = System.IO.Path.Combine(folder, "token");
                if (!System.IO.File.Exists(file))
                {
                    System.IO.Directory.CreateDirectory(folder);
                    System.IO.File.WriteAllText(file, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
                }
                var token = System.IO.File.ReadAllText(file);
                // The token comes back from Firebase's servers after the app has loaded.
                for (int i = 0; i < 100 && Xamarin.Forms.Application.Current == null; i++)
                {
                    Task.Delay(100).Wait();
                }
                foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
                    .Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(Android.App.ServiceAttribute), false)))
                {
                    ((FirebaseMessagingService)Activator.CreateInstance(type)).OnNewToken(token);
                }
            });
        }

        private static IEnumerable<Type> Types(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (Exception)
            {
                return Type.EmptyTypes;
            }
        }
    }
}
