/*
 * Loads the grade sheets for one session from the web service, saves them locally, and merges in
 * local grading that has not yet been synchronised. The request is built for the instructor
 * subscribed to the training center and sent with RequestHelper.PostAsync. On success,
 * FormatResultToGradeSheetPageViewModel turns both the server data and the local file into view
 * models, which are matched by trainee and then by topic. An expired token triggers an automatic
 * login and a recursive retry. Any other outcome leaves the result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Helpers
{
    public partial class GradeSheetHelper
    {
        /// <summary>
        /// Returns null when there is no active subscription, no instructor for tcCode, a failed
        /// HTTP status, or a Warning or Error response; exceptions are reported and rethrown.
        /// </summary>
        public static async Task<GradeSheetPageViewModel> LoadSingleGradeSheet(string tcCode, int sessionId)
        {
            GradeSheetPageViewModel result = null;

            try
            {
                // Without an active subscription there is no instructor to query, so no network
                // call is made.
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions()) return result;

                //Liste des instructeurs Id dont on doit récupérer les subscriptions
                var instructorId = SubscriptionHelper.GetAllSubscriptions().FirstOrDefault(s => s.Profile == Enums.Profile.INS && s.TC == tcCode)?.SubscriberId ?? 0;
                // Only the first INS-profile subscription matching tcCode is used. A missing
                // subscription or subscriber id falls back to 0, which stops here.
                if (instructorId == 0) return result;

                //Limitation des données renvoyées par le MCT à la session des séances affichées en cours
                GetGradeSheetRequestHttpModel getGradeSheetRequestHttpModel = new GetGradeSheetRequestHttpModel()
                {
                    TrainingCenterCode = tcCode,
                    InstructorId = instructorId,
                    Session = new List<SessionGradeSheetRequestHttpModel>()
                    {
                        new SessionGradeSheetRequestHttpModel()
                        {
                            Id = sessionId
                        }
                    }
                };

                // The request model is wrapped in the MctRequestHttpModel envelope before being
                // serialised.
                var json = JsonConvert
                    .SerializeObject(new MctRequestHttpModel<GetGradeSheetRequestHttpModel>(getGradeSheetRequestHttpModel));

                var responseMessage = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceGetGradeSheet, json);

                //on recupere le contenu du message envoyé par le web service
                if (responseMessage.IsSuccessStatusCode)
                {
                    var responseString = await responseMessage.Content.ReadAsStringAsync();
                    // ResponseType in the envelope decides what happens next; Data carries the
                    // grade sheets.
                    var mctResponse = JsonConvert.DeserializeObject<MctResponseHttpModel<GradeSheetHttpModel>>(responseString);

                    switch (mctResponse.ResponseType)
                    {
                        case Enums.MctResponseTypeEnum.Success:
                            //Les résultats reçus viennent écraser les graduations locales
                            SaveGradeSheetsLocal(mctResponse.Data);
                            // The server view model is built with true and the local one with
                            // false; the local file is read only after the server data has been
                            // saved.
                            result = FormatResultToGradeSheetPageViewModel(mctResponse.Data, sessionId, true);
                            var localResult = FormatResultToGradeSheetPageViewModel(GetGradeSheetLocalData(), sessionId, false);

                            foreach (var gradeSheet in result.GradeSheets)
                            {
                                // This runs for each server sheet before its local counterpart is
                                // looked up.
                                RemoveOldTopicRowVerStrFromLocalFile(gradeSheet);

                                // Sheets are paired by Trainee.Id, and only the first local match
                                // is used.
                                var gradeSheetLocal = localResult?.GradeSheets?.FirstOrDefault(o => o.Trainee.Id == gradeSheet.Trainee.Id);

                                //Les résultats reçus viennent écraser les graduations locales non encore synchronisées
                                if (gradeSheetLocal != null)
                                {
                                    //Si l'item local est à la même version que celui recu depuis le serveur, 
                                    //nous recopions la validation
                                    if (gradeSheet.RowVerStr == gradeSheetLocal.RowVerStr)
                                    {
                                        // For example, if server and local RowVerStr are both "A",
                                        // the local Validate is kept; if they differ, the server
                                        // value stays.
                                        gradeSheet.Validate = gradeSheetLocal.Validate;
                                    }

                                    foreach (var topic in gradeSheet.GradeSheetAssessmentsTopics)
                                    {
                                        // Topics are paired by Id within the matched trainee's
                                        // sheet.
                                        var localTopic = gradeSheetLocal.GradeSheetAssessmentsTopics?.FirstOrDefault(o => o.Id == topic.Id);
                                        if (localTopic != null)
                                        {
                                            //Les informations locales viennent écraser les données serveur et sont récupérées 
                                            //lors de la synchronisation tant que la valeur de l'item est différente de la version serveur
                                            if (string.IsNullOrEmpty(topic.TraineeValue?.RowVerStr) || topic.TraineeValue.RowVerStr == localTopic.TraineeValue.RowVerStr)
                                            {
                                                // When the server topic has no TraineeValue, the
                                                // local object is assigned directly instead of being
                                                // copied into.
                                                topic.TraineeValue = topic.TraineeValue?.Copy(localTopic.TraineeValue, false, true) ?? localTopic.TraineeValue;

                                                // The local observables list replaces the server one
                                                // as the same reference.
                                                topic.SelectedObservables = localTopic.SelectedObservables;
                                            }
                                        }
                                    }
                                }
                            }

                            break;

                        // The automatic login is called with null credentials and true. A
                        // successful retry can itself hit TokenExpired again and recurse.
                        case Enums.MctResponseTypeEnum.TokenExpired:
                            try
                            {
                                //refresh session 
                                var resultLoginAuto = await SubscriptionHelper.Login(null, null, true);

                                if (resultLoginAuto != null && resultLoginAuto.IsOk)
                                {
                                    result = await LoadSingleGradeSheet(tcCode, sessionId);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The wrapped exception is caught by the outer handler, which
                                // reports it and wraps it again.
                                throw new Exception(ex.Message, ex);
                            }
                            break;
                        // A Warning leaves the result null.
                        case Enums.MctResponseTypeEnum.Warning:

                            break;
                        // An Error also leaves the result null.
                        case Enums.MctResponseTypeEnum.Error:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is sent to analytics through DependencyService before being
                // rethrown with its message kept, so callers still have to handle it.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                throw new Exception(ex.Message, ex);
            }

            // The result is non-null only after a Success response or a successful retry.
            return result;
        }
    }
}
