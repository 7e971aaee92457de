/*
 * Declares the program's named constant sets: deployment environments, file and property keys,
 * messaging keys, tracked page names, statuses and profile kinds. Nine of the enums tag every
 * member with a StringValue attribute from TrainingByRalsaro.Utils that holds a text form. In most
 * of those the text matches the member name, but BlockType, SynchronizationType,
 * SynchronizationTypeImage and some TrackingPage members use different text. Members without an
 * explicit number are numbered 0, 1, 2 in declaration order, so inserting or reordering members
 * changes the numbers of every member after them.
 */
using System.Collections.Generic;
using TrainingByRalsaro.Utils;

namespace TrainingByRalsaro
{
    namespace Enums
    {
        /// <summary>
        /// Each environment's StringValue text is identical to its member name, so renaming a
        /// member without updating its attribute would make the two disagree.
        /// </summary>
        public enum ApplicationEnvironment
        {
            [StringValue("DEV")]
            DEV,
            [StringValue("INT")]
            INT,
            [StringValue("INT2")]
            INT2,
            [StringValue("VAL")]
            VAL,
            [StringValue("MERGE")]
            MERGE,
            [StringValue("ISOPROD")]
            ISOPROD,
            [StringValue("PROD")]
            PROD
        }
        /// <summary>
        /// The GradeSheets and GradeSheet members are separate keys with separate text, so they
        /// never refer to the same entry.
        /// </summary>
        public enum ApplicationFiles
        {
            [StringValue("Airports")]
            Airports,
            [StringValue("SitesInfo")]
            SitesInfo,
            [StringValue("Planning")]
            Planning,
            [StringValue("Subscriptions")]
            Subscriptions,
            [StringValue("Courses")]
            Courses,
            [StringValue("Sessions")]
            Sessions,
            [StringValue("TraineeTasks")]
            TraineeTasks,
            [StringValue("Timeframes")]
            Timeframes,
            [StringValue("News")]
            News,
            [StringValue("GradeSheets")]
            GradeSheets,
            [StringValue("GradeSheet")]
            GradeSheet,
            [StringValue("Flights")]
            Flights,
            [StringValue("FHRs")]
            FHRs,
            [StringValue("FHRSavedEntries")]
            FHRSavedEntries,
            [StringValue("GradeSheetGlobalInfos")]
            GradeSheetGlobalInfos,
            [StringValue("PersonalData")]
            PersonalData,
            [StringValue("GradeSheetOldTopicValue")]
            GradeSheetOldTopicValue,
            [StringValue("TraceError")]
            TraceError,
            [StringValue("FlightGlobalInfos")]
            FlightGlobalInfos,
            [StringValue("SurveyTemplates")]
            SurveyTemplates,
        }
        /// <summary>
        /// Keys for stored application values; the tagged text matches each member name exactly,
        /// including the capital OK in FirstInitDataOK.
        /// </summary>
        public enum ApplicationProperties
        {
            [StringValue("DisclaimerOk")]
            DisclaimerOk,
            [StringValue("FirstInitDataOK")]
            FirstInitDataOK,
            [StringValue("Token")]
            Token,
            [StringValue("TokenExpirationDate")]
            TokenExpirationDate,
            [StringValue("DeviceId")]
            DeviceId,
            [StringValue("FcmToken")]
            FcmToken,
            [StringValue("LastDateUpdate")]
            LastDateUpdate,
            [StringValue("FeedbackEndDayCourse")]
            FeedbackEndDayCourse,
            [StringValue("FeedbackStartDayCourse")]
            FeedbackStartDayCourse,
            [StringValue("FeedbackUrl")]
            FeedbackUrl,
            [StringValue("FeedbackLoadNotif")]
            FeedbackLoadNotif,
            [StringValue("IsDigital")]
            IsDigital,
            [StringValue("HubServiceUrl")]
            HubServiceUrl,
            [StringValue("HubServiceKey")]
            HubServiceKey
        }
        /// <summary>
        /// The member names differ from their text: BlockOn carries "ON" and BlockOff carries
        /// "OFF", so code comparing against the text must use those short forms.
        /// </summary>
        public enum BlockType
        {
            [StringValue("ON")]
            BlockOn,
            [StringValue("OFF")]
            BlockOff
        }
        /// <summary>
        /// Trainee is 0 and Instructor is 1, the same order and numbers as TRN and INS in Profile
        /// below.
        /// </summary>
        public enum CourseProfile
        {
            Trainee,
            Instructor
        }
        /// <summary>
        /// None is 0, so default(GradeSheetStatusEnum) and any field left unset read as None rather
        /// than Pending.
        /// </summary>
        public enum GradeSheetStatusEnum
        {
            None,
            Pending,
            Validated
        }
        /// <summary>
        /// Kept as int constants rather than an enum so the values can be compared with plain
        /// integers; None is -1, and 0 has no name here.
        /// </summary>
        public static class GradeSheetTrainingTopicValue
        {
            public const int None = -1;
            public const int AcceptableWithRemark = 1;
            public const int NotAcceptable = 2;
        }
        /// <summary>
        /// The explicit numbers 6 and 7 stay fixed even if members are added or reordered.
        /// </summary>
        public enum MenuTagId
        {
            MyTasks = 6,
            Feedback = 7
        }
        /// <summary>
        /// Success is 0, so default(MctResponseTypeEnum) and any value never assigned read as
        /// Success.
        /// </summary>
        public enum MctResponseTypeEnum {
            Success,
            UnauthorizedAccess,
            TokenExpired,
            Warning,
            Error
        }

