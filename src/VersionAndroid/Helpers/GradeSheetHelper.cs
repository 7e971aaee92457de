using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.BLL;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.Resx;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.Services.OpenXMLService;
using TrainingByRalsaro.UseCases.InitData;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Helpers
{
    public partial class GradeSheetHelper
    {
        private static GradeSheetPageViewModel FormatResultToGradeSheetPageViewModel(GradeSheetHttpModel gradeSheetHttpModel, int sessionId, bool fromMyTeam = false)
        {
            if (gradeSheetHttpModel == null)
            {
                return new GradeSheetPageViewModel();
            }

            try
            {
                #region MainInformation

                var sessionMainInfos = gradeSheetHttpModel.Sessions?.FirstOrDefault(s => s.Id == sessionId);
                var sessionInfos = gradeSheetHttpModel.SessionInformations?.FirstOrDefault(s => s.Id == sessionId);

                if(sessionInfos == null)
                {
                    return new GradeSheetPageViewModel();
                }

                if (gradeSheetHttpModel.GradeSheetTypes == null || gradeSheetHttpModel.GradeSheetTypes.Count == 0)
                {
                    return new GradeSheetPageViewModel();
                }

                var subscriptions = SubscriptionHelper.GetAllSubscriptionsByProfile(Enums.Profile.INS);
                
                if(subscriptions == null)
                {
                    return new GradeSheetPageViewModel();
                }

                var subscriptionForCurrentInstructor = subscriptions.Where(s => s.TenantCode == Tenant.CodeInstructor).FirstOrDefault();

                if (subscriptionForCurrentInstructor == null)
                {
                    return new GradeSheetPageViewModel();
                }

                var instructorId = subscriptionForCurrentInstructor.SubscriberId;
                var courseInfos = gradeSheetHttpModel.CourseInformations?.FirstOrDefault(c => c.Id == sessionMainInfos?.CourseId);
                var topicInfos = gradeSheetHttpModel.Topics?.Where(t => t.CourseId == courseInfos?.Id).ToList();
                var instructor = gradeSheetHttpModel.Instructors?.FirstOrDefault(i => i.InstructorTenantId == sessionMainInfos?.InstructorId);
                var trainees = gradeSheetHttpModel.Trainees?.Where(ts => sessionMainInfos?.TraineesId.Contains(ts.Id) == true).ToList();
                var gradeSheets = gradeSheetHttpModel.GradeSheets.Where(g => g.SessionId == sessionId).ToList();
                var gradeSheetTypes = gradeSheetHttpModel.GradeSheetTypes.Where(g => g.CourseId == courseInfos?.Id).ToList();
                
                if (gradeSheetTypes == null || gradeSheetTypes.Count == 0) return new GradeSheetPageViewModel();
                
                #endregion

                #region Histo
                var histoSessionsInfos = gradeSheetHttpModel.SessionInformations?.Where(ss => ss.TU == sessionInfos?.TU && ss.IsGradeSheetTraining == true)
                                                                                .Select(t => new
                                                                                {
                                                                                    t.Id,
                                                                                    t.StartDateTime,
                                                                                    t.TU,
                                                                                    t.IsGradeSheetTraining,
                                                                                    t.Trainees
                                                                                })
                                                                                .ToList();
                var histoSessionsAssessments = gradeSheetHttpModel.Assessments?.Where(a => a.SessionId == sessionId).ToList();
                var histoGradeSheetInfos = gradeSheetHttpModel.GradeSheets?.Where(gs => gs.SessionId == sessionId).ToList();
               
                var lastSessionStartDateTime = histoSessionsInfos?.Select(o => o.StartDateTime).Max();
                var previousHistoSessionInfos = histoSessionsInfos?.Where(hsi => hsi.StartDateTime == lastSessionStartDateTime).FirstOrDefault();
                List<AssessmentValue>? previousHistoSessionsAssessments = null;
                List<GradeSheetInformation>? previousHistoGradeSheetInfos = null;
                if (previousHistoSessionInfos != null)
                {
                    previousHistoSessionsAssessments = gradeSheetHttpModel.Assessments?.Where(a => a.SessionId == previousHistoSessionInfos.Id).ToList();
                    previousHistoGradeSheetInfos = gradeSheetHttpModel.GradeSheets?.Where(gs => gs.SessionId == previousHistoSessionInfos.Id).ToList();
                }


                #endregion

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
                        From = DateTime.Parse(sessionInfos.StartDateTime),
                        To = DateTime.Parse(sessionInfos.EndDateTime),
                        CourseRealId = courseInfos.Id,
                        CourseCode = courseInfos.Code,
                        TU = sessionInfos.TU,
                        TcCode = courseInfos.Code?.Substring(0, 3), //ex HO1300 pour FC
                    },
                    Trainees = trainees.Select(ts => new TraineeViewModel
                    {
                        Id = ts.Id,
                        ActivityCode = ts.ActivityCode,
                        FirstName = ts.FirstName,
                        LastName = ts.LastName,
                        IsPhoto = ts.IsPhoto,
                        TrainingDateLocal = ts.TrainingDateLocal,
                        TrainingSite = ts.TrainingSite,
                        IsTheoretical = ts.IsTheoretical
                    }).ToList(),

                    GradeSheetTypes = gradeSheetTypes.Select(gst => new GradeSheetTypeViewModel
                    {
                        Id = gst.Id,
                        Name = gst.Name,
                        Code = gst.Code,
                        Order = gst.Order
                    }).ToList(),

                    Instructor = new InstructorViewModel
                    {
                        Code = instructor?.Code,
                        FirstName = instructor?.FirstName,
                        LastName = instructor?.LastName,
                        IsPhoto = instructor?.IsPhoto ?? false,
                        Id = instructor?.Id ?? 0
                    },
                    GradeSheets = gradeSheets == null ? new List<GradeSheetViewModel>() : gradeSheets?.Select(gs => new GradeSheetViewModel
                    {
                        Id = gs.Id,
                        Trainee = new TraineeViewModel { Id = gs.TraineeId },
                        GradeSheetType = new GradeSheetTypeViewModel { Id = gs.GradeSheetTypeId }, // ! OBSOLETE
                        GradeSheetTypeId = gs.GradeSheetTypeId,
                        IsValidated = gs.IsValidated,
                        ValidationComment = gs.ValidationComment,
                        ValidationDate = gs.ValidationDate,
                        MissingMission = gs.MissingMission,
                        Validate = gs.Validate || gs.IsValidated,
                        RowVerStr = gs.RowVerStr,
                        NeedExtraTraining = gs.NeedExtraTraining,
                        IsPassed = gs.IsPassed,
                        Version = gs.Version,
                        SaveWithoutValidation = gs.SaveWithoutValidation,
                        IsEditable = !VersionHelper.IsObsoleteVersion
                    }).ToList()
                };

                foreach (var trainee in result.Trainees)
                {
                    var currentGradeSheet = result.GradeSheets.FirstOrDefault(gs => gs.Trainee.Id == trainee.Id);

                    // if there is no grade sheet, we create a new one
                    if (currentGradeSheet == null)
                    {
                        currentGradeSheet = new GradeSheetViewModel
                        {
                            GradeSheetType = result.GradeSheetTypes.FirstOrDefault(),
                            GradeSheetTypeId = result.GradeSheetTypes.FirstOrDefault().Id
                        };
                    }
                    else
                    {
                        currentGradeSheet.GradeSheetType = result.GradeSheetTypes.Where(gst => gst.Id == currentGradeSheet.GradeSheetTypeId).FirstOrDefault();
                    }

                    bool currentGrSheetIsv2 = false;
                    currentGradeSheet.Trainee = trainee;
                    currentGradeSheet.Session = result.Session;
                    currentGradeSheet.Instructor = result.Instructor;
                    currentGradeSheet.HistoInstructors = new List<InstructorViewModel>();

                    foreach (var currentInstructor in gradeSheetHttpModel.Instructors)
                    {
                        InstructorViewModel currentInstructorVm = new InstructorViewModel { Id = currentInstructor.Id, Code = currentInstructor.Code };
                        currentGradeSheet.HistoInstructors.Add(currentInstructorVm);
                    }

                    var currentGradeSheetType = currentGradeSheet.GradeSheetType;

                    currentGradeSheet.GradeSheetAssessmentsTopics = topicInfos != null ?
                                                                        new System.Collections.ObjectModel.ObservableCollection<GradeSheetAssessmentTopicViewModel>(
                                                                                            topicInfos.Where(t => t.GradeSheetTypeId == currentGradeSheetType.Id.ToString())
                                                                                                        .OrderBy(t => t.Order)
                                                                                                        .Select(t => new GradeSheetAssessmentTopicViewModel
                                                                                                        {
                                                                                                            Id = t.Id,
                                                                                                            TopicId = t.Id,
                                                                                                            Name = t.Name,
                                                                                                            Code = t.Code,
                                                                                                            TopicCode = t.Code,
                                                                                                            MinimumGradeCanBeGreaterThanZero = t.MinimumGradeCanBeGreaterThanZero,
                                                                                                            HasMinimumGradeToValidate = t.HasMinimumGradeToValidate,
                                                                                                            MinimumGradeToValidate = t.MinimumGradeToValidate,
                                                                                                            MinimumGrade = t.MinimumGradeCanBeGreaterThanZero ? t.MinimumGradeValue : 0, // Cf. spec fonctionnelle
                                                                                                            ScorePerGradeSheetType = t.ScorePerGradeSheetType,
                                                                                                            HasBriefingNames = t.HasBriefingNames,
                                                                                                            Order = t.Order,
                                                                                                            Version = t.Version,
                                                                                                            ElementId = t.ElementId,
                                                                                                            ElementCode = t.ElementCode,
                                                                                                            ErrorCodeAllowed = t.ErrorCodeAllowed,
                                                                                                            Observables = t.Observables == null ? null : t.Observables?.Select(
                                                                                                                                                            o => new ObservableItem
                                                                                                                                                            {
                                                                                                                                                                Id = o.Id,
                                                                                                                                                                Code = o.Code,
                                                                                                                                                                Description = o.Description,
                                                                                                                                                                Order = o.Order
                                                                                                                                                            })
                                                                                                                                                    .ToList()
                                                                                                        })
                                                                                        ) : new System.Collections.ObjectModel.ObservableCollection<GradeSheetAssessmentTopicViewModel>();

                    foreach (var topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                    {
                        topic.DisplayHistoSessionsInCard = topic.HistoSessions.TakeLast(7).ToList(); // history limited to 7 sessions
                    }

                    if (currentGradeSheet.GradeSheetAssessmentsTopics != null && currentGradeSheet.GradeSheetAssessmentsTopics.Count > 0)
                    {
                        var noNaTopics = sessionInfos.NoNa?.Split(',').ToList();
                        if (noNaTopics != null && noNaTopics.Count > 0)
                        {
                            foreach (var noNaTopic in noNaTopics)
                            {
                                var matchingGradeSheetTopic = currentGradeSheet.GradeSheetAssessmentsTopics.Where(o => o.Code == noNaTopic)
                                                                                                            .FirstOrDefault();

                                if (matchingGradeSheetTopic != null)
                                {
                                    matchingGradeSheetTopic.IsNoNaTopicFromTU = true;

                                    if (matchingGradeSheetTopic.TraineeValue.Value == -1 || matchingGradeSheetTopic.TraineeValue.Value == 0)
                                    {
                                        matchingGradeSheetTopic.TraineeValue.Value = 0;
                                    }
                                }
                            }
                        }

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

                        var firstTopic = currentGradeSheet.GradeSheetAssessmentsTopics.FirstOrDefault();
                        var currentGrSheetVersion = firstTopic.Version; // version of all topics is the same - ! do not remove .Version prop (check xamarin bug)
                        currentGrSheetIsv2 = currentGradeSheet.GradeSheetAssessmentsTopics.Any(o => o.Version == 2);

                        // Only in this method, we can set Version and IsVersion2 for current grade sheet (based on topic version)
                        currentGradeSheet.Version = currentGrSheetVersion;
                        currentGradeSheet.IsVersion2 = currentGrSheetIsv2;
                    }

                    if (currentGradeSheet.Id == 0)
                        result.GradeSheets.Add(currentGradeSheet);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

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
