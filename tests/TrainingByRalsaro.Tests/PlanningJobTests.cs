/*
 * Runs the planning screens end to end on both Tablet and Phone profiles. Each test starts a
 * BackendFixture, launches a DeviceRun with scripted commands and reads the screen dumps after
 * chosen steps. TabletJean and PhoneJean are the two sign-up prefixes, which Then joins with each
 * test's steps. Day builds expected date text relative to today. For offline checks a test
 * disposes its backend and starts a second run on the same home, so the device only has what the
 * first run stored. Some tests use ShellJobTests.Patched to change the backend data for one run.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Planning (P1–P5), run on the device as a user does, and the rules they rest on.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PlanningJobTests
    {
        /// <summary>
        /// Tablet sign-up steps, ending on the Planning tab.
        /// </summary>
        private static readonly string[] TabletJean = { "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER", "tap Planning" };

        /// <summary>
        /// The phone reaches Subscriptions through Menu and waits on the centre text before
        /// picking. It has no final Planning tap.
        /// </summary>
        private static readonly string[] PhoneJean = { "tap I agree", "tap Menu", "tap Subscriptions", "wait 30 {Toulouse", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER" };

        /// <summary>
        /// The invariant culture keeps English month abbreviations. With the default format, Day
        /// gives a two-digit day, a three-letter month and a four-digit year on any machine, so
        /// expected labels follow the test date.
        /// </summary>
        private static string Day(int offset, string format = "dd MMM yyyy")
        {
            return DateTime.Today.AddDays(offset).ToString(format, CultureInfo.InvariantCulture);
        }

        private static string[] Then(string[] start, params string[] commands)
        {
            // The array is sized for both inputs and filled with start first. Neither input is
            // changed.
            var all = new string[start.Length + commands.Length];
            start.CopyTo(all, 0);
            commands.CopyTo(all, start.Length);
            return all;
        }

        [Fact]
        public async Task Planning_refreshes_by_pull_and_button_shows_its_last_update_and_keeps_its_sessions_offline()
        {
            var home = DeviceRun.NewHome();
            await using var backend = new BackendFixture();
            // Pull-to-refresh and then the REFRESH button, while the backend still answers.
            var online = await DeviceRun.Start(backend, "Tablet", home, Then(TabletJean, "refresh ListSessions", "tap REFRESH"));
            // From here the fixture no longer answers. The next run reuses this disposed fixture
            // and the same home.
            await backend.DisposeAsync();
            var offline = await DeviceRun.Start(backend, "Tablet", home, "refresh ListSessions", "tap TLS-A320-TR-00", "answer Ok", "tap CLEAR FILTER");

            // 01 Jan 0001 is DateTime.MinValue in the dd MMM yyyy format, so the last update label
            // must never show an unset date.
            Assert.DoesNotContain("01 Jan 0001", online.After("tap I agree"));
            // The label is followed by today's date and a space, with the time after it.
            Assert.Contains("Label \"Last update\"\n    Label \"" + Day(0) + " ", online.After("tap Planning"));
            Assert.Contains("ListView #ListSessions (8 items)", online.After("tap Planning"));
            Assert.Contains("ListView #ListSessions (8 items)", online.After("refresh ListSessions"));
            Assert.DoesNotContain("refreshing", online.After("refresh ListSessions"));
            Assert.Contains("TLS-A320-REC-01", online.After("tap REFRESH"));
            // A failed refresh raises an alert but keeps the eight stored sessions.
            Assert.Contains("ALERT : An error occured while trying to get planning.", offline.After("refresh ListSessions"));
            Assert.Contains("ListView #ListSessions (8 items)", offline.After("refresh ListSessions"));
            // Picking a course offline leaves an empty list. Clearing the filter brings the stored
            // eight back.
            Assert.Contains("You don't have activities to display.", offline.After("answer Ok"));
            Assert.Contains("ListView #ListSessions (8 items)", offline.After("tap CLEAR FILTER"));
            // Output holds the whole run, so ERROR must not appear anywhere in it.
            Assert.DoesNotContain("ERROR", offline.Output);
        }

        [Fact]
        public async Task Refresh_with_only_expired_subscriptions_keeps_the_stored_planning()
        {
            var home = DeviceRun.NewHome();
            // 0.002 token hours is 7.2 seconds, shorter than the 7.5 wait. The block disposes this
            // backend before the next one starts.
            await using (var granted = ShellJobTests.Patched("{\"tokenHours\":0.002}"))
            {
                await DeviceRun.Start(granted, "Tablet", home, Then(TabletJean, "wait 7.5"));
            }
            // A second backend on the same home, with a subscriber whose expiry is one day in the
            // past.
            await using var expired = ShellJobTests.Patched("{\"subscribers\":[{\"ExpiresInDays\":-1}]}");
            var run = await DeviceRun.Start(expired, "Tablet", home, "tap REFRESH", "answer Ok", "answer Ok");

            // The refresh warns of the expired subscription yet keeps the stored five courses and
            // eight sessions. After the second Ok the list is still not empty.
            var refreshed = run.After("tap REFRESH");
            Assert.Contains("Your subscription on Training center TLS has expired", refreshed);
            Assert.Contains("ListView #CoursesListView (5 items)", refreshed);
            Assert.Contains("ListView #ListSessions (8 items)", refreshed);
            Assert.DoesNotContain("You don't have activities to display.", run.After("answer Ok", 2));
        }

        [Fact]
        public async Task Planning_with_flights_loads_when_the_centre_has_no_mission_status_list()
        {
            // missionStatus is null in the backend data, and planning must still load all eight
            // sessions without the planning error.
            await using var backend = ShellJobTests.Patched("{\"missionStatus\":null}");
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), TabletJean);

            Assert.DoesNotContain("An error occured while trying to get planning.", run.After("tap Planning"));
            Assert.Contains("ListView #ListSessions (8 items)", run.After("tap Planning"));
        }

        [Fact]
        public async Task Jumping_to_a_date_scrolls_to_its_first_session_or_to_the_last_one()
        {
            await using var backend = new BackendFixture();
            // Phone sign-up from the first page's ADD SUBSCRIPTION. The date label is then tapped
            // to open the date picker: a date four days ahead is set first, and then one 400 days
            // ahead.
            var run = await DeviceRun.Start(backend, "Phone", DeviceRun.NewHome(),
                "tap I agree", "tap ADD SUBSCRIPTION", "wait 30 {Toulouse", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER",
                "tap " + Day(0), "date CurrentDatePicker " + Day(4, "yyyy-MM-dd"), "tap " + Day(4), "date CurrentDatePicker " + Day(400, "yyyy-MM-dd"));

            Assert.Contains("(SubscriptionsPage)", run.After("tap ADD SUBSCRIPTION"));
            // Right after registering, the list sits at item 3.
            Assert.Contains("ListView #ListSessions (8 items) at item 3", run.After("tap REGISTER"));
            Assert.Contains("Label \"" + Day(4) + "\"", run.After("date CurrentDatePicker", 1));
            // Four days ahead lands on item 7. Per the test name, a date past every session goes
            // to item 8, the last of the eight.
            Assert.Contains("ListView #ListSessions (8 items) at item 7", run.After("date CurrentDatePicker", 1));
            Assert.Contains("ListView #ListSessions (8 items) at item 8", run.After("date CurrentDatePicker", 2));
        }

        [Fact]
        public async Task Session_detail_shows_instructors_trainees_and_conflicts_and_calls_or_mails_an_instructor()
        {
            await using var backend = new BackendFixture();
            var tablet = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), Then(TabletJean, "tap FFS2", "tap CHK", "tap phoneblue.png #2", "tap mailblue.png"));
            // The same session is opened on a tablet and on a phone. The tablet also opens CHK and
            // taps the second phone icon and then the mail icon.
            var phone = await DeviceRun.Start(backend, "Phone", DeviceRun.NewHome(), Then(PhoneJean, "tap FFS2", "back"));

            // Its date part comes from Day(0, "dd MMM"), so the expected conflict line changes
            // with the test date.
            var conflict = "Label \"TLS-ABI-FLT-01 VFR1 " + Day(0, "dd MMM") + " 10:00-11:30: JDU\"";
            // Both layouts must show the same instructor block, trainees and conflict line.
            foreach (var detail in new[] { tablet.After("tap FFS2"), phone.After("tap FFS2") })
            {
                Assert.Contains("StackLayout #InstructorsStackLayout\n", detail);
                Assert.Contains("Label \"Jean Dupont\"", detail);
                Assert.Contains("Label \"Paul Martin A\"", detail);
                Assert.Contains("Label \"Lea Moreau A\"", detail);
                Assert.Contains(conflict, detail);
            }
            // CHK shows another instructor and no conflict line. The call and mail actions use
            // that instructor's number and address.
            Assert.Contains("Label \"Anna Berg\"", tablet.After("tap CHK"));
            Assert.DoesNotContain(conflict, tablet.After("tap CHK"));
            Assert.Contains("CALL +33600000501", tablet.After("tap phoneblue.png"));
            Assert.Contains("MAIL anna.berg@aib.test", tablet.After("tap mailblue.png"));
            // On the phone the detail is a page of its own, and back returns to Planning.
            Assert.Contains("(SessionDetailPage)", phone.After("tap FFS2"));
            Assert.Contains("(PlanningPage)", phone.After("back"));
        }

        [Fact]
        public async Task Phone_planning_filters_by_course_and_clears_the_filter()
        {
            var home = DeviceRun.NewHome();
            await using var backend = new BackendFixture();
            var online = await DeviceRun.Start(backend, "Phone", home,
                Then(PhoneJean, "tap Filter", "tap TLS-A320-TR-01", "tap Filter", "tap ImageClose", "tap Filter", "tap CLEAR FILTER"));
            await backend.DisposeAsync();
            // Offline on the same home, the run waits for the stored list before filtering.
            var offline = await DeviceRun.Start(backend, "Phone", home, "wait 30 ListView #ListSessions", "tap Filter", "tap TLS-A320-TR-00", "answer Ok", "tap Filter", "tap CLEAR FILTER");

            Assert.Contains("ListView #CoursesListView (5 items)", online.After("tap Filter", 1));
            Assert.Contains("ListView #ListSessions (3 items)", online.After("tap TLS-A320-TR-01"));
            // Closing the panel with ImageClose keeps the course filter, so three sessions remain.
            Assert.Contains("ListView #ListSessions (3 items)", online.After("tap ImageClose"));
            Assert.Contains("ListView #ListSessions (8 items)", online.After("tap CLEAR FILTER"));
            // Offline, choosing a course raises the no-network alert and then shows the empty-list
            // message. Clearing restores the stored eight.
            Assert.Contains("ALERT : No network connection. Please, check your connectivity.", offline.After("tap TLS-A320-TR-00"));
            Assert.Contains("You don't have activities to display.", offline.After("answer Ok"));
            Assert.Contains("ListView #ListSessions (8 items)", offline.After("tap CLEAR FILTER"));
        }

        [Fact]
        public async Task Tablet_planning_chooses_local_or_backend_courses_filters_them_and_clears_the_filters()
        {
            await using var backend = new BackendFixture();
            // On the tablet, the script taps two courses, then turns on the missing-grade-sheet
            // switch. It then cancels a flight with the Weather reason, refreshes by pull and
            // turns on the cancelled-flight switch.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), Then(TabletJean,
                "tap TLS-A320-TR-00", "tap TLS-A320-TR-01", "tap CLEAR FILTER", "tap ShowFilters", "toggle FilterShowOnlySessionsWithMissingGradeSheet",
                "tap CLEAR FILTER", "tap ShowFilters", "tap Flight LFBO > LFBO", "tap CANCEL FLIGHT", "tap Weather", "tap ValidateButton",
                "refresh ListSessions", "toggle FilterShowCancelledFlight"));

            Assert.Contains("ListView #CoursesListView (5 items)", run.After("tap Planning"));
            Assert.Contains("ListView #ListSessions (1 items)", run.After("tap TLS-A320-TR-00"));
            Assert.Contains("ListView #ListSessions (3 items)", run.After("tap TLS-A320-TR-01"));
            // Clearing the filters on this tablet run shows nine sessions.
            Assert.Contains("ListView #ListSessions (9 items)", run.After("tap CLEAR FILTER", 1));
            Assert.Contains("ListView #ListSessions (5 items)", run.After("toggle FilterShowOnlySessionsWithMissingGradeSheet"));
            Assert.Contains("ListView #ListSessions (9 items)", run.After("tap CLEAR FILTER", 2));
            // The second CLEAR FILTER also turned the switch back off, as the reopened panel
            // shows.
            Assert.Contains("Switch #FilterShowOnlySessionsWithMissingGradeSheet off", run.After("tap ShowFilters", 2));
            // After the cancellation and refresh the list drops to seven, and showing cancelled
            // flights raises it to eight.
            Assert.Contains("ListView #ListSessions (7 items)", run.After("refresh ListSessions"));
            Assert.Contains("ListView #ListSessions (8 items)", run.After("toggle FilterShowCancelledFlight"));
        }
    }
}
