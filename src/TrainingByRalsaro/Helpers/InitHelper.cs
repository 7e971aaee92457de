/*
 * Runs the app's startup data sync: it checks backend reachability, then either refreshes cached
 * data from web services or, when offline, republishes cached data. Online, the stored site
 * versions feed a global-info request; once that finishes, the token expiry decides whether a
 * login comes before the planning load, and planning results trigger trainee-task loading.
 * Airports, survey templates and grade sheet infos are fetched by separate fire-and-forget tasks,
 * each retried once after a timeout. Every fetched result is merged into or written over JSON
 * files through IFileHelper. Screens receive results through MessagingCenter messages sent on the
 * main thread, and progress is recorded in Application.Current.Properties (FirstInitDataOK, token
 * keys, hub keys).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Java.Net;
using Newtonsoft.Json;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.Views;
using Xamarin.Forms;
using TrainingByRalsaro.Enums;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Holds no fields; all shared state lives in Application.Current.Properties and in the files
    /// read and written through IFileHelper, so every method can run independently on any thread.
    /// </summary>
    public class InitHelper
    {
        /// <summary>
        /// Despite the name it returns void and does not await anything: it starts a chain of task
        /// continuations and returns at once. Callers learn about results only through
        /// MessagingCenter (PlanningLoaded, MyTasksLoaded, RefreshSiteInfo, InitSubscriptions,
        /// NetworkConnectivityChanged) or through the FirstSynchroPage modal pushed on the given
        /// page.
        /// </summary>
        public static void LoadDataAsync(Page page)
        {
            TraceHelper.PurgeExistingTraceError();

            // OnlyOnRanToCompletion means that if the reachability task faults or is cancelled,
            // neither the online nor the offline branch runs and no message is sent.
            BackendHelper.IsReachable(null, true, true).ContinueWith(dataIsReachable =>
            {
                if (dataIsReachable.Result)
                {
                    List<CompanyInfoModel> existingCompanyInfo = null;
                    GlobalInfoRequestHttpModel globalInfoRequestModel = null;

                    // Each cached site contributes its id and version number to the request. With
                    // no SitesInfo file, or a file that deserializes to null, the request model
                    // stays null and GetGlobalInfo creates an empty one.
                    if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.SitesInfo.ToString()))
                    {
                        string fileSitesInfoContent = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.SitesInfo.ToString());
                        existingCompanyInfo = JsonConvert.DeserializeObject<List<CompanyInfoModel>>(fileSitesInfoContent);

                        if (existingCompanyInfo != null)
                        {
                            globalInfoRequestModel = new GlobalInfoRequestHttpModel();

                            foreach (CompanyInfoModel companyInfoModel in existingCompanyInfo)
                            {
                                foreach (TrainingCenterViewModel trainingCenterViewModel in companyInfoModel.TrainingCenters)
                                {
                                    foreach (SiteViewModel siteViewModel in trainingCenterViewModel.Sites)
                                    {
                                        SiteVersionHttpModel siteVersionModel = new SiteVersionHttpModel()
                                        {
                                            SiteId = siteViewModel.Id,
                                            VersionNumber = siteViewModel.VersionNumber,
                                        };

                                        globalInfoRequestModel.SiteVersions.Add(siteVersionModel);
                                    }
                                }
                            }
                        }
                    }

                    // GetGlobalInfo catches exceptions from its request internally, so this
                    // continuation normally runs whether the global info call succeeded or showed
                    // an error alert. Planning and login therefore always follow the global info
                    // attempt.
                    GetGlobalInfo(page, globalInfoRequestModel, existingCompanyInfo).ContinueWith((dataGlobalInfo) =>
                    {
                        bool tokenExpirationDateInfenrior = false;

                        // A missing expiration key counts as expired. For example, an expiration
                        // of 10:00 checked at 10:05 sets the flag and forces a login before
                        // planning is reloaded.
                        if (Application.Current.Properties.ContainsKey(ApplicationProperties.TokenExpirationDate.ToString()))
                        {
                            DateTime dateExpiration = (DateTime)Application.Current.Properties[ApplicationProperties.TokenExpirationDate.ToString()];

                            if (DateTime.Now > dateExpiration)
                                tokenExpirationDateInfenrior = true;
                        }
                        else
                            tokenExpirationDateInfenrior = true;

                        List<SessionViewModel> sessions = new List<SessionViewModel>();
                        List<TraineeRegistrationViewModel> listTraineeRegVM = new List<TraineeRegistrationViewModel>();

                        // Charger les tâches de trainee.
                        MyTasksViewModel traineeTasks = new MyTasksViewModel();
                        // Read once here so that both the expired-token and valid-token branches
                        // decide on trainee task loading with the same answer.
                        bool hasTraineeSubscription = SubscriptionHelper.HasTraineeSubscription();

                        if (tokenExpirationDateInfenrior)
                        {
                            // Login is only attempted when at least one subscription exists;
                            // without one, an empty planning is published straight away.
                            if (SubscriptionHelper.HasSubscriptions())
                            {
                                // The login result is inspected through
                                // dataSubscription.Result.IsOk. The continuation is skipped
                                // entirely if the login task faults, and in that case no
                                // PlanningLoaded message is sent.
                                SubscriptionHelper.Login(null, null, true).ContinueWith((dataSubscription) =>
                                {
                                    // Survey templates are fetched on a detached task whether or
                                    // not the login succeeded, and nothing waits for it.
                                    Task.Run(async () => { await GetSurveyTemplatesInfos(); });

                                    if (dataSubscription.Result.IsOk)
                                    {
                                        // Each captured local (sessions, listTraineeRegVM,
                                        // traineeTasks) is reassigned inside the nested
                                        // continuations before being sent, so the message carries
                                        // the freshly loaded values, not the empty initial lists.
                                        PlanningHelper.LoadPlanning(true).ContinueWith(dataLoadPlanning =>
                                        {
                                            PlanningResult planningResult = dataLoadPlanning.Result;

                                            sessions = planningResult.Sessions;
                                            Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<PlanningRefreshModel>(new PlanningRefreshModel() { ListSessions = sessions, IsRedirectPlanningScreen = false }, MessagingCenterKey.PlanningLoaded.ToString()); });

                                            // Set after the PlanningLoaded message is queued. The
                                            // offline branch checks this key to decide whether a
                                            // first synchronisation ever completed.
                                            Application.Current.Properties[ApplicationProperties.FirstInitDataOK.ToString()] = true;

                                            listTraineeRegVM = planningResult.TraineeRegistrations;
                                            // The registration message is only sent when there is
                                            // at least one registration, so listeners never
                                            // receive a null or empty list on this key.
                                            if (listTraineeRegVM != null && listTraineeRegVM.Count > 0)
                                            {
                                                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<List<TraineeRegistrationViewModel>>(listTraineeRegVM, MessagingCenterKey.TrainneRegistrationLoaded.ToString()); });
                                            }

                                            if (hasTraineeSubscription)
                                            {
                                                // The three planning flags are passed through to
                                                // limit which trainee task kinds are loaded.
                                                // MyTasksLoaded is sent only when this load runs to
                                                // completion.
                                                TraineeTasksHelper.LoadTraineeTasks(planningResult.HasPtrTasks, planningResult.HasAttendance, planningResult.HasAssessment, true).ContinueWith(dataLoadTraineeTasks =>
                                                {
                                                    traineeTasks = dataLoadTraineeTasks.Result;
                                                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<MyTasksViewModel>(traineeTasks, MessagingCenterKey.MyTasksLoaded.ToString()); });
                                                }, TaskContinuationOptions.OnlyOnRanToCompletion);
                                            }
                                        }, TaskContinuationOptions.OnlyOnRanToCompletion);

                                        // Started right after the planning load begins, without
                                        // waiting for it. In LoadDataAsync this is the only path
                                        // that fetches grade sheet infos, and it runs only after a
                                        // successful login.
                                        Task.Run(async () => { await GetGradeSheetGlobalInfos(); });
                                    }
                                    else
                                    {
                                        // A failed login still publishes the (empty) session list
                                        // and marks the first init as done, so listeners waiting
                                        // on PlanningLoaded are not left without a message.
                                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<PlanningRefreshModel>(new PlanningRefreshModel() { ListSessions = sessions, IsRedirectPlanningScreen = false }, MessagingCenterKey.PlanningLoaded.ToString()); });

                                        Application.Current.Properties[ApplicationProperties.FirstInitDataOK.ToString()] = true;
                                    }
                                }, TaskContinuationOptions.OnlyOnRanToCompletion);
                            }
                            else
                            {
                                // Without any subscription the planning is published empty and
                                // FirstInitDataOK is set, so a later offline start will not force
                                // the first-synchronisation page.
                                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<PlanningRefreshModel>(new PlanningRefreshModel() { ListSessions = sessions, IsRedirectPlanningScreen = false }, MessagingCenterKey.PlanningLoaded.ToString()); });

                                Application.Current.Properties[ApplicationProperties.FirstInitDataOK.ToString()] = true;

                                Task.Run(async () => { await GetSurveyTemplatesInfos(); });
                            }
                        }
                        else
                        {
                            // A valid token skips login. Survey templates and planning are loaded
                            // directly, and grade sheet infos are not fetched on this path.
                            Task.Run(async () => { await GetSurveyTemplatesInfos(); });

                            // Mirrors the post-login planning handling above: publish sessions,
                            // mark the first init as done, publish registrations if any, then load
                            // trainee tasks for trainee subscribers.
                            PlanningHelper.LoadPlanning(true).ContinueWith(dataLoadPlanning =>
                            {
                                PlanningResult planningResul = dataLoadPlanning.Result;

                                sessions = planningResul.Sessions;
                                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<PlanningRefreshModel>(new PlanningRefreshModel() { ListSessions = sessions, IsRedirectPlanningScreen = false }, MessagingCenterKey.PlanningLoaded.ToString()); });

                                Application.Current.Properties[ApplicationProperties.FirstInitDataOK.ToString()] = true;

                                listTraineeRegVM = planningResul.TraineeRegistrations;
                                if (listTraineeRegVM != null && listTraineeRegVM.Count > 0)
                                {
                                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<List<TraineeRegistrationViewModel>>(listTraineeRegVM, MessagingCenterKey.TrainneRegistrationLoaded.ToString()); });
                                }

                                if (hasTraineeSubscription)
                                {
                                    TraineeTasksHelper.LoadTraineeTasks(planningResul.HasPtrTasks, planningResul.HasAttendance, planningResul.HasAssessment, true).ContinueWith(dataLoadTraineeTasks =>
                                    {
                                        traineeTasks = dataLoadTraineeTasks.Result;
                                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<MyTasksViewModel>(traineeTasks, MessagingCenterKey.MyTasksLoaded.ToString()); });
                                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
                                }
                            }, TaskContinuationOptions.OnlyOnRanToCompletion);
                        }
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);

                    // The airport sync starts in parallel with the global info chain and does not
                    // depend on it. The stored LastRowVerStr is sent so the request carries the
                    // version of the cached airport data.
                    AirportsModel existingAirport = null;
                    GetAirportsRequestHttpModel getAirportsRequestModel = new GetAirportsRequestHttpModel();

                    if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.Airports.ToString()))
                    {
                        string fileAirportsInfoContent = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.Airports.ToString());
                        existingAirport = JsonConvert.DeserializeObject<AirportsModel>(fileAirportsInfoContent);

                        if (existingAirport != null)
                        {
                            getAirportsRequestModel.LastRowVerStr = existingAirport.LastRowVerStr;
                        }
                    }

                    // Not awaited; errors are reported by GetAirports itself through an alert on
                    // the page.
                    Task.Run(async () => { await GetAirports(page, getAirportsRequestModel, existingAirport); });
                }
                else
                {
                    // S'il n'y a pas internet.
                    List<SessionViewModel> sessionPlanning = PlanningHelper.GetAllSessions();

                    // Offline on a device where no first init ever completed and no sessions are
                    // cached, the user is sent to FirstSynchroPage. Otherwise the cached data is
                    // republished below.
                    if (!Application.Current.Properties.ContainsKey(ApplicationProperties.FirstInitDataOK.ToString()) && sessionPlanning.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(() => { page.Navigation.PushModalAsync(new FirstSynchroPage()); });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The "False" string tells listeners that connectivity is unavailable
                            // before the cached data messages follow.
                            MessagingCenter.Send<string>("False", MessagingCenterKey.NetworkConnectivityChanged.ToString());

                            // A missing SitesInfo file is replaced by "[]", so listeners receive
                            // an empty list rather than null.
                            var fileSitesInfoContent = DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.SitesInfo.ToString()) ? DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.SitesInfo.ToString()) : "[]";
                            var sitesInfo = JsonConvert.DeserializeObject<List<CompanyInfoModel>>(fileSitesInfoContent);
                            MessagingCenter.Send<List<CompanyInfoModel>>(sitesInfo, MessagingCenterKey.RefreshSiteInfo.ToString());
                            MessagingCenter.Send<List<CompanyInfoModel>>(sitesInfo, MessagingCenterKey.InitSubscriptions.ToString());
                            MessagingCenter.Send<PlanningRefreshModel>(new PlanningRefreshModel() { ListSessions = sessionPlanning, IsRedirectPlanningScreen = false }, MessagingCenterKey.PlanningLoaded.ToString());

                            if (SubscriptionHelper.HasTraineeSubscription())
                            {
                                // Trainee tasks come from local storage via GetAllTraineeTasks and
                                // are only sent when a trainee subscription exists, matching the
                                // online path.
                                MessagingCenter.Send<MyTasksViewModel>(TraineeTasksHelper.GetAllTraineeTasks(), MessagingCenterKey.MyTasksLoaded.ToString());
                            }
                        });
                    }
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Posts the site version list to the global info endpoint and, on a Success response,
        /// merges the returned companies into the cached list via StoreGlobaInfo. HTTP errors,
        /// non-success responses and exceptions all end in the same alert on the given page.
        /// Timeout-type exceptions get exactly one retry, controlled by isFirstTry.
        /// </summary>
        private static async Task GetGlobalInfo(Page page, GlobalInfoRequestHttpModel globalInfoRequestModel, List<CompanyInfoModel> listExistingCompanyInfo, bool isFirstTry = true)
        {
            try
            {
                // A new client with the native handler is created per call and disposed when the
                // call ends. The 300-second timeout is what makes a slow response surface as
                // TaskCanceledException, which is then retried.
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    if (globalInfoRequestModel == null)
                    {
                        globalInfoRequestModel = new GlobalInfoRequestHttpModel();
                    }

                    // A fixed company code is set on every request, overwriting any value on a
                    // passed-in model.
                    globalInfoRequestModel.Company = "AIB";

                    // Provide a request data to the endpoint.
                    string jsonRequestData = JsonConvert.SerializeObject(new {Model = globalInfoRequestModel});
                    // The model is wrapped in an anonymous object, so the JSON body looks like
                    // {"Model": {...}}. It is sent with the "text/json" content type.
                    HttpResponseMessage result = await client.PostAsync(BackendHelper.UrlWebServiceGetGlobalInfo,
                        new StringContent(jsonRequestData, Encoding.UTF8, "text/json"));

                    if (result.IsSuccessStatusCode)
                    {
                        string resultContent = await result.Content.ReadAsStringAsync();

                        MctResponseHttpModel<List<CompanyInfoModel>> response = JsonConvert.DeserializeObject<MctResponseHttpModel<List<CompanyInfoModel>>>(resultContent);

                        // Only the response type decides success. A Success response is passed to
                        // StoreGlobaInfo as is, so exceptions thrown there (for example invalid
                        // Base64 in a site file) land in the catch below.
                        if (response.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            StoreGlobaInfo(page, response.Data, listExistingCompanyInfo);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => { await page.DisplayAlert("global information", "An error occured while trying to load global information.", "Cancel"); });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () => { await page.DisplayAlert("global information", "An error occured while trying to load global information.", "Cancel"); });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                // HttpClient timeouts surface as TaskCanceledException, and the Java.Net socket
                // timeout is caught as well. Example: the first call times out, waits 0.4 s, then
                // calls itself with isFirstTry false; if that retry also times out, the check
                // fails and the alert is shown. Any other exception type shows the alert at once
                // without retrying.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        await GetGlobalInfo(page, globalInfoRequestModel, listExistingCompanyInfo, false);
                        return;
                    }
                }

                Device.BeginInvokeOnMainThread(async () => { await page.DisplayAlert("global information", "An error occured while trying to load global information.", "Cancel"); });
            }
        }

        /// <summary>
        /// Downloads the grade sheet reference data with a GET request authenticated by the stored
        /// token and saves it through StoreGradeSheetGlobalInfos. Failures are reported as an
        /// ApplicationMessage string rather than a page alert, since no page is passed in.
        /// </summary>
        public static async Task GetGradeSheetGlobalInfos(bool isFirstTry = true)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    // Lecture du token.
                    var token = "";

                    // If no token is stored, the header is still added with an empty value.
                    if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                    {
                        token = Application.Current.Properties[ApplicationProperties.Token.ToString()].ToString();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Get, BackendHelper.UrlWebServiceGetGradeSheetGlobalInfos);
                    request.Headers.Add(BackendHelper.TokenAuthent, token);

                    var result = await client.SendAsync(request);

                    if (result.IsSuccessStatusCode)
                    {
                        string responseContent = await result.Content.ReadAsStringAsync();

                        var response = JsonConvert.DeserializeObject<MctResponseHttpModel<GradeSheetGlobalInfosModel>>(responseContent);

                        // A Success response whose Data is null or has no topics is silently
                        // ignored by StoreGradeSheetGlobalInfos, leaving the previous file in
                        // place.
                        if (response.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            StoreGradeSheetGlobalInfos(response.Data);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send<string>("An error occured while trying to get grade sheet infos.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("An error occured while trying to get grade sheet infos.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                // Same single-retry rule as GetGlobalInfo: one 0.4 s delayed retry on timeout-type
                // exceptions, then an error message on the second failure or on any other
                // exception.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        await GetGradeSheetGlobalInfos(false);
                        return;
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured while trying to get grade sheet infos.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Same structure as GetGradeSheetGlobalInfos but for survey templates: a
        /// token-authenticated GET, a single retry on timeouts, and failures reported as an
        /// ApplicationMessage.
        /// </summary>
        public static async Task GetSurveyTemplatesInfos(bool isFirstTry = true)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    // Lecture du token.
                    var token = "";

                    if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                    {
                        token = Application.Current.Properties[ApplicationProperties.Token.ToString()].ToString();
                    }

                    var request = new HttpRequestMessage(HttpMethod.Get, BackendHelper.UrlWebServiceGetSurveyTemplates);
                    request.Headers.Add(BackendHelper.TokenAuthent, token);

                    var result = await client.SendAsync(request);

                    if (result.IsSuccessStatusCode)
                    {
                        string responseContent = await result.Content.ReadAsStringAsync();

                        var response = JsonConvert.DeserializeObject<MctResponseHttpModel<GetSurveyTemplates>>(responseContent);

                        // A Success response is persisted only when it contains at least one
                        // template (see StoreSurveyTemplates); otherwise the previous file is
                        // kept.
                        if (response.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            StoreSurveyTemplates(response.Data);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send<string>("An error occured while trying to get survey templates infos.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("An error occured while trying to get survey templates infos.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                if (ex is TaskCanceledException || ex is TimeoutException || ex is SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        await GetSurveyTemplatesInfos(false);
                        return;
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured while trying to get survey templates infos.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Posts the cached airport version to the airports endpoint and merges the reply into the
        /// cached list via StoreAirports. Errors raise an "Airports" alert on the page, with the
        /// same one-time 0.4 s retry on timeouts as the other fetchers.
        /// </summary>
        private static async Task GetAirports(Page page, GetAirportsRequestHttpModel getAirportsRequestModel, AirportsModel existingAirports, bool isFirstTry = true)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    if (getAirportsRequestModel == null)
                    {
                        getAirportsRequestModel = new GetAirportsRequestHttpModel();
                    }

                    // Provide a request data to the endpoint.
                    string jsonRequestData = JsonConvert.SerializeObject(new { Model = getAirportsRequestModel });
                    // Like the global info request, the body is {"Model": {...}} sent as
                    // "text/json".
                    HttpResponseMessage result = await client.PostAsync(BackendHelper.UrlWebServiceGetAirports, new StringContent(jsonRequestData, Encoding.UTF8, "text/json"));

                    if (result.IsSuccessStatusCode)
                    {
                        string resultContent = await result.Content.ReadAsStringAsync();

                        MctResponseHttpModel<AirportsModel> response = JsonConvert.DeserializeObject<MctResponseHttpModel<AirportsModel>>(resultContent);

                        if (response.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            StoreAirports(response.Data, existingAirports);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => { await page.DisplayAlert("Airports", "An error occured while trying to load airports.", "Cancel"); });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () => { await page.DisplayAlert("Airports", "An error occured while trying to load airports.", "Cancel"); });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                if (ex is TaskCanceledException || ex is TimeoutException || ex is SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        await GetAirports(page, getAirportsRequestModel, existingAirports, false);
                        return;
                    }
                }

                Device.BeginInvokeOnMainThread(async () => { await page.DisplayAlert("Airports", "An error occured while trying to load airports.", "Cancel"); });
            }
        }

        /// <summary>
        /// Merges an airport reply into the cached airports and rewrites the Airports file. Any
        /// exception during the merge or save is caught and discarded, so the caller sees no
        /// failure.
        /// </summary>
        private static void StoreAirports(AirportsModel newAirports, AirportsModel existingAirports)
        {
            try
            {
                // An empty or missing reply leaves the file untouched, even if the cached list is
                // also empty.
                if (newAirports == null || newAirports.Airports == null || newAirports.Airports.Count == 0)
                {
                    return;
                }

                // With no usable cache, the reply replaces it entirely, including its
                // LastRowVerStr.
                if (existingAirports == null || existingAirports.Airports == null || existingAirports.Airports.Count == 0)
                {
                    existingAirports = newAirports;
                }
                else if (existingAirports.LastRowVerStr != newAirports.LastRowVerStr)
                {
                    // Only when the version strings differ are entries merged. With equal
                    // versions, the existing data is rewritten unchanged below.
                    existingAirports.LastRowVerStr = newAirports.LastRowVerStr;

                    foreach (AirportInfo airportInfo in newAirports.Airports)
                    {
                        // Entries are matched by Code using the last match. Example: cache [A, B]
                        // with reply [B', C] becomes [A, B', C]; B is replaced in place and C is
                        // appended.
                        AirportInfo airportToEdit = existingAirports.Airports.FindLast(o => o.Code == airportInfo.Code);

                        if (airportToEdit == null)
                        {
                            existingAirports.Airports.Add(airportInfo);
                        }
                        else
                        {
                            // LastIndexOf finds the same element that FindLast returned, so the
                            // replacement keeps its list position.
                            existingAirports.Airports[existingAirports.Airports.LastIndexOf(airportToEdit)] = airportInfo;
                        }
                    }
                }

                // Reached in all three cases above; the saved JSON is also what LoadDataAsync
                // reads back for the next LastRowVerStr.
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.Airports.ToString(), JsonConvert.SerializeObject(existingAirports));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Persists survey templates only when at least one template is present; a null or empty
        /// reply keeps the previous file. Exceptions are caught and discarded.
        /// </summary>
        private static void StoreSurveyTemplates(GetSurveyTemplates getSurveyTemplates)
        {
            try
            {
                if (getSurveyTemplates == null || getSurveyTemplates.SurveyTemplates == null || getSurveyTemplates.SurveyTemplates.Count == 0)
                {
                    return;
                }

                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.SurveyTemplates.ToString(), JsonConvert.SerializeObject(new GetSurveyTemplates()));
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.SurveyTemplates.ToString(), JsonConvert.SerializeObject(getSurveyTemplates));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Persists grade sheet infos only when at least one topic is present; a null or empty
        /// reply keeps the previous file. Exceptions are caught and discarded.
        /// </summary>
        private static void StoreGradeSheetGlobalInfos(GradeSheetGlobalInfosModel gradeSheetGlobalInfos)
        {
            try
            {
                if (gradeSheetGlobalInfos == null || gradeSheetGlobalInfos.Topics == null || gradeSheetGlobalInfos.Topics.Count == 0)
                {
                    return;
                }

                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.GradeSheetGlobalInfos.ToString(), JsonConvert.SerializeObject(new GradeSheetGlobalInfosModel()));
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.GradeSheetGlobalInfos.ToString(), JsonConvert.SerializeObject(gradeSheetGlobalInfos));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Merges the fetched companies into the cached list, saves the result to SitesInfo and
        /// broadcasts it. It also applies app-wide settings taken from the first company: the
        /// version check, the Qualtrics flag and, outside iOS, notification hub registration.
        /// </summary>
        private static void StoreGlobaInfo(Page page, List<CompanyInfoModel> listCompanyInfo, List<CompanyInfoModel> listExistingCompanyInfo)
        {
            // Runs first so that each incoming site's PDF and photo are written to files and their
            // Base64 strings cleared before the sites are merged and serialized into SitesInfo.
            StoreSiteFiles(page, listCompanyInfo);

            // With no cache, the fetched list is stored as is. The 180 default below is applied
            // only in the merge branch, so a zero NewsTimeframe on first load is kept as zero.
            if (listExistingCompanyInfo == null || listExistingCompanyInfo.Count == 0)
            {
                listExistingCompanyInfo = listCompanyInfo;
            }
            else
            {
                foreach (CompanyInfoModel company in listCompanyInfo)
                {
                    // Companies are matched by Code, using the last match in the cache.
                    CompanyInfoModel existingCompany = listExistingCompanyInfo.FindLast(o => o.Code == company.Code);

                    // A zero NewsTimeframe is replaced by 180 before it is copied onto an existing
                    // company or appended as a new one.
                    if (company.NewsTimeframe == 0)
                    {
                        company.NewsTimeframe = 180;
                    }

                    if (existingCompany == null)
                    {
                        listExistingCompanyInfo.Add(company);
                    }
                    else
                    {
                        // Only these settings are copied onto the cached company; the training
                        // centers are merged separately below.
                        existingCompany.NewsUrl = company.NewsUrl;
                        existingCompany.NewsTimeframe = company.NewsTimeframe;
                        existingCompany.FeedbackStartDayCourse = company.FeedbackStartDayCourse;
                        existingCompany.FeedbackEndDayCourse = company.FeedbackEndDayCourse;
                        existingCompany.FeedbackUrl = company.FeedbackUrl;
                        existingCompany.HubServiceUrl = company.HubServiceUrl;
                        existingCompany.HubServiceKey = company.HubServiceKey;
                        existingCompany.MobileAppCompatibilities = company.MobileAppCompatibilities;
                        existingCompany.EnableQualtricsFeedbackForm = company.EnableQualtricsFeedbackForm;

                        foreach (TrainingCenterViewModel tc in company.TrainingCenters)
                        {
                            TrainingCenterViewModel existingTc = existingCompany.TrainingCenters.FindLast(o => o.Code == tc.Code);

                            // A cached center with a null Sites list is handled like a missing
                            // center: the incoming center is appended rather than merged.
                            if (existingTc != null && existingTc.Sites != null)
                            {
                                existingTc.Code = tc.Code;
                                existingTc.CompanyCode = tc.CompanyCode;
                                existingTc.IsActive = tc.IsActive;
                                existingTc.Name = tc.Name;

                                foreach (SiteViewModel site in tc.Sites)
                                {
                                    // Sites are matched by Id, using the first match. Example:
                                    // cached sites [1, 2] with incoming [2', 3] become [1, 2', 3].
                                    // A matched site is replaced by the whole incoming object, not
                                    // updated field by field.
                                    var existingSite = existingTc.Sites.FirstOrDefault(o => o.Id == site.Id);

                                    if (existingSite != null)
                                    {
                                        existingTc.Sites[existingTc.Sites.IndexOf(existingSite)] = site;
                                    }
                                    else
                                    {
                                        existingTc.Sites.Add(site);
                                    }
                                }
                            }
                            else
                            {
                                existingCompany.TrainingCenters.Add(tc);
                            }
                        }
                    }
                }
            }

            // Skipped when both the reply and the cache were empty; in that case nothing is saved
            // and no refresh message is sent.
            if (listExistingCompanyInfo != null && listExistingCompanyInfo.Count > 0)
            {
                // Check if mobile app version is obsolete.
                CompanyInfoModel companyInfo = listExistingCompanyInfo.FirstOrDefault();
                VersionHelper.CurrentAppVersionIsObsolete(listExistingCompanyInfo);

                // Only the first company in the merged list supplies the Qualtrics flag and the
                // hub settings.
                MyFeedbackHelper.SetQualtricsAppParamValue(companyInfo.EnableQualtricsFeedbackForm);

                // On platforms other than iOS, the hub URL and key are pushed to the notification
                // helper on the main thread.
                if (Device.RuntimePlatform != "iOS")
                {
                    // Mise à jour du Hub Service URL et Hub Service Key.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<INotificationHelper>().SetHubServiceUrl(companyInfo.HubServiceUrl);
                        DependencyService.Get<INotificationHelper>().SetHubServiceKey(companyInfo.HubServiceKey);

                        // Registration is skipped only when a DeviceId is stored and the stored
                        // hub URL and key are both non-null and equal to the company's values. Any
                        // missing key or changed value triggers a new Register call.
                        if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.DeviceId.GetStringValue())
                            && Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.HubServiceUrl.GetStringValue())
                            && Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.HubServiceKey.GetStringValue())
                            && Application.Current.Properties[Enums.ApplicationProperties.HubServiceUrl.GetStringValue()] != null
                            && (Application.Current.Properties[Enums.ApplicationProperties.HubServiceUrl.GetStringValue()] as string) == companyInfo.HubServiceUrl
                            && Application.Current.Properties[Enums.ApplicationProperties.HubServiceKey.GetStringValue()] != null
                            && (Application.Current.Properties[Enums.ApplicationProperties.HubServiceKey.GetStringValue()] as string) == companyInfo.HubServiceKey)
                        {
                        }
                        else
                        {
                            Task.Run(() => DependencyService.Get<INotificationHelper>().Register());
                        }
                    });
                }

                // The saved list is the merged one, so later requests send the updated site
                // version numbers.
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.SitesInfo.ToString(), JsonConvert.SerializeObject(listExistingCompanyInfo));
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<List<CompanyInfoModel>>(listExistingCompanyInfo, MessagingCenterKey.RefreshSiteInfo.ToString());
                    MessagingCenter.Send<List<CompanyInfoModel>>(listExistingCompanyInfo, MessagingCenterKey.InitSubscriptions.ToString());
                });
            }
        }
        /// <summary>
        /// Extracts each site's Base64 PDF and photo into separate files and blanks the strings on
        /// the models. An invalid Base64 string throws FormatException, which stops the loop and
        /// propagates to GetGlobalInfo's catch.
        /// </summary>
        private static void StoreSiteFiles(Page page, List<CompanyInfoModel> listCompanyInfo)
        {
            foreach (CompanyInfoModel company in listCompanyInfo)
            {
                foreach (TrainingCenterViewModel trainingCenter in company.TrainingCenters)
                {
                    foreach (SiteViewModel site in trainingCenter.Sites)
                    {
                        // The PDF is saved as "{Id}.pdf" and IsPdf is set to true; a site without
                        // PDF content gets IsPdf false.
                        if (!string.IsNullOrEmpty(site.PdfFile))
                        {
                            site.IsPdf = true;

                            // Stockage du fichier pdf.
                            byte[] bytePdf = System.Convert.FromBase64String(site.PdfFile);
                            DependencyService.Get<IFileHelper>().SaveBytes($"{site.Id}.pdf", bytePdf);
                        }
                        else
                        {
                            site.IsPdf = false;
                        }

                        // The PDF string is blanked in both cases, so the serialized SitesInfo
                        // never carries PDF content.
                        site.PdfFile = "";

                        if (!string.IsNullOrEmpty(site.Photo))
                        {
                            // Stockage de l'image.
                            byte[] byteImage = System.Convert.FromBase64String(site.Photo);
                            // The photo is saved under the bare site Id, with no extension, which
                            // keeps it apart from the "{Id}.pdf" file.
                            DependencyService.Get<IFileHelper>().SaveBytes(site.Id, byteImage);
                        }

                        // Blanked unconditionally, like PdfFile. A site without a photo in this
                        // reply keeps whatever image file an earlier sync already saved.
                        site.Photo = "";
                    }
                }
            }
        }
    }
}
