namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Registration to the push notification hub (platform implementation: NotificationHelper).
    /// </summary>
    public interface INotificationHelper
    {
        /// <summary>
        /// Gets the id this device is registered under in the notification hub.
        /// </summary>
        string GetRegistrationID();

        /// <summary>
        /// Registers this device to the notification hub.
        /// </summary>
        void Register();

        /// <summary>
        /// Sets the notification hub URL.
        /// </summary>
        void SetHubServiceUrl(string value);

        /// <summary>
        /// Sets the notification hub key.
        /// </summary>
        void SetHubServiceKey(string value);
    }
}
