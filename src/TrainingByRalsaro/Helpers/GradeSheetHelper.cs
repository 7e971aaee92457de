/*
 * Loads grade sheet data from the backend or, offline, from the local grade sheet file, prepares
 * the page view model and notifies the UI through MessagingCenter. LoadGradeSheets fetches per
 * training center and saves the merged result locally. GetGradeSheet first calls
 * SaveGradeSheetToBeSynchronizedToMyTeam, then tries the server for one session and falls back to
 * local data. The check methods scan GradeSheetAssessmentsTopics and stop at the first topic that
 * decides the answer. The display helpers read the previous-sheet and history fields set when
 * sheets are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public partial class GradeSheetHelper
    {
        public static GradeSheetViewModel currentGradeSheetViewModel;

        /// <summary>
        /// Load all grade sheets depending on given sessions' tc code.
        /// </summary>
        /// <param name="sessions">Current session list.</param>
        /// <returns>The loaded grade sheets.</returns>
        public static async Task<GradeSheetHttpModel> LoadGradeSheets(List<SessionViewModel> sessions)
        {
            // Accumulates the data of every training center that answered successfully; this is
            // what gets saved and returned unless a token refresh restarts the load.
            var gradeSheets = new GradeSheetHttpModel();

            try
            {
                // Without an active subscription or any session, the empty model returns without
                // writing the local file.
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions() || sessions == null || sessions.Count == 0)
                    return gradeSheets;

                // Only sessions flagged HasGradeSheet are requested; their ids are also passed to
                // the SavedLocally conversion below.
                var sessionWithGradeSheet = sessions.Where(s => s.HasGradeSheet).ToList();
                var gsSessionIds = sessionWithGradeSheet.Select(o => o.SessionId).ToList();

                // Group sessions by TC.
                var sessionGroupByTc = sessionWithGradeSheet.GroupBy(o => o.TcCode).ToList();

                // Handler for each TC.
                foreach (var sessionGroup in sessionGroupByTc)
                {
                    // Loop to find TC's instructor profile id.
                    var tcCode = sessionGroup.Key;
                    // The request is made as instructor: the first INS-profile subscription for
                    // this TC supplies the id, and a TC without one is skipped.
                    var instructorId = SubscriptionHelper.GetAllSubscriptions().FirstOrDefault(s => s.Profile == Enums.Profile.INS && s.TC == tcCode)?.SubscriberId ?? 0;

                    // If instructor id is 0, means this TC's session could not be synchronized as instructor.
                    if (instructorId == 0)
                        continue;

                    // Try to load grade sheet.
                    var model = new GetGradeSheetRequestHttpModel
                    {
                        TrainingCenterCode = tcCode,
                        InstructorId = instructorId,
                        Session = sessionGroup.Select(o => new SessionGradeSheetRequestHttpModel { Id = o.SessionId }).ToList()
                    };
                    var modelJsonStr = JsonConvert.SerializeObject(new MctRequestHttpModel<GetGradeSheetRequestHttpModel>(model));
                    var responseMessage = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceGetGradeSheet, modelJsonStr);

                    // A non-success HTTP status skips this TC with nothing added.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        var responseModelStr = await responseMessage.Content.ReadAsStringAsync();
                        var responseResult = JsonConvert.DeserializeObject<MctResponseHttpModel<GradeSheetHttpModel>>(responseModelStr);

                        switch (responseResult.ResponseType)
                        {
                            // Warning and Error responses add nothing for this TC and the loop
                            // moves on.
                            case Enums.MctResponseTypeEnum.Warning:
                                break;

                            case Enums.MctResponseTypeEnum.Error:
                                break;

                            case Enums.MctResponseTypeEnum.Success:
                                if (responseResult.Data != null)
                                {
                                    // Runs on the data as the server returned it, before every
                                    // returned sheet is stamped SavedInDatabase and merged into
                                    // the accumulated model.
                                    TurnSavedInDatabaseGradeSheetIntoSavedLocally(responseResult.Data, gsSessionIds);
                                    foreach (var _gs in responseResult.Data.GradeSheets ?? new List<GradeSheetInformation>())
                                    {
                                        _gs.SaveStatus = GradeSheetSaveStatus.SavedInDatabase.GetStringValue();
                                    }
                                    gradeSheets.AddData(responseResult.Data);
                                }
                                break;

                            case Enums.MctResponseTypeEnum.TokenExpired:
                                try
                                {
                                    // On an expired token the user is logged in again with null
                                    // arguments; on success the whole load restarts from the first
                                    // TC, and that call's result, saved locally by it, replaces
                                    // anything gathered so far. A failed login just moves on to
                                    // the next TC.
                                    var loginResult = await SubscriptionHelper.Login(null, null);
                                    if (loginResult != null && loginResult.IsOk)
                                    {
                                        return await LoadGradeSheets(sessions);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    throw new Exception(exp.Message, exp);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure is reported to analytics and rethrown wrapped, so
                // SaveGradeSheetsLocal is skipped and the data of TCs already processed is not
                // saved.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(exp, false);
                throw new Exception(exp.Message, exp);
            }

            // Reached only after every TC was processed without an exception.
            SaveGradeSheetsLocal(gradeSheets);
            return gradeSheets;
        }

        /// <summary>
        /// Remove old topic value which row version string is out of date.
        /// </summary>
        public static void RemoveOldTopicRowVerStrFromLocalFile(GradeSheetViewModel currentGradeSheet)
        {
            // Drops every stored old topic value for this sheet's session and trainee, and
            // rewrites the file only when at least one entry was removed;
            // currentGradeSheet.Session and Trainee must be set.
            var gsOldTopicValueModel = GetGradeSheetOldTopicValue();
            if (gsOldTopicValueModel != null && gsOldTopicValueModel.OldTopicValues != null && gsOldTopicValueModel.OldTopicValues.Count > 0)
            {
                var currentOldTopicValues = gsOldTopicValueModel.OldTopicValues.Where(o => o.SessionId == currentGradeSheet.Session.SessionId && o.TraineeId == currentGradeSheet.Trainee.Id).ToList();
                if (currentOldTopicValues != null && currentOldTopicValues.Count > 0)
                {
                    foreach (var item in currentOldTopicValues)
                    {
                        gsOldTopicValueModel.OldTopicValues.Remove(item);
                    }
                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.GradeSheetOldTopicValue.ToString(), JsonConvert.SerializeObject(gsOldTopicValueModel));
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one topic has observables selected but no rating (null
        /// TraineeValue or None), e.g. observables [2] with value None; false for a null sheet or
        /// no topics.
        /// </summary>
        public static bool CheckIfTopicWithObsHaveNoNotation(GradeSheetViewModel currentGradeSheet)
        {
            if (currentGradeSheet == null)
                return false;

            // Checking value
            if (currentGradeSheet.GradeSheetAssessmentsTopics != null && currentGradeSheet.GradeSheetAssessmentsTopics.Count > 0)
            {
                foreach (var topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                {
                    // Checking at least observable checked
                    var selectedObservables = topic.SelectedObservables;
                    if (selectedObservables != null && selectedObservables.Count > 0)
                    {
                        if (topic.TraineeValue == null || topic.TraineeValue.Value == Enums.GradeSheetTrainingTopicValue.None)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as one topic rated AcceptableWithRemark or NotAcceptable has no
        /// observable selected; other ratings and topics without a TraineeValue never trigger it.
        /// </summary>
        public static bool CheckIfTopicWithBadValueAndNoObs(GradeSheetViewModel currentGradeSheet)
        {
            if (currentGradeSheet == null)
                return false;
            // Checking value
            if (currentGradeSheet.GradeSheetAssessmentsTopics != null && currentGradeSheet.GradeSheetAssessmentsTopics.Count > 0)
            {
                foreach (var topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                {
                    // Checking no observable checked
                    if (topic.TraineeValue != null)
                    {
                        if (topic.TraineeValue.Value == Enums.GradeSheetTrainingTopicValue.AcceptableWithRemark || topic.TraineeValue.Value == Enums.GradeSheetTrainingTopicValue.NotAcceptable)
                        {
                            if (topic.SelectedObservables == null || topic.SelectedObservables.Count == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// False for a null sheet; otherwise false only when fewer topics carry a rating other than
        /// None than there are topics, e.g. 4 rated out of 5. A null topic list makes refActivities
        /// null and an empty one gives 0 &lt; 0, so both return true.
        /// </summary>
        public static bool CheckIfAllValuesAreFilled(GradeSheetViewModel currentGradeSheet)
        {
            if (currentGradeSheet == null)
                return false;

            var refActivities = currentGradeSheet.GradeSheetAssessmentsTopics?.Where(o => o.TraineeValue != null && o.TraineeValue.Value != Enums.GradeSheetTrainingTopicValue.None)?.ToList();
            if (refActivities != null && refActivities.Count() < currentGradeSheet.GradeSheetAssessmentsTopics.Count())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 1 if any topic is AcceptableWithRemark, else 2 if any is NotAcceptable, else 0;
        /// warnings are tested first, so a sheet with one of each returns 1, and a null sheet or
        /// topic list returns 0.
        /// </summary>
        public static int CheckTraineeValuesCriticity(GradeSheetViewModel currentGradeSheet)
        {
            if (currentGradeSheet == null)
                return 0;

            var refActivitiesWarning = currentGradeSheet.GradeSheetAssessmentsTopics?.Where(o => o.TraineeValue != null && o.TraineeValue.Value == Enums.GradeSheetTrainingTopicValue.AcceptableWithRemark);
            var refActivitiesDanger = currentGradeSheet.GradeSheetAssessmentsTopics?.Where(o => o.TraineeValue != null && o.TraineeValue.Value == Enums.GradeSheetTrainingTopicValue.NotAcceptable);

            if (refActivitiesWarning != null && refActivitiesWarning.Count() > 0)
                return 1;
            if (refActivitiesDanger != null && refActivitiesDanger.Count() > 0)
                return 2;

            return 0;
        }

        /// <summary>
        /// Returns the page view model for one session and never null: a server load when
        /// reachable, otherwise the local file, otherwise an empty model. The same instance is also
        /// sent on RefreshGradeSheet with IsBusy cleared, so subscribers receive it as well as the
        /// caller.
        /// </summary>
        public static async Task<GradeSheetPageViewModel> GetGradeSheet(string tcCode, int sessionId, int? selectedTraineeId = null)
        {
            try
            {
                var gradeSheetPageVM = null as GradeSheetPageViewModel;
                var isReachable = await BackendHelper.IsReachable(null, true, true);
                if (isReachable)
                {
                    try
                    {
                        // Look whether any grade sheet need to be synchronized to your team first?
                        await SaveGradeSheetToBeSynchronizedToMyTeam();

                        // Load grade sheet data from server
                        gradeSheetPageVM = await LoadSingleGradeSheet(tcCode, sessionId);
                        if (gradeSheetPageVM != null)
                        {
                            var cts = new System.Threading.CancellationTokenSource();
                            InitTraineesPhoto(gradeSheetPageVM, cts.Token);
                            InitInstructorPhoto(gradeSheetPageVM, cts.Token);
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failure in the sync or server load is only tracked; gradeSheetPageVM
                        // stays null so the local fallback below runs.
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(exp, false);
                    }
                }

                // Also reached when the backend was reachable but the load failed or returned
                // null, and the no-network message is still sent in that case.
                if (gradeSheetPageVM == null)
                {
                    try
                    {
                        var gradeSheetLocalData = GetGradeSheetLocalData();
                        gradeSheetPageVM = FormatResultToGradeSheetPageViewModel(gradeSheetLocalData, sessionId);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("No network connection. The display data come from latest synchronization.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                    catch (Exception exp)
                    {
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(exp, false);
                    }
                }

                if (gradeSheetPageVM != null)
                {
                    // Server and local results both go through InitGradeSheet with the optional
                    // trainee to preselect.
                    InitGradeSheet(gradeSheetPageVM, selectedTraineeId);

                    // Grade sheet content notify
                    if (gradeSheetPageVM.GradeSheetTypes == null || gradeSheetPageVM.GradeSheetTypes.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to get grade sheet. Perhaps the teaching unit and course type do not have their grade sheet type matching. Please try again later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }
                else
                {
                    // An empty model replaces null so IsBusy and the refresh message below always
                    // have an instance.
                    gradeSheetPageVM = new GradeSheetPageViewModel();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("An error occured while trying to get grade sheet. There is not existing grade sheet. Please try again later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }

                // Confirm refreshing UI
                gradeSheetPageVM.IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send(gradeSheetPageVM, Enums.MessagingCenterKey.RefreshGradeSheet.ToString());
                });

                return gradeSheetPageVM;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #region Local grade sheet helpers

        public static void PurgeGradeSheetLocalStorageFileWithCoursesInPlanning(List<int> courseIds)
        {
            // Keeps only sessions whose CourseId is in courseIds, then removes those dropped
            // sessions' assessments and grade sheets, except entries whose status is SavedLocally,
            // which survive the purge.
            var gsModel = GetGradeSheetLocalData();
            if (gsModel != null && gsModel.SessionInformations != null && gsModel.SessionInformations.Count > 0)
            {
                // Removing session information
                var unmatchedSessions = gsModel.SessionInformations.Where(o => !courseIds.Contains(o.CourseId)).ToList();
                if (unmatchedSessions != null && unmatchedSessions.Count > 0)
                {
                    // Ids are captured before the sessions are removed, since the assessment and
                    // sheet filters below need them.
                    var unmatchedSessionIds = unmatchedSessions.Select(o => o.Id).ToList();
                    foreach (var session in unmatchedSessions)
                    {
                        gsModel.SessionInformations.Remove(session);
                    }

                    // Removing assessment values
                    var unmatchedAssessments = gsModel.Assessments.Where(o => unmatchedSessionIds.Contains(o.SessionId) && o.SaveStatus != GradeSheetSaveStatus.SavedLocally.GetStringValue()).ToList();
                    if (unmatchedAssessments != null && unmatchedAssessments.Count > 0)
                    {
                        foreach (var assessment in unmatchedAssessments)
                        {
                            gsModel.Assessments.Remove(assessment);
                        }
                    }

                    // Removing grade sheets
                    var unmatchedGradeSheets = gsModel.GradeSheets.Where(o => unmatchedSessionIds.Contains(o.SessionId) && o.SaveStatus != GradeSheetSaveStatus.SavedLocally.GetStringValue()).ToList();
                    if (unmatchedGradeSheets != null && unmatchedGradeSheets.Count > 0)
                    {
                        var unmatchedTraineeIds = unmatchedGradeSheets.Select(o => o.TraineeId).ToList();
                        foreach (var gradeSheet in unmatchedGradeSheets)
                        {
                            gsModel.GradeSheets.Remove(gradeSheet);
                        }

                        // Removing trainees
                        var unmatchedTrainees = gsModel.Trainees.Where(o => unmatchedTraineeIds.Contains(o.TraineeId) && !gsModel.GradeSheets.Any(g => g.TraineeId == o.TraineeId)).ToList();
                        if (unmatchedTrainees != null && unmatchedTrainees.Count > 0)
                        {
                            foreach (var trainee in unmatchedTrainees)
                            {
                                gsModel.Trainees.Remove(trainee);
                            }
                        }
                    }
                }
            }

            // The file is rewritten on every call, even when nothing was removed.
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.GradeSheets.ToString(), JsonConvert.SerializeObject(gsModel));
        }

        #endregion Local grade sheet helpers

        /// <summary>
        /// This method is used in notation page to display popup for comment on selected trainee
        /// </summary>
        public static void DisplayPopupCommentOnSelectedTrainee(GradeSheetPageViewModel vm)
        {
            // Shows the previous-sheet popup at most once per trainee view model, since the flag
            // is cleared before any alert; the alert goes on the topmost modal page, so a modal
            // page must be open.
            if (vm != null && vm.SelectedTrainee.DisplayLastGradeSheetComment)
            {

                string comment = vm.SelectedTrainee.ValidationCommentPreviousGradeSheet;
                string missingMissionComment = vm.SelectedTrainee.MissingMissionPreviousGradeSheet ?? "No comment";
                bool? isCommentExisted = vm.SelectedTrainee.IsLastGradeSheetValidated;
                bool? isLastGradeSheetAvailable = vm.SelectedTrainee.IsLastGradeSheetAvailable;
                var lastPageIndex = Application.Current.MainPage.Navigation.ModalStack.Count - 1;
                vm.SelectedTrainee.DisplayLastGradeSheetComment = false;
                var currentPage = Application.Current.MainPage.Navigation.ModalStack[lastPageIndex];

                // A validated previous sheet with a comment shows the comment and missing
                // exercises ("No comment" when those are null); validated without a comment, or
                // not validated while the trainee was in the previous session, shows the
                // not-validated message; otherwise nothing is shown.
                if (isCommentExisted == true)
                {
                    if (comment != null)
                    {
                        currentPage.DisplayAlert("Last Grade Sheet", "\nComment:\n\n" + comment + "\n\n\nMissing Exercises:\n\n" + missingMissionComment, "OK");
                        return;
                    }
                    currentPage.DisplayAlert("Last Grade Sheet", "The last grade sheet has not been validated yet.", "OK");
                    return;
                }

                if (isLastGradeSheetAvailable == true)
                {
                    currentPage.DisplayAlert("Last Grade Sheet", "The last grade sheet has not been validated yet.", "OK");
                }
            }
        }


        /// <summary>
        /// Sets each topic's DisplayLastTraineeHistoSession to the last history entry of the
        /// sheet's trainee; with HistoSessions sorted by start, as GetGradeSheets builds them, that
        /// is the latest earlier session.
        /// </summary>
        public static void DisplayHistoSessionInNotationPage(GradeSheetViewModel viewModel)
        {
            // Display HistoSessions Data for current Notation page of selected Trainee if exist
            var selectedTraineeId = viewModel.Trainee.Id;
            if (viewModel.GradeSheetAssessmentsTopics != null && viewModel.GradeSheetAssessmentsTopics.Count > 0)
            {
                foreach (var topicVM in viewModel.GradeSheetAssessmentsTopics)
                {
                    // The reset only replaces a non-null entry, so a topic with no history for the
                    // trainee keeps an empty entry, or stays null if it had none.
                    if (topicVM.DisplayLastTraineeHistoSession != null)
                        topicVM.DisplayLastTraineeHistoSession = new HistoSessionViewModel();

                    // Get HistoSession data for current TraineId
                    var historySessions = topicVM.HistoSessions.Where(x => x.TraineeId == selectedTraineeId).ToList();
                    if (historySessions != null && historySessions.Count > 0)
                    {
                        var lastIndexHistoSession = historySessions.Count - 1;
                        topicVM.DisplayLastTraineeHistoSession = historySessions[lastIndexHistoSession];
                    }
                }
            }
        }
    }
}
