/*
 * Keeps grade sheets in local JSON files read and written through IFileHelper, and saves a grade
 * sheet to the server when the backend can be reached. SaveGradeSheet tries the remote save first
 * and copies the server's per-topic results into the view model. It then calls
 * SaveGradeSheetLocal, which reloads the whole GradeSheets file through GetGradeSheetLocalData.
 * That call replaces or appends the sheet record and its topic values, narrows the session's
 * eligible grade sheet types and rewrites the file. GetGradeSheetsToSynchronize reads the same
 * file and keeps only the records still waiting for the server. Photo loaders start downloads
 * without awaiting them and set display flags in task continuations.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TrainingByRalsaro.Communication;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public partial class GradeSheetHelper
    {
        #region observables methods

        /// <summary>
        /// Turns a comma-separated id list such as "3,7" into "C3 - Name3\nC7 - Name7" using the
        /// version 2 topic with the given id. Every id must parse as an int and exist among that
        /// topic's observables. Returns null when observableStr is null, the global infos have no
        /// topics, or no version 2 topic with observables matches.
        /// </summary>
        public static string GetObservablesCodeListForTopic(int topicId, string observableStr)
        {
            // Reads and deserializes the global infos file again on every call, so the null check
            // below also covers a file whose JSON deserializes to null.
            GradeSheetGlobalInfosModel gradeSheetGlobalInfoLocalData = GetGradeSheetGlobalInfosLocalData();

            if (observableStr != null)
            {
                List<int> observableIds = observableStr.Split(',').Select(int.Parse).ToList();

                if (gradeSheetGlobalInfoLocalData != null && gradeSheetGlobalInfoLocalData.Topics != null && gradeSheetGlobalInfoLocalData.Topics.Count > 0)
                {
                    // Only version 2 topics are matched. If several share the id, the first one
                    // wins.
                    TopicInfo topic = gradeSheetGlobalInfoLocalData.Topics.Where(o => o.Id == topicId && o.Version == 2).FirstOrDefault();

                    if (topic != null && topic.Observables != null && topic.Observables.Count > 0)
                    {
                        List<string> observables = new List<string>();

                        foreach (int observableId in observableIds)
                        {
                            ObservableInfo observable = topic.Observables.Where(o => o.Id == observableId).FirstOrDefault();

                            string observableLabel = observable.Code + " - " + observable.Name;

                            observables.Add(observableLabel);
                        }

                        if (observables.Count > 0) return string.Join("\n", observables);
                    }
                }
            }

            return null;
        }

        #endregion

        #region local methods

        /// <summary>
        /// Returns an empty model when the file is absent. When its JSON cannot be parsed, the
        /// exception is tracked, the user is told, and the empty model is returned. A later
        /// SaveGradeSheetLocal then writes a file built only from the new data.
        /// </summary>
        public static GradeSheetHttpModel GetGradeSheetLocalData()
        {
            GradeSheetHttpModel gradeSheets = new GradeSheetHttpModel();

            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.GradeSheets.ToString()))
            {
                string jsonData = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.GradeSheets.ToString());

                try
                {
                    gradeSheets = JsonConvert.DeserializeObject<GradeSheetHttpModel>(jsonData);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);

                    // Posted through the main thread so that subscribers showing the message run
                    // on the UI thread.
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send("An error occurred on read local data. This data are remplaced with new data.", Enums.MessagingCenterKey.ApplicationMessage.ToString()); });
                }
            }

            return gradeSheets;
        }

        /// <summary>
        /// The file name joins the GradeSheets name, the app version and the current tick count, so
        /// each call writes a separate file instead of overwriting the main one.
        /// </summary>
        private static void SaveGradeSheetLocalIfError(string jsonData)
        {
            DependencyService.Get<IFileHelper>().SaveText($"{Enums.ApplicationFiles.GradeSheets}_v{VersionHelper.AppVersion}_{DateTime.Now.Ticks}", jsonData);
        }

        /// <summary>
        /// Returns an empty model when the file is absent. Unlike GetGradeSheetLocalData, a JSON
        /// parse error is not caught here and reaches the caller.
        /// </summary>
        public static GradeSheetOldTopicValueModel GetGradeSheetOldTopicValue()
        {
            GradeSheetOldTopicValueModel oldTopicGrades = new GradeSheetOldTopicValueModel();

            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.GradeSheetOldTopicValue.ToString()))
            {
                string jsonData = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.GradeSheetOldTopicValue.ToString());

                oldTopicGrades = JsonConvert.DeserializeObject<GradeSheetOldTopicValueModel>(jsonData);
            }

            return oldTopicGrades;
        }

        /// <summary>
        /// Same pattern as GetGradeSheetOldTopicValue: an empty model when the file is missing, and
        /// parse errors propagate. GetObservablesCodeListForTopic depends on this.
        /// </summary>
        public static GradeSheetGlobalInfosModel GetGradeSheetGlobalInfosLocalData()
        {
            GradeSheetGlobalInfosModel gradeSheetGlobalInfosModel = new GradeSheetGlobalInfosModel();

            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.GradeSheetGlobalInfos.ToString()))
            {
                string jsonData = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.GradeSheetGlobalInfos.ToString());

                gradeSheetGlobalInfosModel = JsonConvert.DeserializeObject<GradeSheetGlobalInfosModel>(jsonData);
            }

            return gradeSheetGlobalInfosModel;
        }

        /// <summary>
        /// Read-modify-write of the whole GradeSheets file. It updates the sheet record, then every
        /// topic value, then the session's eligible types, and finally serializes the full model
        /// back. Statuses on the passed view model are changed in place.
        /// </summary>
        public static void SaveGradeSheetLocal(GradeSheetViewModel data)
        {
            bool needToRemoveOldTopic = false;
            GradeSheetHttpModel gradeSheets = GetGradeSheetLocalData();

            // update grade sheet save state
            List<GradeSheetAssessmentTopicViewModel> listTopic = data.GradeSheetAssessmentsTopics.Where(o => o.SaveStatus == GradeSheetSaveStatus.Draft || o.HasError).ToList();
            // The filter checks the topic's own status, but the SavedLocally mark is written to
            // its TraineeValue. That stored status is what GetGradeSheetsToSynchronize later looks
            // for.
            foreach (GradeSheetAssessmentTopicViewModel item in listTopic)
            {
                item.TraineeValue.SaveStatus = GradeSheetSaveStatus.SavedLocally;
            }

            // A status of 0 means the enum was never set. It is treated like Draft, while other
            // statuses such as SavedInDatabase are kept.
            if (data.SaveStatus == GradeSheetSaveStatus.Draft || data.SaveStatus == 0)
            {
                data.SaveStatus = GradeSheetSaveStatus.SavedLocally;
            }

            // The version is taken from the first topic, so all topics are expected to share one
            // version. It is 0 when the sheet has no topics.
            int version = data.GradeSheetAssessmentsTopics.Select(o => o.Version).FirstOrDefault();

            // update gradesheet
            GradeSheetInformation existingGradeSheet = data.Id != 0 ? gradeSheets.GradeSheets?.FirstOrDefault(gs => gs.Id == data.Id) : gradeSheets.GradeSheets?.FirstOrDefault(gs => gs.SessionId == data.Session.SessionId && gs.TraineeId == data.Trainee.Id);

            // The lookup above matches by server Id when it is nonzero, otherwise by session and
            // trainee, so a sheet first saved offline with Id 0 is found again. If the stored
            // version or type differs, for example stored version 1 and now 2, the old topic
            // values are purged below.
            if (existingGradeSheet != null)
            {
                // remove gradesheet V1 observables topics (values and observables)
                if (version != existingGradeSheet.Version || existingGradeSheet.GradeSheetTypeId != data.GradeSheetTypeId)
                {
                    needToRemoveOldTopic = true;
                }
            }

            // The index is taken before the variable is rebound to the new record. It is -1 when
            // nothing matched, and a match is replaced at the same position so list order is kept.
            int index = gradeSheets.GradeSheets == null ? -1 : gradeSheets.GradeSheets.IndexOf(existingGradeSheet);

            // A fresh record is built instead of editing the stored one, so every field mirrors
            // the current view model. SaveStatus is stored as its string value.
            existingGradeSheet = new GradeSheetInformation()
            {
                Id = data.Id,
                GradeSheetTypeId = data.GradeSheetType.Id,
                TraineeId = data.Trainee.Id,
                SessionId = data.Session.SessionId,
                IsValidated = data.IsValidated,
                Validate = data.Validate,
                ValidationComment = data.ValidationComment,
                ValidationDate = data.ValidationDate,
                MissingMission = data.MissingMission,
                HasPendingChanges = data.HasPendingChanges,
                HasError = data.HasError,
                RowVerStr = data.RowVerStr,
                SaveStatus = data.SaveStatus.GetStringValue(),
                NeedExtraTraining = data.NeedExtraTraining,
                IsPassed = data.IsPassed,
                Version = version,
                SaveWithoutValidation = data.SaveWithoutValidation
            };

            if (index == -1)
            {
                gradeSheets.GradeSheets.Add(existingGradeSheet);
            }
            else
            {
                gradeSheets.GradeSheets[index] = existingGradeSheet;
            }

            // remove observables topics and topic value V1
            if (needToRemoveOldTopic)
            {
                // Removes every stored value for this session and trainee whatever its topic, so
                // only the current topics come back in the loop below. The ToList copy lets items
                // be removed from the list without enumerating it at the same time.
                List<AssessmentValue> existingTopicValues = gradeSheets.Assessments.Where(o => o.SessionId == data.Session.SessionId && o.TraineeId == data.Trainee.Id).ToList();

                if (existingTopicValues != null && existingTopicValues.Count > 0)
                {
                    foreach (AssessmentValue item in existingTopicValues)
                    {
                        gradeSheets.Assessments.Remove(item);
                    }
                }
            }

            // update observables topics and topic value
            foreach (GradeSheetAssessmentTopicViewModel topic in data.GradeSheetAssessmentsTopics)
            {
                // Each topic value is matched on session, trainee and topic id, then replaced in
                // place or appended. Obs stores the selected observables comma-joined, the same
                // format GetObservablesCodeListForTopic parses.
                AssessmentValue existingTopicValue = gradeSheets.Assessments.FirstOrDefault(a => a.SessionId == data.Session.SessionId && a.TraineeId == data.Trainee.Id && a.TopicId == topic.Id);

                index = gradeSheets.Assessments.IndexOf(existingTopicValue);

                existingTopicValue = new AssessmentValue()
                {
                    GradeSheetId = data.Id,
                    SessionId = data.Session.SessionId,
                    TraineeId = data.Trainee.Id,
                    TopicId = topic.Id,
                    TopicCode = topic.Code,
                    Value = topic.TraineeValue.Value,
                    Obs = topic.SelectedObservables != null ? string.Join(",", topic.SelectedObservables) : null,
                    SaveStatus = topic.TraineeValue.SaveStatus.GetStringValue(),
                    RowVerStr = topic.TraineeValue.RowVerStr,
                    Result = topic.TraineeValue.Result
                };

                if (index == -1)
                {
                    gradeSheets.Assessments.Add(existingTopicValue);
                }
                else
                {
                    gradeSheets.Assessments[index] = existingTopicValue;
                }
            }

            // Update Session SelectedGradeSheetType if change
            GradeSheetTypeViewModel selectedGradeSheetType = data.GradeSheetType;
            // When the session lists more than one eligible type, it is cut down to the one
            // matching the chosen type id and version. For example, [A v1, B v2] with B at version
            // 2 becomes [B v2]. If none matches, the list stays as it was.
            SessionMainInformation existingSession = gradeSheets.Sessions.Where(o => o.SessionId == data.Session.SessionId).FirstOrDefault();

            if (existingSession != null)
            {
                List<EligibleGST> egst = existingSession.EligibleGSTypes;

                if (egst != null && egst.Count > 0)
                {
                    if (egst.Count > 1)
                    {
                        EligibleGST eligible = egst.Where(o => o.Id == selectedGradeSheetType.Id && o.Ver == version).FirstOrDefault();

                        if (eligible != null)
                        {
                            List<EligibleGST> tmpList = new List<EligibleGST>() { eligible };
                            existingSession.EligibleGSTypes = tmpList;
                        }

                        index = gradeSheets.Sessions.IndexOf(existingSession);
                        if (index > -1)
                        {
                            gradeSheets.Sessions[index] = existingSession;
                        }
                    }
                }
            }

            // save
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.GradeSheets.ToString(), JsonConvert.SerializeObject(gradeSheets));
        }

        /// <summary>
        /// Merges a server payload into the stored data through AddData and rewrites the file. The
        /// stored model is loaded first so the merge starts from what is already on disk.
        /// </summary>
        public static void SaveGradeSheetsLocal(GradeSheetHttpModel data)
        {
            GradeSheetHttpModel mainDataFromLocal = GetGradeSheetLocalData();

            mainDataFromLocal.AddData(data);

            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.GradeSheets.ToString(), JsonConvert.SerializeObject(mainDataFromLocal));
        }

        /// <summary>
        /// Returns the same view model, changed in place. A remote failure is tracked, clears
        /// Validate and still falls through to the local save. An error from the reachability check
        /// or the local save skips the rest and shows a message. The planning refresh message is
        /// sent in every case.
        /// </summary>
        public static async Task<GradeSheetViewModel> SaveGradeSheet(GradeSheetViewModel currentGradeSheet)
        {
            try
            {
                bool isReachable = await BackendHelper.IsReachable();

                if (isReachable)
                {
                    try
                    {
                        GradeSheetViewModel remotelySavedGradeSheet = await SaveGradeSheetToMyTeam(currentGradeSheet);

                        if (remotelySavedGradeSheet != null)
                        {
                            // The sheet counts as saved in the database only when no returned
                            // topic has an error. Validating also locks every topic. Otherwise
                            // topics whose value is -1 and still Draft are reset to New.
                            if (!remotelySavedGradeSheet.GradeSheetAssessmentsTopics.Any(t => t.HasError))
                            {
                                currentGradeSheet.SaveStatus = GradeSheetSaveStatus.SavedInDatabase;

                                if (currentGradeSheet.Validate)
                                {
                                    currentGradeSheet.IsValidated = true;

                                    foreach (GradeSheetAssessmentTopicViewModel topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                                    {
                                        topic.TraineeValue.IsNotEditable = true;
                                    }
                                }
                                else
                                {
                                    foreach (GradeSheetAssessmentTopicViewModel topic in currentGradeSheet.GradeSheetAssessmentsTopics)
                                    {
                                        if (topic.TraineeValue.Value == -1 && topic.TraineeValue.SaveStatus == GradeSheetSaveStatus.Draft)
                                        {
                                            topic.TraineeValue.SaveStatus = GradeSheetSaveStatus.New;
                                        }
                                    }
                                }

                                RemoveOldTopicRowVerStrFromLocalFile(currentGradeSheet);
                            }

                            // Server results, statuses and row versions are copied for every
                            // returned topic even when some failed, so the following local save
                            // stores the server's row versions. Each returned topic id must exist
                            // in the current sheet.
                            foreach (GradeSheetAssessmentTopicViewModel topic in remotelySavedGradeSheet.GradeSheetAssessmentsTopics)
                            {
                                GradeSheetAssessmentTopicViewModel currentGradeSheetTopic = currentGradeSheet.GradeSheetAssessmentsTopics.FirstOrDefault(t => t.Id == topic.Id);

                                currentGradeSheetTopic.TraineeValue.Result = topic.TraineeValue.Result;
                                currentGradeSheetTopic.TraineeValue.SaveStatus = topic.TraineeValue.SaveStatus;
                                currentGradeSheetTopic.TraineeValue.RowVerStr = topic.TraineeValue.RowVerStr;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Clearing Validate means the local save below stores the sheet as not
                        // validated when the remote save threw.
                        if (currentGradeSheet.Validate)
                        {
                            currentGradeSheet.Validate = false;
                        }

                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                    }
                }
                else
                {
                    // The offline notice is shown only for a validation attempt. Ordinary edits
                    // are stored locally without a message.
                    if (currentGradeSheet.Validate)
                    {
                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send("No network available. Your grading is stored locally. Please re-open the app when under network to synchronize data.", Enums.MessagingCenterKey.ApplicationMessage.ToString()); });
                    }
                }

                // Runs after the remote attempt so statuses set from the server response are the
                // ones written to disk. A SavedInDatabase status is left as is by
                // SaveGradeSheetLocal.
                SaveGradeSheetLocal(currentGradeSheet);
            }
            catch (Exception ex)
            {
                if (currentGradeSheet.Validate)
                {
                    currentGradeSheet.Validate = false;
                }

                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);

                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send("An error occured while trying to save the current grade sheet. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString()); });
            }

            // Sent for the sheet's session on the calling thread, unlike the other messages in
            // this code.
            MessagingCenter.Send(new SimplePlanningRefreshModel() { ListSessionIds = new List<int>() { currentGradeSheet.Session.SessionId } }, Enums.MessagingCenterKey.RefreshPlanningGradeSheet.ToString());

            return currentGradeSheet;
        }

        private static async Task<GradeSheetViewModel> SaveGradeSheetToMyTeam(GradeSheetViewModel gradeSheetViewModel)
        {
            return await SaveGradeSheetToHttpRequest(gradeSheetViewModel);
        }
        #endregion

        #region trainees display

        /// <summary>
        /// Starts one download per trainee and returns at once without waiting. UrlPhoto is used as
        /// a format string with the session's TcCode as its argument. The faulted handler is
        /// chained to the success handler, not to the download. A faulted or canceled download
        /// cancels the success handler and therefore the faulted handler too, so DisplayPhoto keeps
        /// its value.
        /// </summary>
        public static void InitTraineesPhoto(GradeSheetPageViewModel gradeSheetViewModel, CancellationToken ct)
        {
            if (gradeSheetViewModel.Trainees == null)
            {
                return;
            }

            foreach (TraineeViewModel trainee in gradeSheetViewModel.Trainees)
            {
                DowloadHelper.DownloadPicture(string.Format(trainee.UrlPhoto, gradeSheetViewModel.Session.TcCode), ct).ContinueWith(result =>
                {
                    try
                    {
                        if (result.Result != null && result.Result.Data != null)
                        {
                            trainee.PhotoBytes = result.Result.Data;
                            trainee.DisplayPhoto = true;
                        }
                        else
                        {
                            trainee.DisplayPhoto = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rethrowing faults this continuation, which makes the following
                        // OnlyOnFaulted handler set DisplayPhoto to false.
                        throw new Exception(ex.Message, ex);
                    }
                }, TaskContinuationOptions.OnlyOnRanToCompletion).ContinueWith(error =>
                {
                    trainee.DisplayPhoto = false;
                }, TaskContinuationOptions.OnlyOnFaulted).ContinueWith(cancel =>
                {
                }, TaskContinuationOptions.OnlyOnCanceled);
            }
        }

        /// <summary>
        /// Same chain as InitTraineesPhoto for the instructor, with the URL used unformatted. The
        /// try block catches only exceptions raised while starting the download, not those inside
        /// the continuations.
        /// </summary>
        public static void InitInstructorPhoto(GradeSheetPageViewModel gradeSheetViewModel, CancellationToken ct)
        {
            try
            {
                if (gradeSheetViewModel.Instructor == null)
                {
                    return;
                }

                DowloadHelper.DownloadPicture(gradeSheetViewModel.Instructor.UrlPhoto, ct).ContinueWith(result =>
                {
                    try
                    {
                        if (result.Result != null && result.Result.Data != null)
                        {
                            gradeSheetViewModel.Instructor.PhotoBytes = result.Result.Data;
                            gradeSheetViewModel.Instructor.DisplayPhoto = true;
                        }
                        else
                        {
                            gradeSheetViewModel.Instructor.DisplayPhoto = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rethrowing faults the continuation so that the next handler hides the
                        // instructor photo.
                        throw new Exception(ex.Message, ex);
                    }
                }, TaskContinuationOptions.OnlyOnRanToCompletion).ContinueWith(error =>
                {
                    gradeSheetViewModel.Instructor.DisplayPhoto = false;
                }, TaskContinuationOptions.OnlyOnFaulted).ContinueWith(cancel =>
                {
                }, TaskContinuationOptions.OnlyOnCanceled);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
            }
        }

        /// <summary>
        /// CurrentGradeSheet changes only when both a type and a trainee are selected. It becomes
        /// the first sheet for that trainee, whatever its type, or null when none matches.
        /// </summary>
        public static void InitDisplayGradeSheetAssessmentsTopics(GradeSheetPageViewModel gradeSheetPageVM)
        {
            if (gradeSheetPageVM.SelectedGradeSheetType != null && gradeSheetPageVM.SelectedTrainee != null)
            {
                gradeSheetPageVM.CurrentGradeSheet = gradeSheetPageVM.GradeSheets.FirstOrDefault(gs => gs.Trainee.Id == gradeSheetPageVM.SelectedTrainee.Id);
            }
        }

        #endregion

        /// <summary>
        /// With excludeGradeSheetInError false, sheets with pending changes or an error are kept.
        /// With true, only sheets with pending changes and no error are kept. The lists of the
        /// freshly loaded copy are replaced, and the file itself is not rewritten.
        /// </summary>
        public static GradeSheetHttpModel GetGradeSheetsToSynchronize(bool excludeGradeSheetInError = false)
        {
            GradeSheetHttpModel mainDataFromLocal = GetGradeSheetLocalData();

            if (mainDataFromLocal == null || mainDataFromLocal.GradeSheets == null)
            {
                return mainDataFromLocal;
            }

            // get grade sheets to synchronize
            List<GradeSheetInformation> gshToSynchronize = mainDataFromLocal.GradeSheets.Where(o => (o.HasPendingChanges || o.HasError) && !(excludeGradeSheetInError && o.HasError)).ToList();

            mainDataFromLocal.GradeSheets = gshToSynchronize;

            // Trainee and session ids are checked as separate sets. With sheets (S1,T1) and
            // (S2,T2), a SavedLocally value for S1 and T2 also passes the filter below.
            List<int> traineeIds = gshToSynchronize.Select(o => o.TraineeId).Distinct().ToList();
            List<int> sessionIds = gshToSynchronize.Select(o => o.SessionId).Distinct().ToList();

            // get assessment values to synchronize of this grade sheet
            mainDataFromLocal.Assessments = mainDataFromLocal.Assessments.Where(o => traineeIds.Contains(o.TraineeId) && sessionIds.Contains(o.SessionId) && o.SaveStatus == GradeSheetSaveStatus.SavedLocally.GetStringValue()).ToList();

            return mainDataFromLocal;
        }
    }
}
