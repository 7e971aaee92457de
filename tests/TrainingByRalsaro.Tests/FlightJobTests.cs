/*
 * End-to-end tests run the Device process on the tablet idiom with scripted commands against a
 * backend started per test, then assert on the text printed after a chosen command. Rule tests
 * call the helper checks directly on view models built in memory. FlightRun assembles the scripts:
 * the subscription prefix, the time popup sequence, and the flattening of strings and string
 * arrays into one command list. Each job test has its own backend and home folder, and the App
 * collection runs them one after another.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// The commands that subscribe the instructor Jean Dupont (TLS) on a fresh tablet and open the planning.
    /// </summary>
    internal static class FlightRun
    {
        /// <summary>
        /// The list ends on the planning screen, so every Script starts there. F8 runs this list on
        /// its own, once, in a home folder that its later runs go on from.
        /// </summary>
        public static readonly string[] Instructor =
        {
            "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER", "tap Planning",
        };

        /// <summary>Sets a time in the TimeEntry popup that the tapped button opened.</summary>
        public static string[] Time(string button, string hour, string minute)
        {
            // Each group ends with exactly one 'tap ValidateButton'. That is why F6 can tell its
            // three popups apart by occurrence number.
            return new[] { "tap " + button, "type EntryHourTime " + hour, "type EntryMinuteTime " + minute, "tap ValidateButton" };
        }

        /// <summary>Commands and groups of commands in one list, after the subscription of the instructor.</summary>
        public static string[] Script(params object[] parts)
        {
            // The instructor prefix comes first, then each part in the order given.
            return Instructor.Concat(Commands(parts)).ToArray();
        }

        public static string[] Commands(params object[] parts)
        {
            // A string array is spliced in as it is, and any other part is cast to string. A part
            // of another type throws InvalidCastException at the cast.
            return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        }

        /// <summary>The session detail pane of the tablet planning (from its title to the instructors).</summary>
        public static string Detail(string screen)
        {
            var start = screen.IndexOf("#SessionDetailPane", StringComparison.Ordinal);
            // The search for the end starts at the title, so an Instructors label earlier on the
            // screen is not taken. Math.Max keeps the index valid when the title is missing, and
            // the assertion then reports the whole screen.
            var end = screen.IndexOf("Label \"Instructors\"", Math.Max(start, 0), StringComparison.Ordinal);
            Assert.True(start >= 0 && end > start, "no session detail in:\n" + screen);
            // The slice stops before the Instructors label, so assertions see only what lies
            // between the title and that label.
            return screen.Substring(start, end - start);
        }

        public static string Day(int offset, string format)
        {
            // Uses today's date with the invariant culture, so expected labels match whatever day
            // the test runs. For example, offset 1 with "dd MMM" gives tomorrow's day number and
            // English short month name.
            return DateTime.Today.AddDays(offset).ToString(format, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Flight hour records (F1–F4), run on the tablet as an instructor does.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FlightJobTests
    {
        [Fact]
        public async Task F1_Opens_the_record_of_flights_with_and_without_a_course_and_of_a_simulator_session()
        {
            // The JSON fragment given to ShellJobTests.Patched sets IsNoCursus and
            // IsNoCursusWithTraineeMission on a flight of the TLS centre.
            await using var backend = ShellJobTests.Patched("{\"centres\":{\"TLS\":{\"Courses\":[{},{\"Flights\":[{},{\"IsNoCursus\":true,\"IsNoCursusWithTraineeMission\":true}]}]}}}");
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap Flight LFBF > LFBO", "tap FLIGHT HOUR RECORD", "tap Close", "tap FFS1", "tap FLIGHT HOUR RECORD", "tap Close",
                "tap Flight LFBO > LFBO", "tap FLIGHT HOUR RECORD"));

            // Occurrence 1 is the LFBF > LFBO flight. It shows both airport entries, the flight
            // role picker and one pilot.
            var flight = run.After("tap FLIGHT HOUR RECORD", 1);
            Assert.Contains("== Flight Hour Record (FlightHourRecordPage) [modal] ==", flight);
            Assert.Contains("Entry #AirportFromEntry \"LFBF\"", flight);
            Assert.Contains("Entry #AirportToEntry \"LFBO\"", flight);
            Assert.Contains("PickerPlaceholder #TraineeRolePicker \"-\" {- | SPICA | DC | PIC | OBS}", flight);
            Assert.Contains("ListView #pilotList (1 items)", flight);
            // Without a number, After takes the last 'tap Close', the one that leaves the
            // simulator record.
            Assert.Contains("== Planning (PlanningPage) ==", run.After("tap Close"));

            // The simulator record has no airport fields. It shows the multi-pilot switch on, the
            // simulator roles with CAPTAIN and FIRSTOFF, and two pilots.
            var simulator = run.After("tap FLIGHT HOUR RECORD", 2);
            Assert.Contains("Label \"FFS-A320-1\"", simulator);
            Assert.Contains("Switch #SingleOrMultiPilotSwitch on", simulator);
            Assert.Contains("Label \"Paul Martin\"", simulator);
            Assert.Contains("{- | CAPTAIN | FIRSTOFF | OBS | INST}", simulator);
            Assert.DoesNotContain("AirportFromEntry", simulator);
            Assert.Contains("ListView #pilotList (2 items)", simulator);
            // The third record, on the LFBO > LFBO flight, adds INST to the flight roles offered
            // for the first flight.
            Assert.Contains("{- | SPICA | DC | PIC | OBS | INST}", run.After("tap FLIGHT HOUR RECORD", 3));
        }

        [Fact]
        public async Task F2_Enters_times_and_crew_data_and_checks_them()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap Flight LFBF > LFBO", "tap FLIGHT HOUR RECORD", "pick #2 PIC",
                FlightRun.Time("EndTimeFlightPhase", "15", "30"),
                FlightRun.Time("StartTimeFlightPhase", "15", "00"), "tap UpdateNightDuration", "tap IncreaseNumberOfLandingDay",
                "type AirportToEntry XXXX", "tap Add entry", "answer Ok",
                "toggle SingleOrMultiPilotSwitch"));

            // The end time is set before the start time. Both labels carry yesterday's date, and
            // UpdateNightDuration then gives 00:30, the whole 15:00–15:30 span.
            var entered = run.After("tap IncreaseNumberOfLandingDay");
            Assert.Contains($"Button @StartTimeFlightPhase \"{FlightRun.Day(-1, "dd/MM")} 15:00\"", entered);
            Assert.Contains($"Button @EndTimeFlightPhase \"{FlightRun.Day(-1, "dd/MM")} 15:30\"", entered);
            Assert.Contains("Button #TimePickerNightDuration \"00:30\"", entered);
            Assert.Contains("Entry #EntryNumberOfLandingDay \"1\"", entered);
            // The airport XXXX typed into the arrival entry makes Add entry raise the airports
            // alert, and the list stays empty.
            Assert.Contains("ALERT : Please check the airports field.", run.After("tap Add entry"));
            Assert.Contains("ListView #SavedEntrySimuGrid (0 items)", run.After("tap Add entry"));
            // Toggling the pilot switch turns the role picker to the simulator roles.
            Assert.Contains("{- | CAPTAIN | FIRSTOFF | OBS | INST}", run.After("toggle SingleOrMultiPilotSwitch"));
        }

        [Fact]
        public async Task F3_Adds_selects_modifies_and_removes_saved_entries()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap Flight LFBF > LFBO", "tap FLIGHT HOUR RECORD", "tap Add entry", "answer Ok", "pick #2 PIC",
                "tap UpdateStartAndEndFlightTime", FlightRun.Time("EndTimeFlightPhase", "15", "30"), "pick MissionStatusPicker Completed",
                "tap UpdateMissionDuration", "type EntryNumberOfLandingDay 3", "tap Add entry",
                "pick #2 DC", "tap UpdateStartAndEndFlightTime", "pick MissionStatusPicker Partially", "tap UpdateMissionDuration",
                "tap IncreaseNumberOfTakeOffDay", "tap IncreaseNumberOfTakeOffDay", "tap Add entry",
                "tap 15:00", "tap IncreaseNumberOfTakeOffDay", "tap Save entry", "tap Close", "tap FLIGHT HOUR RECORD", "tap 15:00", "tap RemoveSavedEntry #2", "answer Yes", "tap Cancel entry"));

            // The first Add entry, before any time is set, is refused by the flight-time check.
            // The second, PIC from 15:00 to 15:30 with three day landings, saves one entry.
            Assert.Contains("ALERT : Please check start time and end time flight phase. They are not included to flight time.", run.After("tap Add entry", 1));
            Assert.Contains("ListView #SavedEntrySimuGrid (1 items)", run.After("tap Add entry", 2));
            var added = run.After("tap Add entry", 3);
            Assert.Contains("ListView #SavedEntrySimuGrid (2 items)", added);
            // The DC entry from 15:30 to 16:00 only touches the first entry's end, so it is
            // accepted and listed with its role and times.
            Assert.Matches("Label \"DC\"\\s+Label \"15:30\"\\s+Label \"16:00\"", added);
            // Tapping 15:00 selects the first saved entry: its values return to the form and the
            // button reads Save entry. The newline in the expected text rules out any suffix on
            // that button's line.
            var selected = run.After("tap 15:00", 1);
            Assert.Contains("PickerPlaceholder #TraineeRolePicker \"PIC\"", selected);
            Assert.Contains("Button \"Save entry\"\n", selected);
            // Take-offs read 0, not the 2 left in the form by the DC entry, so the selected
            // entry's own counts are loaded.
            Assert.Contains("Entry #EntryNumberOfTakeOffDay \"0\"", selected);
            Assert.Contains("Entry #EntryNumberOfLandingDay \"3\"", selected);
            // The second selection comes after the record was closed and reopened. Its one
            // take-off shows that Save entry kept the change.
            Assert.Contains("Entry #EntryNumberOfTakeOffDay \"1\"", run.After("tap 15:00", 2));
            Assert.Contains("Entry #EntryNumberOfLandingDay \"3\"", run.After("tap 15:00", 2));
            // The removal asks for confirmation. After Yes, one entry is left and no DC label
            // remains.
            Assert.Contains("ALERT : The selected entry will be deleted. Are you sure to continue?", run.After("tap RemoveSavedEntry"));
            var removed = run.After("answer Yes");
            Assert.Contains("ListView #SavedEntrySimuGrid (1 items)", removed);
            Assert.DoesNotContain("Label \"DC\"", removed);
            // Cancel entry leaves the edit state and brings back the Add entry button.
            Assert.Contains("Button \"Add entry\"\n", run.After("tap Cancel entry"));
        }

        [Fact]
        public async Task F4_Validates_with_a_comment_for_a_mission_without_status_then_a_simulator_record()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap Flight LFBO > LFBF", "tap FLIGHT HOUR RECORD", "pick #2 PIC",
                "tap UpdateStartAndEndFlightTime", "pick #3 Completed", "tap UpdateMissionDuration #1", "tap Add entry", "tap Validate",
                "tap ValidateButton", "answer Yes", "answer Ok", "tap Close",
                "tap FFS1", "tap FLIGHT HOUR RECORD", "pick #3 CAPTAIN", "pick #2 FIRSTOFF", "tap UpdateStartAndEndFlightTime",
                "tap IncreaseNumberOfLandingDay", "tap Add entry", "tap Validate", "answer Yes", "answer Ok", "tap 08:00"));

            // Validating a record where one planned mission has no status opens the comment popup.
            // The popup is prefilled with a line in the format checked by the last test of
            // FlightRulesTests.
            var comment = run.After("tap Validate", 1);
            Assert.Contains("== FlightHourRecordCommentPage (FlightHourRecordCommentPage) [popup] ==", comment);
            Assert.Contains("Editor #FHRComment \"Mission(s) VFR2 not started for trainee Tom Weber\"", comment);
            Assert.Contains("ALERT : The current flight hour record / debriefing is validated successfully.", run.After("answer Yes", 1));
            Assert.Contains("Label \"Validated\"", run.After("answer Ok", 1));
            // The second Add entry belongs to the simulator record. Its validation goes straight
            // to the Yes and Ok answers, with no comment step in the script.
            Assert.Contains("Label \"CAPTAIN\"", run.After("tap Add entry", 2));
            Assert.Contains("ALERT : The current flight hour record / debriefing is validated successfully.", run.After("answer Yes", 2));
            Assert.Contains("Label \"Validated\"", run.After("answer Ok", 2));
            // Tapping the 08:00 entry of the validated simulator record reloads its switch, role
            // and landing count.
            var selected = run.After("tap 08:00");
            Assert.Contains("Switch #SingleOrMultiPilotSwitch on", selected);
            Assert.Contains("PickerPlaceholder #TraineeRolePicker \"CAPTAIN\"", selected);
            Assert.Contains("Entry #EntryNumberOfLandingDay \"1\"", selected);
        }
    }

    /// <summary>
    /// Grade sheets from a flight hour record, block off / on, equipment and cancellation, synchronisation (F5–F8), run on
    /// the tablet as an instructor does.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FlightPlanningJobTests
    {
        [Fact]
        public async Task F5_Opens_a_trainee_grade_sheet_from_the_record_and_from_a_validated_mission()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap FFS1", "tap FLIGHT HOUR RECORD", "pick #2 CAPTAIN", "tap OpenGradeSheet", "tap Close", "tap Close",
                "tap Flight LFBO > LFBF", "tap FLIGHT HOUR RECORD", "pick #2 PIC", "tap OpenGradeSheetFromMission", "answer Ok",
                "tap UpdateStartAndEndFlightTime", "pick #3 Completed", "pick #4 Not started", "tap Add entry", "tap Validate", "answer Yes", "answer Ok",
                "tap 10:00", "tap OpenGradeSheetFromMission"));

            // OpenGradeSheet on the simulator record opens the grade sheet with the simulator
            // named and a trainee preselected.
            var simulator = run.After("tap OpenGradeSheet", 1);
            Assert.Contains("== Grade sheet (GradeSheetPage) [modal] ==", simulator);
            Assert.Contains("Label \"Full flight simulator 1\"", simulator);
            Assert.Contains("Picker #pickerTrainee \"Paul Martin\"", simulator);
            // The first try, before validation, is refused by the alert. After validation and
            // selection of the 10:00 entry, the grade sheet opens for the mission's trainee.
            Assert.Contains("ALERT : The FHR shall be validated in order to allow the grading.", run.After("tap OpenGradeSheetFromMission", 1));
            var mission = run.After("tap OpenGradeSheetFromMission", 2);
            Assert.Contains("== Grade sheet (GradeSheetPage) [modal] ==", mission);
            Assert.Contains("Picker #pickerTrainee \"Tom Weber\"", mission);
        }

        [Fact]
        public async Task F6_Blocks_off_and_on_from_the_planning()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap Flight LFBO > LFBO", FlightRun.Time("BLOCK OFF", "09", "10"), FlightRun.Time("BLOCK ON", "08", "30"), "answer Ok",
                FlightRun.Time("BLOCK ON", "11", "05")));

            // Block off at 09:10 falls on tomorrow. Block on at 08:30 comes before it and is
            // refused with the date alert, and 11:05 is then accepted.
            var tomorrow = FlightRun.Day(1, "dd MMM");
            Assert.Contains($"Label \"{tomorrow} 09:10\"", FlightRun.Detail(run.After("tap ValidateButton", 1)));
            Assert.Contains("ALERT : Please check the date. Start date must be anterior from end date.", run.After("tap ValidateButton", 2));
            var detail = FlightRun.Detail(run.After("tap ValidateButton", 3));
            Assert.Contains($"Label \"{tomorrow} 09:10\"", detail);
            Assert.Contains($"Label \"{tomorrow} 11:05\"", detail);
            // With both blocks set, CANCEL FLIGHT is disabled in the detail pane.
            Assert.Contains("Button \"CANCEL FLIGHT\" (disabled)", detail);
        }

        [Fact]
        public async Task F7_Changes_the_equipment_and_cancels_a_flight_with_a_reason()
        {
            await using var backend = new BackendFixture();
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), FlightRun.Script(
                "tap Flight LFBO > LFBO", "tap EQUIPMENT", "tap F-HABC", "tap ValidateButton",
                "tap Flight LFBO > LFBF", "tap CANCEL FLIGHT", "tap ValidateButton", "answer Ok", "tap CANCEL FLIGHT", "tap Weather", "tap ValidateButton",
                "refresh ListSessions", "tap Flight LFBO > LFBO"));

            // The equipment popup lists aircraft by type and registration. After F-HABC is picked
            // and validated, the detail shows it and no label reads F-HABD alone.
            var equipments = run.After("tap EQUIPMENT");
            Assert.Contains("== DropDownPopup (DropDownPopup) [popup] ==", equipments);
            Assert.Contains("Label \"DA42 F-HABD\"", equipments);
            Assert.Contains("Label \"F-HABC\"", FlightRun.Detail(run.After("tap ValidateButton", 1)));
            Assert.DoesNotContain("Label \"F-HABD\"", run.After("tap ValidateButton", 1));
            // Validating a cancellation without a reason raises an alert. Once Weather is chosen,
            // its label shows and the validation disables CANCEL FLIGHT.
            Assert.Contains("ALERT : Please select a cancellation reason.", run.After("tap ValidateButton", 2));
            Assert.Contains("Label \"Weather\"", run.After("tap CANCEL FLIGHT", 2));
            Assert.Contains("Button \"CANCEL FLIGHT\" (disabled)", FlightRun.Detail(run.After("tap ValidateButton", 3)));
            // After the session list is refreshed, the LFBO > LFBO flight still shows F-HABC.
            Assert.Contains("Label \"F-HABC\"", FlightRun.Detail(run.After("tap Flight LFBO > LFBO", 2)));
        }

        [Fact]
        public async Task F8_Keeps_a_block_off_made_offline_pending_and_synchronises_it_once_online()
        {
            await using var backend = new BackendFixture();
            // Disposing this fixture at once leaves its URL with no server listening, so the
            // second run works without a backend.
            var offline = new BackendFixture();
            await offline.DisposeAsync();
            var home = DeviceRun.NewHome();
            // The first run only subscribes. The next two runs reuse its home folder, so they go
            // on from that subscription and from what was saved on the device.
            await DeviceRun.Start(backend, "Tablet", home, FlightRun.Instructor);
            var away = await DeviceRun.Start(offline, "Tablet", home, FlightRun.Commands("tap Planning", "tap Flight LFBO > LFBO",
                FlightRun.Time("BLOCK OFF", "09", "20"), "tap Synchro", "tap Flight hour record", "tap TLS-ABI-FLT-01", "tap \\uf021"));
            // Back online, the synchronisation list has no flight hour record left to send, and
            // the planning shows the block off made offline.
            var back = await DeviceRun.Start(backend, "Tablet", home, "tap Synchro", "tap Flight hour record", "tap Planning", "tap Flight LFBO > LFBO");

            // The screen after the last command of the offline run shows the no-network state and
            // one pending item with its not-yet-sent message.
            var pending = away.After("tap \\uf021");
            Assert.Contains("No network", pending);
            Assert.Contains("ListView (1 items)", pending);
            Assert.Contains("The block off / block on is saved in mobile device not yet sent to MyTeam.", pending);
            Assert.Contains("No flight hour records to synchronize.", back.After("tap Flight hour record"));
            Assert.Contains($"Label \"{FlightRun.Day(1, "dd MMM")} 09:20\"", FlightRun.Detail(back.After("tap Flight LFBO > LFBO")));
        }
    }

    /// <summary>
    /// The rules the flight hour record jobs rest on: the time windows of entries, missions and block off / on, the pilot
    /// that carries an entry, the mission statuses that count, the comment for missions without status.
    /// </summary>
    public class FlightRulesTests
    {
        /// <summary>
        /// A fixed day keeps these checks independent of the run date. At builds times on that day.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 9);

        private static DateTime At(int hour, int minute = 0)
        {
            return Day.AddHours(hour).AddMinutes(minute);
        }

        /// <summary>
        /// Missions default to 15:00–16:00. A null status leaves SelectedStatus null, and any other
        /// value becomes its Code.
        /// </summary>
        private static FlightMissionViewModel Mission(int sessionId, int traineeId, string unit, string status, int from = 15, int to = 16)
        {
            return new FlightMissionViewModel
            {
                SessionId = sessionId, TraineeId = traineeId, TeachingUnit = unit, FromDate = At(from), ToDate = At(to),
                SelectedStatus = status == null ? null : new EntityLightViewModel { Code = status },
            };
        }

        [Fact]
        public void A_new_entry_may_not_overlap_a_saved_entry_but_may_follow_it()
        {
            var saved = new List<FhrSavedEntryViewModel> { new FhrSavedEntryViewModel { FromDate = At(15), ToDate = At(15, 30) } };

            // True marks a conflict with the 15:00–15:30 entry. The first four windows share time
            // with it: inside it, across its end, across its start, or covering it. The windows
            // 15:30–16:00 and 14:00–15:00 only touch its ends and give false.
            Assert.True(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(saved, At(15, 10), At(15, 20)));
            Assert.True(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(saved, At(15, 20), At(15, 50)));
            Assert.True(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(saved, At(14, 50), At(15, 10)));
            Assert.True(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(saved, At(14, 50), At(15, 40)));
            Assert.False(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(saved, At(15, 30), At(16)));
            Assert.False(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(saved, At(14), At(15)));
        }

        [Fact]
        public void Entries_stay_within_the_flight_and_missions_within_the_entry_without_overlapping()
        {
            var flight = new FlightViewModel { DateTimeStart = At(15), DateTimeEnd = At(16) };
            // True again flags a problem. The window 15:00–16:00 fits the 15:00–16:00 flight
            // exactly, while 14:55 starts before the flight and 16:05 ends after it.
            Assert.False(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithSessionDate(flight, At(15), At(16)));
            Assert.True(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithSessionDate(flight, At(14, 55), At(15, 30)));
            Assert.True(FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithSessionDate(flight, At(15, 30), At(16, 5)));

            var first = Mission(1, 1, "VFR1", "C", 15, 16);
            // A 15:00–16:00 mission fits a 15:00–16:00 phase and gives false. It extends past a
            // phase ending at 15:30 and gives true.
            Assert.False(FlightHourRecordHelper.CheckMissionDatesConsistencyWithFlightPhaseDate(new List<FlightMissionViewModel> { first }, At(15), At(16)));
            Assert.True(FlightHourRecordHelper.CheckMissionDatesConsistencyWithFlightPhaseDate(new List<FlightMissionViewModel> { first }, At(15), At(15, 30)));

            var second = Mission(2, 1, "VFR2", "C", 15, 16);
            second.FromDate = At(15, 30);
            first.ToDate = At(15, 30);
            // Two missions of trainee 1 that meet at 15:30 give false. Moving the first one's end
            // to 15:40 makes them overlap by ten minutes, and the check returns true.
            Assert.False(FlightHourRecordHelper.CheckMissionTimesConsistency(new List<FlightMissionViewModel> { first, second }));
            first.ToDate = At(15, 40);
            Assert.True(FlightHourRecordHelper.CheckMissionTimesConsistency(new List<FlightMissionViewModel> { first, second }));
        }

        [Fact]
        public void Block_off_and_on_may_not_cut_into_the_recorded_entries()
        {
            var session = new SessionViewModel();
            session.Flight.FlightHourRecords.Add(new FlightHourRecordViewModel { DatetimeStart = At(15), DatetimeEnd = At(15, 30) });

            // With one record from 15:00 to 15:30, a block off at 14:50 or a block on at 15:30
            // gives false. A block off at 15:10 or a block on at 15:20 falls inside the record and
            // gives true. A session without records gives false.
            Assert.False(AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(session, At(14, 50), BlockType.BlockOff));
            Assert.True(AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(session, At(15, 10), BlockType.BlockOff));
            Assert.False(AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(session, At(15, 30), BlockType.BlockOn));
            Assert.True(AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(session, At(15, 20), BlockType.BlockOn));
            Assert.False(AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(new SessionViewModel(), At(23), BlockType.BlockOn));
        }

        [Fact]
        public void The_entry_goes_to_the_flying_trainee_and_counts_only_missions_with_a_known_status()
        {
            TraineeViewModel Pilot(int id, string role, bool? pm)
            {
                return new TraineeViewModel { Id = id, SelectedTraineeFhrRole = new TraineeRoleViewModel { Role = role }, PfPmSwitchToggle = pm };
            }

            // An OBS pilot alone with a CAPTAIN whose toggle is true yields null. Between that
            // CAPTAIN and a FIRSTOFF whose toggle is false, the FIRSTOFF is returned. A DC pilot
            // is returned over an OBS.
            Assert.Null(AbInitioHelper.GetTraineeWithRightRoleForFhr(new List<PilotViewModel> { Pilot(1, "OBS", null), Pilot(2, "CAPTAIN", true) }));
            Assert.Equal(3, AbInitioHelper.GetTraineeWithRightRoleForFhr(new List<PilotViewModel> { Pilot(2, "CAPTAIN", true), Pilot(3, "FIRSTOFF", false) }).Id);
            Assert.Equal(4, AbInitioHelper.GetTraineeWithRightRoleForFhr(new List<PilotViewModel> { Pilot(1, "OBS", null), Pilot(4, "DC", null) }).Id);

            // Missions with a null or '-' status do not count. A mission coded NS or CA is
            // returned.
            Assert.Null(AbInitioHelper.GetMissionWithRightStatus(new List<FlightMissionViewModel> { Mission(1, 1, "VFR1", null), Mission(2, 1, "VFR2", "-") }));
            Assert.Equal("VFR2", AbInitioHelper.GetMissionWithRightStatus(new List<FlightMissionViewModel> { Mission(1, 1, "VFR1", "-"), Mission(2, 1, "VFR2", "NS") }).TeachingUnit);
            Assert.Equal("VFR1", AbInitioHelper.GetMissionWithRightStatus(new List<FlightMissionViewModel> { Mission(1, 1, "VFR1", "CA") }).TeachingUnit);
        }

        [Fact]
        public void Planned_missions_missing_from_the_records_make_the_validation_comment()
        {
            var session = new SessionViewModel();
            var tom = new TraineeViewModel { Id = 1, FirstName = "Tom", LastName = "Weber" };
            tom.Missions = new List<FlightMissionViewModel> { Mission(11, 1, "VFR1", "C"), Mission(12, 1, "VFR2", null), Mission(13, 1, "PAX", null) };
            var ann = new TraineeViewModel { Id = 2, FirstName = "Ann", LastName = "Roy" };
            ann.Missions = new List<FlightMissionViewModel> { Mission(21, 2, "NAV1", "C") };
            session.Trainees.Add(tom);
            session.Trainees.Add(ann);
            session.Flight.FlightHourRecords.Add(new FlightHourRecordViewModel { Missions = new List<FlightMissionViewModel> { Mission(11, 1, "VFR1", "C") } });

            // Planned missions missing from the records are listed per trainee, and the lines are
            // joined by a carriage return. Mission 11 is in a record and drops out, and the PAX
            // mission does not appear in the expected text.
            Assert.Equal("Mission(s) VFR2 not started for trainee Tom Weber\rMission(s) NAV1 not started for trainee Ann Roy",
                AbInitioHelper.GetTraineeAndMissionWithNoStatus(session));

            session.Flight.FlightHourRecords.Add(new FlightHourRecordViewModel { Missions = new List<FlightMissionViewModel> { Mission(12, 1, "VFR2", "NS"), Mission(21, 2, "NAV1", "C") } });
            // Once a second record holds missions 12 and 21, nothing is missing, and the result is
            // an empty string, not null.
            Assert.Equal("", AbInitioHelper.GetTraineeAndMissionWithNoStatus(session));
        }
    }
}
