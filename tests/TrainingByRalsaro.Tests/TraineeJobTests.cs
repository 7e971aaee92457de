/*
 * Checks the trainee's screens by scripting a user on a device run, then the registration rules
 * through the helper and view model. A class fixture subscribes and registers the trainee once on
 * a tablet; tests that only read the backend start their own run on a copy of that home against
 * the same backend, so none of them changes the shared home. Tests that change backend state, by
 * signing tasks, exporting or saving a registration, start a BackendFixture of their own. The last
 * tests call TraineeRegistrationHelper and TraineeRegistrationScreenViewModel directly, with no
 * device run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models.TraineeRegistration;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// The trainee's jobs (T1–T6) and the news and profile (O1, O2), run on the device as a user does; then the rules of the
    /// registration they rest on.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class TraineeJobTests : IClassFixture<TraineeJobTests.RegisteredTrainee>
    {
        /// <summary>
        /// Shared opening: accept the notice and subscribe the TLS trainee; "tap Subscriptions"
        /// with no "tap Menu" fits the tablet tabs.
        /// </summary>
        private static readonly string[] PaulLogin =
        {
            "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email paul.martin@airtest.test", "type PIN 4321", "tap REGISTER",
        };

        /// <summary>
        /// One instance for the whole class, built once by xUnit and shared by every test in it.
        /// </summary>
        private readonly RegisteredTrainee trainee;

        public TraineeJobTests(RegisteredTrainee trainee)
        {
            this.trainee = trainee;
        }

        /// <summary>
        /// Paul subscribes on a tablet and registers for his two pending courses (T4): the run and its home are shared by the
        /// jobs that only read the backend.
        /// </summary>
        public sealed class RegisteredTrainee : IAsyncLifetime
        {
            /// <summary>
            /// Created with the fixture and kept until DisposeAsync, so every test reusing
            /// Registration reads the same backend data.
            /// </summary>
            public BackendFixture Backend { get; } = new BackendFixture();

            public string Home { get; } = DeviceRun.NewHome();

            /// <summary>
            /// Null until InitializeAsync has run; tests read it afterwards.
            /// </summary>
            public DeviceRun Registration { get; private set; }

            public async Task InitializeAsync()
            {
                // Traced: SEND on the first course without a passport is refused; BACK, passport,
                // NEXT and SEND then pass it; the second course needs its switches and YES before
                // its SEND.
                var commands = new List<string>(PaulLogin)
                {
                    "tap NEXT", "toggle SwitchCertificate", "toggle SwitchPicturesDevice", "toggle SwitchConfirm", "tap SEND REGISTRATION",
                    "answer Ok", "tap BACK", "type EntryPassportNumber 12AB34", "tap NEXT", "tap SEND REGISTRATION",
                    "tap NEXT", "toggle SwitchCertificate", "toggle SwitchPicturesDevice", "toggle SwitchConfirm", "tap YES", "tap SEND REGISTRATION",
                    "tap Planning",
                };
                Registration = await DeviceRun.Start(Backend, "Tablet", Home, commands.ToArray());
            }

            /// <summary>A copy of the registered home, for a run of its own.</summary>
            public string CopyHome()
            {
                // A fresh folder each time, so a copy never shares files with the shared home.
                var home = DeviceRun.NewHome();
                foreach (var file in Directory.GetFiles(Home, "*", SearchOption.AllDirectories))
                {
                    // Keeps each file's path relative to the home, nested folders included.
                    var target = Path.Combine(home, Path.GetRelativePath(Home, file));
                    // Creates the nested folder before the copy, which fails without it.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                return home;
            }

            public async Task DisposeAsync()
            {
                // Stops the shared backend once every test of the class has ended.
                await Backend.DisposeAsync();
            }
        }

        [Fact]
        public void Registration_asks_each_pending_course_in_two_steps_and_refuses_a_missing_field()
        {
            var run = trainee.Registration;

            // REGISTER opens a modal registration page listing the first pending course.
            Assert.Contains("Registration (TraineeRegistrationPage) [modal]", run.After("tap REGISTER"));
            Assert.Contains("TLS-A350-TR-02", run.After("tap REGISTER"));
            // NEXT goes to the second step of the same course.
            Assert.Contains("Prefix rank", run.After("tap NEXT", 1));
            Assert.Contains("ALERT : The following field is required: ID/Passport No.", run.After("tap SEND REGISTRATION", 1));
            // The second SEND accepts the first course and moves on to the second one.
            Assert.Contains("TLS-A320-REC-01", run.After("tap SEND REGISTRATION", 2));
            // Even with every switch on, SEND stays disabled until YES is tapped.
            Assert.Contains("\"SEND REGISTRATION\" (disabled)", run.After("toggle SwitchConfirm", 2));
            Assert.DoesNotContain("[modal]", run.After("tap SEND REGISTRATION", 3));
            // The modal has closed and the tasks counter reads 9.
            Assert.Contains("My Tasks (9)", run.After("tap SEND REGISTRATION", 3));
            Assert.Contains("TLS-A350-TR-02", run.After("tap Planning"));
        }

        [Fact]
        public async Task My_tasks_show_three_tabs_and_a_counter_in_the_phone_menu_and_refresh()
        {
            var run = await DeviceRun.Start(trainee.Backend, "Phone", trainee.CopyHome(),
                "tap Menu", "tap My Tasks", "tap Practical", "tap Assessment", "tap Refresh");

            // On the phone the counter shows as a "(9)" label in the menu.
            Assert.Contains("Label \"(9)\"", run.After("tap Menu"));
            Assert.Contains("Missing  : Theory 1.5h - Practical 0h", run.After("tap My Tasks"));
            Assert.Contains("Pack operation", run.After("tap Practical"));
            // A task signed earlier is not among the open practical tasks.
            Assert.DoesNotContain("Power transfer unit test", run.After("tap Practical"));
            Assert.Contains("Unsatisfactory", run.After("tap Assessment"));
            Assert.Contains("Engine start", run.After("tap Refresh"));
        }

        [Fact]
        public async Task Ticked_tasks_are_signed_online_and_kept_on_the_device_offline()
        {
            var home = DeviceRun.NewHome();
            // A backend of its own, because signing changes its task data.
            var backend = new BackendFixture();
            // Starts straight at the passport entry: the first registration page opens right after
            // REGISTER, before the first NEXT.
            var online = await DeviceRun.Start(backend, "Tablet", home, Concat(PaulLogin,
                "type EntryPassportNumber 12AB34", "tap NEXT", "toggle SwitchCertificate", "toggle SwitchPicturesDevice", "toggle SwitchConfirm", "tap SEND REGISTRATION",
                "tap NEXT", "toggle SwitchCertificate", "toggle SwitchPicturesDevice", "toggle SwitchConfirm", "tap YES", "tap SEND REGISTRATION",
                "tap My Tasks", "tap CONFIRM AND SIGN", "answer Ok", "tap Attendance #2", "tap Practical", "tap 21-10-01", "tap CONFIRM AND SIGN"));
            // Disposing the backend here makes the next two runs offline while keeping the same
            // home.
            await backend.DisposeAsync();
            var offline = await DeviceRun.Start(backend, "Tablet", home, "tap My Tasks", "tap Practical", "tap 29 - Hydraulic power", "tap CONFIRM AND SIGN");
            var restarted = await DeviceRun.Start(backend, "Tablet", home, "tap My Tasks", "tap Practical");

            // CONFIRM AND SIGN with nothing ticked is refused.
            Assert.Contains("ALERT : Please tick at least one task to confirm and sign.", online.After("tap CONFIRM AND SIGN", 1));
            // After signing Attendance #2 and task 21-10-01 online, the counter drops to 5.
            Assert.Contains("My Tasks (5)", online.After("tap CONFIRM AND SIGN", 2));
            Assert.DoesNotContain("Pack operation", online.After("tap CONFIRM AND SIGN", 2));
            Assert.Contains("Cabin pressure control", online.After("tap CONFIRM AND SIGN", 2));
            // Offline, the tick is not sent but stored on the device.
            Assert.Contains("ALERT : No network connection. Your ticks are kept on this device", offline.After("tap CONFIRM AND SIGN"));
            // A restarted run still shows the stored tick, so it outlived the app.
            Assert.Contains("checkedblue.png", restarted.After("tap Practical"));
            Assert.Contains("Green system pressurisation", restarted.After("tap Practical"));
        }

        [Fact]
        public async Task History_lists_the_signed_tasks_of_a_chosen_course_until_closed()
        {
            var run = await DeviceRun.Start(trainee.Backend, "Phone", trainee.CopyHome(),
                "tap Menu", "tap My Tasks", "tap History", "tap TLS-A320-CCQ-01", "tap Practical", "tap CLOSE HISTORY");

            // Before a course is chosen only the prompt shows; its wording is checked as
            // displayed.
            Assert.Contains("Please selected one course for display tasks history.", run.After("tap History"));
            Assert.Contains("Signed on : ", run.After("tap TLS-A320-CCQ-01"));
            Assert.Contains("CLOSE HISTORY", run.After("tap TLS-A320-CCQ-01"));
            Assert.Contains("Power transfer unit test", run.After("tap Practical"));
            // History shows signed tasks only, not open ones.
            Assert.DoesNotContain("Pack operation", run.After("tap Practical"));
            Assert.Contains("Pack operation", run.After("tap CLOSE HISTORY"));
            // Closing the history returns to the open tasks and the sign button.
            Assert.Contains("CONFIRM AND SIGN", run.After("tap CLOSE HISTORY"));
        }

        [Fact]
        public async Task Feedback_lists_the_course_in_its_window_and_opens_its_form()
        {
            var run = await DeviceRun.Start(trainee.Backend, "Tablet", trainee.CopyHome(),
                "tap My Feedback", "tap TLS-A320-CCQ-01", "refresh");

            // The tablet tab title carries the feedback count.
            Assert.Contains("[My Feedback (1)]", run.After("tap My Feedback"));
            Assert.Contains("ListView #ListFeedback (1 items)", run.After("tap My Feedback"));
            // Tapping the course opens the feedback address built from the backend's base URL.
            Assert.Contains("OPEN " + trainee.Backend.BaseUrl + "feedback?course=TLS-A320-CCQ-01", run.After("tap TLS-A320-CCQ-01"));
            // After refresh the count has left the tab title while the course stays listed.
            Assert.Contains("[My Feedback] |", run.After("refresh"));
            Assert.Contains("TLS-A320-CCQ-01", run.After("refresh"));
        }

        [Fact]
        public async Task Help_for_my_tasks_opens_and_closes()
        {
            var run = await DeviceRun.Start(trainee.Backend, "Phone", trainee.CopyHome(), "tap Menu", "tap My Tasks", "tap Help", "tap CLOSE");

            // Help opens as a modal page; CLOSE removes it.
            Assert.Contains("Help My Tasks (Help) [modal]", run.After("tap Help"));
            Assert.Contains("CONFIRM AND SIGN", run.After("tap CLOSE"));
            Assert.DoesNotContain("[modal]", run.After("tap CLOSE"));
        }

        [Fact]
        public async Task News_lists_the_recent_items_shows_one_and_opens_it_in_the_browser()
        {
            var run = await DeviceRun.Start(trainee.Backend, "Phone", trainee.CopyHome(),
                "tap Menu", "tap News", "tap Miami centre extends its hours", "tap Open in browser", "back");

            // Only the two recent items are listed; the old one is left out.
            Assert.Contains("ListView (2 items)", run.After("tap News"));
            Assert.Contains("New A350 simulator in Toulouse", run.After("tap News"));
            Assert.DoesNotContain("Old announcement", run.After("tap News"));
            Assert.Contains("NewsDetailPage", run.After("tap Miami centre extends its hours"));
            Assert.Contains("OPEN " + trainee.Backend.BaseUrl + "news/miami-hours", run.After("tap Open in browser"));
            // Back returns from the detail page to the news list.
            Assert.Contains("(NewsPage)", run.After("back"));
        }

        [Fact]
        public async Task Profile_shows_each_subscription_and_sends_one_export_request()
        {
            // A backend of its own, because the export request is remembered by it.
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(),
                "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email anna.berg@aib.test", "type PIN 5678", "tap REGISTER",
                "tap My Profile", "wait 30 \"ABE\"", "tap anna.berg@aib.test #2", "wait 30 \"TRN\"", "tap EXPORT MY FLIGHT HOUR RECORDS",
                "tap SEND REQUEST", "tap SEND REQUEST", "tap CLOSE");

            // One subscription gives two rows in the profile list.
            Assert.Contains("ListView (2 items)", run.After("wait 30 \"ABE\""));
            Assert.Contains("\"ABE\"", run.After("wait 30 \"ABE\""));
            Assert.Contains("\"TRN\"", run.After("wait 30 \"TRN\""));
            Assert.Contains("[popup]", run.After("tap EXPORT MY FLIGHT HOUR RECORDS"));
            Assert.Contains("Your export fhr file request has been sent successfully.", run.After("tap SEND REQUEST", 1));
            // A second request is refused as already sent.
            Assert.Contains("An export fhr file request has already been sent.", run.After("tap SEND REQUEST", 2));
            Assert.Contains("(MyProfilePage)", run.After("tap CLOSE"));
        }

        [Fact]
        public async Task SaveRegistration_is_ok_only_when_the_backend_answers_success()
        {
            await using var backend = new BackendFixture();
            // Set first, so BackendHelper.UrlBase points to this backend on the next lines.
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_URL", backend.BaseUrl);
            string token;
            using (var client = new HttpClient())
            {
                var login = "{\"Subscriptions\":[{\"TC\":\"TLS\",\"Login\":\"paul.martin@airtest.test\",\"PIN\":\"4321\"}]}";
                var answer = await client.PostAsync(BackendHelper.UrlBase + "Login", new StringContent(login, Encoding.UTF8, "text/json"));
                // The token comes from the login answer's Data.TokenAuthent.
                token = (string)JObject.Parse(await answer.Content.ReadAsStringAsync())["Data"]["TokenAuthent"];
            }
            // Only the ids, names and birth date are set.
            var registration = new TraineeRegistrationSaveModel
            {
                CourseId = 105, TcCode = "TLS", Id = 2001, FN = "Paul", LN = "Martin",
                AdditionalInfo = new TraineeRegistrationModel { DateOfBirthStr = "1990-04-12T00:00:00" },
            };

            Assert.True((await TraineeRegistrationHelper.SaveRegistration(registration, token)).IsOk);
            // Done already: the backend answers Error.
            Assert.False((await TraineeRegistrationHelper.SaveRegistration(registration, token)).IsOk);
        }

        [Fact]
        public void Registration_refuses_a_bad_email_a_birth_date_not_past_markup_and_a_flight_course_without_licence_data()
        {
            // Kept so finally can put back the current application.
            var previous = Application.Current;
            var app = new Application();
            // Gives these color keys a value so lookups of them succeed during the checks.
            foreach (var key in new[] { "MediumGray", "MediumBlue", "LightBlue" })
            {
                app.Resources[key] = Color.Gray;
            }
            var messages = new List<string>();
            var subscriber = new object();
            // The method group collects each alert text, in order, for the single comparison
            // below.
            MessagingCenter.Subscribe<string>(subscriber, MessagingCenterKey.ApplicationMessage.ToString(), messages.Add);
            try
            {
                // Traced: an invalid email; a blank first name with today as birth date; markup in
                // the hotel field; an unchanged registration marked as a flight course.
                Register(r => r.Email = "paul.martin@mail", false);
                Register(r => { r.FirstName = ""; r.DateOfBirth = DateTime.Today; }, false);
                Register(r => r.Hotel = "<b>Ritz</b>", false);
                var flight = Register(r => { }, true);

                Assert.Equal(new[]
                {
                    "Please enter a valid email.",
                    "The following fields are required: First name, Date of birth",
                    "Security Exception: some characters are considered potentially dangerous.",
                    "The following fields are required: License Nationality, Prefix Rank",
                }, messages);
                // A refused registration leaves the button enabled and the screen not busy.
                Assert.True(flight.IsEnableRegistrationButton);
                Assert.False(flight.IsBusy);
            }
            finally
            {
                // Unsubscribes so later tests' messages are not added to this list.
                MessagingCenter.Unsubscribe<string>(subscriber, MessagingCenterKey.ApplicationMessage.ToString());
                Application.Current = previous;
            }
        }

        /// <summary>Sends a complete registration changed by <paramref name="change"/> (refused ones stop before any call).</summary>
        private static TraineeRegistrationScreenViewModel Register(Action<TraineeRegistrationViewModel> change, bool isFlight)
        {
            // One country serves for both birth country and citizenship.
            var france = new EntityLightViewModel { Id = 1, Code = "FR", Name = "France" };
            // Complete for a non-flight course; each call changes one part of it.
            var registration = new TraineeRegistrationViewModel
            {
                TraineeId = 2001, CourseId = 105, TcCode = "TLS", FirstName = "Paul", LastName = "Martin", DateOfBirth = new DateTime(1990, 4, 12),
                BirthCity = "Lyon", BirthCountrySelected = france, CitizenshipSelected = france, GenderSelected = new EntityLightViewModel { Id = 1, Code = "M" },
                PassportNumber = "12AB34", Email = "paul.martin@mail.test",
            };
            change(registration);
            // IsFlight decides whether licence data is required.
            var screen = new TraineeRegistrationScreenViewModel { TraineeRegistrationCurrent = registration, IsFlight = isFlight };
            screen.RegistrationCommand.Execute(null);
            return screen;
        }

        private static string[] Concat(string[] first, params string[] then)
        {
            // Copies first, so the shared PaulLogin array is never changed.
            var all = new List<string>(first);
            all.AddRange(then);
            return all.ToArray();
        }
    }
}
