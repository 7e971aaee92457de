using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Result of a login: whether all went well, and the subscriptions kept.
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginResult"/> class.
        /// </summary>
        public LoginResult()
        {
            ListSubscriptions = new List<SubscriptionModel>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the login went well.
        /// </summary>
        public bool IsOk { get; set; }

        /// <summary>
        /// Gets or sets the subscriptions kept.
        /// </summary>
        public List<SubscriptionModel> ListSubscriptions { get; set; }
    }
}