        /// <summary>
        /// Each key's text repeats its member name exactly, so a sender and a receiver using the
        /// same member share the same text.
        /// </summary>
        public enum MessagingCenterKey
        {
            [StringValue("RefreshSiteInfo")]
            RefreshSiteInfo,
            [StringValue("RefreshSubscriptions")]
            RefreshSubscriptions,
            [StringValue("InitSubscriptions")]
            InitSubscriptions,
            [StringValue("ApplicationMessage")]
            ApplicationMessage,
            [StringValue("PlanningLoaded")]
            PlanningLoaded,
            [StringValue("MyTasksLoaded")]
            MyTasksLoaded,
            [StringValue("TaskChecked")]
            TaskChecked,
            [StringValue("RedirectSubscriptionPage")]
            RedirectSubscriptionPage,
            [StringValue("RefreshMenuMyTasks")]
            RefreshMenuMyTasks,
            [StringValue("RefreshMenuFeedback")]
            RefreshMenuFeedback,
            [StringValue("RefreshMenuRemoveMyTasks")]
            RefreshMenuRemoveMyTasks,
            [StringValue("RefreshMenuRemoveMyProfile")]
            RefreshMenuRemoveMyProfile,
            [StringValue("RefreshMenuMyProfile")]
            RefreshMenuMyProfile,
            [StringValue("RefreshMenuSynchronization")]
            RefreshMenuSynchronization,
            [StringValue("RefreshMenuRemoveSynchronization")]
            RefreshMenuRemoveSynchronization,
            [StringValue("RefreshTasksNumber")]
            RefreshTasksNumber,
            [StringValue("TrainneRegistrationLoaded")]
            TrainneRegistrationLoaded,
            [StringValue("HelpMyTasksLoaded")]
            HelpMyTasksLoaded,
            [StringValue("RefreshFeedbackNumber")]
            RefreshFeedbackNumber,
            [StringValue("NetworkConnectivityChanged")]
            NetworkConnectivityChanged,
            [StringValue("RefreshGradeSheet")]
            RefreshGradeSheet,
            [StringValue("SaveGradeSheet")]
            SaveGradeSheet,
            [StringValue("RefreshGradeSheetHeader")]
            RefreshGradeSheetHeader,
            [StringValue("RefreshPlanningGradeSheet")]
            RefreshPlanningGradeSheet,
            [StringValue("RefreshPlanningFHR")]
            RefreshPlanningFHR,
            [StringValue("RefreshFlight")]
            RefreshFlight,
            [StringValue("LoadMyProfile")]
            LoadMyProfile,
            [StringValue("RefreshPhysicalResourcePlanning")]
            RefreshPhysicalResourcePlanning,
            [StringValue("RefreshTimePicker")]
            RefreshTimePicker,
            [StringValue("RefreshFlightCancellationPlanning")]
            RefreshFlightCancellationPlanning
        }
        /// <summary>
        /// Attendance is 0, PTR 1 and Assessment 2, from declaration order alone.
        /// </summary>
        public enum MyTasksTypeEnum
        {
            Attendance,
            PTR,
            Assessment
        }
        public enum Profile
        {
            TRN,
            INS
        }
        public enum SubscriptionStatus
        {
            Granted,
            Refused,
            Expired,
            Unavailable,
            Error
        }
        /// <summary>
        /// The explicit values 1 and 2 leave 0 unnamed, so default(SynchronizationType) matches no
        /// member.
        /// </summary>
        public enum SynchronizationType
        {
            [StringValue("Grade Sheet")]
            GradeSheet = 1,
            [StringValue("Flight Hour Record")]
            FlightHourRecord = 2            
        }
        /// <summary>
        /// Uses the same numbers as SynchronizationType, so casting through int carries a member
        /// across: (SynchronizationTypeImage)(int)SynchronizationType.FlightHourRecord gives
        /// FlightHourRecord because both are 2.
        /// </summary>
        public enum SynchronizationTypeImage
        {
            [StringValue("\uF19D")]
            GradeSheet = 1,
            [StringValue("\uF072")]
            FlightHourRecord = 2
        }
        /// <summary>
        /// Several tags add a space, for example SessionsList carries "Sessions List", so the tag
        /// text cannot be rebuilt from the member name.
        /// </summary>
        public enum TrackingPage
        {
            [StringValue("Sessions List")]
            SessionsList,
            [StringValue("Session Detail")]
            SessionDetail,
            [StringValue("Site Info")]
            SiteInfo,
            [StringValue("Subscriptions")]
            Subscriptions,
            [StringValue("Disclaimer")]
            Disclaimer,
            [StringValue("News")]
            News,
            [StringValue("News Detail")]
            NewsDetail,
            [StringValue("Trainee Tasks")]
            TraineeTasks,
            [StringValue("Trainee Feedback")]
            TraineeFeedback,
            [StringValue("Synchronization")]
            Synchronization
        }
    }

    /// <summary>
    /// Declared directly in TrainingByRalsaro rather than in the nested Enums namespace, so code
    /// referring to it by short name needs only that outer namespace.
    /// </summary>
    public enum GradeSheetSaveStatus
    {
        [StringValue("New")]
        New,
        [StringValue("Draft")]
        Draft,
        [StringValue("SavedLocally")]
        SavedLocally,
        [StringValue("SavedInDatabase")]
        SavedInDatabase
    }

    /// <summary>
    /// The single member has value 2, so default(SaveStatus) is 0, which matches no named member.
    /// </summary>
    public enum SaveStatus
    {
        SavingAndNotMandatory = 2
    }
}
