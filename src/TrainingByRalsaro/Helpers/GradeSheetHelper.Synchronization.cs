/*
 * Prepares locally stored grade sheets for synchronization with MyTeam in three ways: it builds
 * display rows with status messages, re-sends unsent topics and pending sheets, and reverts local
 * records that a MyTeam response does not confirm. The first two methods read local data through
 * GetGradeSheetsToSynchronize. The save path groups work by session, builds view models with
 * FormatResultToGradeSheetPageViewModel, and passes them one by one to SaveGradeSheet. The revert
 * path sets save status back to SavedLocally and marks sheets as pending, which is what the save
 * path later selects on. It then writes the whole local data back as JSON.
 */
namespace TrainingByRalsaro.Helpers
{
    using Enums;
    using Models;
    using Models.GradeSheet;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using TrainingByRalsaro.ViewModels;
    using Xamarin.Forms;


    /// <summary>
    /// Class of Grade Sheet Helpers methods.
    /// </summary>
    public partial class GradeSheetHelper
    {
        #region Public methods
        /// <summary>
        /// Load local Grade sheets to synchronize with MyTeam.
        /// </summary>
        /// <returns>View model of Grade sheet to synchronize.</returns>
        public static PageGradeSheetSynchronizationViewModel LoadGradeSheetsToSynchronize()
        {
            // Created up front and returned on every exit path, so callers get a model rather than
            // null even after an error.
            var result = new PageGradeSheetSynchronizationViewModel();

            try
            {
                var listOfLocalGradeSheet = GetGradeSheetsToSynchronize(false);

                if (listOfLocalGradeSheet == null || listOfLocalGradeSheet.GradeSheets == null)
                {
                    return result;
                }

                // Materialized once so the count check and the loop below use the same snapshot.
                var gsList = listOfLocalGradeSheet.GradeSheets.Select(o => o).ToList();
                if (gsList.Count == 0)
                {
                    return result;
                }

                var traineeIds = listOfLocalGradeSheet.GradeSheets.Select(o => o.TraineeId).Distinct().ToList();
                var sessionIds = listOfLocalGradeSheet.GradeSheets.Select(o => o.SessionId).Distinct().ToList();
                // Only a coarse filter: it keeps any topic whose session and trainee each occur
                // somewhere among the sheets. The exact pairing per sheet is applied at the
                // per-sheet topic lookup.
                var gradeSheetAssessments = listOfLocalGradeSheet.Assessments?.Where(o => sessionIds.Contains(o.SessionId) && traineeIds.Contains(o.TraineeId)).ToList();

                foreach (var gradeSheet in gsList)
                {
                    var gradeSheetToSynchronizeViewModel = new GradeSheetSynchronizationViewModel
                    {
                        GradeSheetId = gradeSheet.Id,
                        GradeSheetTypeId = gradeSheet.GradeSheetTypeId,
                    };

                    // Matches on both type id and version, so a sheet whose version has no
                    // matching type keeps an empty type name.
                    var gradeSheetType = listOfLocalGradeSheet.GradeSheetTypes.FirstOrDefault(p => p.Id == gradeSheet.GradeSheetTypeId && p.Ver == gradeSheet.Version);

                    if (gradeSheetType != null)
                    {
                        gradeSheetToSynchronizeViewModel.GradeSheetTypeName = gradeSheetType.Name;
                    }

                    // Course data is reached only through the session, so a missing session also
                    // leaves teaching unit, course codes and dates unset.
                    var sessionInformations = listOfLocalGradeSheet.SessionInformations.FirstOrDefault(p => p.Id == gradeSheet.SessionId);

                    if (sessionInformations != null)
                    {
                        var courseInformation = listOfLocalGradeSheet.CourseInformations.FirstOrDefault(o => o.Id == sessionInformations.CourseId);

                        gradeSheetToSynchronizeViewModel.TeachingUnitCode = sessionInformations.TU;
                        if (courseInformation != null)
                        {
                            gradeSheetToSynchronizeViewModel.CourseCode = courseInformation.Code;
                            gradeSheetToSynchronizeViewModel.CourseTypeFamilyCode = courseInformation.CourseTypeFamilyCode;
                        }

                        // DateTime.Parse throws on a malformed string. Control then jumps to the
                        // catch, and the result keeps only the rows added before that sheet.
                        gradeSheetToSynchronizeViewModel.SessionsStartDateTime = DateTime.Parse(sessionInformations.StartDateTime);
                        gradeSheetToSynchronizeViewModel.SessionsEndDateTime = DateTime.Parse(sessionInformations.EndDateTime);
                        gradeSheetToSynchronizeViewModel.SessionId = sessionInformations.Id;
                    }

                    var trainee =
                        listOfLocalGradeSheet.Trainees.Where(o => o.TraineeId == gradeSheet.TraineeId).FirstOrDefault();
                    if (trainee != null)
                    {
                        gradeSheetToSynchronizeViewModel.Trainee = new TraineeViewModel
                        {
                            Id = trainee.TraineeId,
                            FirstName = trainee.FirstName,
                            LastName = trainee.LastName,
                        };
                    }

                    // Both stay empty when no topics match this sheet, so the sheet's own
                    // SaveStatus then chooses the message.
                    var errorMessage = string.Empty;
                    var topicMessage = string.Empty;

                    var gradeSheetAssessmentTopics = gradeSheetAssessments?.Where(m => m.TraineeId == gradeSheet.TraineeId && m.SessionId == gradeSheet.SessionId)?.ToList();

                    if (gradeSheetAssessmentTopics != null && gradeSheetAssessmentTopics.Count > 0)
                    {
                        var firstGradeSheetAssessmentTopic = gradeSheetAssessmentTopics.FirstOrDefault();
                        // Results from all topics are joined, including empty ones. For example,
                        // results "", "X" produce ",X".
                        if (gradeSheetAssessmentTopics.Any(o => !string.IsNullOrEmpty(o.Result)))
                        {
                            errorMessage = string.Join(",", gradeSheetAssessmentTopics.Select(o => o.Result));
                        }

                        // Only the first topic's status decides. A first topic that is not saved
                        // locally and has no results anywhere gives "(Empty)".
                        topicMessage = firstGradeSheetAssessmentTopic.SaveStatus == GradeSheetSaveStatus.SavedLocally.GetStringValue()
                            ? "The grade sheet is saved in mobile device not yet sent to MyTeam."
                            : !string.IsNullOrEmpty(errorMessage) ? "The grade sheet is in error " + errorMessage : "(Empty)";

                    }

                    gradeSheetToSynchronizeViewModel.Message = string.IsNullOrEmpty(topicMessage)
                        ? gradeSheet.SaveStatus == GradeSheetSaveStatus.SavedLocally.GetStringValue()
                            ? "The grade sheet is saved in mobile device not yet sent to MyTeam."
                            : "An error occurred while saving."
                        : topicMessage;

                    // Flags an error if any topic carries a result text or the stored sheet is
                    // already marked in error.
                    gradeSheetToSynchronizeViewModel.HasError = !string.IsNullOrEmpty(errorMessage) || gradeSheet.HasError;

                    result.GradeSheetsToSynchronize.Add(gradeSheetToSynchronizeViewModel);
                }
            }
            catch (Exception)
            {
                // The failure notice is posted to the UI thread. The result is still returned
                // below with whatever rows were built.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to read the grade sheet. Please try later.", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }

            return result;
        }

        /// <summary>
        /// Save Grade sheets in to be synchronized locally (for later sync with myteam).
        /// </summary>
        /// <param name="sessionId">Session id.</param>
        /// <param name="traineeId">Trainee id.</param>
        /// <returns>Collection of Grade Sheet View Model.</returns>
        public static async Task SaveGradeSheetToBeSynchronizedToMyTeam(int? sessionId = null, int? traineeId = null)
        {
            // Local data is loaded into a fresh object that is trimmed below. The trimming affects
            // only what is sent, not the stored data.
            var listOfLocalGradeSheet = GetGradeSheetsToSynchronize(false);

            //Filter assessment and remove grade sheet assessment topics that are already saved in MyTeam
            var currentGradeSheetAssessmentTopics = listOfLocalGradeSheet.Assessments.Where(o =>
                    o.SaveStatus == GradeSheetSaveStatus.SavedLocally.GetStringValue());

            // The filter applies only when both ids are given. With either one missing, every
            // session and trainee is processed.
            if (sessionId.HasValue && traineeId.HasValue)
            {
                currentGradeSheetAssessmentTopics = currentGradeSheetAssessmentTopics.Where(o => o.SessionId == sessionId && o.TraineeId == traineeId);
                listOfLocalGradeSheet.GradeSheets = listOfLocalGradeSheet.GradeSheets.Where(o => o.SessionId == sessionId && o.TraineeId == traineeId).ToList();
            }

            // Materialized once because the list is reused for the empty check, the session list
            // and the per-session trainee lists.
            var currentAssessments = currentGradeSheetAssessmentTopics.ToList();

            // Nothing is sent when there are no locally saved topics and no sheet has pending
            // changes.
            if (currentAssessments.Count == 0 && listOfLocalGradeSheet.GradeSheets.Any(o => o.HasPendingChanges) == false)
            {
                return; // nothing to save
            }

            // The object passed to FormatResultToGradeSheetPageViewModel then carries only the
            // topics still to send.
            listOfLocalGradeSheet.Assessments = currentAssessments;

            // Sessions are the union of topic sessions and pending sheet sessions. For example,
            // topics in sessions 3, 3, 5 and pending sheets in 5, 7 give 3, 5, 7.
            var sessionIds = listOfLocalGradeSheet.Assessments.Select(o => o.SessionId).Distinct().ToList();

            // or get gS from gradesheetInfo
            sessionIds.AddRange(listOfLocalGradeSheet.GradeSheets.Where(o => o.HasPendingChanges).Select(o => o.SessionId).ToList());

            sessionIds = sessionIds.Distinct().ToList();

            foreach (var idSession in sessionIds)
            {
                var gradeSheetToClose = FormatResultToGradeSheetPageViewModel(listOfLocalGradeSheet, idSession, false);
                var listOfTraineeIds = currentAssessments.Where(o => o.SessionId == idSession).Select(o => o.TraineeId).Distinct().ToList();
                // Every sheet's trainee in the session is added, not only pending ones, so a sheet
                // with no unsent topic is still saved.
                listOfTraineeIds.AddRange(listOfLocalGradeSheet.GradeSheets.Where(o => o.SessionId == idSession).Select(o => o.TraineeId).ToList()); // to save a gs without topic
                listOfTraineeIds = listOfTraineeIds.Distinct().ToList();
                // The session's view models are narrowed to the trainees collected above.
                var gradeSheetViewModel = gradeSheetToClose.GradeSheets.Where(o => listOfTraineeIds.Contains(o.Trainee.Id)).ToList();

                if (gradeSheetViewModel.Count != 0)
                {
                    foreach (var gsVm in gradeSheetViewModel)
                    {
                        // Saves are awaited one at a time, in session and then view model order.
                        await SaveGradeSheet(gsVm);
                    }
                }
            }
        }

        /// <summary>
        /// turn the gradesheet from db in "saved in db" to "saved locally" when sync is in error
        /// </summary>
        /// <param name="gradeSheetFromDb">Grade sheets returned by MyTeam.</param>
        /// <param name="sessionIds">Session ids to check.</param>
        public static void TurnSavedInDatabaseGradeSheetIntoSavedLocally(GradeSheetHttpModel gradeSheetFromDb, List<int> sessionIds)
        {
            // An absent or empty server response on either list leaves local data untouched. This
            // avoids reverting everything on an empty reply.
            if (gradeSheetFromDb != null && gradeSheetFromDb.GradeSheets != null && gradeSheetFromDb.GradeSheets.Count > 0 &&
                gradeSheetFromDb.Assessments != null && gradeSheetFromDb.Assessments.Count > 0)
            {
                // Reads the full local data rather than the filtered sync view, because the whole
                // object is written back at the end.
                var localGradeSheetData = GetGradeSheetLocalData();
                if (localGradeSheetData != null && localGradeSheetData.GradeSheets != null && localGradeSheetData.GradeSheets.Count > 0)
                {
                    foreach (var localGradeSheet in localGradeSheetData.GradeSheets.Where(o =>
                        sessionIds.Contains(o.SessionId)))
                    {
                        if (localGradeSheet.SaveStatus == GradeSheetSaveStatus.SavedInDatabase.GetStringValue()) // sessionAlreadyClosedInMyTeam
                        {
                            // A sheet counts as confirmed only if its Id appears in the MyTeam
                            // response.
                            var gradeSheetAssessmentInMyTeam = gradeSheetFromDb.GradeSheets.Where(o => o.Id == localGradeSheet.Id).FirstOrDefault();
                            if (gradeSheetAssessmentInMyTeam == null)
                            {
                                // The sheet is reverted, flagged as an error and marked pending.
                                // This makes both LoadGradeSheetsToSynchronize and
                                // SaveGradeSheetToBeSynchronizedToMyTeam treat it as unsent.
                                localGradeSheet.SaveStatus = GradeSheetSaveStatus.SavedLocally.GetStringValue();
                                localGradeSheet.HasError = true;
                                localGradeSheet.HasPendingChanges = true; // to be synchronized
                            }
                        }
                    }

                    foreach (var localAssessment in localGradeSheetData.Assessments.Where(o =>
                      sessionIds.Contains(o.SessionId)))
                    {
                        if (localAssessment.SaveStatus == GradeSheetSaveStatus.SavedInDatabase.GetStringValue()) // topicAlreadyClosedInMyTeam
                        {
                            // A topic is matched on trainee, session, topic and assessment type
                            // together. A difference in any one of them counts as unconfirmed.
                            var assessmentTopicInMyTeam = gradeSheetFromDb.Assessments.Where(o =>
                                o.TraineeId == localAssessment.TraineeId && o.SessionId == localAssessment.SessionId &&
                                o.TopicId == localAssessment.TopicId && o.AssessmentType == localAssessment.AssessmentType
                            ).FirstOrDefault();

                            if (assessmentTopicInMyTeam == null)
                            {
                                // Only the status is reset here, which is enough for the
                                // SavedLocally filter in the save method to pick the topic up
                                // again. No error flag is set on the topic.
                                localAssessment.SaveStatus = GradeSheetSaveStatus.SavedLocally.GetStringValue();
                            }
                        }
                    }

                    // save it
                    Xamarin.Forms.DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.GradeSheets.ToString(), JsonConvert.SerializeObject(localGradeSheetData));
                }
            }
        }
        #endregion
    }
}
