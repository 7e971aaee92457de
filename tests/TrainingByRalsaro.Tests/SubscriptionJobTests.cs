/*
 * Drives the app through scripted user steps (taps, picks, typing, dialog answers, waits) against
 * a local backend fixture, then checks the screen text captured after chosen steps.
 * `DeviceRun.Start` plays one script on a "Tablet" or "Phone" idiom over a home folder, and
 * `After` returns what was shown after a step, picked by its text and, where given, by its count
 * among steps with that text. The last test skips the scripts and calls `SubscriptionHelper`
 * directly, posting each call to the main thread and pumping it until the call ends. Each test
 * makes and disposes its own backend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TrainingByRalsaro.Droid;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Subscriptions (U1–U5), run on the device as a user does.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SubscriptionJobTests
    {
        [Fact]
        public async Task Register_refuses_a_bad_pin_then_subscribes_and_the_menus_follow()
        {
            await using var backend = new BackendFixture();
            // The script registers three times on Toulouse: with no email, with a wrong PIN, then
            // with PIN 1234. It then registers Toulouse again as a duplicate and Miami with a PIN
            // the backend reports as expired.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(),
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type PIN 9999", "tap REGISTER", "answer Ok",
                "type Email jean.dupont@aib.test", "type PIN 9999", "tap REGISTER", "answer Ok", "type PIN 1234", "tap REGISTER", "tap Planning",
                "tap Subscriptions", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER", "answer Ok",
                "pick #1 Miami", "type Email carla.diaz@sunair.test", "type PIN 1111", "tap REGISTER");

            // The count is 1-based: the first REGISTER has no email typed yet, and it is the one
            // expected to ask for one.
            Assert.Contains("ALERT : Please enter an email.", run.After("tap REGISTER", 1));
            Assert.Contains("ALERT : You're not authorized to subscribe to training center TLS", run.After("tap REGISTER", 2));
            // The bracketed tab is the selected one, so a successful registration keeps the user
            // on Subscriptions while the menu gains its other tabs.
            Assert.Contains("TABS: Planning | Site Info | [Subscriptions] | News | My Profile | Synchro", run.After("tap REGISTER", 3));
            Assert.Contains("jean.dupont@aib.test", run.After("tap REGISTER", 3));
            Assert.Contains("TLS-A320-TR-01", run.After("tap Planning"));
            Assert.Contains("ALERT : This subscription already exists.", run.After("tap REGISTER", 4));
            Assert.Contains("Your subscription on Training center MIA has expired", run.After("tap REGISTER", 5));
        }

        [Fact]
        public async Task List_shows_each_subscription_and_its_expired_pin()
        {
            await using var backend = new BackendFixture();
            var home = DeviceRun.NewHome();
            // Both runs share `home`, so the two Miami subscriptions saved here are still there
            // when the second run starts.
            await DeviceRun.Start(backend, "Phone", home,
                "tap I agree", "tap Menu", "tap Subscriptions", "pick #1 Miami", "type Email carla.diaz@sunair.test", "type PIN 1111", "tap REGISTER", "answer Ok",
                "tap Menu", "tap Subscriptions", "pick #1 Miami", "type Email rosa.gomez@aib.test", "type PIN 2222", "tap REGISTER");
            // This run only opens the list, so what it shows comes from the saved state alone.
            var run = await DeviceRun.Start(backend, "Phone", home, "tap Menu", "tap Subscriptions");

            var list = run.After("tap Subscriptions");
            Assert.Contains("ListView (2 items)", list);
            Assert.Contains("carla.diaz@sunair.test", list);
            Assert.Contains("rosa.gomez@aib.test", list);
            // Exactly one match is expected: only one of the two Miami logins (carla's) is
            // expected to carry an expired PIN.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(list, "PIN Expired"));
        }

        [Fact]
        public async Task Delete_removes_the_linked_subscriptions_and_their_menus()
        {
            await using var backend = new BackendFixture();
            // The first delete is refused and the second accepted. The third delete is also
            // accepted, after which Planning is expected to list no courses.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(),
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email anna.berg@aib.test", "type PIN 5678", "tap REGISTER",
                "pick #1 Miami", "type Email rosa.gomez@aib.test", "type PIN 2222", "tap REGISTER",
                "tap delete.png", "answer No", "tap delete.png", "answer Yes", "tap delete.png", "answer Yes", "tap Planning");

            // Three rows are expected after two registrations, so the Toulouse registration must
            // add more than one row.
            Assert.Contains("ListView (3 items)", run.After("tap REGISTER"));
            // Deleting a row first warns that the other subscriptions on the same centre go with
            // it.
            Assert.Contains("linked to other subscriptions on the same training center", run.After("tap delete.png", 1));
            Assert.Contains("ListView (3 items)", run.After("answer No"));
            var after = run.After("answer Yes", 1);
            // Accepting the warning removes every Toulouse row at once, leaving only rosa's Miami
            // row, and takes the "My Tasks" menu away.
            Assert.Contains("ListView (1 items)", after);
            Assert.Contains("rosa.gomez@aib.test", after);
            Assert.DoesNotContain("anna.berg@aib.test", after);
            Assert.DoesNotContain("My Tasks", after);
            Assert.Contains("ListView #CoursesListView (0 items)", run.After("tap Planning"));
        }

        [Fact]
        public async Task Reset_pin_mails_a_new_pin_and_drops_the_subscription()
        {
            await using var backend = new BackendFixture();
            // "answer No" to the reset prompt must leave the subscription listed. After "answer
            // Yes" the list is empty, and registering again with the old PIN 1234 is refused.
            var run = await DeviceRun.Start(backend, "Phone", DeviceRun.NewHome(),
                "tap I agree", "tap Menu", "tap Subscriptions", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER",
                "tap Menu", "tap Subscriptions", "tap Reset My PIN", "answer No", "tap Reset My PIN", "answer Yes",
                "answer Ok", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER");

            // The reset prompt names the login the new PIN will be mailed to.
            Assert.Contains("An email will be sent to jean.dupont@aib.test", run.After("tap Reset My PIN", 1));
            Assert.Contains("jean.dupont@aib.test", run.After("answer No"));
            Assert.Contains("Subscription's PIN has been reset", run.After("answer Yes"));
            Assert.Contains("No subscription yet.", run.After("answer Yes"));
            Assert.Contains("You're not authorized to subscribe to training center TLS", run.After("tap REGISTER"));
        }

        [Fact]
        public async Task An_expired_token_logs_in_again_before_a_call_and_on_a_token_expired_answer()
        {
            // A token lifetime of 0.002 hours is 7.2 seconds, so each "wait 7.5" in the script
            // outlasts it.
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_DATA_PATCH", "{\"tokenHours\":0.002}");
            BackendFixture created;
            try
            {
                // The variable is set only around this constructor and cleared in `finally`.
                // Backends built afterwards, including on failure, see no patch.
                created = new BackendFixture();
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALSARO_BACKEND_DATA_PATCH", null);
            }
            // Disposal is deferred to here so that the fixture is still disposed when the
            // variable's cleanup runs first.
            await using var backend = created;
            var run = await DeviceRun.Start(backend, "Phone", DeviceRun.NewHome(),
                "tap I agree", "tap Menu", "tap Subscriptions", "pick #1 Miami", "type Email rosa.gomez@aib.test", "type PIN 2222", "tap REGISTER",
                "wait 7.5", "refresh ListSessions", "wait 7.5", "tap Menu", "tap Subscriptions", "tap Reset My PIN", "answer Yes");

            // The refresh must show Miami sessions with no alert, so the expired token is renewed
            // without the user seeing it.
            Assert.Contains("MIA-B737-TR-01", run.After("refresh ListSessions"));
            Assert.DoesNotContain("ALERT", run.After("refresh ListSessions"));
            Assert.Contains("Subscription's PIN has been reset", run.After("answer Yes"));
        }

        [Fact]
        public void Login_keeps_unavailable_and_refused_subscriptions_with_their_profile_and_one_trainee_per_centre_and_an_unreadable_file()
        {
            // The test is synchronous, so the backend and activity are torn down by hand in
            // `finally` instead of with `await using`.
            var backend = new BackendFixture();
            var activity = new MainActivity();
            try
            {
                // The idiom is set before `PerformCreate`, and the test waits for the first data
                // load to finish before any helper call.
                Device.SetIdiom(TargetIdiom.Phone);
                MainThread.Claim();
                activity.PerformCreate(null);
                activity.PerformResume();
                StartTests.PumpUntil(() => Application.Current.Properties.ContainsKey(ApplicationProperties.FirstInitDataOK.ToString()));
                var messages = new List<string>();
                // `messages` is both the subscriber key and the sink, so every application message
                // sent during the test is kept for the checks at the end.
                MessagingCenter.Subscribe<string>(messages, MessagingCenterKey.ApplicationMessage.ToString(), m => messages.Add(m));

                // ZRH is refused, yet one row stays saved with status Unavailable and the INS
                // profile.
                var zurich = OnMainThread(() => SubscriptionHelper.AddSubscription(new SubscriptionModel { TC = "ZRH", Login = "hans.meier@aib.test", PIN = "3333" }));
                Assert.False(zurich.IsOk);
                var unavailable = Assert.Single(SubscriptionHelper.GetAllSubscriptions());
                Assert.Equal(SubscriptionStatus.Unavailable, unavailable.Status);
                Assert.Equal(Profile.INS, unavailable.Profile);
                // Each case ends by saving an empty list, so the next case starts from no
                // subscriptions.
                SubscriptionHelper.SaveSubscriptions(new List<SubscriptionModel>());

                var rosa = new SubscriptionModel { TC = "MIA", Login = "rosa.gomez@aib.test", PIN = "2222" };
                Assert.True(OnMainThread(() => SubscriptionHelper.AddSubscription(rosa)).IsOk);
                // Resetting the PIN makes the next `Login` refuse rosa. Her row is kept with
                // status Refused and still counts as an instructor subscription.
                Assert.True(OnMainThread(() => SubscriptionHelper.ResetPIN(SubscriptionHelper.GetAllSubscriptions().Single(), rosa.Login)));
                var refused = OnMainThread(() => SubscriptionHelper.Login());
                Assert.False(refused.IsOk);
                Assert.Equal(SubscriptionStatus.Refused, Assert.Single(SubscriptionHelper.GetAllSubscriptions()).Status);
                Assert.False(SubscriptionHelper.HasTraineeSubscription());
                Assert.True(SubscriptionHelper.HasInstructorSubscription());
                SubscriptionHelper.SaveSubscriptions(new List<SubscriptionModel>());

                Assert.True(OnMainThread(() => SubscriptionHelper.AddSubscription(new SubscriptionModel { TC = "TLS", Login = "anna.berg@aib.test", PIN = "5678" })).IsOk);
                // A second trainee login on TLS is refused and never written to the saved list.
                var second = OnMainThread(() => SubscriptionHelper.AddSubscription(new SubscriptionModel { TC = "TLS", Login = "paul.martin@airtest.test", PIN = "4321" }));
                Assert.False(second.IsOk);
                Assert.DoesNotContain(SubscriptionHelper.GetAllSubscriptions(), o => o.Login == "paul.martin@airtest.test");

                // The JSON is cut short (no closing brace or bracket), so the saved list cannot be
                // read.
                var unreadable = "[{\"TC\":\"TLS\",\"Login\":\"anna.berg@aib.test\",\"PIN\":\"5678\"";
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.Subscriptions.ToString(), unreadable);
                // The add fails, and the unreadable file must stay byte for byte as written rather
                // than be overwritten.
                Assert.False(OnMainThread(() => SubscriptionHelper.AddSubscription(new SubscriptionModel { TC = "TLS", Login = "jean.dupont@aib.test", PIN = "1234" })).IsOk);
                Assert.Equal(unreadable, DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.Subscriptions.ToString()));
                // The read error arrives as a message, possibly after the call returns, so the
                // test pumps until it shows up before checking all the texts.
                StartTests.PumpUntil(() => messages.Any(m => m.EndsWith("error on reading the saved subscriptions")));
                Assert.Contains("Training center ZRH is not available. Please try to subscribe later.", messages);
                Assert.Contains("You're not authorized to subscribe to training center MIA. Please check your credentials.", messages);
                Assert.Contains("A trainee subscription already exists on this training center. Please remove it before registering a new one.", messages);
                Assert.Contains("An error occured while trying to register subscription.: error on reading the saved subscriptions", messages);
            }
            finally
            {
                // Pausing and pumping until quiet lets pending main-thread work finish before the
                // backend goes away.
                activity.PerformPause();
                StartTests.PumpUntilQuiet();
                // The async disposal runs on a pool thread and the test blocks until it ends,
                // since this method cannot await.
                Task.Run(() => backend.DisposeAsync().AsTask()).GetAwaiter().GetResult();
            }
        }

        /// <summary>Runs a helper call as a page does (its continuations come back to the main thread), pumping the main thread until it ends.</summary>
        private static T OnMainThread<T>(Func<Task<T>> call)
        {
            // `task` stays null until the posted action runs, so the pump condition checks for
            // null before it asks about completion.
            Task<T> task = null;
            Device.BeginInvokeOnMainThread(() => task = call());
            StartTests.PumpUntil(() => task != null && task.IsCompleted);
            // Fails with a readable message when pumping stopped before the call ended.
            // `GetResult` then rethrows any exception from the call.
            Assert.True(task != null && task.IsCompleted, "the call did not end");
            return task.GetAwaiter().GetResult();
        }
    }
}
