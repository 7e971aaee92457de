/*
 * Builds the grade sheet page model for one session from a single combined HTTP payload. It picks
 * the session, its course, the instructor (through the instructor-profile subscription whose TC
 * matches the session's TC code), the session's trainees and the eligible grade sheet types, then
 * gathers earlier sessions of the same course as history. For each trainee it either restores the
 * stored grade sheet or creates a fresh one with a default type, then fills its topics with this
 * session's assessments, per-topic history, NoNa rules and version flags. Several missing inputs
 * return an empty page model instead of throwing. Small helpers parse save statuses and derive
 * type-dependent labels for topic names and the observable title.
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
        /// Returns one GradeSheetViewModel per trainee, built in the order of result.Trainees. When
        /// fromMyTeam is true, every grade sheet and every assessment value is marked
        /// SavedInDatabase instead of parsing the stored save status.
        /// </summary>
        private static GradeSheetPageViewModel FormatResultToGradeSheetPageViewModel(GradeSheetHttpModel gradeSheetHttpModel, int sessionId, bool fromMyTeam = false)
        {
            // A null payload gives an empty page model, so callers never receive null.
            if (gradeSheetHttpModel == null)
            {
                return new GradeSheetPageViewModel();
            }

            try
            {
                #region MainInformation

                // sessionMainInfos may be null here. The method does not stop on it directly, but
                // with no eligible types the filter below ends up empty, so the method returns an
                // empty page model.
                var sessionMainInfos = gradeSheetHttpModel.Sessions?.FirstOrDefault(s => s.SessionId == sessionId);
                var sessionInfos = gradeSheetHttpModel.SessionInformations?.FirstOrDefault(s => s.Id == sessionId);

                // sessionInfos supplies the TC code, course id, dates and NoNa list used
                // throughout. Without it there is nothing to build.
                if(sessionInfos == null)
                {
                    return new GradeSheetPageViewModel();
                }

                if (gradeSheetHttpModel.GradeSheetTypes == null || gradeSheetHttpModel.GradeSheetTypes.Count == 0)
                {
                    return new GradeSheetPageViewModel();
                }

                // The instructor is resolved from the subscriptions held for the INS profile, not
                // from the payload. A null list means no instructor can be found.
                var subscriptions = SubscriptionHelper.GetAllSubscriptionsByProfile(Enums.Profile.INS);
                
                if(subscriptions == null)
                {
                    return new GradeSheetPageViewModel();
                }

                var tcCode = sessionInfos.TCCode;
                // The first subscription whose TC equals the session's TC code wins. Its
                // SubscriberId becomes the instructor id used for the examiner fields and
                // Instructor.
                var subscriptionForCurrentInstructor = subscriptions.Where(s => s.TC == tcCode).FirstOrDefault();

                if (subscriptionForCurrentInstructor == null)
                {
                    return new GradeSheetPageViewModel();
                }

                var instructorId = subscriptionForCurrentInstructor.SubscriberId;
                // When the payload has no matching course, a minimal course is built from the
                // session's course id and code. CourseTypeCode and CourseTypeFamilyCode then stay
                // null in the result.
                var courseInfos = gradeSheetHttpModel.CourseInformations?.FirstOrDefault(c => c.Id == sessionInfos.CourseId) ?? new CourseInformation { Id = sessionInfos.CourseId, Code = sessionInfos.CourseCode };
                var sessionTopicIds = sessionMainInfos?.Topics?.Select(t => t.Id).ToList();
                // If the session lists no topics (null or empty), every payload topic is kept.
                // Otherwise only the listed ids are kept, e.g. session topics [3, 5] keep topics 3
                // and 5 only.
                var topicInfos = gradeSheetHttpModel.Topics?.Where(t => sessionTopicIds == null || sessionTopicIds.Count == 0 || sessionTopicIds.Contains(t.Id)).ToList();
                var instructor = gradeSheetHttpModel.Instructors?.FirstOrDefault(i => i.Id == instructorId);
                // Trainee ids come from the session entry in Sessions first, then from
                // SessionInformations, then an empty list. The trainee order in the result follows
                // the payload's Trainees list, not this id list.
                var sessionTraineeIds = (sessionMainInfos?.Trainees ?? sessionInfos.Trainees ?? new List<SimpleElement>()).Select(t => t.Id).ToList();
                var trainees = gradeSheetHttpModel.Trainees?.Where(ts => sessionTraineeIds.Contains(ts.TraineeId)).ToList() ?? new List<TraineeInformation>();
                var gradeSheets = gradeSheetHttpModel.GradeSheets?.Where(g => g.SessionId == sessionId).ToList() ?? new List<GradeSheetInformation>();
                var eligibleGradeSheetTypes = sessionMainInfos?.EligibleGSTypes ?? new List<EligibleGST>();
                // A type is kept only when both Id and Ver match an eligible entry. For example,
                // type 4 version 2 is dropped if only type 4 version 1 is eligible.
                var gradeSheetTypes = gradeSheetHttpModel.GradeSheetTypes.Where(g => eligibleGradeSheetTypes.Any(e => e.Id == g.Id && e.Ver == g.Ver)).ToList();
                
                // An empty type list ends here. This also guarantees later that
                // result.GradeSheetTypes has at least one entry, so the default-type lookups
                // always find one.
                if (gradeSheetTypes == null || gradeSheetTypes.Count == 0) return new GradeSheetPageViewModel();
                
                #endregion

                #region Histo
                // Previous sessions of the same course
                var sessionStartDateTime = DateTime.Parse(sessionInfos.StartDateTime);
                // History covers sessions of the same course that start strictly before this one,
                // for all trainees; per-trainee filtering happens later per topic. Start times are
                // strings parsed with DateTime.Parse, so a malformed value throws and is rewrapped
                // by the catch below.
                var histoSessionsInfos = gradeSheetHttpModel.SessionInformations.Where(ss => ss.CourseId == sessionInfos.CourseId && ss.StartDateTime != null && DateTime.Parse(ss.StartDateTime) < sessionStartDateTime)
                                                                                .Select(t => new
                                                                                {
                                                                                    t.Id,
                                                                                    t.StartDateTime,
                                                                                    t.TU,
                                                                                    t.IsGradeSheetTraining,
                                                                                    t.Trainees
                                                                                })
                                                                                .ToList();
                // Assessments with Value -1 are excluded from history. Only assessments belonging
                // to one of the earlier sessions are kept.
                var histoSessionsAssessments = gradeSheetHttpModel.Assessments?.Where(a => a.Value != -1 && histoSessionsInfos.Any(h => h.Id == a.SessionId)).ToList() ?? new List<AssessmentValue>();
                var histoGradeSheetInfos = gradeSheetHttpModel.GradeSheets?.Where(gs => histoSessionsInfos.Any(h => h.Id == gs.SessionId)).ToList() ?? new List<GradeSheetInformation>();
               
                // The latest earlier session by start time, or null when the course has no earlier
                // session.
                var previousHistoSessionInfos = histoSessionsInfos.OrderBy(o => DateTime.Parse(o.StartDateTime)).LastOrDefault();
                // Stays null when there is no earlier session. Trainees then get null previous
                // comment and missing mission, false for IsLastGradeSheetValidated, and false for
                // IsLastGradeSheetAvailable.
                List<GradeSheetInformation> previousHistoGradeSheetInfos = null;
                if (previousHistoSessionInfos != null)
                {
                    previousHistoGradeSheetInfos = histoGradeSheetInfos.Where(gs => gs.SessionId == previousHistoSessionInfos.Id).ToList();
                }


                #endregion

                // SessionName appends suffixes, e.g. a remedial and SUP session "TU1" gives "TU1 -
                // REM - SUP". With no instructor, ExaminerName becomes a single space, because
                // null strings concatenate as empty. Per trainee, the previous-sheet fields come
                // from the trainee's last grade sheet in the latest earlier session.
                // IsLastGradeSheetAvailable only checks that the trainee was listed on that
                // session, even if no grade sheet exists. Each type's topics are matched on both
                // type id and version.
                var result = new GradeSheetPageViewModel
                {
                    CourseCode = courseInfos.Code,
                    CourseTypeCode = courseInfos.CourseTypeCode,
                    CourseTypeFamilyCode = courseInfos.CourseTypeFamilyCode,
                    SessionName = sessionInfos.TeachingUnitName + (sessionInfos.IsRemedial ? " - REM" : "") + (sessionInfos.IsSUP ? " - SUP" : ""),
                    ExaminerCode = instructor?.Code,
                    ExaminerName = instructor?.FirstName + " " + instructor?.LastName,
                    Session = new SessionViewModel
                    {
                        Id = sessionInfos.Id.ToString(),
                        SessionId = sessionId,
                        From = sessionStartDateTime,
                        To = DateTime.Parse(sessionInfos.EndDateTime),
                        CourseRealId = courseInfos.Id,
                        CourseCode = courseInfos.Code,
                        TU = sessionInfos.TU,
                        TcCode = tcCode,
                    },
                    Trainees = trainees.Select(ts => new TraineeViewModel
                    {
                        Id = ts.TraineeId,
                        Crew = ts.Crew,
                        FirstName = ts.FirstName,
                        LastName = ts.LastName,
                        IsPhoto = ts.IsPhoto,
                        Position = ts.Position,
                        DisplayLastGradeSheetComment = true,
                        ValidationCommentPreviousGradeSheet = previousHistoGradeSheetInfos?.LastOrDefault(x => x.TraineeId == ts.TraineeId)?.ValidationComment,
                        MissingMissionPreviousGradeSheet = previousHistoGradeSheetInfos?.LastOrDefault(x => x.TraineeId == ts.TraineeId)?.MissingMission,
                        IsLastGradeSheetValidated = previousHistoGradeSheetInfos?.LastOrDefault(x => x.TraineeId == ts.TraineeId)?.IsValidated ?? false,
                        IsLastGradeSheetAvailable = previousHistoSessionInfos?.Trainees != null && previousHistoSessionInfos.Trainees.Any(p => p.Id == ts.TraineeId)
                    }).ToList(),

                    GradeSheetTypes = gradeSheetTypes.Select(gst => new GradeSheetTypeViewModel
                    {
                        Id = gst.Id,
                        Name = gst.Name,
                        Code = gst.Code,
                        IsGradeSheetCheck = gst.IsGradeSheetCheck,
                        IsGradeSheetTraining = gst.IsGradeSheetTraining,
                        IsNO = gst.IsNO,
                        IsNA = gst.IsNA,
                        Version = gst.Ver,
                        Topics = (topicInfos ?? new List<TopicInformation>()).Where(t => t.GradeSheetTypeId == gst.Id && t.Version == gst.Ver).Select(t => new GradeSheetAssessmentTopicViewModel
                        {
                            Id = t.Id,
                            Code = t.Code,
                            Name = t.Name,
                            Description = t.Description,
                            TotalNumberOfPoint = t.TotalNumberOfPoint,
                            Version = t.Version,
                            IsVersion1Visible = t.Version == 1,
                            Order = t.Order
                        }).ToList()
                    }).ToList(),

                    Instructor = new InstructorViewModel
                    {
                        Code = instructor?.Code,
                        FirstName = instructor?.FirstName,
                        LastName = instructor?.LastName,
                        IsPhoto = instructor?.IsPhoto ?? false,
                        Id = instructorId
                    },
                    GradeSheets = new List<GradeSheetViewModel>()
                };

                foreach (var trainee in result.Trainees)
                {
                    // If a trainee has several grade sheets for this session, the last one in
                    // payload order is used.
                    var gradeSheetInfo = gradeSheets.LastOrDefault(gs => gs.TraineeId == trainee.Id);
                    var currentGradeSheet = null as GradeSheetViewModel;

                    // if there is no grade sheet, we create a new one
                    if (gradeSheetInfo == null)
                    {
                        // A new sheet takes the first check type when the session is a check
                        // session, otherwise the first training type. If none is flagged, it falls
                        // back to the first eligible type. Id stays at its default, since nothing
                        // has been stored yet.
                        var defaultGradeSheetType = result.GradeSheetTypes.FirstOrDefault(gst => sessionInfos.IsGradeSheetCheck ? gst.IsGradeSheetCheck : gst.IsGradeSheetTraining) ?? result.GradeSheetTypes.FirstOrDefault();
                        // IsEditable depends only on VersionHelper.IsObsoleteVersion here.
                        // Validation state is folded into isNotEditable further down.
                        currentGradeSheet = new GradeSheetViewModel
                        {
                            GradeSheetType = defaultGradeSheetType,
                            GradeSheetTypeId = defaultGradeSheetType.Id,
                            Version = defaultGradeSheetType.Version,
                            IsEditable = !VersionHelper.IsObsoleteVersion
                        };
                    }
                    else
                    {
                        // Validate is true when either the stored Validate flag or IsValidated is
                        // set.
                        currentGradeSheet = new GradeSheetViewModel
                        {
                            Id = gradeSheetInfo.Id,
                            GradeSheetTypeId = gradeSheetInfo.GradeSheetTypeId,
                            IsValidated = gradeSheetInfo.IsValidated,
                            ValidationComment = gradeSheetInfo.ValidationComment,
                            ValidationDate = gradeSheetInfo.ValidationDate,
                            MissingMission = gradeSheetInfo.MissingMission,
                            Validate = gradeSheetInfo.Validate || gradeSheetInfo.IsValidated,
                            RowVerStr = gradeSheetInfo.RowVerStr,
                            NeedExtraTraining = gradeSheetInfo.NeedExtraTraining,
                            IsPassed = gradeSheetInfo.IsPassed,
                            Version = gradeSheetInfo.Version,
                            SaveWithoutValidation = gradeSheetInfo.SaveWithoutValidation,
                            SaveStatus = fromMyTeam ? GradeSheetSaveStatus.SavedInDatabase : ParseSaveStatus(gradeSheetInfo.SaveStatus),
                            HasError = gradeSheetInfo.HasError,
                            IsEditable = !VersionHelper.IsObsoleteVersion
                        };
                        currentGradeSheet.GradeSheetType = result.GradeSheetTypes.Where(gst => gst.Id == currentGradeSheet.GradeSheetTypeId && gst.Version == currentGradeSheet.Version).FirstOrDefault()
                                                           ?? result.GradeSheetTypes.Where(gst => gst.Id == currentGradeSheet.GradeSheetTypeId).FirstOrDefault()
                                                           ?? result.GradeSheetTypes.FirstOrDefault();
                        currentGradeSheet.GradeSheetTypeId = currentGradeSheet.GradeSheetType.Id;
                        currentGradeSheet.Version = currentGradeSheet.GradeSheetType.Version;
                    }

                    // Remains false when the resolved type has no topics, because it is only set
                    // inside the topic block below.
                    bool currentGrSheetIsv2 = false;
                    // The sheet shares the same Trainee, Session and Instructor instances as the
                    // page model, so later changes to one are seen through the other.
                    currentGradeSheet.Trainee = trainee;
                    currentGradeSheet.Session = result.Session;
                    currentGradeSheet.Instructor = result.Instructor;
                    currentGradeSheet.HistoInstructors = new List<InstructorViewModel>();

                    // HistoInstructors holds every instructor in the payload, with id and code
                    // only. It is used to turn a history grade sheet's InstructorId into an
                    // instructor code.
                    foreach (var currentInstructor in gradeSheetHttpModel.Instructors ?? new List<InstructorInformation>())
                    {
                        InstructorViewModel currentInstructorVm = new InstructorViewModel { Id = currentInstructor.Id, Code = currentInstructor.Code };
                        currentGradeSheet.HistoInstructors.Add(currentInstructorVm);
                    }

                    var currentGradeSheetType = currentGradeSheet.GradeSheetType;
                    // Values become read-only once the sheet is validated, marked for validation,
                    // or the app version is obsolete.
                    var isNotEditable = currentGradeSheet.Validate || currentGradeSheet.IsValidated || VersionHelper.IsObsoleteVersion;

                    // Topics are rebuilt from the resolved type, sorted by Order, as fresh view
                    // models. They are not the type's own topic instances.
                    currentGradeSheet.GradeSheetAssessmentsTopics = new System.Collections.ObjectModel.ObservableCollection<GradeSheetAssessmentTopicViewModel>(
                                                                                            currentGradeSheetType.Topics
                                                                                                        .OrderBy(t => t.Order)
                                                                                                        .Select(t =>
                                                                                                        {
                                                                                                            // Takes the first assessment for this session, topic
                                                                                                            // id and trainee. Topics without one get an empty
                                                                                                            // TraineeValue carrying the sheet id, which is
                                                                                                            // default for a new sheet.
                                                                                                            var assessment = gradeSheetHttpModel.Assessments?.FirstOrDefault(a => a.SessionId == sessionId && a.TopicId == t.Id && a.TraineeId == trainee.Id);
                                                                                                            // SelectedObservables parses a comma-separated list,
                                                                                                            // e.g. "2,7" gives [2, 7]; a non-numeric entry
                                                                                                            // throws and is rewrapped by the catch. History rows
                                                                                                            // are matched by topic code rather than id, so
                                                                                                            // earlier assessments under another topic id with
                                                                                                            // the same code still appear. Each row's date, TU
                                                                                                            // and training flag come from its session, its
                                                                                                            // comment, missing mission and instructor from that
                                                                                                            // trainee's grade sheet in that session. Rows are
                                                                                                            // sorted by SessionStartDate.
                                                                                                            return new GradeSheetAssessmentTopicViewModel
                                                                                                            {
                                                                                                                Id = t.Id,
                                                                                                                Code = t.Code,
                                                                                                                Name = FormatTopicNameAccordingToGradeSheetType(currentGradeSheetType, t.Code, t.Name),
                                                                                                                Order = t.Order,
                                                                                                                Description = t.Description,
                                                                                                                IsGradeSheetTraining = currentGradeSheetType.IsGradeSheetTraining,
                                                                                                                IsNO = currentGradeSheetType.IsNO,
                                                                                                                IsNA = currentGradeSheetType.IsNA,
                                                                                                                TotalNumberOfPoint = t.TotalNumberOfPoint,
                                                                                                                Version = t.Version,
                                                                                                                IsVersion1Visible = t.Version == 1,
                                                                                                                OBTitle = FormatOBTitleAccordingToGradeSheetType(currentGradeSheetType),
                                                                                                                SelectedObservables = string.IsNullOrEmpty(assessment?.Obs) ? null : assessment.Obs.Split(',').Select(int.Parse).ToList(),
                                                                                                                TraineeValue = assessment == null
                                                                                                                    ? new TraineeValueViewModel
                                                                                                                    {
                                                                                                                        GradeSheetId = currentGradeSheet.Id,
                                                                                                                        TraineeId = trainee.Id,
                                                                                                                        GradeSheetTypeId = currentGradeSheetType.Id,
                                                                                                                        IsNotEditable = isNotEditable
                                                                                                                    }
                                                                                                                    : new TraineeValueViewModel
                                                                                                                    {
                                                                                                                        GradeSheetId = assessment.GradeSheetId,
                                                                                                                        TraineeId = assessment.TraineeId,
                                                                                                                        Value = assessment.Value,
                                                                                                                        SaveStatus = fromMyTeam ? GradeSheetSaveStatus.SavedInDatabase : ParseSaveStatus(assessment.SaveStatus),
                                                                                                                        Result = assessment.Result,
                                                                                                                        IsNotEditable = isNotEditable,
                                                                                                                        GradeSheetTypeId = currentGradeSheetType.Id,
                                                                                                                        RowVerStr = assessment.RowVerStr
                                                                                                                    },
                                                                                                                HistoSessions = histoSessionsAssessments.Where(a => a.TopicCode == t.Code && a.TraineeId == trainee.Id)
                                                                                                                    .Select(p => new HistoSessionViewModel
                                                                                                                    {
                                                                                                                        TraineeId = p.TraineeId,
                                                                                                                        Value = p.Value,
                                                                                                                        SessionStart = histoSessionsInfos.FirstOrDefault(h => h.Id == p.SessionId)?.StartDateTime,
                                                                                                                        TotalNumberOfPoint = t.TotalNumberOfPoint,
                                                                                                                        TU = histoSessionsInfos.FirstOrDefault(h => h.Id == p.SessionId)?.TU,
                                                                                                                        Comment = histoGradeSheetInfos.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.ValidationComment,
                                                                                                                        MissingMission = histoGradeSheetInfos.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.MissingMission,
                                                                                                                        IsGradeSheetTraining = histoSessionsInfos.FirstOrDefault(h => h.Id == p.SessionId)?.IsGradeSheetTraining,
                                                                                                                        ObservableCodesListStr = p.Obs != null ? GetObservablesCodeListForTopic(p.TopicId, p.Obs) : null,
                                                                                                                        InstructorCode = currentGradeSheet.HistoInstructors.FirstOrDefault(i => i.Id == histoGradeSheetInfos.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.InstructorId)?.Code
                                                                                                                    })
                                                                                                                    .OrderBy(a => a.SessionStartDate).ToList()
                                                                                                            };
                                                                                                        }));

                    foreach (var topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                    {
                        // Because HistoSessions is sorted by start, this keeps the most recent
                        // entries. For example, 10 history rows leave rows 4 to 10.
                        topic.DisplayHistoSessionsInCard = topic.HistoSessions.TakeLast(7).ToList(); // history limited to 7 sessions
                    }

                    if (currentGradeSheet.GradeSheetAssessmentsTopics != null && currentGradeSheet.GradeSheetAssessmentsTopics.Count > 0)
                    {
                        // NoNa is a comma-separated list of topic codes on the session, compared
                        // exactly against topic Code with no trimming. For example, "T1,T2" flags
                        // topics T1 and T2.
                        var noNaTopics = sessionInfos.NoNa?.Split(',').ToList();
                        if (noNaTopics != null && noNaTopics.Count > 0)
                        {
                            foreach (var noNaTopic in noNaTopics)
                            {
                                // Only the first topic with the code is flagged. Codes with no
                                // matching topic are ignored.
                                var matchingGradeSheetTopic = currentGradeSheet.GradeSheetAssessmentsTopics.Where(o => o.Code == noNaTopic)
                                                                                                            .FirstOrDefault();

                                if (matchingGradeSheetTopic != null)
                                {
                                    matchingGradeSheetTopic.IsNoNaTopicFromTU = true;

                                    // TraineeValue is never null here, since both branches above
                                    // create one. A value equal to None or to 0 is set to 0, and
                                    // any other value is left unchanged.
                                    if (matchingGradeSheetTopic.TraineeValue.Value == Enums.GradeSheetTrainingTopicValue.None || matchingGradeSheetTopic.TraineeValue.Value == 0)
                                    {
                                        matchingGradeSheetTopic.TraineeValue.Value = 0;
                                    }
                                }
                            }
                        }

                        // For topics whose IsVersion1 is false, ObservableCountStr shows how many
                        // observables are selected, e.g. [2, 7] gives "2". With none selected it
                        // is an empty string.
                        foreach (var topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                        {
                            if (!topic.IsVersion1)
                            {
                                topic.ObservableCountStr = "";
                                if (topic.SelectedObservables != null && topic.SelectedObservables.Count > 0)
                                {
                                    topic.ObservableCountStr = topic.SelectedObservables.Count.ToString();
                                }
                            }
                        }

                        // Never null, because the enclosing check requires at least one topic.
                        var firstTopic = currentGradeSheet.GradeSheetAssessmentsTopics.FirstOrDefault();
                        var currentGrSheetVersion = firstTopic.Version; // version of all topics is the same - ! do not remove .Version prop (check xamarin bug)
                        // Version is taken from the first topic in Order. IsVersion2 is true if
                        // any topic is version 2.
                        currentGrSheetIsv2 = currentGradeSheet.GradeSheetAssessmentsTopics.Any(o => o.Version == 2);

                        // Only in this method, we can set Version and IsVersion2 for current grade sheet (based on topic version)
                        currentGradeSheet.Version = currentGrSheetVersion;
                        currentGradeSheet.IsVersion2 = currentGrSheetIsv2;
                    }

                    // Sheets whose type has no topics are still added. They keep the type's
                    // version, and IsVersion2 stays false.
                    result.GradeSheets.Add(currentGradeSheet);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including date or observable parsing, is rethrown as a plain
                // Exception with the same message, and the original is kept as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive. A null, unknown or differently cased string falls
        /// back to New.
        /// </summary>
        private static GradeSheetSaveStatus ParseSaveStatus(string saveStatus)
        {
            return Enum.TryParse(saveStatus, out GradeSheetSaveStatus result) ? result : GradeSheetSaveStatus.New;
        }

        /// <summary>
        /// Maps the type code to the observable title: "P-TRN"/"P-CHK" give "OB", "I-TRN"/"I-CHK"
        /// give "iOB", "E-TRN"/"E-CHK" give "eOB". Codes are compared exactly, and any other code
        /// gives an empty string.
        /// </summary>
        public static string FormatOBTitleAccordingToGradeSheetType(GradeSheetTypeViewModel gsTypeVm)
        {
            if (gsTypeVm.Code == "P-TRN" || gsTypeVm.Code == "P-CHK")
            {
                return "OB";
            }
            if (gsTypeVm.Code == "I-TRN" || gsTypeVm.Code == "I-CHK")
            {
                return "iOB";
            }
            if (gsTypeVm.Code == "E-TRN" || gsTypeVm.Code == "E-CHK")
            {
                return "eOB";
            }

            return "";
        }

        /// <summary>
        /// Only "P-TRN" and "P-CHK" types append the topic code, e.g. name "Speed" with code "SPD"
        /// gives "Speed (SPD)". All other types return the name unchanged.
        /// </summary>
        public static string FormatTopicNameAccordingToGradeSheetType(GradeSheetTypeViewModel gsTypeVm, string topicCode, string topicName)
        {
            if (gsTypeVm.Code == "P-TRN" || gsTypeVm.Code == "P-CHK")
            {
                return topicName + " (" + topicCode + ")";
            }

            return topicName;
        }
    }
}
