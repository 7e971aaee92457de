/*
 * Builds the grade sheet view models for one session by joining the in-memory Database tables with
 * the grade sheets and assessments held in GradeSheetHttpModelHelper.gradeSheetHttpModel.
 * GetGradeSheets yields one view model per distinct team trainee. Each carries every eligible
 * grade sheet type with its topics and a default selected type. For that type it also carries the
 * trainee's current value, selected observables and results from earlier sessions of the same
 * course. The latest earlier session also feeds each trainee's previous-sheet popup fields. If the
 * session, its TC subscription, its course, eligible types or team trainees are missing, the
 * result is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Helpers
{
    public partial class GradeSheetHelper
    {
        /// <summary>
        /// sessionId selects the session whose sheets are built; fromMyTeam is copied onto every
        /// sheet and, when true, forces every current value's save status to SavedInDatabase
        /// instead of the stored one. Database and gradeSheetHttpModel must already be loaded; the
        /// list is only appended to, so a missing precondition gives an empty list, not null.
        /// </summary>
        public static List<GradeSheetViewModel> GetGradeSheets(int sessionId, bool fromMyTeam)
        {
            List<GradeSheetViewModel> gradeSheets = new List<GradeSheetViewModel>();
            var gradeSheetHttpModel = GradeSheetHttpModelHelper.gradeSheetHttpModel;
            SessionMainInformation sessionMainInfos = Database.sessionMainInfos;
            SessionInformation sessionInfos = sessionMainInfos.Sessions.FirstOrDefault(s => s.Id == sessionId);
            // Index of this session's stored grade sheets by trainee; a null GradeSheets list
            // counts as empty, and when a trainee has several sheets the one last in list order
            // wins, e.g. sheets with Id 7 then Id 9 for trainee 3 leave 9.
            Dictionary<int, GradeSheetInformation> sessionGradeSheetInfos = (gradeSheetHttpModel.GradeSheets ?? new List<GradeSheetInformation>())
                .Where(gs => gs.SessionId == sessionId)
                .GroupBy(gs => gs.TraineeId)
                .ToDictionary(g => g.Key, g => g.Last());
            if (sessionInfos is not null)
            {
                SubscriptionModel subscription = Database.appTrainingSubscriptions.FirstOrDefault(o => o.TC == sessionInfos.TCCode);
                // The session's training center needs a subscription entry with at least one
                // subscription, otherwise nothing is built.
                if (subscription is not null && subscription.Subscription is not null && subscription.Subscription.Count > 0)
                {
                    // Courses sit under programs and their PGs, so both levels are flattened
                    // before matching the session's CourseId.
                    CourseInformation courseInfos = Database.coursePrograms.SelectMany(cp => cp.PGs).SelectMany(pg => pg.Courses).FirstOrDefault(c => c.Id == sessionInfos.CourseId);
                    if (courseInfos is not null)
                    {
                        // Keeps the course's topics in course order, limited to those also listed
                        // in the session main information.
                        List<TopicInformation> topicInfos = courseInfos.Topics.Where(t => sessionMainInfos.Topics.Any(st => st.Id == t.Id)).ToList();
                        int instructorId = AccountUserService.GetUserId();
                        InstructorInformation instructorInfos = sessionMainInfos.Instructors.FirstOrDefault(i => i.Id == instructorId);
                        // Team trainees are restricted to those listed in
                        // sessionMainInfos.Trainees; a TraineeId appearing more than once here is
                        // handled by the loop below.
                        List<TraineeInformation> teamTrainees = Database.teamTrainees.Where(t => sessionMainInfos.Trainees.Any(ti => ti.Id == t.TraineeId)).ToList();
                        List<GradeSheetType> eligibleGSTypes = Database.gradeSheetTypes.Where(gst => sessionMainInfos.EligibleGSTypes.Any(e => e.Id == gst.Id)).ToList();
                        if (eligibleGSTypes.Count > 0 && teamTrainees.Count > 0)
                        {
                            // Earlier sessions of the same course start strictly before the
                            // current start. Convert.ToDateTime turns a null string into
                            // DateTime.MinValue, so a session with no start counts as earlier when
                            // the current one has a start.
                            var histoSessionsInfos = sessionMainInfos.Sessions
                                .Where(s => s.CourseId == courseInfos.Id && Convert.ToDateTime(s.StartDateTime) < Convert.ToDateTime(sessionInfos.StartDateTime))
                                .Select(s => new { s.Id, s.StartDateTime, s.TU, s.IsGradeSheetTraining, s.Trainees })
                                .ToList();
                            // Assessments from those earlier sessions; stays null when the model
                            // has no assessments, and that null then carries into the grade sheet
                            // list on the next line.
                            List<AssessmentValue> histoSessionsAssessments = gradeSheetHttpModel.Assessments?.Where(a => histoSessionsInfos.Any(h => h.Id == a.SessionId)).ToList();
                            List<GradeSheetInformation> histoGradeSheetInfos = histoSessionsAssessments is null ? null : gradeSheetHttpModel.GradeSheets?.Where(g => histoSessionsAssessments.Any(h => h.GradeSheetId == g.Id)).ToList();

                            // Start string of the latest earlier session, ignoring ones with no
                            // start; e.g. starts on the 3rd and the 10th give the 10th. Null when
                            // there is no earlier session.
                            string lastSessionStartDateTime = histoSessionsInfos.Where(s => s.StartDateTime is not null).OrderBy(s => Convert.ToDateTime(s.StartDateTime)).LastOrDefault()?.StartDateTime;
                            // Matched back by the raw string, so with two sessions sharing that
                            // start the first in list order is taken.
                            var previousHistoSessionInfos = histoSessionsInfos.FirstOrDefault(o => o.StartDateTime == lastSessionStartDateTime);
                            // Deferred query: this and the one below are re-evaluated each time
                            // the trainee projection reads them.
                            IEnumerable<AssessmentValue> previousHistoSessionsAssessments = histoSessionsAssessments?.Where(a => previousHistoSessionInfos.Id == a.SessionId);
                            IEnumerable<GradeSheetInformation> previousHistoGradeSheetInfos = previousHistoSessionsAssessments is null ? null : histoGradeSheetInfos?.Where(g => previousHistoSessionsAssessments.Any(h => h.GradeSheetId == g.Id));

                            // Previous-sheet fields come from the latest earlier session's sheets,
                            // taking the last one for the trainee; IsLastGradeSheetAvailable only
                            // says the trainee was listed in that session, whatever the sheet's
                            // state.
                            List<TraineeViewModel> trainees = teamTrainees.Select(o => new TraineeViewModel()
                            {
                                Id = o.TraineeId,
                                Crew = o.Crew,
                                FirstName = o.FirstName,
                                LastName = o.LastName,
                                IsPhoto = o.IsPhoto,
                                Position = o.Position,
                                DisplayLastGradeSheetComment = true,
                                ValidationCommentPreviousGradeSheet = previousHistoGradeSheetInfos?.LastOrDefault(x => x.TraineeId == o.TraineeId)?.ValidationComment,
                                MissingMissionPreviousGradeSheet = previousHistoGradeSheetInfos?.LastOrDefault(x => x.TraineeId == o.TraineeId)?.MissingMission,
                                IsLastGradeSheetValidated = previousHistoGradeSheetInfos?.LastOrDefault(x => x.TraineeId == o.TraineeId)?.IsValidated ?? false,
                                IsLastGradeSheetAvailable = previousHistoSessionInfos?.Trainees is not null && previousHistoSessionInfos.Trainees.Any(p => p.Id == o.TraineeId)
                            }).ToList();

                            foreach (TraineeViewModel trainee in trainees)
                            {
                                // Skips trainees already added, so a trainee repeated in
                                // teamTrainees yields a single grade sheet.
                                if (!gradeSheets.Any(gs => gs.Trainee.Id == trainee.Id))
                                {
                                    // With no stored sheet gradeSheetInfo stays null, so the sheet
                                    // starts with Id 0, not validated and without comments.
                                    sessionGradeSheetInfos.TryGetValue(trainee.Id, out GradeSheetInformation gradeSheetInfo);
                                    GradeSheetViewModel currentGradeSheet = new GradeSheetViewModel()
                                    {
                                        Id = gradeSheetInfo?.Id ?? 0,
                                        SessionId = sessionId,
                                        FromMyTeam = fromMyTeam,
                                        IsValidated = gradeSheetInfo?.IsValidated ?? false,
                                        ValidationComment = gradeSheetInfo?.ValidationComment,
                                        MissingMission = gradeSheetInfo?.MissingMission,
                                        Trainee = trainee
                                    };
                                    // Every eligible type gets its topics matched on both type id
                                    // and version, e.g. type 4 version 2 only gets topics carrying
                                    // GradeSheetTypeId 4 and Version 2.
                                    currentGradeSheet.GradeSheetTypes = eligibleGSTypes.Select(
                                    o => new GradeSheetTypeViewModel()
                                    {
                                        Id = o.Id,
                                        Code = o.Code,
                                        IsGradeSheetCheck = o.IsGradeSheetCheck,
                                        IsGradeSheetTraining = o.IsGradeSheetTraining,
                                        IsNO = o.IsNO,
                                        IsNA = o.IsNA,
                                        Name = o.Name,
                                        Version = o.Ver,
                                        Topics = topicInfos.Where(t => t.GradeSheetTypeId == o.Id && t.Version == o.Ver).Select(ti => new GradeSheetAssessmentTopicViewModel()
                                        {
                                            Id = ti.Id,
                                            Code = ti.Code,
                                            Name = ti.Name,
                                            Description = ti.Description,
                                            TotalNumberOfPoint = ti.TotalNumberOfPoint,
                                            Version = ti.Version,
                                            IsVersion1Visible = ti.Version == 1,
                                            Order = ti.Order
                                        }).ToList()
                                    }).ToList();
                                    // The first check type is preferred, else the first eligible
                                    // type; with no types, Id and Version fall back to 0.
                                    GradeSheetTypeViewModel defaultGradeSheetType = currentGradeSheet.GradeSheetTypes.FirstOrDefault(gs => gs.IsGradeSheetCheck) ?? currentGradeSheet.GradeSheetTypes.FirstOrDefault();
                                    currentGradeSheet.GradeSheetTypeId = defaultGradeSheetType?.Id ?? 0;
                                    currentGradeSheet.Version = defaultGradeSheetType?.Version ?? 0;
                                    // Null only when the type list is empty, in which case
                                    // AssessmentTopics is left unset.
                                    GradeSheetTypeViewModel currentGradeSheetType = currentGradeSheet.GradeSheetTypes.FirstOrDefault(o => o.Id == currentGradeSheet.GradeSheetTypeId && o.Version == currentGradeSheet.Version);
                                    if (currentGradeSheetType is not null)
                                    {
                                        // Topics are filtered through
                                        // currentGradeSheet.GradeSheetType, while the training, NO
                                        // and NA flags below come from currentGradeSheetType.
                                        currentGradeSheet.AssessmentTopics = topicInfos
                                            .Where(t => t.GradeSheetTypeId == currentGradeSheet.GradeSheetType?.Id && t.Version == currentGradeSheet.GradeSheetType?.Version)
                                            .Select(o =>
                                            {
                                                GradeSheetAssessmentTopicViewModel vm = new GradeSheetAssessmentTopicViewModel();
                                                vm.Id = o.Id;
                                                vm.Code = o.Code;
                                                vm.Name = FormatTopicNameAccordingToGradeSheetType(currentGradeSheet.GradeSheetType, o.Code, o.Name);
                                                vm.Order = o.Order;
                                                vm.Description = o.Description;
                                                vm.IsGradeSheetTraining = currentGradeSheetType.IsGradeSheetTraining;
                                                vm.IsNO = currentGradeSheetType.IsNO;
                                                vm.IsNA = currentGradeSheetType.IsNA;
                                                vm.TotalNumberOfPoint = o.TotalNumberOfPoint;
                                                vm.Version = o.Version;
                                                vm.IsVersion1Visible = o.Version == 1;
                                                vm.OBTitle = FormatOBTitleAccordingToGradeSheetType(currentGradeSheet.GradeSheetType);
                                                // Obs holds comma-separated observable ids from the
                                                // first matching assessment, e.g. "3,7" gives [3,
                                                // 7]; null when none matches, and int.Parse throws
                                                // on any non-numeric piece.
                                                vm.SelectedObservables = gradeSheetHttpModel.Assessments?.Where(a => a.SessionId == sessionId && a.TopicId == o.Id && a.TraineeId == trainee.Id).Select(p => p.Obs).FirstOrDefault()?.Split(',').Select(int.Parse).ToList();
                                                // The first matching assessment becomes the current
                                                // value, else an empty TraineeValueViewModel. A
                                                // stored SaveStatus must name a GradeSheetSaveStatus
                                                // member or Enum.Parse throws; a null one reads as
                                                // New. The value is locked once the sheet is
                                                // validated or flagged to validate, or when
                                                // VersionHelper reports an obsolete version.
                                                vm.TraineeValue = gradeSheetHttpModel.Assessments?.Where(a => a.SessionId == sessionId && a.TopicId == o.Id && a.TraineeId == trainee.Id).Select(p => new TraineeValueViewModel()
                                                {
                                                    GradeSheetId = p.GradeSheetId,
                                                    TraineeId = p.TraineeId,
                                                    Value = p.Value,
                                                    SaveStatus = fromMyTeam ? GradeSheetSaveStatus.SavedInDatabase : Enum.Parse<GradeSheetSaveStatus>(p.SaveStatus ?? GradeSheetSaveStatus.New.ToString()),
                                                    Result = p.Result,
                                                    IsNotEditable = currentGradeSheet.Validate || currentGradeSheet.IsValidated || VersionHelper.IsObsoleteVersion,
                                                    GradeSheetTypeId = o.GradeSheetTypeId,
                                                    RowVerStr = p.RowVerStr
                                                }).FirstOrDefault() ?? new TraineeValueViewModel();
                                                // History for the topic is matched by topic code,
                                                // not id, across all earlier sessions, enriched with
                                                // session start, TU, training flag and that sheet's
                                                // comment, then sorted by start; the outer fallback
                                                // gives an empty list when there are no earlier
                                                // assessments.
                                                vm.HistoSessions = new List<HistoSessionViewModel>(histoSessionsAssessments?.Where(a => a.TopicCode == o.Code && a.TraineeId == trainee.Id)
                                                    .Select(p => new HistoSessionViewModel()
                                                    {
                                                        TraineeId = p.TraineeId,
                                                        Value = p.Value,
                                                        SessionStart = histoSessionsInfos?.FirstOrDefault(h => h.Id == p.SessionId)?.StartDateTime,
                                                        TotalNumberOfPoint = o.TotalNumberOfPoint,
                                                        TU = histoSessionsInfos?.FirstOrDefault(h => h.Id == p.SessionId)?.TU,
                                                        Comment = histoGradeSheetInfos?.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.ValidationComment,
                                                        MissingMission = histoGradeSheetInfos?.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.MissingMission,
                                                        IsGradeSheetTraining = histoSessionsInfos?.FirstOrDefault(h => h.Id == p.SessionId)?.IsGradeSheetTraining,
                                                        ObservableCodesListStr = p.Obs is not null ? GetObservablesCodeListForTopic(p.TopicId, p.Obs) : null,
                                                        InstructorCode = currentGradeSheet.HistoInstructors?.FirstOrDefault(i => i.Id == histoGradeSheetInfos?.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.InstructorId)?.Code
                                                    }).OrderBy(a => a.SessionStartDate).ToList() ?? new List<HistoSessionViewModel>());
                                                return vm;
                                            }).ToList();
                                    }
                                    gradeSheets.Add(currentGradeSheet);
                                }
                            }
                        }
                    }
                }
            }
            return gradeSheets;
        }
    }
}
