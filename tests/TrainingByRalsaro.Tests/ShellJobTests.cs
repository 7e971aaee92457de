/*
 * Runs shell-wide jobs end to end: the tab bar, the network banner, reference data kept on disk,
 * site information, the obsolete-version lock, the error log and push notifications. Each test
 * starts a BackendFixture, often through Patched, and scripts a DeviceRun. It then checks the
 * screen dumps after chosen commands, or the files the run wrote under its home. Offline checks
 * dispose the backend and start a second run on the same home.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Shell, reference data, site info and other jobs (S4, S5, D1–D3, O4–O6), run on the device as a user does.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ShellJobTests
    {
        private const string RegisterJean = "type Email jean.dupont@aib.test";

        [Fact]
        public async Task Network_banner_shows_when_the_backend_cannot_be_reached()
        {
            var home = DeviceRun.NewHome();
            await using var backend = new BackendFixture();
            // Registers and opens Planning while the backend answers.
            var online = await DeviceRun.Start(backend, "Tablet", home,
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", RegisterJean, "type PIN 1234", "tap REGISTER", "tap Planning");
            await backend.DisposeAsync();
            // Same home with the disposed backend, so the banner control must now appear.
            var offline = await DeviceRun.Start(backend, "Tablet", home, "tap Planning");

            Assert.DoesNotContain("No network", online.After("tap Planning"));
            Assert.Contains("NoNetworkControl #NoNetworkControl", offline.After("tap Planning"));
            Assert.Contains("No network", offline.After("tap Planning"));
        }

        [Fact]
        public async Task Menu_entries_open_follow_the_subscriptions_and_count_tasks_and_feedback()
        {
            // The patch gives the TLS centre seven course entries, two of them with Registrations
            // null. Signing up must still build the full menu with its task and feedback counts.
            await using var backend = Patched("{\"centres\":{\"TLS\":{\"Courses\":[{},{},{},{},{\"Registrations\":null},{},{\"Registrations\":null}]}}}");
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(),
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email paul.martin@airtest.test", "type PIN 4321", "tap REGISTER",
                "tap My Tasks", "tap My Feedback", "tap My Profile", "tap News", "tap Site Info", "tap About", "tap Admin",
                "tap Subscriptions", "tap delete.png", "answer Yes");

            // Before registering, the tab bar has no personal entries. The brackets mark the
            // current tab.
            Assert.Contains("TABS: [Planning] | Site Info | Subscriptions | News | Admin | About", run.After("tap I agree"));
            Assert.Contains("TABS: Planning | Site Info | [Subscriptions] | News | My Tasks (9) | My Feedback (1) | My Profile | Admin | About", run.After("tap REGISTER"));
            Assert.Contains("(MyTasksPage)", run.After("tap My Tasks"));
            Assert.Contains("(FeedbackPage)", run.After("tap My Feedback"));
            Assert.Contains("(MyProfilePage)", run.After("tap My Profile"));
            Assert.Contains("New A350 simulator in Toulouse", run.After("tap News"));
            Assert.Contains("Toulouse", run.After("tap Site Info"));
            Assert.Contains("Version 2.7.0.0", run.After("tap About"));
            Assert.Contains("Button \"Error log\"", run.After("tap Admin"));
            // Deleting the subscription, confirmed with Yes, removes the personal tabs again.
            Assert.Contains("TABS: Planning | Site Info | [Subscriptions] | News | Admin | About", run.After("answer Yes"));
        }

        [Fact]
        public async Task Reference_data_is_fetched_at_start_and_kept_for_offline_use()
        {
            var home = DeviceRun.NewHome();
            await using var backend = new BackendFixture();
            // One online phone run, including registration, writes the reference files.
            await DeviceRun.Start(backend, "Phone", home, "tap I agree", "tap Menu", "tap Subscriptions", "pick #1 Toulouse", RegisterJean, "type PIN 1234", "tap REGISTER");
            await backend.DisposeAsync();
            var offline = await DeviceRun.Start(backend, "Phone", home, "tap Menu", "tap Site Info", "tap Miami");

            // Each named file must exist in the Documents folder under the run's home.
            foreach (var file in new[] { "SitesInfo", "Airports", "SurveyTemplates", "GradeSheetGlobalInfos", "Subscriptions" })
            {
                Assert.True(File.Exists(Path.Combine(home, "Documents", file)), file + " not kept");
            }
            // With the backend gone, a site's details still come from the stored data.
            Assert.Contains("Miami Training Centre", offline.After("tap Miami"));
            Assert.Contains("8 Aviation Way", offline.After("tap Miami"));
        }

        [Fact]
        public async Task Site_info_shows_the_centres_and_calls_mails_maps_and_opens_the_pdf_of_a_site()
        {
            await using var backend = new BackendFixture();
            var phone = await DeviceRun.Start(backend, "Phone", DeviceRun.NewHome(),
                "tap I agree", "tap Menu", "tap Site Info", "tap Toulouse", "tap phonewhite.png", "tap mailwhite.png", "tap route.png");
            var tablet = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), "tap I agree", "tap Site Info", "tap sitemap.png", "tap Toulouse", "tap phonewhite.png");

            // The phone list shows the sites, with the closed marker, and shows a detail only
            // after a tap.
            Assert.Contains("Zurich (closed)", phone.After("tap Site Info"));
            Assert.DoesNotContain("Toulouse Training Centre", phone.After("tap Site Info"));
            Assert.Contains("Toulouse Training Centre", phone.After("tap Toulouse"));
            Assert.Contains("CALL +33500000001", phone.After("tap phonewhite.png"));
            Assert.Contains("MAIL tls.training@example.com", phone.After("tap mailwhite.png"));
            // The map action sends a geo query carrying the site's coordinates.
            Assert.Contains("MAP 0,0?q=43.6291,1.3638", phone.After("tap route.png"));
            // The tablet shows a site's detail as soon as Site Info opens. Its sitemap icon opens
            // the site's PDF from Documents through a content URI as application/pdf, and a site
            // without a sitemap has no icon.
            Assert.Contains("Miami Training Centre", tablet.After("tap Site Info"));
            Assert.Contains("OPEN content://", tablet.After("tap sitemap.png"));
            Assert.Contains("/Documents/MIA1.pdf (application/pdf)", tablet.After("tap sitemap.png"));
            Assert.DoesNotContain("sitemap.png", tablet.After("tap Toulouse"));
            Assert.Contains("1 Rond-point Maurice Bellonte", tablet.After("tap Toulouse"));
            Assert.Contains("CALL +33500000001", tablet.After("tap phonewhite.png"));
        }

        [Theory]
        [InlineData("2.8.0.0")]
        [InlineData("2.7.0.1")]
        public async Task An_obsolete_app_version_makes_grade_sheets_read_only(string newerVersion)
        {
            await using var backend = Patched("{\"companies\":[{\"MobileAppCompatibilities\":[{\"ListOfMobileAppCompatibilityVersion\":[\"2.6.0.0\",\"" + newerVersion + "\"]}]}]}");
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(),
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", RegisterJean, "type PIN 1234", "tap REGISTER", "tap Planning", "tap FFS2", "tap OpenGradeSheet #1");

            // The obsolete warning appears on Planning, and the grade toggles open disabled.
            Assert.Contains("This version of the application is obsolete", run.After("tap Planning"));
            var sheet = run.After("tap OpenGradeSheet");
            Assert.Contains("(GradeSheetPage)", sheet);
            Assert.Contains("ToggleButton #Notation3 \"3\" (disabled)", sheet);
            // An enabled toggle's dump line ends right after its label, so this rules out an
            // enabled Notation3.
            Assert.DoesNotContain("Notation3 \"3\"\n", sheet);
        }

        [Fact]
        public async Task Error_log_lists_the_traced_errors_refreshes_and_clears()
        {
            var home = DeviceRun.NewHome();
            await using var backend = new BackendFixture();
            await DeviceRun.Start(backend, "Tablet", home, "tap I agree", "tap Subscriptions", "pick #1 Toulouse", RegisterJean, "type PIN 1234", "tap REGISTER");
            await backend.DisposeAsync();
            // The start's checks of the network trace at once from two threads, so the log is cleared before one REFRESH traces.
            var run = await DeviceRun.Start(backend, "Tablet", home, "tap Admin", "tap Error log", "tap Clear file", "answer Yes",
                "tap Planning", "tap REFRESH", "answer Ok", "tap Admin", "refresh ListTraceError", "tap Clear file", "answer No", "tap Clear file", "answer Yes");

            // The first Yes empties the log. The REFRESH then fails against the disposed backend,
            // and its connection error shows after a pull on the list.
            Assert.Contains("ListView #ListTraceError (0 items)", run.After("answer Yes", 1));
            Assert.Contains("Connection refused", run.After("refresh ListTraceError"));
            Assert.DoesNotContain("ListView #ListTraceError (0 items)", run.After("refresh ListTraceError"));
            // Answering No keeps the entries. With no count given, the next check reads after the
            // final Yes, which empties the list.
            Assert.DoesNotContain("ListView #ListTraceError (0 items)", run.After("answer No"));
            Assert.Contains("ListView #ListTraceError (0 items)", run.After("answer Yes"));
        }

        [Fact]
        public async Task Push_token_registers_with_the_hub_and_a_notification_is_shown_and_opens_the_app()
        {
            var home = DeviceRun.NewHome();
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Phone", home, "tap I agree", "push Course update | Your session moved to 10:00", "tap Course update");

            // The title and body of the push come back as a shown notification. Tapping it starts
            // MainActivity and lands on Planning.
            Assert.Contains("NOTIFICATION Course update: Your session moved to 10:00", run.After("push"));
            Assert.Contains("ACTIVITY start MainActivity", run.After("tap Course update"));
            Assert.Contains("== Planning (PlanningPage) ==", run.After("tap Course update"));
            // The token written under the home's Firebase folder must appear in the app's stored
            // properties, next to a DeviceId.
            var token = File.ReadAllText(Path.Combine(home, ".local", "share", "Firebase", "token"));
            var properties = File.ReadAllText(Path.Combine(home, ".local", "share", "TrainingByRalsaro", "properties.json"));
            Assert.Contains(token, properties);
            Assert.Contains("\"DeviceId\"", properties);
        }

        /// <summary>A backend whose data file is patched (RALSARO_BACKEND_DATA_PATCH) for one test.</summary>
        internal static BackendFixture Patched(string patch)
        {
            // The process-wide variable is set only around the constructor, so only this fixture
            // can pick up the patch. xUnit never runs tests of the same collection at the same
            // time.
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_DATA_PATCH", patch);
            try
            {
                return new BackendFixture();
            }
            finally
            {
                // Cleared in finally, so later fixtures start unpatched even if the constructor
                // throws.
                Environment.SetEnvironmentVariable("RALSARO_BACKEND_DATA_PATCH", null);
            }
        }
    }
}
