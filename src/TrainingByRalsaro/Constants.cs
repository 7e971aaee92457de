/*
 * Holds the app's fixed values in one static class: the build environment, user-facing message
 * texts (some with a {0} slot for string.Format), short code strings for roles, mission statuses
 * and grade sheet types, date patterns, push notification settings and templates, and menu
 * numbers. Every field is const except LIST_CHECK_TRIGRAM_FEEDBACK and NOTIF_OPEN_PAGE, which are
 * static fields set up at runtime. The compiler copies const values into any code that reads them,
 * so a change here reaches another assembly only after that assembly is rebuilt. There is no
 * shared state apart from those two static fields, and nothing has to be called in any order.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro
{
    /// <summary>
    /// The class is static, so it cannot be instantiated; the nested enums are reached through it,
    /// as in Constants.FlightTimePicker.BlockOn.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Because this is const, the environment is fixed when the app is built: switching to
        /// another Enums.ApplicationEnvironment member means editing this line and rebuilding, and
        /// any check against it compares with a value fixed at compile time.
        /// </summary>
        public const Enums.ApplicationEnvironment ENVIRONMENT = Enums.ApplicationEnvironment.VAL;

        /// <summary>
        /// The same "AIB" text also appears as its own literal in LIST_CHECK_TRIGRAM_FEEDBACK, so
        /// changing this constant does not change that list.
        /// </summary>
        public const string COMPANY_CODE = "AIB";
        public const string JSON_CONTENT_TYPE = "text/json";

        public const int DEFAULT_NEWS_TIMEFRAME = 180;

        /// <summary>
        /// These role codes are plain strings, and C# == on strings is ordinal and case-sensitive,
        /// so "main" or "trn" would not equal them.
        /// </summary>
        public const string INSTRUCTOR_ROLE_MAIN = "Main";
        public const string INSTRUCTOR_ROLE_TRAINEE = "TRN";

        /// <summary>
        /// The value is a bare int; read as seconds, as the name says, TimeSpan.FromSeconds(300) is
        /// five minutes.
        /// </summary>
        public const int Http_Client_Timeout_Seconds = 300;

        public const string GOOGLE_ANALYTICS_TRACKING_ID = "<GoogleAnalyticsTrackingId>";

        /// <summary>
        /// DEFAULT_INTERNAL_CUSTOMER further down has the same "*AI" value, but the two are
        /// separate constants, so editing one leaves the other unchanged.
        /// </summary>
        public const string DEFAULT_TRIGRAM_FEEDBACK = "*AI";

        /// <summary>
        /// These are the bounds of a range centred on zero; any check built on the pair needs MIN
        /// to stay no greater than MAX. Whether the ends count as inside is up to the code that
        /// compares against them.
        /// </summary>
        public const int RANGE_COURSE_MIN = -90;
        public const int RANGE_COURSE_MAX = 90;

        /// <summary>
        /// These are short code texts, unlike the full sentences around them, and are compared
        /// exactly as written.
        /// </summary>
        public const string TEACHING_UNIT_REMEDIAL_TEXT = "REM";
        public const string TEACHING_UNIT_SUP_TEXT = "SUP";

        /// <summary>
        /// Unlike the error texts below, these two are shown as complete sentences and have no {0}
        /// slot.
        /// </summary>
        public const string NOTIFICATION_WAITING_MESSAGE = "Trying to connect to the notification center. Please wait. Your application will be available in less than a minute.";
        public const string NOTIFICATION_FAIL_MESSAGE = "The application could not access the Notification center. You may not receive notification until the next mobile application start.";

        public const string GET_GLOBAL_INFO_ERROR = "An error occured while trying to load global information.";
        public const string GET_AIRPORTS_ERROR = "An error occured while trying to load airports.";
        public const string GET_GRADE_SHEET_GLOBAL_INFOS_ERROR = "An error occured while trying to get grade sheet infos.";
        public const string GET_SURVEY_TEMPLATES_ERROR = "An error occured while trying to get survey templates infos.";

        public const string GLOBAL_ERROR = "An error occured, please contact support.";
        public const string GLOBAL_TRY_ERROR = "An error occured, please try again or contact support.";

        // Subscription list
        public const string SUBSCRIPTION_REGISTER_TC = "Please select a training center.";
        public const string SUBSCRIPTION_REGISTER_EMAIL = "Please enter an email.";
        public const string SUBSCRIPTION_REGISTER_VALID_EMAIL = "Please enter a valid email.";
        public const string SUBSCRIPTION_REGISTER_PIN = "Please enter a PIN.";
        public const string SUBSCRIPTION_ALREADY_EXISTS = "This subscription already exists.";
        public const string SUBSCRIPTION_NO_ACTIVE = "You don't have any active subscriptions.";
        public const string SUBSCRIPTION_ERROR = "An error occured while trying to register subscription.";
        /// <summary>
        /// The {0} slot takes the training center through string.Format:
        /// string.Format(SUBSCRIPTION_RESULT_REFUSED, "X") puts "X" after "training center".
        /// Calling the message without an argument would leave the literal {0} only if it is shown
        /// without formatting. The same applies to the three messages that follow.
        /// </summary>
        public const string SUBSCRIPTION_RESULT_REFUSED = "You're not authorized to subscribe to training center {0}. Please check your credentials.";
        public const string SUBSCRIPTION_TRAINEE_REFUSED = "A trainee subscription already exists on this training center. Please remove it before registering a new one.";
        public const string SUBSCRIPTION_RESULT_ERROR = "An error occured while trying to subscribe to training center {0}.";
        public const string SUBSCRIPTION_RESULT_UNAVAILABLE = "Training center {0} is not available. Please try to subscribe later.";
        public const string SUBSCRIPTION_RESULT_EXPIRED = "Your subscription on Training center {0} has expired. Please reset its PIN from the 'Subscriptions' screen.";

        // My tasks
        public const string PLANNING_ERROR = "An error occured while trying to get planning.";
        public const string TRAINEE_TASKS_ERROR = "An error occured while trying to get tasks.";
        public const string TRAINEE_TASKS_HISTORY_ERROR = "An error occured while trying to get tasks history.";
        public const string SESSION_CONFLICTS_ERROR = "An error occured while trying to get session conflicts.";
        public const string NO_TASK_TO_SAVE = "No task to save.";
        public const string SAVE_TASKS_NO_NETWORK = "No network connection. Your pending selection will be saved. Please confirm and sign later.";
        public const string SAVE_TASKS_ERROR = "An error occured while trying to save tasks. Please try later.";
        public const string REFRESH_TASKS_NO_NETWORK = "No network connection. Please try later.";
        public const string COURSE_PLANNING_ERROR = "An error occured while trying to get course planning. Please try later.";
        public const string NO_NETWORK = "No network connection. Please, check your connectivity.";
        public const string NO_NETWORK_DELETE_SUB = "No network connection. Please, check your connectivity before deleting your subscription.";
        public const string NO_NETWORK_RESET_PIN = "No network connection. Please, check your connectivity before reseting the PIN of your subscription.";
        public const string NEWS_ERROR = "An error occured while trying to load news.";
        public const string NEWS_NO_NETWORK = "No network connection. Please, check your connectivity before loading news.";
        public const string SUBSCRIPTION_NOTIFICATION_HUB_FAIL = "An error occured while trying to subscribe to notification server. Your device won't be able to receive notifications.";
        /// <summary>
        /// This is the plural form of the singular message on the next line, and both take the
        /// field names in {0}. For example, string.Format(FIELD_MANDATORY_REQUIRED, "Email") gives
        /// "The following field is required: Email", and a comma-joined list such as "Email, PIN"
        /// fits the plural form.
        /// </summary>
        public const string FIELDS_MANDATORY_REQUIRED = "The following fields are required: {0}";
        public const string FIELD_MANDATORY_REQUIRED = "The following field is required: {0}";
        public const string SAVE_REGISTRATION_ERROR = "An error occured while trying to save registration. Please try later.";
        public const string FEEDBACK_ERROR = "An error occured while trying to get feedback.";
        public const string FEEDBACK_REDIRECT_ERROR = "An error occured while trying to redirect feedback website.";
        public const string MESSAGE_MYTASK_HISTORY = "You may access your course data. Please selected one course for display tasks history.";

        public const string SECURITY_ERROR = "Security Exception: some characters are considered potentially dangerous.";

        public const string NO_NETWORK_CONNEXION = "No network connection. Please, check your connectivity to refresh data.";

        public const string RESET_PIN_ERROR = "An error occured while trying to reset the PIN. Your account may be inactive. Please try again or contact support.";
        public const string RESET_PIN_SUCCESS = "Subscription's PIN has been reset. Please check your emails to find your new PIN.";

        /// <summary>
        /// Each member carries a Utils.StringValue text equal to its own name. As ints,
        /// FlightPhysicalResource is 0 and FlightCancellationReason is 1, so reordering the members
        /// swaps those numbers.
        /// </summary>
        public enum DropDownItemName
        {
            [Utils.StringValue("FlightPhysicalResource")]
            FlightPhysicalResource,
            [Utils.StringValue("FlightCancellationReason")]
            FlightCancellationReason
        }

        #region Flight : Texts
        //CancellationFlightPage
        public const string FLIGHT_CANCELLATION_REASON_LABEL_ERROR_MESSAGE = "Flight cancellation information missing. Please re-open the app to get data.";
        public const string FLIGHT_CANCELLATION_LOCAL_SAVE_MESSAGE = "The flight cancellation is saved in mobile device not yet sent to MyTeam.";
        public const string FLIGHT_CANCELLATION_MISSING_MESSAGE = "Please select a cancellation reason.";
        public const string PHYSICAL_RESOURCE_ERROR_MESSAGE = "Equipments information missing. Please re-open the app to get data.";
        public const string PHYSICAL_RESOURCE_SELECTION_MISSING_MESSAGE = "Please select a physical resource.";
        public const string PHYSICAL_RESOURCE_LOCAL_SAVE_MESSAGE = "The equipment is saved in mobile device not yet sent to MyTeam.";
        /// <summary>
        /// Unlike the messages around it, this is a lowercase single-word marker rather than a
        /// sentence, so any exact comparison against it depends on the case.
        /// </summary>
        public const string InactiveTraineeOrInstructor = "inactive";
        #endregion Flight : Texts

        #region Grade sheet : Texts
        public const string GRADE_SHEET_ERROR = "An error occured while trying to get grade sheet. Please try again later.";
        public const string GRADE_SHEET_ERROR_DOESNTEXIST = "An error occured while trying to get grade sheet. Perhaps the teaching unit and course type do not have their grade sheet type matching. Please try again later.";
        public const string GRADE_SHEET_ERROR_EMPTY = "An error occured while trying to get grade sheet. There is not existing grade sheet. Please try again later.";
        public const string GRADE_SHEET_TOPIC_WITH_OBS_NO_NOTATION_MESSAGE = "There is at least one competency with selected observable behaviors but without notation. Please check the data.";
        public const string GRADE_SHEET_TOPIC_WITH_BAD_VALUE_NO_OBS_MESSAGE = "There is at least one competency with a notation value of 1 or 2 but without selected observable behaviors. Please check the data.";
        public const string GRADE_SHEET_TOPIC_NO_VALUE_MESSAGE = "There is no competency value to save. Please check the data.";
        public const string GRADE_SHEET_GLOBAL_INFOS_MISSING_MESSAGE = "Grade sheet infos missing. Please re-open the app to get data.";
        public const string GRADE_SHEET_OPEN_ERROR = "An error occured while trying to open the grade sheet. Please try again.";
        public const string GRADE_SHEET_ERROR_NO_NETWORK = "No network connection. The display data come from latest synchronization.";
        public const string GRADE_SHEET_ERROR_NO_INSTRUCTOR = "An error occured while trying to get grade sheet because there is missing instructor informations.";
        public const string GRADE_SHEET_SAVE_WITHOUT_VALIDATION_SUCCESS = "The current grade sheet for all trainees is saved successfully but not yet validated.";
        public const string GRADE_SHEET_SAVE_WITH_VALIDATION_SUCCESS = "The current grade sheet for the selected trainee is validated successfully.";
        public const string GRADE_SHEET_SAVE_WITH_VALIDATION_ERROR_MISSING_VALUES = "The current grade sheet for the selected trainee can't be validated because all competencies are not graded.";
        public const string GRADE_SHEET_SAVE_ERROR = "An error occured while trying to save the current grade sheet. Please try later.";
        public const string GRADE_SHEET_SYNCHRONIZATION_ERROR = "An error occured while trying to synchronize a grade sheet.";
        public const string GRADE_SHEET_SAVE_AT_LEAST_ONE_ERROR = "At least one error occured while trying to save the current grade sheet. Please try later.";
        public const string GRADE_SHEET_NOTATION_1_TRAINING_WARNING_MESSAGE = "Any grade 1 automatically triggers an additional training.";
        public const string GRADE_SHEET_NOTATION_2_TRAINING_WARNING_MESSAGE = "Any grade 2 normally triggers an additional training. However, training may continue if you are convinced at the end of the debriefing that the trainee will be able to achieve grade 3 at the next training session where the competency can be demonstrated (in this case, untick the box 'Need extra training').";
        public const string GRADE_SHEET_NOTATION_CHECK_WARNING_MESSAGE = "Any grade below 3 implies that the test is failed.";
        public const string GRADE_SHEET_READ_LOCALLY = "An error occured while trying to read the grade sheet. Please try later.";
        public const string GRADE_SHEET_NEED_EXTRA_TRAINING = "Need extra training";
        public const string GRADE_SHEET_LAST_GRADE_SHEET_NOT_VALIDATED_YET = "The last grade sheet has not been validated yet.";
        public const string GRADE_SHEET_CHANGE_GRADESHEETTYPE_IMPOSSIBLE = "It is impossible to change the gradesheet type since the current grade sheet is validated.";
        public const string GRADE_SHEET_WARNING_SAVE_LOCALLY = "No network available. Your grading is stored locally. Please re-open the app when under network to synchronize data.";
        public const string GRADE_SHEET_PILOT_TRAINING_CODE = "P-TRN";
        public const string GRADE_SHEET_PILOT_CHECK_CODE = "P-CHK";
        public const string GRADE_SHEET_INSTRUCTOR_TRAINING_CODE = "I-TRN";
        public const string GRADE_SHEET_INSTRUCTOR_CHECK_CODE = "I-CHK";
        public const string GRADE_SHEET_EXAMINER_TRAINING_CODE = "E-TRN";
        public const string GRADE_SHEET_EXAMINER_CHECK_CODE = "E-CHK";
        #endregion Grade sheet : Texts

        #region Flight Hour record : Texts
        public const string FLIGHT_ERROR_NO_NETWORK = "No network connection. The display data come from internal data.";
        public const string FLIGHT_ERROR = "An error occured while trying to get flight. Please try again later.";
        public const string FLIGHT_ADD_ENTRY_ERROR = "An error occured while trying to add entry.";
        public const string FLIGHT_REMOVE_ENTRY_ERROR = "An error occured while trying to remove entry.";
        public const string FLIGHT_SAVE_ENTRY_ERROR = "An error occured while trying to save entry.";
        public const string FLIGHT_SELECT_ENTRY_ERROR = "An error occured while trying to select entry.";
        public const string FLIGHT_SELECT_TRAINEE_ROLE_ERROR = "An error occured while trying to select the trainee role.";
        public const string FLIGHT_HOUR_RECORD_VALIDATE = "An error occured while trying to validate flight hour records.";
        /// <summary>
        /// Seven distinct role codes run from OBS to INST, and ROLE_DEFAULT uses "-".
        /// </summary>
        public const string FLIGHT_HOUR_RECORD_ROLE_OBSERVER = "OBS";
        public const string FLIGHT_HOUR_RECORD_ROLE_FIRST_OFFICER = "FIRSTOFF";
        public const string FLIGHT_HOUR_RECORD_ROLE_CAPTAIN = "CAPTAIN";
        public const string FLIGHT_HOUR_RECORD_ROLE_SPICA = "SPICA";
        public const string FLIGHT_HOUR_RECORD_ROLE_PIC = "PIC";
        public const string FLIGHT_HOUR_RECORD_ROLE_DUAL_COMMAND = "DC";
        public const string FLIGHT_HOUR_RECORD_ROLE_INST = "INST";
        /// <summary>
        /// "-" is also the value of MISSION_STATUS_NO_STATUS and AIRPORT_CODE_DEFAULT. These are
        /// three separate constants that only happen to share a value, so a stored "-" by itself
        /// does not say which of them was meant.
        /// </summary>
        public const string FLIGHT_HOUR_RECORD_ROLE_DEFAULT = "-";
        /// <summary>
        /// Two airport defaults exist side by side: this one is "TLS", while
        /// FLIGHT_HOUR_RECORD_AIRPORT_CODE_DEFAULT is "-".
        /// </summary>
        public const string FLIGHT_HOUR_RECORD_AIRPORT_DEFAULT = "TLS";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_FHR_ENTRY_VALUES_ALERT_MESSAGE = "Please check the entries in red, they must be numbers.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_FHR_TIMEPICKER_VALUES_ALERT_MESSAGE = "Please check the times in red, they must be lower or equal than flight phase time.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_MISSION_TIME_WITH_FLIGHT_PHASE_ALERT_MESSAGE = "Please check the mission times, they are not included to flight phase time.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_MISSION_TIME_ALERT_MESSAGE = "Please check the mission times. Two or more missions can't be done at the same time.";
        public const string FLIGHT_HOUR_RECORD_CAPTAIN_FIRSTOFF_PF_SPICA_ROLE_ALERT_MESSAGE = "Please check the roles and functions. A trainee must be CAPTAIN Pf / FIRSTOFF Pf / SPICA / DC OR PIC.";
        public const string FLIGHT_HOUR_RECORD_TRAINEE_ALREADY_RECORDED_ALERT_MESSAGE = "An entry has already been added for this trainee.";
        public const string FLIGHT_HOUR_RECORD_NON_FLIGHT_TIME_PHASE_ALERT_MESSAGE = "The start time and end time flight phase must be entered.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_FLIGHT_TIME_PHASE_ALERT_MESSAGE = "Please check start time and end time flight phase. They are not included to flight time.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_FLIGHT_TIME_ALERT_MESSAGE = "Please check saved entries time. They are not included to flight time.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_SUM_FLIGHT_TIME_PHASE_ALERT_MESSAGE = "Please check current flight time. The sum of it and flight times already added in entries are superior than session time.";
        public const string FLIGHT_HOUR_RECORD_NON_CONSISTENCY_PERIOD_OF_TIME_ALERT_MESSAGE = "Please check current start and end time. Another pilot is already recorded during this period of time.";
        public const string FLIGHT_HOUR_RECORD_NO_TRAINEE_ROLE_SELECTED_ALERT_MESSAGE = "Please select a role for each pilot.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_CAPTAINS = "Please check the roles. It should not have more than 2 CAPTAIN.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_FIRST_OFFICERS = "Please check the roles. It should not have more than 2 FIRSTOFF.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_FIRST_OFFICERS_CAPTAIN = "Please check the roles. It should not have more than 2 FIRSTOFF or CAPTAIN.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_INSTRUCTOR = "Please check the roles. It should not have more than 1 INST.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_SPICAS = "Please check the roles. It should not have more than 1 SPICA.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_PIC = "Please check the roles. It should not have more than 1 PIC.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_DUAL_COMMANDS = "Please check the roles. It should not have more than 1 DC.";
        public const string FLIGHT_HOUR_RECORD_TOO_MANY_PF = "Please check the functions. It should not have more than 1 Pf.";

        public const string FLIGHT_HOUR_RECORD_SAME_TRAINEE_ROLE_SELECTED_ALERT_MESSAGE = "Please select a different role for each pilot except for the role 'OBS'.";
        public const string FLIGHT_HOUR_RECORD_NO_FHR_SAVED_ENTRY_SELECTED_ALERT_MESSAGE = "Please select a saved entry before modifying and saving it.";
        public const string FLIGHT_HOUR_RECORD_DELETE_SAVED_ENTRY_MESSAGE_CONFIRMATION = "The selected entry will be deleted. Are you sure to continue?";
        public const string FLIGHT_HOUR_RECORD_NO_FHR_TO_VALIDATE = "There is no flight hour record to validate.";
        public const string FLIGHT_HOUR_RECORD_ERROR_FHR_TO_VALIDATE = "An error occured while trying to validate this flight hour record.";
        public const string FLIGHT_HOUR_RECORD_CHANGE_ACTUAL_DATES = "The actual time will be changed. Are you sure to continue?";
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_NOT_VALID = "Please select a mission status for the selected pilot.";
        public const string FLIGHT_HOUR_RECORD_INSTRUCTOR_ROLE_MISSING = "Please select a role INST for an instructor.";
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_INCONSISTENCY = "Please check the mission status. For example, a mission can't be completed on an entry and have another status on the next entry.";
        /// <summary>
        /// "C" (completed) is a prefix of "CA" (cancelled), so only a whole-string comparison tells
        /// the two apart; a StartsWith("C") test would match both.
        /// </summary>
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_CANCELLED = "CA";
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_COMPLETED = "C";
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_PARTIALLY_COMPLETED = "PC";
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_NOT_STARTED = "NS";
        public const string FLIGHT_HOUR_RECORD_MISSION_STATUS_NO_STATUS = "-";
        public const string FLIGHT_HOUR_RECORD_MESSAGE_GRADE_SHEET_ACCESS_DENIED = "The FHR shall be validated in order to allow the grading.";
        public const string FLIGHT_HOUR_RECORD_BLOCK_OFF_ON_DATES_CONFLICTS = "This action will cause inconsistencies with the times recorded in the existing flight hour records for this flight.";
        public const string FLIGHT_HOUR_RECORD_START_END_DATE_CONFLICT = "Please check the date. Start date must be anterior from end date.";
        public const string FLIGHT_HOUR_RECORD_FLIGHT_DURATION_CONFLICT = "Please check the date. A flight duration must be less than 24 hours.";
        public const string FLIGHT_HOUR_RECORD_AIRPORT_CODE_DEFAULT = "-";
        public const string FLIGHT_HOUR_RECORD_AIRPORT_INCONSISTENCY_ALERT_MESSAGE = "Please check the airports field.";
        public const string FLIGHT_HOUR_RECORD_SAVE_WITH_VALIDATION_SUCCESS = "The current flight hour record / debriefing is validated successfully.";
        public const string FLIGHT_HOUR_RECORD_WARNING_SAVE_LOCALLY = "No network available. Your flight hour record / debriefing is stored locally. Please re-open the app when under network to synchronize data.";
        public const string FLIGHT_HOUR_RECORD_SAVE_ERROR = "An error occured while trying to save the current flight hour record / debriefing. Please try later.";
        public const string FLIGHT_SYNCHRONIZATION_ERROR = "An error occured while trying to save online the flight. Please try later.";
        public const string FLIGHT_HOUR_RECORD_AIRPORTS_MISSING_MESSAGE = "An error occured while trying to get the airports.";
        public const string FLIGHT_HOUR_RECORD_PHYSICAL_RESOURCES_MISSING_MESSAGE = "An error occured while trying to get the equipments.";
        public const string FLIGHT_HOUR_RECORD_READ_LOCALLY = "An error occured while trying to read the flight hour record / debriefing. Please try later.";
        public const string FLIGHT_HOUR_RECORD_LOCAL_SAVE_MESSAGE = "The flight hour record / debriefing is saved in mobile device not yet sent to MyTeam.";
        public const string FLIGHT_HOUR_RECORD_BLOCK_ONOFF_LOCAL_SAVE_MESSAGE = "The block off / block on is saved in mobile device not yet sent to MyTeam.";
        public const string FLIGHT_HOUR_RECORD_VALIDATE_CONFIRMATION_MESSAGE = "This action will validate the flight hour record / debriefing. Are you sure to continue?";
        public const string MY_PROFILE_SAVE_NO_NETWORK = "No network available. Please try later.";
        public const string MY_PROFILE_SAVE_ERROR = "An error occured while trying to save your request. Please try later.";

        public const string MY_PROFILE_GET_PERSONAL_DATA_NO_NETWORK = "No network connection. Please try later.";
        public const string MY_PROFILE_GET_PERSONAL_DATA_ERROR = "An error occured while trying to get your personal data. Please try later.";

        public const string MY_FEEDBACK_GET_SURVEY_TEMPLATE_ERROR = "An error occured while trying to get URL infos. Please try later.";
        public const string MY_FEEDBACK_GET_SURVEY_TEMPLATE_NO_NETWORK = "No network connection. Please try later.";

        public const string MY_EXPORT_FHR_PENDING_REQUEST_MESSAGE = "An export fhr file request has already been sent.";
        public const string MY_EXPORT_FHR_REQUEST_SUCCESS_MESSAGE = "Your export fhr file request has been sent successfully.";
        public const string FLIGHT_HOUR_RECORD_BLOCK_ONOFF_CONFIRMATION_MESSAGE = "This action will update the block off / block on hours. Are you sure to continue?";
        public const string FLIGHT_HOUR_RECORD_BLOCK_ONOFF_ERROR_MESSAGE = "Please check the time fields.";

        #endregion Flight Hour record : Texts

        #region App version : Texts
        public const string OBSOLETE_MOBILE_APP_VERSION_ERROR = "Your application version is not compatible with the server version. Please update your application.";
        public const string OBSOLETE_UWP_APP_VERSION_ERROR = "Your application version is not compatible with the server version. You can only read and synchronize data. Please update your application.";
        #endregion App version : Texts

        #region Local storage errors
        public const string DESERIALIZE_LOCAL_DATA_ERROR = "An error occurred on read local data. This data are remplaced with new data.";
        #endregion Local storage errors

        #region Flight Hour record : Enums
        /// <summary>
        /// There are nine members, each with a StringValue equal to its name. BlockOn is 0 and
        /// IfrDurationTime is 8 as ints, so inserting or moving a member changes the number of
        /// every member after it.
        /// </summary>
        public enum FlightTimePicker
        {
            [Utils.StringValue("BlockOn")]
            BlockOn,
            [Utils.StringValue("BlockOff")]
            BlockOff,
            [Utils.StringValue("FlightPhaseStartTime")]
            FlightPhaseStartTime,
            [Utils.StringValue("FlightPhaseEndTime")]
            FlightPhaseEndTime,
            [Utils.StringValue("FlightMissionStartTime")]
            FlightMissionStartTime,
            [Utils.StringValue("FlightMissionEndTime")]
            FlightMissionEndTime,
            [Utils.StringValue("NightDurationTime")]
            NightDurationTime,
            [Utils.StringValue("XcountryDurationTime")]
            XcountryDurationTime,
            [Utils.StringValue("IfrDurationTime")]
            IfrDurationTime
        }

        /// <summary>
        /// The members run from the largest unit to the smallest, so Year is 0 and Minute is 4.
        /// Each StringValue matches the member name.
        /// </summary>
        public enum TimeType
        {
            [Utils.StringValue("Year")]
            Year,
            [Utils.StringValue("Month")]
            Month,
            [Utils.StringValue("Day")]
            Day,
            [Utils.StringValue("Hour")]
            Hour,
            [Utils.StringValue("Minute")]
            Minute
        }

        /// <summary>
        /// New is 0, Draft 1, SavedLocally 2 and SavedInDatabase 3. If these ints are stored
        /// anywhere, reordering the members would change what stored numbers mean.
        /// </summary>
        public enum FlightSaveStatus
        {
            [Utils.StringValue("New")]
            New,
            [Utils.StringValue("Draft")]
            Draft,
            [Utils.StringValue("SavedLocally")]
            SavedLocally,
            [Utils.StringValue("SavedInDatabase")]
            SavedInDatabase
        }
        #endregion Flight Hour record : Enums       

        // Dates formats : DateTime.ToString & Date.Parse !! Depend current culture.
        public const string SerializedDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// In .NET custom patterns, MM is the two-digit month and mm the minutes, and HH is the
        /// 24-hour clock, so 2 pm is written 14. The 'T' in SerializedDateTimeFormat is not a
        /// specifier and is written out as is between the date and the time.
        /// </summary>
        public const string SerializedDateFormat = "yyyy-MM-dd";
        /// <summary>
        /// MMM is the current culture's abbreviated month name, so this pattern and
        /// DisplayedDateTimeFormat give "Mar" under an English culture but a different word under
        /// others. Parsing them back also needs the same culture.
        /// </summary>
        public const string DisplayedDateFormat = "dd-MMM-yyyy";
        /// <summary>
        /// In .NET patterns, '/' is not a literal slash but the culture's date separator, so this
        /// pattern prints dots or dashes under cultures that use those, unless the format call is
        /// given CultureInfo.InvariantCulture or the slash is escaped.
        /// </summary>
        public const string QualtricsDateFormat = "dd/MM/yyyy";
        public const string DisplayedDateTimeFormat = "dd-MMM-yyyy HH:mm";

        // Other formats
        public const string EmailRegex = @"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,6})$";

        public const string SENDER_GOOGLE_ID = "<GoogleSenderId>";
        public const string SENDER_MICROSOFT_ID = "<GoogleProjectNumber>";
        public const string LISTEN_CONNECTION_STRING = "Endpoint=sb://<NotificationHubNamespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SharedAccessKey>";
        /// <summary>
        /// This name picks the hub inside the namespace given in the connection string above; the
        /// two must belong together for registration to reach the hub.
        /// </summary>
        public const string NOTIFICATION_HUB_NAME = "TrainingApp";

        // for Android 8+
        public const string NOTIFICATION_CHANNEL_ID = "TrainingApp";
        /// <summary>
        /// On Android, the channel ID is the key that notifications are posted under, while the
        /// name is the label the user sees in system settings. Changing the ID creates a different
        /// channel rather than renaming the old one.
        /// </summary>
        public const string NOTIFICATION_CHANNEL_NAME = "TrainingAppNotifyChannel";

        // Notification templates
        public const string TEMPLATE_NOTIFICATION_ANDROID = "{ \"data\" : {\"message\":\"$(message)\",\"title\":\"$(title)\",\"notId\":\"$(notId)\",\"summaryText\":\"$(summaryText)\",\"feedback\":\"$(feedback)\"}}";
        /// <summary>
        /// As in the Android template above, each $(name) token is a Notification Hubs template
        /// expression that the hub replaces with the matching property sent with a notification.
        /// The Android form puts message, title, notId, summaryText and feedback in a data payload,
        /// this Apple form puts message in aps.alert next to feedback, and the next one builds a
        /// Windows toast with message and feedback as text lines.
        /// </summary>
        public const string TEMPLATE_NOTIFICATION_APPLE = "{\"aps\":{\"alert\":\"$(message)\",\"feedback\":\"$(feedback)\"}}";
        public const string TEMPLATE_NOTIFICATION_MICROSOFT = "<toast><visual><binding template=\"ToastText01\"><text id =\"1\">$(message)</text></binding><binding template=\"ToastText02\"><text id=\"2\">$(feedback)</text></binding></visual></toast>";
        /// <summary>
        /// This is the name given to the template registration. Registering another template under
        /// the same name on the same device replaces the earlier one rather than adding a second.
        /// </summary>
        public const string TEMPLATE_NAME = "Basic";
        /// <summary>
        /// The value equals DEFAULT_TRIGRAM_FEEDBACK, but the two are kept as separate constants.
        /// </summary>
        public const string DEFAULT_INTERNAL_CUSTOMER = "*AI";

        // Menu items
        public const int ID_MENU_MY_TASKS = 6;
        /// <summary>
        /// Each menu ID pairs with an order value that is 39 higher, so ID 6 goes with 45 and ID 10
        /// with 49. A new item that keeps this pattern would take ID 11 and order 50.
        /// INDEX_MENU_TRAINEE is a separate value, not part of that pairing.
        /// </summary>
        public const int ORDER_MENU_MY_TASKS = 45;
        public const int ID_MENU_FEEDBACK = 7;
        public const int ORDER_MENU_FEEDBACK = 46;
        public const int ID_MENU_MY_PROFILE = 8;
        public const int ORDER_MENU_MY_PROFILE = 47;
        public const int ID_MENU_SYNCHRONIZATION = 9;
        public const int ORDER_MENU_SYNCHRONIZATION = 48;
        public const int ID_MENU_ADMIN = 10;
        public const int ORDER_MENU_ADMIN = 49;
        public const int INDEX_MENU_TRAINEE = 4;

        // Result status list
        public const string ResultSuccess = "SUCCESS";
        /// <summary>
        /// These status texts are uppercase, and exact string comparison is case-sensitive, so
        /// "Success" would not equal ResultSuccess.
        /// </summary>
        public const string ResultError = "ERROR";
        public const string ResultConflict = "CONFLICT";

        // MISSION TYPE CODE
        public const string MISSION_PAX_CODE = "PAX";

        /// <summary>
        /// static readonly fixes only the reference: the List behind it can still be changed
        /// through Add or Remove, and any such change is seen by every reader for the rest of the
        /// process. It holds eight codes, among them "AIB", the same text as COMPANY_CODE.
        /// </summary>
        public static readonly IList<string> LIST_CHECK_TRIGRAM_FEEDBACK = new List<string>() { "/", "I10", "EAD", "E7U", "E7P", "AIB", "E6S", "I6I" };

        /// <summary>
        /// This is a plain static field, not a const, so it starts false when the class is first
        /// used, can be set from anywhere, and keeps its value for the whole process. Nothing
        /// guards access to it from more than one thread.
        /// </summary>
        public static bool NOTIF_OPEN_PAGE = false;

        // Nombres de valeurs historiques max à mettre dans les champs
        public const int NumberOfHistoricGradeSheetValues = 7;
    }
}
