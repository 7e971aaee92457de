using System;
using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Login answer: the token, its expiry and the status of each subscription.
    /// </summary>
    public class LoginResultHttpModel
    {
        /// <summary>
        /// Gets or sets the token to send in the tokenAuthent header.
        /// </summary>
        public string TokenAuthent { get; set; }

        /// <summary>
        /// Gets or sets the expiration date of the token.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the subscriptions with their status.
        /// </summary>
        public List<SubscriptionModel> Subscriptions { get; set; }
    }
}
