/*
 * Checks SubscriptionModel.IsExpired against its status and expiration date, the date set relative
 * to now.
 */
using System;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Models;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    public class SubscriptionRulesTests
    {
        /// <summary>
        /// Traced: Granted until tomorrow is not expired; Granted until yesterday is; Expired
        /// status counts even with a future date.
        /// </summary>
        [Theory]
        [InlineData(SubscriptionStatus.Granted, 1, false)]
        [InlineData(SubscriptionStatus.Granted, -1, true)]
        [InlineData(SubscriptionStatus.Expired, 1, true)]
        public void IsExpired_follows_status_and_date(SubscriptionStatus status, int daysFromToday, bool expired)
        {
            var subscription = new SubscriptionModel { Status = status, ExpirationDate = DateTime.Now.AddDays(daysFromToday) };

            Assert.Equal(expired, subscription.IsExpired);
        }

        [Fact]
        public void IsExpired_without_date_holds_unless_refused()
        {
            // With no date set, Granted counts as expired while Refused does not.
            Assert.True(new SubscriptionModel { Status = SubscriptionStatus.Granted }.IsExpired);
            Assert.False(new SubscriptionModel { Status = SubscriptionStatus.Refused }.IsExpired);
        }
    }
}
