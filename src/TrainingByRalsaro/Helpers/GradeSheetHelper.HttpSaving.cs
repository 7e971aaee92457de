/*
 * Sends one trainee's grade sheet to the save web service and turns the reply into an updated view
 * model. Only topics still in Draft or SavedLocally state are sent. They go with one validation
 * record for the trainee and with the session, instructor and training centre details, wrapped in
 * a request model, serialized as JSON and posted with the stored token. A Success reply is
 * reformatted, and the matching trainee's sheet is marked as saved in the database. An Error reply
 * or any exception marks the caller's draft topic values with the result "ERROR", while a
 * TokenExpired reply logs in again and retries through SaveGradeSheetToMyTeam.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    using System.Text;

    public partial class GradeSheetHelper
    {
        /// <summary>
        /// Returns null when the device has no active subscription, when the guard below rejects
        /// the sheet, on a non-success HTTP status, on an unlisted response type or when the
        /// re-login fails. An Error reply returns the caller's own model with its drafts flagged.
        /// </summary>
        public static async Task<GradeSheetViewModel> SaveGradeSheetToHttpRequest(GradeSheetViewModel gradeSheetViewModel)
        {
            GradeSheetViewModel dsg = null;

            try
            {
                if (SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    // A new sheet (Id 0) being validated whose every topic value is -1 would send
                    // only deletions, so the user gets an error message instead. All() is also
                    // true for an empty topic list, so a sheet with no topics is stopped here too.
                    if (gradeSheetViewModel.Id == 0 && gradeSheetViewModel.Validate && gradeSheetViewModel.GradeSheetAssessmentsTopics.All(o => o.TraineeValue.Value == -1))
                    {
                        // The message is posted through the main thread so that subscribers
                        // reacting to it can update the UI.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to synchronize a grade sheet.", MessagingCenterKey.ApplicationMessage.ToString());
                        });

                        return dsg;
                    }

                    using (var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                    {
                        // Five minutes, three times HttpClient's default of 100 seconds, so a
                        // large sheet can finish uploading.
                        httpClient.Timeout = TimeSpan.FromSeconds(300);
                        Random rnd = new Random();
                        var url = string.Format(BackendHelper.UrlWebServiceSaveGradeSheet);
                        var token = "";

                        // When no token is stored, the header is still added, with an empty value.
                        if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                        {
                            token = Application.Current.Properties[ApplicationProperties.Token.ToString()].ToString();
                        }

                        var request = new HttpRequestMessage(HttpMethod.Post, url);
                        request.Headers.Add(BackendHelper.TokenAuthent, token);

                        var topicForWebService = new List<GradeSheetAssessmentTopicValue>();

                        // Topics already SavedInDatabase are skipped, so a re-save sends only what
                        // changed or was kept offline.
                        foreach (
                            var a in
                            gradeSheetViewModel.GradeSheetAssessmentsTopics.Where(
                                a =>
                                    a.SaveStatus == GradeSheetSaveStatus.Draft ||
                                    (a.SaveStatus == GradeSheetSaveStatus.SavedLocally)))
                        {
                            string observablesStr = null;

                            var observables = a.SelectedObservables;

                            if (observables != null)
                            {
                                var ints = new List<int>();

                                ints = observables;

                                // For example, selected observables [3, 7, 12] travel as "3,7,12";
                                // a null list is sent as a null string.
                                observablesStr = string.Join(",", observables);
                            }

                            // A value of -1 is sent as a deletion request, and the row version
                            // string received earlier is passed back with the value.
                            topicForWebService.Add(
                                new GradeSheetAssessmentTopicValue
                                {
                                    GradeSheetAssessmentTopicId = a.Id,
                                    TraineeId = gradeSheetViewModel.Trainee.Id,
                                    Value = a.TraineeValue.Value,
                                    ToBeDeleted = a.TraineeValue.Value == -1,
                                    RowVerStr = a.TraineeValue.RowVerStr,
                                    Observables = observablesStr
                                });
                        }

                        // The service takes a list, but this call always sends exactly one entry,
                        // for this sheet's trainee.
                        var traineeTobeValidatedForWebService = new List<TraineesToBeValidated>();
                        traineeTobeValidatedForWebService.Add(
                            new TraineesToBeValidated
                            {
                                TraineeId = gradeSheetViewModel.Trainee.Id,
                                Comment = gradeSheetViewModel.ValidationComment,
                                ValidationDate = gradeSheetViewModel.ValidationDate,
                                MissingMission = gradeSheetViewModel.MissingMission,
                                GradeSheetTypeId = gradeSheetViewModel.GradeSheetType.Id,
                                NeedExtraTraining = gradeSheetViewModel.NeedExtraTraining,
                                IsPassed = gradeSheetViewModel.IsPassed,
                                SaveWithoutValidation = gradeSheetViewModel.SaveWithoutValidation
                            });

                        // Likewise the session list holds only the current session's id.
                        var gradeSheet = new GradeSheetAssessmentTopicValueWrite
                        {
                            ListOfSessionId = new List<int> { gradeSheetViewModel.Session.SessionId },
                            TrainingCenterCode = gradeSheetViewModel.Session.TcCode,
                            IsValidate = gradeSheetViewModel.Validate,
                            InstructorId = gradeSheetViewModel.Instructor.Id,
                            ListOfGradeSheetAssessmentTopicValues = topicForWebService,
                            ListOfTraineesToBeValidated = traineeTobeValidatedForWebService
                        };

                        var myTestJson2 = JsonConvert.SerializeObject(new MctRequestHttpModel<GradeSheetAssessmentTopicValueWrite>(gradeSheet));

                        // The body is sent as UTF-8 with the media type "text/json".
                        request.Content = new StringContent(myTestJson2, Encoding.UTF8, "text/json");

                        HttpResponseMessage response = await httpClient.SendAsync(request);

                        if (response.IsSuccessStatusCode)
                        {
                            String responseContent = await response.Content.ReadAsStringAsync();

                            var jsonResult = JsonConvert.DeserializeObject<MctResponseHttpModel<GradeSheetHttpModel>>(responseContent);

                            switch (jsonResult.ResponseType)
                            {
                                case MctResponseTypeEnum.Success:
                                    {
                                        // The reply is converted into a session view for this
                                        // session id, and the sheet with the same trainee id is
                                        // taken from it.
                                        var sessionExplorer = FormatResultToGradeSheetPageViewModel(jsonResult.Data, gradeSheetViewModel.Session.SessionId, true);

                                        dsg = sessionExplorer.GradeSheets.FirstOrDefault(gr => gr.Trainee.Id == gradeSheetViewModel.Trainee.Id);

                                        var traineeGradeSheetAssessmentTopicViewModels = dsg.GradeSheetAssessmentsTopics.ToList();

                                        foreach (var trainee in traineeGradeSheetAssessmentTopicViewModels)
                                        {
                                            // Case does not matter, so "Success" and "SUCCESS"
                                            // both count. A topic whose result is, say, "ERROR"
                                            // keeps its earlier save status, while a null result
                                            // counts as success.
                                            if (trainee.TraineeValue.Result == null || trainee.TraineeValue.Result.ToLower() == "success".ToLower())
                                            {
                                                trainee.TraineeValue.SaveStatus = GradeSheetSaveStatus.SavedInDatabase;
                                            }
                                        }

                                        dsg.SaveStatus = GradeSheetSaveStatus.SavedInDatabase;

                                        // IsValidated is only ever set to true here; a plain save
                                        // leaves the returned value unchanged.
                                        if (gradeSheetViewModel.Validate)
                                        {
                                            dsg.IsValidated = true;
                                        }


                                        break;
                                    }
                                case MctResponseTypeEnum.TokenExpired:
                                    {
                                        try
                                        {
                                            // If the login returns null or is not OK, dsg stays
                                            // null and is returned. A thrown exception is wrapped
                                            // and reaches the outer catch, which tracks it and
                                            // flags the drafts.
                                            var resultLogin = await SubscriptionHelper.Login(null, null, true);

                                            if (resultLogin != null && resultLogin.IsOk)
                                            {
                                                dsg = await SaveGradeSheetToMyTeam(gradeSheetViewModel);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(e.Message, e);
                                        }

                                        break;
                                    }

                                case MctResponseTypeEnum.Error:
                                    {
                                        // Il y a eut un pb
                                        foreach (var ata in gradeSheetViewModel.GradeSheetAssessmentsTopics.Where(o => o.TraineeValue != null && o.TraineeValue.SaveStatus == GradeSheetSaveStatus.Draft))
                                        {
                                            // Only Draft values are flagged; values in the
                                            // SavedLocally state keep their current result.
                                            ata.TraineeValue.Result = "ERROR";
                                        }

                                        return gradeSheetViewModel;
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is reported to analytics before the drafts are flagged. The method
                // then returns dsg as it stood, which is null unless the failure came after it was
                // assigned.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                foreach (var ata in gradeSheetViewModel.GradeSheetAssessmentsTopics.Where(o => o.TraineeValue != null && o.TraineeValue.SaveStatus == GradeSheetSaveStatus.Draft))
                {
                    ata.TraineeValue.Result = "ERROR";
                }
            }

            return dsg;

        }
    }
}
