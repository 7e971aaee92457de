/*
 * Drives the grade sheet screens and the synchronisation hub end to end on a Tablet profile. Each
 * async test starts a BackendFixture, launches a DeviceRun with a scripted list of commands and
 * then checks the screen dumps that follow a chosen command, read through run.After. Instructor
 * holds the shared sign-up steps, and AsInstructor appends each test's own steps to them. Several
 * tests give two runs the same home directory, so the second run sees what the first stored on the
 * device. Disposing a fixture before use gives a backend the device cannot reach, which drives the
 * offline paths. One test calls GradeSheetHelper's rules directly on view models built by Sheet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Grade sheets (G1–G6) and the synchronisation hub (O3), run on the tablet as an instructor does.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class GradeSheetJobTests
    {
        /// <summary>
        /// Sign-up steps every tablet script starts from: accept the terms, subscribe to the first
        /// centre in the picker, register with email and PIN, then open Planning. Runs that reuse a
        /// home leave these steps out, because the registration is already stored there.
        /// </summary>
        private static readonly string[] Instructor =
        {
            "tap I agree", "tap Subscriptions", "pick #1 Toulouse", "type Email jean.dupont@aib.test", "type PIN 1234", "tap REGISTER", "tap Planning",
        };

        private static string[] AsInstructor(params string[] commands)
        {
            // Concat yields a new array with the prefix first, so the shared Instructor array
            // never changes between tests.
            return Instructor.Concat(commands).ToArray();
        }

        [Fact]
        public async Task Open_a_grade_sheet_from_a_session_a_flight_and_a_flight_hour_record_and_refresh_it()
        {
            // Each test owns its backend, and await using disposes it when the test ends.
            await using var backend = new BackendFixture();
            // The script opens a grade sheet three ways, in this order: from the FFS2 session,
            // from the VFR1, VFR2 flight row, and from a flight hour record reached through FFS2.
            // It closes each sheet before opening the next.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), AsInstructor(
                "tap FFS2", "tap OpenGradeSheet", "answer OK", "pick pickerTrainee Lea Moreau", "answer OK", "tap Refresh", "answer OK", "tap Close",
                "tap VFR1, VFR2", "tap OpenGradeSheet", "tap Close",
                "tap FFS2", "tap FLIGHT HOUR RECORD", "pick #2 CAPTAIN", "tap OpenGradeSheet"));

            // The count passed to After picks which occurrence of the command to read after,
            // starting at 1, so this is the screen after the first OpenGradeSheet tap.
            var session = run.After("tap OpenGradeSheet", 1);
            Assert.Contains("Full flight simulator 2", session);
            // The picker lists both trainees of the session and starts on the first one, whose
            // saved comment is shown.
            Assert.Contains("Picker #pickerTrainee \"Paul Martin\" {Paul Martin | Lea Moreau}", session);
            Assert.Contains("Good progress, watch the checklists.", session);
            // Refresh reloads the three sections and returns the picker to the first trainee, even
            // though the second one was picked just before.
            Assert.Contains("CollectionView #grdGradingSheetSection (3 items)", run.After("tap Refresh"));
            Assert.Contains("Picker #pickerTrainee \"Paul Martin\"", run.After("tap Refresh"));
            var flight = run.After("tap OpenGradeSheet", 2);
            Assert.Contains("Label \"VFR1\"", flight);
            Assert.Contains("Picker #pickerTrainee \"Tom Weber\"", flight);
            // A sheet opened from the flight hour record is shown as a modal page, yet it carries
            // the same session.
            var fromRecord = run.After("tap OpenGradeSheet", 3);
            Assert.Contains("== Grade sheet (GradeSheetPage) [modal] ==", fromRecord);
            Assert.Contains("Full flight simulator 2", fromRecord);
        }

        [Fact]
        public async Task Switching_trainee_shows_the_previous_comment_and_a_type_change_keeps_the_grades_by_topic()
        {
            await using var backend = new BackendFixture();
            // For the second trainee, this grades the first topic 3, switches the sheet type to
            // Check and saves twice.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), AsInstructor(
                "tap FFS2", "tap OpenGradeSheet #2", "answer OK", "pick pickerTrainee Paul Martin", "answer OK",
                "tap Notation3 #1", "pick pickerGradeSheetType Check", "tap Save", "tap Save"));
            // A second device with its own empty home, on the same backend, opens the same sheet.
            // It can only see the grade and the type if the save reached the backend.
            var elsewhere = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), AsInstructor(
                "tap FFS2", "tap OpenGradeSheet #2", "answer OK", "pick pickerTrainee Paul Martin"));

            // Opening a sheet whose trainee's last sheet is not validated raises this alert first.
            Assert.Contains("ALERT Last Grade Sheet: The last grade sheet has not been validated yet.", run.After("tap OpenGradeSheet #2"));
            // Picking another trainee shows that trainee's previous comment. The \\n in the
            // expected text is how the alert dump writes a line break.
            Assert.Contains("ALERT Last Grade Sheet: \\nComment:\\n\\nGood progress, watch the checklists.", run.After("pick pickerTrainee"));
            // The Check type has two sections instead of three. The grade 3 given under the first
            // type stays on its topic, and the section Check lacks is gone.
            var check = run.After("pick pickerGradeSheetType");
            Assert.Contains("CollectionView #grdGradingSheetSection (2 items)", check);
            Assert.Contains("ToggleButton #Notation3 \"3\" (on)", check);
            Assert.DoesNotContain("Flight path management", check);
            var saved = elsewhere.After("pick pickerTrainee");
            Assert.Contains("Picker #pickerGradeSheetType \"Check\"", saved);
            Assert.Contains("ToggleButton #Notation3 \"3\" (on)", saved);
        }

        [Fact]
        public async Task Grade_with_observables_then_see_the_notation_carousel_history_and_guidance()
        {
            await using var backend = new BackendFixture();
            // Behaviours are chosen through OB #1. Close drops the choice and Ok keeps it. The
            // glyph-labelled button on the competency page is tapped exactly as written.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), AsInstructor(
                "tap FFS2", "tap OpenGradeSheet #2", "answer OK",
                "tap OB #1", "tap OB 1.1", "tap Close", "tap OB #1", "tap OB 1.2", "tap Ok", "tap Save", "answer Ok", "tap Notation2 #1",
                "tap Application of procedures (PRO)", "tap \\uf1da", "back", "tap Back to competencies grid", "tap Assessment guidance"));

            // The behaviour list of the first topic holds two items.
            Assert.Contains("ListView #observableList (2 items)", run.After("tap OB #1", 1));
            // After Close no count label appears, while after Ok the topic shows a count of 1.
            Assert.DoesNotContain("Label \"1\"", run.After("tap Close"));
            Assert.Contains("Label \"1\"", run.After("tap Ok"));
            // Saving with a behaviour but no grade is refused with a message, and no save popup
            // opens.
            var save = run.After("tap Save");
            Assert.Contains("selected observable behaviors but without notation", save);
            Assert.DoesNotContain("GradeSheetPopupPage", save);
            Assert.Contains("ToggleButton #Notation2 \"2\" (on)", run.After("tap Notation2"));
            // Tapping a competency name opens its carousel of three notations, together with its
            // description.
            var notation = run.After("tap Application of procedures (PRO)");
            Assert.Contains("CarouselView (3 items)", notation);
            Assert.Contains("Applies the procedures.", notation);
            Assert.Contains("History - Application of procedures (PRO)", run.After("tap \\uf1da"));
            Assert.Contains("On a check, any grade below 3 means that the check is failed.", run.After("tap Assessment guidance"));
        }

        [Fact]
        public void Validation_rules_need_every_grade_observables_for_low_grades_and_rank_grade_1_first()
        {
            // In Sheet, -1 means ungraded. Sheet(3, -1, 0) therefore leaves the second topic empty
            // and fails the filled check. With 5 in its place every topic is filled, so 0 counts
            // as filled.
            var sheet = Sheet(3, -1, 0);
            Assert.False(GradeSheetHelper.CheckIfAllValuesAreFilled(sheet));
            sheet = Sheet(3, 5, 0);
            Assert.True(GradeSheetHelper.CheckIfAllValuesAreFilled(sheet));
            // There is no 1 or 2 in (3, 5, 0), so criticity is 0 and no low grade lacks
            // behaviours.
            Assert.Equal(0, GradeSheetHelper.CheckTraineeValuesCriticity(sheet));
            Assert.False(GradeSheetHelper.CheckIfTopicWithBadValueAndNoObs(sheet));

            // In Sheet(2, 4, 1) the topics at index 0 and 2 are low and have no behaviours, so the
            // check fires. Because of the 1, criticity is 1 even though a 2 is also present.
            sheet = Sheet(2, 4, 1);
            Assert.True(GradeSheetHelper.CheckIfTopicWithBadValueAndNoObs(sheet));
            Assert.Equal(1, GradeSheetHelper.CheckTraineeValuesCriticity(sheet));
            // Giving both low topics any behaviour id clears the check.
            sheet.GradeSheetAssessmentsTopics[0].SelectedObservables = new List<int> { 101 };
            sheet.GradeSheetAssessmentsTopics[2].SelectedObservables = new List<int> { 301 };
            Assert.False(GradeSheetHelper.CheckIfTopicWithBadValueAndNoObs(sheet));
            // When the lowest grade is 2 and there is no 1, criticity is 2.
            Assert.Equal(2, GradeSheetHelper.CheckTraineeValuesCriticity(Sheet(2, 4, 3)));

            // In Sheet(-1, 4, 3) the ungraded topic has no behaviours and passes. Once it gets a
            // behaviour, the behaviours-without-grade check fires.
            sheet = Sheet(-1, 4, 3);
            Assert.False(GradeSheetHelper.CheckIfTopicWithObsHaveNoNotation(sheet));
            sheet.GradeSheetAssessmentsTopics[0].SelectedObservables = new List<int> { 101 };
            Assert.True(GradeSheetHelper.CheckIfTopicWithObsHaveNoNotation(sheet));
        }

        [Fact]
        public async Task Validate_checks_grades_observables_and_comment_saves_to_the_backend_and_forces_extra_training_after_a_low_grade()
        {
            await using var backend = new BackendFixture();
            // Validate is answered by an alert until the sheet passes: first with nothing graded,
            // then with a 2 that has no behaviour, then the popup appears once a behaviour is
            // added. The second trainee is graded afterwards.
            var run = await DeviceRun.Start(backend, "Tablet", DeviceRun.NewHome(), AsInstructor(
                "tap FFS2", "tap OpenGradeSheet #2", "answer OK", "tap Validate", "answer Ok",
                "tap Notation2 #1", "tap Notation4 #2", "tap Validate", "answer Ok",
                "tap OB #1", "tap OB 1.2", "tap Ok", "tap Validate", "answer Ok",
                "toggle ConfirmRequireManoeuvreCheckbox", "toggle ConfirmReportingCheckbox", "type GradeSheetComment Needs work on procedures", "tap Validate",
                "pick pickerTrainee Paul Martin", "answer OK", "tap Notation2 #1", "tap OB #1", "tap OB 1.1", "tap Ok", "tap Notation4 #2",
                "tap Validate", "answer Ok", "tap Need extra training"));

            // The occurrence counts follow the four Validate taps of the script, in order.
            Assert.Contains("all competencies are not graded", run.After("tap Validate", 1));
            Assert.Contains("notation value of 1 or 2 but without selected observable behaviors", run.After("tap Validate", 2));
            var popup = run.After("tap Validate", 3);
            Assert.Contains("Label \"OB 1.2\"", popup);
            // With a grade 2 on the sheet, the popup lists the chosen behaviour and ticks extra
            // training by default.
            Assert.Contains("CheckBox #NeedExtraTrainingCheckbox [x]", popup);
            Assert.Contains("Any grade 2 normally triggers an additional training", popup);
            // Both confirmations are ticked but the comment is still empty, so Validate stays
            // disabled.
            Assert.Contains("Button \"Validate\" (disabled)", run.After("toggle ConfirmReportingCheckbox"));
            // After a validation with a comment, the sheet shows Validated and the glyph label,
            // and its grades are disabled.
            var validated = run.After("tap Validate", 4);
            Assert.Contains("Label \"Validated\"", validated);
            Assert.Contains("Label \"\\uf0c2\"", validated);
            Assert.Contains("ToggleButton #Notation2 \"2\" (on, disabled)", validated);
            // In the second trainee's popup, extra training is ticked, disabled and stated as
            // mandatory.
            var afterEarlierLowGrade = run.After("tap Need extra training");
            Assert.Contains("CheckBox #NeedExtraTrainingCheckbox [x] (disabled)", afterEarlierLowGrade);
            Assert.Contains("Extra training is mandatory", afterEarlierLowGrade);
        }

        [Fact]
        public async Task Save_without_validating_refuses_an_empty_sheet_and_reset_clears_the_device_copy()
        {
            await using var backend = new BackendFixture();
            // Disposing a second fixture straight away gives a backend the device cannot reach. It
            // shares the home with the online run.
            var offline = new BackendFixture();
            await offline.DisposeAsync();
            var home = DeviceRun.NewHome();
            var run = await DeviceRun.Start(backend, "Tablet", home, AsInstructor(
                "tap CHK", "tap OpenGradeSheet #2", "answer OK", "tap Save", "answer Ok",
                "tap Notation4 #1", "tap Save", "type GradeSheetComment Half done", "tap Save", "tap Reset"));
            // This run has the same home, the unreachable backend and no sign-up steps, so it only
            // sees what the device kept.
            var reopened = await DeviceRun.Start(offline, "Tablet", home, "tap CHK", "tap OpenGradeSheet #2", "tap Close", "tap Synchro", "tap Grade sheet");

            // An empty sheet is refused. A graded sheet with no comment asks whether to save
            // without validating. With a comment added, it saves.
            Assert.Contains("There is no competency value to save.", run.After("tap Save", 1));
            Assert.Contains("Save the grade sheet without validating it", run.After("tap Save", 2));
            var saved = run.After("tap Save", 3);
            Assert.Contains("ToggleButton #Notation4 \"4\" (on)", saved);
            Assert.Contains("Label \"\\uf0c2\"", saved);
            Assert.DoesNotContain("Label \"Validated\"", saved);
            // Every ungraded topic keeps its empty "-" toggle on, so that marker is stripped
            // first. Any "(on)" left would be a grade that survived Reset.
            Assert.DoesNotContain("(on)", run.After("tap Reset").Replace("#NotationEmpty \"-\" (on)", ""));
            // The device copy is cleared as well, so reopening offline shows no grades and the hub
            // has nothing to send.
            Assert.DoesNotContain("(on)", reopened.After("tap OpenGradeSheet #2").Replace("#NotationEmpty \"-\" (on)", ""));
            Assert.Contains("No grade sheet to synchronize.", reopened.After("tap Grade sheet"));
        }

        [Fact]
        public async Task A_sheet_validated_offline_is_kept_then_synchronised_from_the_hub()
        {
            await using var backend = new BackendFixture();
            var offline = new BackendFixture();
            await offline.DisposeAsync();
            var home = DeviceRun.NewHome();
            // Registers online on the shared home, so the later runs start registered without
            // repeating the prefix.
            await DeviceRun.Start(backend, "Tablet", home, Instructor);
            // Offline, the first trainee is graded 3 and 4 and validated. The second trainee is
            // graded 5 and only saved with a comment. Then the hub is opened.
            var kept = await DeviceRun.Start(offline, "Tablet", home,
                "tap FFS2", "tap OpenGradeSheet #2", "tap Notation3 #1", "tap Notation4 #2", "tap Validate",
                "toggle ConfirmRequireManoeuvreCheckbox", "toggle ConfirmReportingCheckbox", "type GradeSheetComment Offline", "tap Validate",
                "pick pickerTrainee Paul Martin", "tap Notation5 #1", "tap Save", "type GradeSheetComment Half", "tap Save",
                "tap Close", "tap Synchro", "tap Grade sheet");
            // Back online, the glyph button tagged #1 syncs one row and the untagged tap syncs the
            // rest. Both sheets are then reopened from the session.
            var synced = await DeviceRun.Start(backend, "Tablet", home,
                "tap Synchro", "tap Grade sheet", "tap \\uf021 #1", "tap \\uf021", "tap Planning", "tap FFS2", "tap OpenGradeSheet #2", "tap Close", "tap OpenGradeSheet #1");

            Assert.Contains("Label \"No network\"", kept.After("tap OpenGradeSheet #2"));
            Assert.Contains("Your grading is stored locally", kept.After("tap Validate", 2));
            // The brackets mark the current tab, here Synchro.
            Assert.Contains("TABS: Planning | Site Info | Subscriptions | News | My Profile | [Synchro]", kept.After("tap Synchro"));
            var pending = kept.After("tap Grade sheet");
            Assert.Contains("Label \"FFS2 [Training]\"", pending);
            Assert.Contains("Label \"Lea Moreau\"", pending);
            Assert.Contains("Label \"Grade sheet\"", synced.After("tap Synchro"));
            Assert.Contains("Label \"Flight hour record\"", synced.After("tap Synchro"));
            // After one row is synced, only the second trainee's row remains.
            var oneRow = synced.After("tap \\uf021 #1");
            Assert.Contains("Label \"Paul Martin\"", oneRow);
            Assert.DoesNotContain("Label \"Lea Moreau\"", oneRow);
            // With no count given, After reads past the later, untagged glyph tap, after which
            // nothing is pending.
            Assert.Contains("No grade sheet to synchronize.", synced.After("tap \\uf021"));
            // The validated sheet comes back from the backend locked, while the sheet that was
            // only saved stays editable with its 5.
            Assert.Contains("Label \"Validated\"", synced.After("tap OpenGradeSheet #2"));
            Assert.Contains("ToggleButton #Notation4 \"4\" (on, disabled)", synced.After("tap OpenGradeSheet #2"));
            Assert.Contains("ToggleButton #Notation5 \"5\" (on)", synced.After("tap OpenGradeSheet #1"));
        }

        /// <summary>
        /// Builds one topic per argument, with Id and Order both equal to index + 1 and
        /// TraineeValue set to the grade. SelectedObservables is left as the view model creates it
        /// until a test replaces it.
        /// </summary>
        private static GradeSheetViewModel Sheet(params int[] grades)
        {
            var sheet = new GradeSheetViewModel();
            for (int i = 0; i < grades.Length; i++)
            {
                var topic = new GradeSheetAssessmentTopicViewModel { Id = i + 1, Order = i + 1 };
                topic.TraineeValue.Value = grades[i];
                sheet.GradeSheetAssessmentsTopics.Add(topic);
            }
            return sheet;
        }
    }
}
