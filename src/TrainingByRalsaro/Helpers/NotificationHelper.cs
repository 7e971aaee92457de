/*
 * Firebase messaging service that also serves as the DependencyService notification helper.
 * OnNewToken stores the FCM token in Application.Current.Properties. Register waits for that token
 * and then registers a template with Azure Notification Hubs, using the hub URL and key set
 * beforehand through the setters. It then saves a new GUID as the registration ID, stores the hub
 * URL and key, and calls SubscriptionHelper.Login.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Media;
using Android.Util;
using Firebase.Messaging;
using Xamarin.Forms;
using Microsoft.Azure.NotificationHubs;
using Application = Xamarin.Forms.Application;

[assembly: Dependency(typeof(TrainingByRalsaro.Helpers.NotificationHelper))]
namespace TrainingByRalsaro.Helpers
{
    [Service]
    public class NotificationHelper : FirebaseMessagingService, INotificationHelper
    {
        private string FcmToken
        {
            // Gives an empty string until a token is stored. The setter saves the properties
            // without awaiting the save.
            get { return (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.FcmToken.GetStringValue())) ? Application.Current.Properties[Enums.ApplicationProperties.FcmToken.GetStringValue()].ToString() : string.Empty; }
            set { Application.Current.Properties[Enums.ApplicationProperties.FcmToken.GetStringValue()] = value; Application.Current.SavePropertiesAsync(); }
        }

        /// <summary>
        /// Static, so values set through one instance are seen by every other instance, including
        /// the one Android creates to run the service.
        /// </summary>
        private static string HubServiceUrl { get; set; }
        private static string HubServiceKey { get; set; }

        public string GetHubServiceUrl()
        {
            return HubServiceUrl;
        }

        public void SetHubServiceUrl(string value)
        {
            HubServiceUrl = value;
        }

        public string GetHubServiceKey()
        {
            return HubServiceKey;
        }

        public void SetHubServiceKey(string value)
        {
            HubServiceKey = value;
        }

        public string GetRegistrationID()
        {
            // Returns the GUID that Register stored, not the hub's RegistrationId, or an empty
            // string before registration.
            return (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.DeviceId.GetStringValue())) ? Application.Current.Properties[Enums.ApplicationProperties.DeviceId.GetStringValue()].ToString() : string.Empty;
        }

        public void SetRegistrationID(string value)
        {
            Application.Current.Properties[Enums.ApplicationProperties.DeviceId.GetStringValue()] = value;
            // The save is started but not awaited.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Leaves exactly one hub registration for the channel. It reads up to 100 registrations
        /// for the upper-cased handle, keeps the first ID, and deletes the rest; with 3 found, it
        /// keeps 1 and deletes 2. If none are found, it asks the hub for a new ID. An empty or null
        /// handle throws.
        /// </summary>
        public static async Task<string> GetRegistrationIdAsync(string p_handle, NotificationHubClient p_hub)
        {

            CollectionQueryResult<RegistrationDescription> registrations = null;
            var handle = "";
            string newRegistrationId = null;

            if (string.IsNullOrEmpty(p_handle))
                throw new System.ArgumentNullException("handle could not be empty or null");

            handle = p_handle.ToUpper();
            registrations = await p_hub.GetRegistrationsByChannelAsync(handle, 100);

            foreach (RegistrationDescription registration in registrations)
            {
                if (newRegistrationId == null)
                {
                    newRegistrationId = registration.RegistrationId;
                }
                else
                {
                    await p_hub.DeleteRegistrationAsync(registration);
                }
            }
            if (newRegistrationId == null)
                newRegistrationId = await p_hub.CreateRegistrationIdAsync();


            return newRegistrationId;

        }

        /// <summary>
        /// Callers cannot await this method. It polls once a second, blocking a pool thread, until
        /// OnNewToken has stored a token, and it waits forever if no token ever arrives.
        /// </summary>
        public async void Register()
        {
            await Task.Run(async () =>
            {
                while (string.IsNullOrEmpty(FcmToken))
                {
                    Task.Delay(1000).Wait();
                }

                try
                {

                    // HubServiceUrl is passed as the connection string. If SetHubServiceUrl and
                    // SetHubServiceKey have not been called first, this throws into the catch
                    // below.
                    var hub = NotificationHubClient.CreateClientFromConnectionString(HubServiceUrl, HubServiceKey);
                    // The hub fills each $(name) placeholder from the template properties of a
                    // send, and delivers the result as a data payload under the template name
                    // "Basic".
                    var registration = new FcmTemplateRegistrationDescription(FcmToken, "{ \"data\" : {\"message\":\"$(message)\",\"title\":\"$(title)\",\"notId\":\"$(notId)\",\"summaryText\":\"$(summaryText)\",\"feedback\":\"$(feedback)\"}}")
                    {
                        TemplateName = "Basic"
                    };
                    // Reusing the token's existing ID makes CreateOrUpdate update that
                    // registration instead of adding a duplicate.
                    registration.RegistrationId = await GetRegistrationIdAsync(FcmToken, hub);
                    // A new GUID is made on every call. It is used in the "InstallationId:" tag
                    // and is also the value saved as the registration ID.
                    var registrationHubId = Guid.NewGuid().ToString();
                    var installationId = $"InstallationId:{registrationHubId}";
                    registration.Tags = new HashSet<string>() { installationId };
                    var response = await hub.CreateOrUpdateRegistrationAsync(registration);
                    SetRegistrationID(registrationHubId);


                    // Copies the static hub settings into the persisted properties, and awaits the
                    // save before Login runs.
                    Application.Current.Properties[Enums.ApplicationProperties.HubServiceUrl.GetStringValue()] = GetHubServiceUrl();
                    Application.Current.Properties[Enums.ApplicationProperties.HubServiceKey.GetStringValue()] = GetHubServiceKey();
                    await Application.Current.SavePropertiesAsync();
                    await SubscriptionHelper.Login(null, null, true);
                }
                catch (Exception ex)
                {
                    // Errors are tracked and logged but not rethrown, so a failed registration
                    // leaves the earlier properties unchanged.
                    GoogleAnalyticsHelper googleAnalyticsHelper = new GoogleAnalyticsHelper();
                    googleAnalyticsHelper.TrackException(ex, false);
                    Log.Error("Notification: ", ex.Message);
                }

            });
        }


        public override void OnNewToken(string token)
        {
            // Firebase calls this when the token is issued or refreshed; storing it ends the wait
            // loop in Register.
            FcmToken = token;
        }
    }
}
