using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Login request: the subscriptions to log in with and the notification id of the device.
    /// </summary>
    public class LoginRequestHttpModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginRequestHttpModel"/> class.
        /// </summary>
        public LoginRequestHttpModel()
        {
            Subscriptions = new List<SubscriptionRequestHttpModel>();
        }

        /// <summary>
        /// Gets or sets the subscriptions.
        /// </summary>
        public List<SubscriptionRequestHttpModel> Subscriptions { get; set; }

        /// <summary>
        /// Gets or sets the device id (notification hub registration).
        /// </summary>
        public string DeviceId { get; set; }
    }
}
