using System;
using System.IO;
using System.Linq;
using TrainingByRalsaro.Droid;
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
    public class StartTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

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
            Pump(1);

            Assert.Empty(Application.Current.ModalStack);
            Assert.True((bool)Application.Current.Properties["DisclaimerOk"]);
            var tabs = Assert.IsType<MainTabletPage>(Application.Current.MainPage);
            Assert.Equal(new[] { "Planning", "Site Info", "Subscriptions", "News" }, tabs.Children.Take(4).Select(p => p.Title));
        }

        [Fact]
        public void First_start_offline_waits_for_the_first_synchronisation_and_retries()
        {
            Launch(TargetIdiom.Phone, "http://127.0.0.1:9/");

            var firstSynchro = Assert.IsType<FirstSynchroPage>(Application.Current.TopPage);
            var retry = ((FirstSynchroViewModel)firstSynchro.BindingContext).RetryCommand;
            retry.Execute(null);
            Pump(1);
            Assert.Same(firstSynchro, Application.Current.TopPage);

            Environment.SetEnvironmentVariable("RALSARO_BACKEND_URL", backend.BaseUrl);
            retry.Execute(null);
            Pump(2);

            Assert.DoesNotContain(firstSynchro, Application.Current.ModalStack);
            Assert.True((bool)Application.Current.Properties["FirstInitDataOK"]);
        }

        /// <summary>Starts the app in a fresh home folder, as the Device stand-in does.</summary>
        private static void Launch(TargetIdiom idiom, string backendUrl)
        {
            var home = Path.Combine(Path.GetTempPath(), "ralsaro-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_URL", backendUrl);
            Device.SetIdiom(idiom);
            MainThread.Claim();
            var activity = new MainActivity();
            activity.PerformCreate(null);
            activity.PerformResume();
            Pump(2);
        }

        private static void Pump(double seconds)
        {
            MainThread.RunFor(TimeSpan.FromSeconds(seconds));
        }
    }
}
