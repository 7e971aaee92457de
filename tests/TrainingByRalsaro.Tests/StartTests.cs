using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TrainingByRalsaro.Droid;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Views;
using TrainingByRalsaro.Views.Tablet;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// The start as the host runs it: MainActivity on the main thread, the app against the backend stand-in.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture backend;
        /// <summary>
        /// Set only by Launch. Dispose pauses it, so every test in this class must call Launch, or
        /// Dispose throws on null.
        /// </summary>
        private MainActivity activity;

        public StartTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void Tablet_start_shows_the_legal_notice_then_a_tab_per_menu_entry()
        {
            Launch(TargetIdiom.Tablet, backend.BaseUrl);

            var notice = Assert.IsType<DisclaimerPage>(Application.Current.ModalStack.Last());
            ((DisclaimerViewModel)notice.BindingContext).AgreeCommand.Execute(null);
            // Waits for both conditions because the assertions below read both the modal stack and
            // FirstInitDataOK. PumpUntil gives up silently after 30 s, so a start that never
            // finishes shows up as a failed assertion here.
            PumpUntil(() => Application.Current.ModalStack.Count == 0 && Application.Current.Properties.ContainsKey("FirstInitDataOK"));

            Assert.Empty(Application.Current.ModalStack);
            Assert.True((bool)Application.Current.Properties["DisclaimerOk"]);
            Assert.True((bool)Application.Current.Properties["FirstInitDataOK"]);
            var tabs = Assert.IsType<MainTabletPage>(Application.Current.MainPage);
            // Only the first four tabs are checked. More tabs follow once a subscription exists
            // (My Profile, Synchro).
            Assert.Equal(new[] { "Planning", "Site Info", "Subscriptions", "News" }, tabs.Children.Take(4).Select(p => p.Title));
        }

        [Fact]
        public void First_start_offline_waits_for_the_first_synchronisation_and_retries()
        {
            // Nothing answers on this URL, so the first synchronisation fails and the app stays on
            // FirstSynchroPage.
            Launch(TargetIdiom.Phone, "http://127.0.0.1:9/");
            PumpUntil(() => Application.Current.TopPage is FirstSynchroPage);
            var messages = new List<string>();
            // Subscribed only now, so the list counts only what the retry below sends, not
            // messages from the start.
            MessagingCenter.Subscribe<string>(messages, MessagingCenterKey.NetworkConnectivityChanged.ToString(), m => messages.Add(m));

            var firstSynchro = Assert.IsType<FirstSynchroPage>(Application.Current.TopPage);
            var retry = ((FirstSynchroViewModel)firstSynchro.BindingContext).RetryCommand;
            retry.Execute(null);
            PumpUntil(() => messages.Count > 0);
            // A retry that still fails keeps the same page on top.
            Assert.Same(firstSynchro, Application.Current.TopPage);

            // The next retry must reach the backend. The test relies on the URL being read again
            // from the environment at that retry.
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_URL", backend.BaseUrl);
            retry.Execute(null);
            PumpUntil(() => !Application.Current.ModalStack.Contains(firstSynchro));

            Assert.DoesNotContain(firstSynchro, Application.Current.ModalStack);
            Assert.True((bool)Application.Current.Properties["FirstInitDataOK"]);
        }

        /// <summary>The app leaves the screen, and nothing of it is left to the next test.</summary>
        public void Dispose()
        {
            // Pausing, then pumping until nothing is left to run, keeps this app's queued work
            // from running during the next test. Parallel runs are disabled for the assembly
            // because Application.Current, the environment and the main thread are shared by the
            // whole process.
            activity.PerformPause();
            PumpUntilQuiet();
        }

        /// <summary>Starts the app in a fresh home folder, as the Device stand-in does.</summary>
        private void Launch(TargetIdiom idiom, string backendUrl)
        {
            var home = DeviceRun.NewHome();
            Directory.CreateDirectory(home);
            // A fresh HOME per launch, so nothing an earlier test stored there is read at this
            // start.
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_URL", backendUrl);
            Device.SetIdiom(idiom);
            // Claimed before the activity exists, so the main-thread work it queues is run by this
            // test's PumpUntil calls.
            MainThread.Claim();
            activity = new MainActivity();
            activity.PerformCreate(null);
            activity.PerformResume();
        }

        /// <summary>Runs the main thread until the app has no more work for it (none for 1 s, 30 s at most): a test that ends
        /// so leaves nothing of its app to the next one.</summary>
        internal static void PumpUntilQuiet()
        {
            // Time of the last slice that ran work. Slices last 50 ms, so quiet needs about 20
            // empty slices in a row, and PumpUntil still stops at 30 s.
            var quiet = DateTime.Now;
            PumpUntil(() =>
            {
                if (MainThread.RunFor(TimeSpan.FromMilliseconds(50)) > 0)
                {
                    quiet = DateTime.Now;
                }
                return DateTime.Now - quiet >= TimeSpan.FromSeconds(1);
            });
        }

        /// <summary>Runs the main thread until the condition holds (30 s at most).</summary>
        internal static void PumpUntil(Func<bool> condition)
        {
            // Returns at the limit without failing. Callers assert afterwards. A condition that
            // already holds runs no slice at all.
            var limit = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < limit)
            {
                MainThread.RunFor(TimeSpan.FromMilliseconds(50));
            }
        }
    }
}
