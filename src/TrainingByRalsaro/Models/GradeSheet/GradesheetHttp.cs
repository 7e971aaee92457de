/*
 * Defines the grade-sheet HTTP payload and its parts, and merges a newly received
 * GradeSheetHttpModel into one already held. AddData walks nine lists in turn and looks for the
 * held entry with the same key. It puts the incoming object into that entry's list position, or
 * appends it when no key matches. Nothing is combined field by field: the incoming object replaces
 * the old one whole, and list order is kept. The other classes are plain data holders linked by
 * integer ids, such as the SimpleElement lists in SessionMainInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Services;

namespace TrainingByRalsaro.Models.GradeSheet
{
    /// <summary>
    /// Http Response & Request model
    /// </summary>
    /// 
    public class GradeSheetHttpModel : IVersionControl
    {
        /// <summary>
        /// Every list starts empty and AppVersion is stamped from VersionHelper.AppVersion. Setters
        /// can still put null back, which AddData checks list by list.
        /// </summary>
        public GradeSheetHttpModel()
        {
            AppVersion = VersionHelper.AppVersion;
            Sessions = new List<SessionMainInformation>();
            Assessments = new List<AssessmentValue>();
            GradeSheets = new List<GradeSheetInformation>();
            SessionInformations = new List<SessionInformation>();
            CourseInformations = new List<CourseInformation>();
            Topics = new List<TopicInformation>();
            Instructors = new List<InstructorInformation>();
            Trainees = new List<TraineeInformation>();
            GradeSheetTypes = new List<GradeSheetType>();
        }
        public string AppVersion { get; set; }
        public List<SessionMainInformation> Sessions { get; set; }
        public List<AssessmentValue> Assessments { get; set; }
        public List<GradeSheetInformation> GradeSheets { get; set; }
        public List<SessionInformation> SessionInformations { get; set; }
        public List<CourseInformation> CourseInformations { get; set; }
        public List<TopicInformation> Topics { get; set; }
        public List<InstructorInformation> Instructors { get; set; }
        public List<TraineeInformation> Trainees { get; set; }
        public List<GradeSheetType> GradeSheetTypes { get; set; }

        /// <summary>
        /// Add data into the current model
        /// </summary>
        /// <param name="data">Data to add</param>
        public void AddData(GradeSheetHttpModel data)
        {
            // Returns without merging anything when the incoming model or its Sessions list is
            // null, even if its other lists carry data.
            if (data == null || data.Sessions == null) return;

            if (Sessions == null)
                Sessions = new List<SessionMainInformation>();

            #region Session
            // A matched session is replaced at its own index, so it keeps its place instead of
            // moving to the end. IndexOf finds the very instance FirstOrDefault returned, because
            // the class does not override Equals. Only the first match is replaced.
            foreach (var sessionB in data?.Sessions)
            {
                var sessionA = Sessions.FirstOrDefault((s) => s.SessionId == sessionB.SessionId);
                if (sessionA != null)
                    Sessions[Sessions.IndexOf(sessionA)] = sessionB;
                else
                    Sessions.Add(sessionB);
            }
            #endregion

            #region Assessment
            if (Assessments == null)
            {
                Assessments = new List<AssessmentValue>();
            }
            foreach (var assessmentB in data.Assessments ?? new List<AssessmentValue>())
            {
                // Assessments are keyed on SessionId, TraineeId and TopicId together. For example,
                // an incoming (12, 4, 30) replaces a held (12, 4, 30), but an incoming (12, 4, 31)
                // is appended beside it.
                var assessmentA = Assessments.FirstOrDefault((o) => o.SessionId == assessmentB.SessionId && o.TraineeId == assessmentB.TraineeId && o.TopicId == assessmentB.TopicId);
                if (assessmentA != null)
                {
                    Assessments[Assessments.IndexOf(assessmentA)] = assessmentB;
                }
                else
                {
                    Assessments.Add(assessmentB);
                }
            }
            #endregion

            #region GradeSheet
            if (GradeSheets == null)
            {
                GradeSheets = new List<GradeSheetInformation>();
            }
            foreach (var gradesheetB in data.GradeSheets ?? new List<GradeSheetInformation>())
            {
                // Grade sheets are keyed on SessionId, TraineeId and GradeSheetTypeId, so one
                // trainee can hold one grade sheet per type within a session. Id plays no part in
                // the key.
                var gradesheetA = GradeSheets.FirstOrDefault((g) => g.SessionId == gradesheetB.SessionId && g.TraineeId == gradesheetB.TraineeId && g.GradeSheetTypeId == gradesheetB.GradeSheetTypeId);
                if (gradesheetA != null)
                {
                    GradeSheets[GradeSheets.IndexOf(gradesheetA)] = gradesheetB;
                }
                else
                {
                    GradeSheets.Add(gradesheetB);
                }
            }
            #endregion

            #region Session Informations
            if (SessionInformations == null)
                SessionInformations = new List<SessionInformation>();

            foreach (var sessionB in data.SessionInformations ?? new List<SessionInformation>())
            {
                // Session, course and topic informations are all keyed on Id alone.
                var sessionA = SessionInformations.FirstOrDefault((s) => s.Id == sessionB.Id);
                if (sessionA != null)
                    SessionInformations[SessionInformations.IndexOf(sessionA)] = sessionB;
                else
                {
                    SessionInformations.Add(sessionB);
                }
            }
            #endregion

            #region Course Informations
            if (CourseInformations == null)
                CourseInformations = new List<CourseInformation>();

            foreach (var courseB in data.CourseInformations ?? new List<CourseInformation>())
            {
                var courseA = CourseInformations.FirstOrDefault((s) => s.Id == courseB.Id);
                if (courseA != null)
                    CourseInformations[CourseInformations.IndexOf(courseA)] = courseB;
                else
                {
                    CourseInformations.Add(courseB);
                }
            }
            #endregion

            #region Topics Informations
            if (Topics == null) Topics = new List<TopicInformation>();

            foreach (var topicB in data.Topics ?? new List<TopicInformation>())
            {
                var topicA = Topics.FirstOrDefault((s) => s.Id == topicB.Id);
                if (topicA != null)
                    Topics[Topics.IndexOf(topicA)] = topicB;
                else
                {
                    Topics.Add(topicB);
                }
            }
            #endregion

            if (Instructors == null) Instructors = new List<InstructorInformation>();

            foreach (var instructorB in data.Instructors ?? new List<InstructorInformation>())
            {
                // Instructors match on Id only here, with no fallback to Code.
                var instructorA = Instructors.FirstOrDefault((s) => s.Id == instructorB.Id);
                if (instructorA != null)
                    Instructors[Instructors.IndexOf(instructorA)] = instructorB;
                else
                {
                    Instructors.Add(instructorB);
                }
            }

            if (Trainees == null) Trainees = new List<TraineeInformation>();

            foreach (var traineeB in data.Trainees ?? new List<TraineeInformation>())
            {
                // Trainees match on TraineeId alone.
                var traineeA = Trainees.FirstOrDefault((s) => s.TraineeId == traineeB.TraineeId);
                if (traineeA != null)
                    Trainees[Trainees.IndexOf(traineeA)] = traineeB;
                else
                {
                    Trainees.Add(traineeB);
                }
            }

            if (GradeSheetTypes == null) GradeSheetTypes = new List<GradeSheetType>();

            foreach (var gstB in data.GradeSheetTypes ?? new List<GradeSheetType>())
            {
                // Grade-sheet types are keyed on Id and Ver together, so versions of one type
                // coexist. With {Id 3, Ver 1} held, an incoming {Id 3, Ver 2} is appended and both
                // remain.
                var gstA = GradeSheetTypes.FirstOrDefault((s) => s.Id == gstB.Id && s.Ver == gstB.Ver);
                if (gstA != null)
                    GradeSheetTypes[GradeSheetTypes.IndexOf(gstA)] = gstB;
                else
                {
                    GradeSheetTypes.Add(gstB);
                }
            }
        }
    }

    /// <summary>
    /// Merged by SessionId, TraineeId and TopicId rather than by a single id. SaveStatus is a
    /// string here, not an int as on Flight, and this code does no conversion.
    /// </summary>
    public class AssessmentValue
    {
        public int SessionId { get; set; }
        public int TraineeId { get; set; }
        public int TopicId { get; set; }
        public string TopicCode { get; set; }
        public int AssessmentType { get; set; }
        public int GradeSheetId { get; set; }
        public int Value { get; set; }
        public string Obs { get; set; }
        public string Result { get; set; }
        public string RowVerStr { get; set; }
        public string SaveStatus { get; set; }
    }
    /// <summary>
    /// ValidationDate is a string rather than a DateTime, so it is passed through as received.
    /// IsPassed is nullable, so it can hold a third state besides true and false.
    /// </summary>
    public class GradeSheetInformation
    {
        public int Id { get; set; }
        public int TraineeId { get; set; }
        public int SessionId { get; set; }
        public int InstructorId { get; set; }
        public int GradeSheetTypeId { get; set; }
        public bool IsValidated { get; set; }
        public string ValidationComment { get; set; }
        public string ValidationDate { get; set; }
        public string MissingMission { get; set; }
        public string SaveStatus { get; set; }
        public bool HasError { get; set; }
        public bool HasPendingChanges { get; set; }
        public bool Validate { get; set; }
        public string RowVerStr { get; set; }
        public bool NeedExtraTraining { get; set; }
        public bool? IsPassed { get; set; }
        public int Version { get; set; }
        public bool SaveWithoutValidation { get; set; }

    }

    /// <summary>
    /// Start and end times are strings, and Trainees holds id-only SimpleElement entries.
    /// </summary>
    public class SessionInformation
    {
        public int Id { get; set; }
        public string TU { get; set; }
        public string TeachingUnitName { get; set; }
        public bool IsGradeSheetCheck { get; set; }
        public bool IsGradeSheetTraining { get; set; }
        public bool IsRemedial { get; set; }
        public bool IsSUP { get; set; }
        public int CourseId { get; set; }
        public string CourseCode { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string TCCode { get; set; }
        public string NoNa { get; set; }
        public List<SimpleElement> Trainees { get; set; }
    }

    /// <summary>
    /// AddData keys this class on SessionId. Its lists hold only ids, and each EligibleGST carries
    /// the same Id and Ver pair that AddData uses as the GradeSheetTypes key.
    /// </summary>
    public class SessionMainInformation
    {
        public int SessionId { get; set; }
        public List<SimpleElement> Topics { get; set; }
        public List<EligibleGST> EligibleGSTypes { get; set; }
        public List<SimpleElement> Instructors { get; set; }
        public List<SimpleElement> Trainees { get; set; }
    }

    public class CourseInformation
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string CourseTypeCode { get; set; }
        public string CourseTypeFamilyCode { get; set; }
    }

    /// <summary>
    /// Carries only an Id, for lists that need nothing but numeric references.
    /// </summary>
    public class SimpleElement
    {
        public int Id { get; set; }
    }

    public class EligibleGST
    {
        public int Id { get; set; }
        public int Ver { get; set; }
    }

    /// <summary>
    /// Carries GradeSheetTypeId and Version, yet AddData keys topics on Id alone, so two topics
    /// sharing an Id replace each other whatever their Version.
    /// </summary>
    public class TopicInformation
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int GradeSheetTypeId { get; set; }
        public int TotalNumberOfPoint { get; set; }
        public int Version { get; set; }
        public int Order { get; set; }
    }

    /// <summary>
    /// Same members as the AbInitio InstructorInformation but a separate type, and this merge
    /// matches it on Id only.
    /// </summary>
    public class InstructorInformation
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Code { get; set; }
        public bool IsPhoto { get; set; }
    }

    /// <summary>
    /// Wider than the AbInitio TraineeInformation, adding crew, seat number, position and customer
    /// name.
    /// </summary>
    public class TraineeInformation
    {
        public int TraineeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Crew { get; set; }
        public int SeatNumber { get; set; }
        public bool IsPhoto { get; set; }
        public string Position { get; set; }
        public string CustomerName { get; set; }
    }

    /// <summary>
    /// Ver, together with Id, is what tells entries apart when AddData merges grade-sheet types.
    /// </summary>
    public class GradeSheetType
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsGradeSheetCheck { get; set; }
        public bool IsGradeSheetTraining { get; set; }
        public bool IsNO { get; set; }
        public bool IsNA { get; set; }
        public string Type { get; set; }
        public int Ver { get; set; }
    }
}
