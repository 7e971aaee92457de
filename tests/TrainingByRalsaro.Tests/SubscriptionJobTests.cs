using System.Threading.Tasks;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Subscriptions (U1–U5), run on the device as a user does.
    /// </summary>
    public class SubscriptionJobTests
    {
        [Fact]
        public async Task Register_refuses_a_bad_pin_then_subscribes_and_the_menus_follow()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(),
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email jean.dupont@aib.test",
                "type PIN 9999", "tap REGISTER", "answer Ok", "type PIN 1234", "tap REGISTER", "tap Planning");

            Assert.Contains("ALERT : You're not authorized to subscribe to training center TLS", run.After("tap REGISTER", 1));
            Assert.Contains("TABS: Planning | Site Info | [Subscriptions] | News | My Profile | Synchro", run.After("tap REGISTER"));
            Assert.Contains("jean.dupont@aib.test", run.After("tap REGISTER"));
            Assert.Contains("TLS-A320-TR-01", run.After("tap Planning"));
        }
    }
}
