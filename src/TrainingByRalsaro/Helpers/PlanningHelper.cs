/*
 * Fetches the planning web service and turns its training centres, courses, sessions and flights
 * into view models, which are cached as JSON files through IFileHelper; it then serves and patches
 * those cached lists. LoadPlanning replaces the cached courses and sessions with the full
 * planning, while LoadPlanningByCourse merges one course's data into them. Both first push pending
 * flights, then pass a de-duplicated session list to GradeSheetHelper and AbInitioHelper before
 * saving. The private Format methods do the mapping, resolving trainees and instructors by id or
 * code against the owning training centre's lists. The remaining public methods read the Courses
 * and Sessions files or update single entries in them, leaving any saving to the caller for the
 * two picto methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.Models.TraineeRegistration;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Static helper with no fields; shared state lives in the files named by
    /// Enums.ApplicationFiles and in Application.Current.Properties (Token, LastDateUpdate,
    /// IsDigital). A method that reads and rewrites the Sessions file can therefore overwrite
    /// changes another method made in between.
    /// </summary>
    public class PlanningHelper
    {
        /// <summary>
        /// Fetches the full planning, rebuilds the cached Courses, Sessions and Timeframes files
        /// from it, and returns the displayed sessions, trainee registrations and task flags. When
        /// called with isFirstTry true, a timeout waits 400 ms and calls again with false, so
        /// timeouts are retried once. The token-expired retry also passes false, so a timeout
        /// inside it is not retried. Every exception is caught here, so callers get a
        /// PlanningResult rather than an exception.
        /// </summary>
        public static async Task<PlanningResult> LoadPlanning(bool isFirstTry = true)
        {
            PlanningResult planningResult = new PlanningResult();

            try
            {
                // Without an active subscription no request is sent and an empty result is
                // returned. The cached files are emptied only when there are no subscriptions at
                // all, so a device with inactive subscriptions keeps its last planning.
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    if (!SubscriptionHelper.HasSubscriptions())
                    {
                        DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Courses.ToString(), JsonConvert.SerializeObject(new List<CourseViewModel>()));
                        DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(new List<SessionViewModel>()));
                    }
                    return planningResult;
                }

                // Runs before the request; an exception from it skips the request and lands in the
                // outer catch.
                await AbInitioHelper.SaveFlightToBeSynchronizedToMyTeam();

                // courses and sessions become the cached Courses and Sessions files.
                // sessionsForGetData is the list whose grade sheets and flight data get loaded; it
                // also holds flight sessions with a flight hour record, which are never displayed.
                List<CourseViewModel> courses = new List<CourseViewModel>();
                List<SessionViewModel> sessions = new List<SessionViewModel>();
                List<SessionViewModel> sessionsForGetData = new List<SessionViewModel>();
                // Set once any course has a flight info entry; only then are the per-centre flight
                // global infos fetched.
                bool flightPresenceInPlanning = false;
                List<TraineeRegistrationViewModel> listTraineeRegVM = new List<TraineeRegistrationViewModel>();

                // A new HttpClient on the native handler is created per call and disposed with the
                // block. When the 300 second timeout elapses, HttpClient raises
                // TaskCanceledException, which the outer catch treats as retryable.
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);
                    var requestRnd = new Random();
                    // Leaves the training-centre value empty and sends course id 0, where
                    // LoadPlanningByCourse fills both. NoCache gets a random number from 1 to
                    // 9999, since Next's upper bound is exclusive, so repeated requests use
                    // differing URLs.
                    string requestUrl = string.Format("{0}?{1}=&{2}=0&NoCache={3}", BackendHelper.UrlWebServiceGetPlanning, BackendHelper.TrainingCenterParam, BackendHelper.CourseIdParam, requestRnd.Next(1, 10000));

                    //Context header with token
                    string token = "";
                    // Without a stored token the header is still sent, with an empty value.
                    if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.Token.ToString()))
                        token = Application.Current.Properties[Enums.ApplicationProperties.Token.ToString()].ToString();
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                    requestMessage.Headers.Add(BackendHelper.TokenAuthent, token);

                    #region CallMyTeamWebService
                    HttpResponseMessage response = await client.SendAsync(requestMessage);
                    // A non-success HTTP status only posts a message; the cached files are kept
                    // and the result carries empty session and registration lists.
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();

                        MctResponseHttpModel<PlanningHttpModel> mctResponse = JsonConvert.DeserializeObject<MctResponseHttpModel<PlanningHttpModel>>(jsonString);
                        // The HTTP status can be success while the payload's ResponseType reports
                        // a failure, so both are checked.
                        if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            PlanningHttpModel planning = mctResponse.Data;
                            // The previously cached courses are read only to carry IsFeedbackDone
                            // over to the new ones.
                            List<CourseViewModel> oldCourses = new List<CourseViewModel>();
                            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Courses.ToString()))
                            {
                                string coursesFile = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Courses.ToString());
                                oldCourses = JsonConvert.DeserializeObject<List<CourseViewModel>>(coursesFile).OrderBy(o => o.From).ToList();
                            }

                            foreach (TrainingCenterHttpModel tc in planning.TCs)
                            {
                                foreach (CourseHttpModel courseHttpModel in tc.Courses)
                                {
                                    // FormatCourse sets IsFeedbackDone to false, so only a true
                                    // value from the cache can change it below.
                                    CourseViewModel courseVM = FormatCourse(courseHttpModel, tc, planning.TimeframeSessionLow, planning.TimeframeSessionHigh);

                                    if (oldCourses.Count() > 0)
                                    {
                                        //Set Feedback pending anymway to see the feedback change otherwise keep old value
                                        if (oldCourses.Exists(l => (l.Id == courseVM.Id) && l.IsFeedbackDone))
                                            courseVM.IsFeedbackDone = true;
                                    }

                                    courses.Add(courseVM);

                                    //Get Trainee Registration SubViewModel
                                    if (courseHttpModel.Registration != null)
                                    {
                                        // A registration view model is built only when the
                                        // registered trainee is in the centre's trainee list with
                                        // AdditionalInfo present, because
                                        // FormatTraineeRegistration reads AdditionalInfo directly;
                                        // otherwise the registration is left out of the result.
                                        TraineeHttpModel traineeDetail = tc.Trainees.Where(t => t.Id == courseHttpModel.Registration.TraineeId
                                                                            && t.AdditionalInfo != null
                                                                            ).FirstOrDefault();
                                        if (traineeDetail != null)
                                            listTraineeRegVM.Add(FormatTraineeRegistration(traineeDetail, tc, courseHttpModel));
                                    }

                                    // Displayed sessions are all non-flight sessions plus flight
                                    // sessions without a flight hour record. For the latter,
                                    // IsFlight is cleared on the server model first, so
                                    // FormatSession builds them as plain sessions and the
                                    // pending-change merge below matches them by SessionId rather
                                    // than FlightId.
                                    foreach (SessionHttpModel sessionHttpModel in courseHttpModel.ListOfSessions.Where(s => !s.IsFlight || s.IsFlight && !s.IsFHR))
                                    {
                                        sessionHttpModel.IsFlight = false;
                                        SessionViewModel sessionVM = FormatSession(sessionHttpModel, courseHttpModel, tc);
                                        sessions.Add(sessionVM);
                                    }

                                    // sessions holds entries from every course processed so far,
                                    // so each pass adds earlier courses' entries again; the
                                    // GroupBy after the loops reduces the list to one entry per
                                    // SessionId.
                                    sessionsForGetData.AddRange(sessions);

                                    // Flight sessions with a flight hour record are formatted only
                                    // so their grade sheets and flight data can be loaded; they
                                    // are not added to sessions.
                                    foreach (SessionHttpModel flightHttpModel in courseHttpModel.ListOfSessions.Where(s => s.IsFlight && s.IsFHR))
                                    {
                                        SessionViewModel sessionVM = FormatSession(flightHttpModel, courseHttpModel, tc);
                                        sessionsForGetData.Add(sessionVM);
                                    }

                                    // Each flight info becomes one displayed session built by
                                    // FormatFlightAsSession from all course sessions sharing its
                                    // FlightId.
                                    foreach (FlightInfoHttpModel flightHttpModel in courseHttpModel.FlightInfos.Where(s => s.IsFlight))
                                    {
                                        SessionViewModel sessionVM = FormatFlightAsSession(flightHttpModel, courseHttpModel, tc);
                                        sessions.Add(sessionVM);
                                        flightPresenceInPlanning = true;
                                    }
                                }
                            }

                            //Distinct sessionsForGetData to avoid pulling of the same report multiple times (case of NC flight for problem overnight with 2 mission for same session and flight)
                            sessionsForGetData = sessionsForGetData.GroupBy(o => o.SessionId).Select(o => o.FirstOrDefault()).ToList();

                            // Each follow-up step has its own try block, so a failure is sent to
                            // TrackException and the remaining steps, including saving courses and
                            // sessions, still run.
                            try
                            {
                                // Flight global infos are fetched once per training centre code,
                                // and only when a flight info was found.
                                if (flightPresenceInPlanning && planning.TCs != null && planning.TCs.Count() > 0)
                                {
                                    foreach (TrainingCenterHttpModel trainingCenter in planning.TCs)
                                    {
                                        await AbInitioHelper.GetAndStoreFlightGlobalInfosFromMyTeam(trainingCenter.Code);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                            }

                            try
                            {
                                // The MyTeam ids of all fetched courses are handed to
                                // PurgeGradeSheetLocalStorageFileWithCoursesInPlanning; with no
                                // courses the purge call is skipped.
                                List<int> coursesMyteamId = new List<int>();
                                if (courses != null && courses.Count > 0)
                                    foreach (CourseViewModel courseVM in courses)
                                    {
                                        coursesMyteamId.Add(courseVM.MyTeamId);
                                    }
                                if (coursesMyteamId.Count > 0)
                                    GradeSheetHelper.PurgeGradeSheetLocalStorageFileWithCoursesInPlanning(coursesMyteamId);
                                // Grade sheets are loaded after the purge, for the de-duplicated
                                // list.
                                await GradeSheetHelper.LoadGradeSheets(sessionsForGetData);
                                GradeSheetOldTopicValueModel gradeSheetOldTopicValueModel = GradeSheetHelper.GetGradeSheetOldTopicValue();
                                // When the stored old topic values are non-empty, the
                                // GradeSheetOldTopicValue file is overwritten with a newly
                                // constructed model.
                                if (gradeSheetOldTopicValueModel != null && gradeSheetOldTopicValueModel.OldTopicValues != null && gradeSheetOldTopicValueModel.OldTopicValues.Count > 0)
                                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.GradeSheetOldTopicValue.ToString(),
                                        JsonConvert.SerializeObject(new GradeSheetOldTopicValueModel()));
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                            }

                            try
                            {
                                // Flight data is loaded for the same de-duplicated list, after the
                                // grade sheets.
                                await AbInitioHelper.LoadFlights(sessionsForGetData);
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                            }

                            // For a trainee subscription, one digitalized course is enough to set
                            // IsDigital and send the RefreshMenuMyTasks message. This method never
                            // sets the property back to false.
                            if (SubscriptionHelper.HasTraineeSubscription())
                            {
                                if (courses.Any(o => o.IsDigitalized))
                                {
                                    Application.Current.Properties[Enums.ApplicationProperties.IsDigital.ToString()] = true;
                                    MessagingCenter.Send<string>("", Enums.MessagingCenterKey.RefreshMenuMyTasks.ToString());
                                }
                            }

                            // All six time-frame bounds from the payload are cached in the
                            // Timeframes file.
                            TimeframeModel timeframeModel = new TimeframeModel()
                            {
                                TimeframeBookingHigh = planning.TimeframeBookingHigh,
                                TimeframeBookingLow = planning.TimeframeBookingLow,
                                TimeframeCourseHigh = planning.TimeframeCourseHigh,
                                TimeframeCourseLow = planning.TimeframeCourseLow,
                                TimeframeSessionHigh = planning.TimeframeSessionHigh,
                                TimeframeSessionLow = planning.TimeframeSessionLow
                            };

                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Timeframes.ToString(), JsonConvert.SerializeObject(timeframeModel));
                            // The task flags are copied only from a successful payload; every
                            // other path leaves the PlanningResult defaults.
                            planningResult.HasPtrTasks = planning.HasTask;
                            planningResult.HasAttendance = planning.HasAttendance;
                            planningResult.HasAssessment = planning.HasAssessment;

                            // LastDateUpdate records the local time of this refresh. The Courses
                            // file is then fully replaced by the fetched courses, so a cached
                            // course absent from this planning is dropped.
                            Application.Current.Properties[Enums.ApplicationProperties.LastDateUpdate.ToString()] = DateTime.Now;

                            //Save Courses
                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Courses.ToString(), JsonConvert.SerializeObject(courses));


                            //Save Sessions
                            List<SessionViewModel> localSessions = GetAllSessions();
                            // The current Sessions file is read before it is overwritten, so
                            // sessions whose flight has pending changes can be merged into the new
                            // list.
                            List<SessionViewModel> localSessionsWithPendingChange = localSessions.Where(o => o.Flight.HasPendingChanges).ToList();

                            //Update sessions with localsessions
                            foreach (SessionViewModel session in localSessionsWithPendingChange)
                            {
                                // The local entry's IsFlight decides the key: FlightId for
                                // flights, SessionId otherwise. A pending local session with no
                                // counterpart in the fetched list is not carried over.
                                SessionViewModel sessionToUpdate = sessions.FirstOrDefault(o => (session.IsFlight && o.FlightId == session.FlightId) || (!session.IsFlight && o.SessionId == session.SessionId));
                                if (sessionToUpdate != null)
                                {
                                    // The result of Copy goes back at the fetched entry's index,
                                    // so the order of sessions is kept.
                                    int index = sessions.IndexOf(sessionToUpdate);
                                    sessionToUpdate = sessionToUpdate.Copy(session);
                                    sessions.RemoveAt(index);
                                    sessions.Insert(index, sessionToUpdate);
                                }
                            }

                            // The file is written twice; the second write, holding the merged
                            // list, is what remains.
                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(new List<SessionViewModel>()));
                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(sessions));
                        }
                        else
                        {
                            // On TokenExpired a re-login is attempted. When it succeeds, the whole
                            // load is repeated with isFirstTry false and its result returned. When
                            // it fails, the caches are kept and a result with empty lists is
                            // returned.
                            if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.TokenExpired)
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult.IsOk)
                                {
                                    PlanningResult retryPlanningResult = await LoadPlanning(false);
                                    return retryPlanningResult;
                                }
                            }
                            else
                            {
                                // Any other non-success ResponseType empties the cached courses
                                // and sessions and still stamps LastDateUpdate, instead of keeping
                                // the previous cache.
                                Application.Current.Properties[Enums.ApplicationProperties.LastDateUpdate.ToString()] = DateTime.Now;

                                //Save Courses
                                DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Courses.ToString(), JsonConvert.SerializeObject(new List<CourseViewModel>()));

                                //Save Sessions
                                DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(new List<SessionViewModel>()));
                            }
                        }
                    }
                    else
                    {
                        // Sent from the calling thread, unlike the catch block below, which posts
                        // the same message through Device.BeginInvokeOnMainThread.
                        MessagingCenter.Send<string>("An error occured while trying to get planning.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    }
                    #endregion
                }

                // Reached on every path that neither threw nor returned a retry's result, so these
                // lists may be empty.
                planningResult.Sessions = sessions;
                planningResult.TraineeRegistrations = listTraineeRegVM;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                // Only timeout-type failures are retried: TaskCanceledException, TimeoutException
                // and the Android SocketTimeoutException. Other exceptions, and timeouts on the
                // second try, fall through to the error message.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is Java.Net.SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        // The single retry follows a 400 ms pause, and its result is returned
                        // whether it succeeded or not.
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        PlanningResult retryPlanningResult = await LoadPlanning(false);
                        return retryPlanningResult;
                    }
                }

                // On this path the Sessions and TraineeRegistrations assignments above were
                // skipped, so the returned result lacks the lists built before the failure.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured while trying to get planning.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }

            return planningResult;
        }

        /// <summary>
        /// Fetches the planning for one course of one training centre and merges it into the cached
        /// files instead of replacing them. It returns the freshly formatted displayed sessions,
        /// not the merged cache. Unlike LoadPlanning it has no timeout retry; any exception ends in
        /// an error message and the sessions built so far.
        /// </summary>
        public static async Task<List<SessionViewModel>> LoadPlanningByCourse(string tcCode, int myTeamId)
        {
            List<CourseViewModel> courses = new List<CourseViewModel>();
            List<SessionViewModel> sessionsFromDb = new List<SessionViewModel>();
            List<SessionViewModel> sessionsForGetData = new List<SessionViewModel>();

            try
            {
                // Returns an empty list without touching the cache when no subscription is active.
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    return sessionsFromDb;
                }

                await AbInitioHelper.SaveFlightToBeSynchronizedToMyTeam();


                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);
                    var requestRnd = new Random();
                    // Same request as LoadPlanning, but with tcCode and myTeamId filled in;
                    // NoCache again gets a random value from 1 to 9999.
                    string requestUrl = string.Format("{0}?{1}={2}&{3}={4}&NoCache={5}", BackendHelper.UrlWebServiceGetPlanning,
                        BackendHelper.TrainingCenterParam, tcCode, BackendHelper.CourseIdParam, myTeamId, requestRnd.Next(1, 10000));

                    //Context header with token
                    string token = "";
                    if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.Token.ToString()))
                        token = Application.Current.Properties[Enums.ApplicationProperties.Token.ToString()].ToString();
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                    requestMessage.Headers.Add(BackendHelper.TokenAuthent, token);

                    #region CallMyTeamWebService
                    HttpResponseMessage response = await client.SendAsync(requestMessage);
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();

                        MctResponseHttpModel<PlanningHttpModel> mctResponse = JsonConvert.DeserializeObject<MctResponseHttpModel<PlanningHttpModel>>(jsonString);
                        if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            PlanningHttpModel planning = mctResponse.Data;
                            foreach (TrainingCenterHttpModel tc in planning.TCs)
                            {
                                foreach (CourseHttpModel courseHttpModel in tc.Courses)
                                {
                                    CourseViewModel courseVM = FormatCourse(courseHttpModel, tc, planning.TimeframeSessionLow, planning.TimeframeSessionHigh);
                                    courses.Add(courseVM);

                                    // Same split as in LoadPlanning: plain sessions and flight
                                    // sessions without a flight hour record are displayed with
                                    // IsFlight cleared.
                                    foreach (SessionHttpModel sessionHttpModel in courseHttpModel.ListOfSessions.Where(s => !s.IsFlight || s.IsFlight && !s.IsFHR))
                                    {
                                        sessionHttpModel.IsFlight = false;
                                        SessionViewModel sessionVM = FormatSession(sessionHttpModel, courseHttpModel, tc);
                                        sessionsFromDb.Add(sessionVM);
                                    }

                                    // sessionsFromDb accumulates across courses, so earlier
                                    // entries are added again; the GroupBy below leaves one entry
                                    // per SessionId.
                                    sessionsForGetData.AddRange(sessionsFromDb);

                                    // Flight sessions with a flight hour record serve only
                                    // grade-sheet and flight loading, not display.
                                    foreach (var flightHttpModel in courseHttpModel.ListOfSessions.Where(s => s.IsFlight && s.IsFHR))
                                    {
                                        SessionViewModel sessionVM = FormatSession(flightHttpModel, courseHttpModel, tc);
                                        sessionsForGetData.Add(sessionVM);
                                    }

                                    foreach (var flightHttpModel in courseHttpModel.FlightInfos.Where(s => s.IsFlight))
                                    {
                                        SessionViewModel sessionVM = FormatFlightAsSession(flightHttpModel, courseHttpModel, tc);
                                        sessionsFromDb.Add(sessionVM);
                                    }
                                }
                            }

                            //Distinct sessionsForGetData to avoid pulling of the same report multiple times (case of NC flight for problem overnight with 2 mission for same session and flight)
                            sessionsForGetData = sessionsForGetData.GroupBy(o => o.SessionId).Select(o => o.FirstOrDefault()).ToList();

                            // Unlike LoadPlanning, there is no grade sheet purge and no flight
                            // global infos fetch here; each loading step still tracks and swallows
                            // its own failure.
                            try
                            {
                                await GradeSheetHelper.LoadGradeSheets(sessionsForGetData);
                                GradeSheetOldTopicValueModel gradeSheetOldTopicValueModel = GradeSheetHelper.GetGradeSheetOldTopicValue();
                                if (gradeSheetOldTopicValueModel != null && gradeSheetOldTopicValueModel.OldTopicValues != null && gradeSheetOldTopicValueModel.OldTopicValues.Count > 0)
                                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.GradeSheetOldTopicValue.ToString(),
                                        JsonConvert.SerializeObject(new GradeSheetOldTopicValueModel()));
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                            }


                            try
                            {
                                await AbInitioHelper.LoadFlights(sessionsForGetData);
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                            }

                            #region Save Courses
                            Application.Current.Properties[Enums.ApplicationProperties.LastDateUpdate.ToString()] = DateTime.Now;

                            //Get local courses
                            List<CourseViewModel> localCourses = GetAllCourses();
                            // Cached courses whose composite Id appears among the fetched ones get
                            // IsInTimeFrame set to true. Fetched courses missing from the cache
                            // are not added, because only the cached list is written back.
                            IEnumerable<CourseViewModel> coursesToUpdate = localCourses.Where(o => courses.Select(c => c.Id).Contains(o.Id));

                            foreach (CourseViewModel course in coursesToUpdate)
                            {
                                course.IsInTimeFrame = true;
                            }

                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Courses.ToString(), JsonConvert.SerializeObject(localCourses));
                            #endregion

                            #region Save Sessions

                            //Save Sessions
                            List<SessionViewModel> localSessions = GetAllSessions();

                            // Each fetched session is matched against the cache by FlightId for
                            // flights and by SessionId otherwise, based on the fetched entry's
                            // IsFlight.
                            foreach (SessionViewModel dbSession in sessionsFromDb)
                            {
                                SessionViewModel localSession = localSessions.FirstOrDefault(o => (dbSession.IsFlight && o.FlightId == dbSession.FlightId) || (!dbSession.IsFlight && o.SessionId == dbSession.SessionId));

                                if (localSession != null)
                                {
                                    //Update existing session if there is not pending change
                                    if (localSession.Flight == null || !localSession.Flight.HasPendingChanges)
                                    {
                                        int index = localSessions.IndexOf(localSession);
                                        localSession = localSession.Copy(dbSession);
                                        localSessions.RemoveAt(index);
                                        localSessions.Insert(index, localSession);
                                    }
                                }
                                else
                                {
                                    //Add new session
                                    localSessions.Add(dbSession);
                                }
                            }

                            // Written twice; the second write, holding the merged cache, is what
                            // remains.
                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(new List<SessionViewModel>()));
                            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(localSessions));
                            #endregion
                        }
                        else
                        {
                            // On TokenExpired a successful re-login repeats the whole by-course
                            // load. A failed login returns sessionsFromDb, which is still empty on
                            // this path.
                            if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.TokenExpired)
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult.IsOk)
                                {
                                    List<SessionViewModel> retryPlanningResult = await LoadPlanningByCourse(tcCode, myTeamId);
                                    return retryPlanningResult;
                                }
                            }
                            else
                            {
                                MessagingCenter.Send<string>("An error occured while trying to get course planning. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            }
                        }
                    }
                    else
                    {
                        MessagingCenter.Send<string>("An error occured while trying to get course planning. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                MessagingCenter.Send<string>("An error occured while trying to get course planning. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }


            // Only the fetched sessions are returned; the merged list exists only in the Sessions
            // file.
            return sessionsFromDb;
        }

        /// <summary>
        /// Asks the session-conflicts service about one session and returns its conflict strings.
        /// The list is empty when no subscription is active or the call fails. Both
        /// UnauthorizedAccess and TokenExpired trigger a re-login and a repeated call. A timeout on
        /// the first try is retried once after 400 ms.
        /// </summary>
        public static async Task<List<string>> LoadSessionConflicts(string sessionId, string tc, bool isFirstTry = true)
        {
            List<string> conflicts = new List<string>();

            try
            {
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    return conflicts;
                }

                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    //Context header with token
                    string token = "";
                    if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.Token.ToString()))
                        token = Application.Current.Properties[Enums.ApplicationProperties.Token.ToString()].ToString();

                    string requestUrl = $"{BackendHelper.UrlWebServiceGetSessionConflicts}?tc={tc}&sessionId={sessionId}";

                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                    requestMessage.Headers.Add(BackendHelper.TokenAuthent, token);

                    #region CallMyTeamWebService
                    HttpResponseMessage response = await client.SendAsync(requestMessage);
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();

                        MctResponseHttpModel<SessionConflictsHttpModel> mctResponse = JsonConvert.DeserializeObject<MctResponseHttpModel<SessionConflictsHttpModel>>(jsonString);
                        if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            conflicts = mctResponse.Data.Conflicts;
                        }
                        else
                        {
                            if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.UnauthorizedAccess ||
                            mctResponse.ResponseType == Enums.MctResponseTypeEnum.TokenExpired)
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult != null && loginResult.IsOk)
                                {
                                    // The call after re-login leaves isFirstTry at its default, so
                                    // a timeout inside it can still be retried once.
                                    List<string> retryPlanningResult = await LoadSessionConflicts(sessionId, tc);
                                    return retryPlanningResult;
                                }
                            }
                            else
                            {
                                MessagingCenter.Send<string>("An error occured while trying to get session conflicts.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            }
                        }
                    }
                    else
                    {
                        MessagingCenter.Send<string>("An error occured while trying to get session conflicts.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                if (ex is TaskCanceledException || ex is TimeoutException || ex is Java.Net.SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        List<string> retryPlanningResult = await LoadSessionConflicts(sessionId, tc, false);
                        return retryPlanningResult;
                    }
                }

                // Sent from the calling thread, not marshalled to the main thread as in
                // LoadPlanning.
                MessagingCenter.Send<string>("An error occured while trying to get session conflicts.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }


            return conflicts;
        }

        /// <summary>
        /// Copies the flight-hour-record picto colour of sessionVm onto the matching entry of
        /// localSessions and returns the same list instance; nothing is saved here. Flights are
        /// matched on Flight.SessionId, other sessions on SessionId. A null or empty list, or no
        /// match, returns the list unchanged.
        /// </summary>
        public static List<SessionViewModel> SetFhrPictoColorInSessionLocalData(List<SessionViewModel> localSessions, SessionViewModel sessionVm)
        {
            if (localSessions != null && localSessions.Count > 0)
            {
                SessionViewModel matchingLocalSession = new SessionViewModel();
                if (sessionVm.IsFlight)
                {
                    matchingLocalSession = localSessions.Where(o => o.Flight.SessionId == sessionVm.Flight.SessionId).FirstOrDefault();
                }
                else
                {
                    matchingLocalSession = localSessions.Where(o => o.SessionId == sessionVm.SessionId).FirstOrDefault();
                }

                // The found object is changed in place, so the write-back at its index puts that
                // same object back in its slot.
                int index = localSessions == null ? -1 : localSessions.IndexOf(matchingLocalSession);
                if (matchingLocalSession != null)
                {
                    matchingLocalSession.FlightHourRecordPictoColor = sessionVm.FlightHourRecordPictoColor;
                    if (index > -1)
                        localSessions[index] = matchingLocalSession;
                }
            }
            return localSessions;
        }

        /// <summary>
        /// Works like SetFhrPictoColorInSessionLocalData but for grade-sheet picto colours, and
        /// cascades from the session to its trainees matched by Id and to each trainee's missions
        /// matched by SessionId. Trainees or missions in sessionVm with no local counterpart are
        /// ignored, and local ones absent from sessionVm keep their colour. Returns the same list;
        /// saving is left to the caller.
        /// </summary>
        public static List<SessionViewModel> SetGradeSheetPictoInSessionLocalData(List<SessionViewModel> localSessions, SessionViewModel sessionVm)
        {
            if (localSessions != null && localSessions.Count > 0)
            {
                SessionViewModel matchingLocalSession = new SessionViewModel();
                if (sessionVm.IsFlight)
                {
                    matchingLocalSession = localSessions.Where(o => o.Flight.SessionId == sessionVm.Flight.SessionId).FirstOrDefault();
                }
                else
                {
                    matchingLocalSession = localSessions.Where(o => o.SessionId == sessionVm.SessionId).FirstOrDefault();
                }

                int index = localSessions == null ? -1 : localSessions.IndexOf(matchingLocalSession);
                if (matchingLocalSession != null)
                {
                    matchingLocalSession.GradeSheetPictoColor = sessionVm.GradeSheetPictoColor;

                    //Update trainee
                    List<TraineeViewModel> vmTrainees = sessionVm.Trainees;
                    if (vmTrainees != null && vmTrainees.Count > 0)
                    {
                        foreach (TraineeViewModel trainee in vmTrainees)
                        {
                            TraineeViewModel matchingTrainee = matchingLocalSession.Trainees.Where(o => o.Id == trainee.Id).FirstOrDefault();
                            if (matchingTrainee != null)
                            {
                                //Update trainee mission
                                List<FlightMissionViewModel> vmTraineeMissions = trainee.Missions;
                                if(vmTraineeMissions!=null && vmTraineeMissions.Count > 0)
                                {
                                    foreach (FlightMissionViewModel mission in vmTraineeMissions)
                                    {
                                        // A local mission takes the colour of the sessionVm
                                        // mission for the same session id; the first match wins if
                                        // ids repeat.
                                        FlightMissionViewModel matchingTraineeMission = matchingTrainee.Missions.Where(o => o.SessionId == mission.SessionId).FirstOrDefault();
                                        if(matchingTraineeMission != null)
                                        {
                                            int indexMission = matchingTrainee.Missions.IndexOf(matchingTraineeMission);
                                            if (matchingTraineeMission != null)
                                            {
                                                matchingTraineeMission.GradeSheetPictoColor = mission.GradeSheetPictoColor;
                                            }
                                            if (indexMission > -1)
                                                matchingTrainee.Missions[indexMission] = matchingTraineeMission;
                                        }
                                    }
                                }

                                int indexTrainee = matchingLocalSession.Trainees.IndexOf(matchingTrainee);
                                if (matchingTrainee != null)
                                {
                                    // The trainee's own colour is updated after its missions.
                                    matchingTrainee.GradeSheetPictoColor = trainee.GradeSheetPictoColor;
                                }
                                if (indexTrainee > -1)
                                    matchingLocalSession.Trainees[indexTrainee] = matchingTrainee;
                            }
                        }
                    }

                    if (index > -1)
                        localSessions[index] = matchingLocalSession;
                }
            }

            return localSessions;
        }



        /// <summary>
        /// Maps one server course to a CourseViewModel. Id joins centre code and server id, for
        /// example centre TC1 and id 42 give "TC1_42", the same form FormatSession uses for
        /// CourseId. IsBooking is true only for a value of exactly 1; null gives false.
        /// IsInTimeFrame is a strict overlap test with the session time frame, so a course ending
        /// exactly when the frame starts, or starting exactly when it ends, is outside.
        /// </summary>
        private static CourseViewModel FormatCourse(CourseHttpModel courseHttpModel, TrainingCenterHttpModel tc, DateTime timeframeSessionLow, DateTime timeframeSessionHigh)
        {
            CourseViewModel courseViewModel = new CourseViewModel()
            {
                Id = tc.Code + "_" + courseHttpModel.Id.ToString(),
                MyTeamId = courseHttpModel.Id,
                Code = courseHttpModel.Code,
                TcCode = tc.Code,
                IsBooking = courseHttpModel.IsBooking.HasValue ? courseHttpModel.IsBooking.Value == 1 : false,
                IsNetwork = courseHttpModel.IsNetwork,
                NetworkPartner = courseHttpModel.NetworkPartner,
                CourseType = courseHttpModel.CT,
                CTRev = courseHttpModel.CTRev,
                CourseDomain = courseHttpModel.DomainCode,
                From = courseHttpModel.From,
                To = courseHttpModel.To,
                Location = courseHttpModel.Loc,
                Profile = (Enums.CourseProfile)courseHttpModel.Profile,
                IsInTimeFrame = (courseHttpModel.From < timeframeSessionHigh && courseHttpModel.To > timeframeSessionLow),
                IsFeedbackDone = false,
                IsDigitalized = courseHttpModel.IsDigitalized,
                NbTrainees = courseHttpModel.NbTrainees
            };
            return courseViewModel;
        }
        private static SessionViewModel FormatSession(SessionHttpModel sessionHttpModel, CourseHttpModel course, TrainingCenterHttpModel tc)
        {
            // Id is "code_sessionId" and CourseId "code_courseId". Booking courses show "-" as
            // CourseCode. HasGradeSheet stays false when the session lists no trainees, whatever
            // the server flag says.
            SessionViewModel sessionVm = new SessionViewModel()
            {
                Id = $"{tc.Code}_{sessionHttpModel.Id}",
                SessionId = sessionHttpModel.Id,
                CourseId = tc.Code + "_" + course.Id.ToString(),
                CourseCode = course.IsBooking.HasValue && course.IsBooking.Value == 1 ? "-" : course.Code,
                CourseTypeFamily = course.CTF,
                TraineeSubscription = sessionHttpModel.TraineeSubscription,
                HasGradeSheet = (sessionHttpModel.ListOfTrns != null && sessionHttpModel.ListOfTrns.Count > 0) ? sessionHttpModel.HasGradeSheet : false,
                HasFlightHourRecord = sessionHttpModel.IsFHR,
                IsDigitalized = course.IsDigitalized,
                From = sessionHttpModel.From,
                To = sessionHttpModel.To,
            };

            // For sessions with a flight hour record, From and To are set again with seconds
            // removed, and the FHR picto starts at Normal.
            if (sessionVm.HasFlightHourRecord)
            {
                sessionVm.FlightHourRecordPictoColor = new FhrPictoColor { Color = ColorHelper.Normal };
                sessionVm.From = AbInitioHelper.RemoveSecondsFromDateTime(sessionHttpModel.From);
                sessionVm.To = AbInitioHelper.RemoveSecondsFromDateTime(sessionHttpModel.To);
            }
            // A validated flight hour record marks the flight's FHR as saved in the database and
            // turns its picto to StatusOK.
            if (sessionHttpModel.FHRValidated)
            {
                sessionVm.Flight.FlightHourRecordSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                sessionVm.FlightHourRecordPictoColor.Color = ColorHelper.StatusOK;
            }

            sessionVm.CourseType = course.CT;
            sessionVm.IsBooking = course.IsBooking.HasValue ? course.IsBooking.Value == 1 : false;
            sessionVm.TU = GetFullTeachingUnitString(sessionHttpModel);
            sessionVm.Profile = (Enums.CourseProfile)course.Profile;
            if (sessionHttpModel.Eqps != null)
                sessionVm.Equipments = sessionHttpModel.Eqps.Split(',').ToList();
            sessionVm.Location = course.Loc;
            // DaysOffset is the span between the server's From and To, truncated to whole days.
            // For example, 22:00 on one day to 02:00 two days later is about 1.17 days and gives
            // 1, while a four-hour overnight session gives 0.
            sessionVm.DaysOffset = (int)(sessionHttpModel.To - sessionHttpModel.From).TotalDays;
            sessionVm.Comment = string.IsNullOrEmpty(sessionHttpModel.Remark) ? "" : sessionHttpModel.Remark;
            sessionVm.IsConflict = sessionHttpModel.IsConflict;
            sessionVm.TcCode = tc.Code;
            sessionVm.IsFlight = sessionHttpModel.IsFlight;
            sessionVm.IsRemedial = sessionHttpModel.IsRemedial;
            sessionVm.IsSUP = sessionHttpModel.IsSUP;
            sessionVm.EquipmentConfCode = sessionHttpModel.EquipmentConfCode;
            sessionVm.EquipmentConfAcModel = sessionHttpModel.EquipmentConfAcModel;
            sessionVm.EquipmentConfEngineModel = sessionHttpModel.EquipmentConfEngineModel;
            sessionVm.SystemUnitCode = sessionHttpModel.SystemUnitCode;

            // Without a grade sheet the session gets no picto object; with one, the colour starts
            // at Normal.
            if (sessionVm.HasGradeSheet)
            {
                sessionVm.GradeSheetPictoColor = new GradeSheetPictoColor { Color = ColorHelper.Normal };

                // Any indicator other than "C" or "P" leaves the colour at Normal.
                if (sessionHttpModel.GSIndicator == "C") // Session Cloturée.
                    sessionVm.GradeSheetPictoColor.Color = ColorHelper.StatusOK;
                else if (sessionHttpModel.GSIndicator == "P") // Session Preclotured.
                    sessionVm.GradeSheetPictoColor.Color = ColorHelper.Orange;
            }

            if (sessionHttpModel.ListOfInsts != null)
            {
                // The main instructor is the first whose Role equals "Main", ignoring case.
                var mainInstructor = sessionHttpModel.ListOfInsts.FirstOrDefault(o => o.Role.Equals("Main", StringComparison.OrdinalIgnoreCase));
                if (mainInstructor != null)
                {
                    sessionVm.InstructorCode = mainInstructor.Code;
                }
            }


            if (sessionHttpModel.ListOfTrns != null)
            {
                if (sessionVm.HasGradeSheet && sessionHttpModel.ListOfTrns.Count > 0)
                {
                    // HasInactiveSeats is evaluated only when a grade sheet exists.
                    sessionVm.HasInactiveSeats = sessionHttpModel.ListOfTrns.Any(o => !o.IsSeatActive);
                }
                foreach (TraineeSessionHttpModel traineeHM in sessionHttpModel.ListOfTrns)
                {
                    // Trainees missing from the centre's list are skipped entirely; each customer
                    // is listed once per session.
                    TraineeHttpModel trainee = tc.Trainees.FirstOrDefault(o => o.Id == traineeHM.Id);
                    if (trainee != null)
                    {
                        if (!sessionVm.Customers.Contains(trainee.Cust))
                            sessionVm.Customers.Add(trainee.Cust);

                        TraineeViewModel traineeVm = new TraineeViewModel()
                        {
                            Id = trainee.Id,
                            FirstName = trainee.FN,
                            LastName = trainee.LN,
                            Role = traineeHM.Role,
                            Crew = traineeHM.Crew,
                            Customer = trainee.Cust,
                            HasGradeSheet = sessionVm.HasGradeSheet,
                            GradeSheetStatus = traineeHM.GradeSheetStatus,
                            SessionId = sessionVm.Id,
                            SessionTcCode = sessionVm.TcCode,
                            IsSeatActive = traineeHM.IsSeatActive
                        };

                        if (traineeVm.HasGradeSheet)
                        {
                            traineeVm.GradeSheetPictoColor = new GradeSheetTraineePictoColor()
                            {
                                Color = ColorHelper.Normal
                            };

                            // Any GradeSheetStatus other than 1 or 2 keeps the colour at Normal;
                            // status 2 also forces the seat active.
                            if (traineeVm.GradeSheetStatus == 1) //No-Show et Not-Finished.
                                traineeVm.GradeSheetPictoColor.Color = ColorHelper.Orange;
                            else if (traineeVm.GradeSheetStatus == 2) //OK.
                            {
                                traineeVm.GradeSheetPictoColor.Color = ColorHelper.StatusOK;
                                traineeVm.IsSeatActive = true;
                            }

                        }

                        // A trainee listed twice in ListOfTrns is added once, with the data of its
                        // first occurrence.
                        if (!sessionVm.Trainees.Any(t => t.Id == traineeHM.Id))
                        {
                            sessionVm.Trainees.Add(traineeVm);
                        }
                    }
                }
            }

            // TraineeNumber counts the de-duplicated trainees found in the centre's list, while
            // InstructorNumber below counts every ListOfInsts entry, including ones missing from
            // the centre's instructor list.
            if (sessionHttpModel.ListOfTrns != null)
                sessionVm.TraineeNumber = sessionVm.Trainees.Count;

            if (sessionHttpModel.ListOfInsts != null)
            {
                foreach (InstructorSessionHttpModel instructorHM in sessionHttpModel.ListOfInsts)
                {
                    InstructorHttpModel instructor = tc.Instructors.FirstOrDefault(o => o.Code == instructorHM.Code);
                    if (instructor != null)
                    {
                        InstructorViewModel instructorVm = new InstructorViewModel()
                        {
                            Id = instructor.InstructorId,
                            FirstName = instructor.FN,
                            LastName = instructor.LN,
                            Role = instructorHM.Role,
                            Phone = instructor.Phone,
                            Email = instructor.Mail
                        };

                        sessionVm.Instructors.Add(instructorVm);
                    }
                }
            }
            if (sessionHttpModel.ListOfInsts != null)
                sessionVm.InstructorNumber = sessionHttpModel.ListOfInsts.Count;
            return sessionVm;
        }

        /// <summary>
        /// Builds one displayed session for a flight from its FlightInfo and every course session
        /// carrying the same FlightId. Instructors and trainees are merged across those sessions,
        /// and each trainee gets one mission per teaching unit, as does each instructor on
        /// no-cursus flights. The session's From and To come from the initial times with seconds
        /// removed, while the Flight object holds the actual times.
        /// </summary>
        private static SessionViewModel FormatFlightAsSession(FlightInfoHttpModel flightHttpModel, CourseHttpModel course, TrainingCenterHttpModel tc)
        {
            SessionViewModel sessionVM = new SessionViewModel();
            sessionVM.IsFlight = true;
            sessionVM.IsFlightNoCursus = flightHttpModel.IsNoCursus;
            sessionVM.IsFlightNoCursusWithTraineeMission = flightHttpModel.IsNoCursusWithTraineeMission;
            sessionVM.HasFlightHourRecord = true;
            sessionVM.HasGradeSheet = flightHttpModel.HasGradeSheet;
            sessionVM.TraineeSubscription = flightHttpModel.TraineeSubscription;
            sessionVM.Flight.Comment = flightHttpModel.Comment;

            try
            {
                //Init flight status list
                List<EntityLightViewModel> missionStatusListDistinct = tc.MissionStatus?.GroupBy(o => o.Code).Select(o => o.First()).Select(o => new EntityLightViewModel { Id = o.Id, Code = o.Code, Name = o.Name }).ToList();
                // Mission statuses are de-duplicated by Code, keeping the first of each, and a "-"
                // entry with Id 0 is placed first when any remain. Both variables refer to the
                // same list, so that entry is what missionStatusListDistinct?.FirstOrDefault(o =>
                // o.Id == 0) finds for each mission's SelectedStatus; with no statuses,
                // SelectedStatus is null.
                List<EntityLightViewModel> missionStatusList = missionStatusListDistinct;
                if (missionStatusList != null && missionStatusList.Count > 0)
                    missionStatusList.Insert(0, new EntityLightViewModel { Id = 0, Code = "-", Name = "-" });

                sessionVM.FlightId = flightHttpModel.FlightId;
                sessionVM.TcCode = tc.Code;

                if (course.ListOfSessions != null && course.ListOfSessions.Count > 0)
                {
                    foreach (SessionHttpModel session in course.ListOfSessions)
                    {
                        // HasGradeSheet becomes true when any course session linked to this flight
                        // has a grade sheet; the FlightInfo value can only be raised here, not
                        // lowered.
                        if (session.FlightId == sessionVM.FlightId && session.HasGradeSheet)
                        {
                            sessionVM.HasGradeSheet = session.HasGradeSheet;
                            break;
                        }
                    }
                }
                // Unlike FormatSession, a flight always gets a grade-sheet picto object, even
                // without a grade sheet.
                sessionVM.GradeSheetPictoColor = new GradeSheetPictoColor { Color = ColorHelper.Normal };
                if (flightHttpModel.GSIndicator == "C") // Session Clotured.
                    sessionVM.GradeSheetPictoColor.Color = ColorHelper.StatusOK;
                else if (flightHttpModel.GSIndicator == "P") // Session Preclotured.
                    sessionVM.GradeSheetPictoColor.Color = ColorHelper.Orange;

                sessionVM.FlightHourRecordPictoColor = new FhrPictoColor { Color = ColorHelper.Normal };
                sessionVM.CourseId = tc.Code + "_" + course.Id.ToString();
                sessionVM.CourseCode = course.Code;
                sessionVM.CourseType = course.CT;
                sessionVM.CourseTypeFamily = course.CTF;
                sessionVM.IsBooking = course.IsBooking.HasValue ? course.IsBooking.Value == 1 : false;
                sessionVM.From = AbInitioHelper.RemoveSecondsFromDateTime(flightHttpModel.InitialDatetimeStart);
                sessionVM.To = AbInitioHelper.RemoveSecondsFromDateTime(flightHttpModel.InitialDatetimeEnd);

                sessionVM.Flight.Id = sessionVM.FlightId;
                sessionVM.Flight.IsFlight = sessionVM.IsFlight;
                sessionVM.Flight.DateTimeStart = AbInitioHelper.RemoveSecondsFromDateTime(flightHttpModel.DatetimeStart);
                sessionVM.Flight.DateTimeEnd = AbInitioHelper.RemoveSecondsFromDateTime(flightHttpModel.DatetimeEnd);
                // A start or end time that differs from its initial value gets the SavedInDatabase
                // status.
                if (flightHttpModel.InitialDatetimeStart != flightHttpModel.DatetimeStart)
                    sessionVM.Flight.BlockOffSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                if (flightHttpModel.InitialDatetimeEnd != flightHttpModel.DatetimeEnd)
                    sessionVM.Flight.BlockOnSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                if (flightHttpModel.IsValidated)
                {
                    sessionVM.Flight.FlightHourRecordSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                    sessionVM.FlightHourRecordPictoColor.Color = ColorHelper.StatusOK;
                    sessionVM.Flight.Validate = true;
                }
                sessionVM.IsFlightCancelled = flightHttpModel.IsFlightCancelled;
                sessionVM.Flight.IsFlightPlanned = flightHttpModel.IsFlightPlanned;
                sessionVM.Flight.IsFlightStarted = flightHttpModel.IsFlightStarted;
                sessionVM.Flight.IsFlightLanded = flightHttpModel.IsFlightLanded;

                // Validated flights, and every flight while the app version is obsolete, are not
                // editable.
                if (flightHttpModel.IsValidated || Services.VersionHelper.IsObsoleteVersion)
                    sessionVM.Flight.IsEditable = false;
                else
                    sessionVM.Flight.IsEditable = true;

                sessionVM.Profile = (Enums.CourseProfile)course.Profile;
                if (flightHttpModel.Eqp != null)
                {
                    sessionVM.Equipments = flightHttpModel.Eqp.Split(',').ToList();
                    sessionVM.Flight.PhysicalResourceCode = flightHttpModel.Eqp;
                }
                // SingleMultiEngine is set only when the aircraft types of all matching equipments
                // agree. For example, two types both reporting X give X, while X and Y leave it
                // unassigned.
                if (sessionVM.Equipments != null && sessionVM.Equipments.Count > 0)
                {
                    if (tc.Equipments != null && tc.Equipments.Count > 0)
                    {
                        List<EquipmentHttpModel> equipments = tc.Equipments.Where(o => sessionVM.Equipments.Contains(o.Code)).ToList();
                        List<AircraftTypeHttpModel> aircraftTypes = new List<AircraftTypeHttpModel>();
                        foreach (EquipmentHttpModel equipment in equipments)
                        {
                            aircraftTypes.AddRange(equipment.AircraftTypes);
                        }

                        var singleMultiEngines = aircraftTypes.Select(o => o.SingleMultiEngine).Distinct();
                        if (singleMultiEngines.Count() == 1)
                            sessionVM.SingleMultiEngine = singleMultiEngines.FirstOrDefault();
                    }
                }
                sessionVM.Location = course.Loc;
                // DaysOffset uses the initial times, truncated to whole days.
                sessionVM.DaysOffset = (int)(flightHttpModel.InitialDatetimeEnd - flightHttpModel.InitialDatetimeStart).TotalDays;
                sessionVM.Promo = flightHttpModel.Promo;
                sessionVM.AirportFrom = new AirportViewModel
                {
                    Code = flightHttpModel.AirportFrom
                };
                sessionVM.AirportTo = new AirportViewModel
                {
                    Code = flightHttpModel.AirportTo
                };
                // Vias stays null when the flight has none; otherwise each comma-separated code
                // becomes one airport.
                sessionVM.Vias = flightHttpModel.Vias?.Split(",").Select(f => new AirportViewModel() { Code = f }).ToList();

                //Init Session
                List<SessionHttpModel> sessions = course.ListOfSessions.OrderBy(o => o.Id).Where(s => s.FlightId == flightHttpModel.FlightId).ToList();
                // Linked sessions are sorted by Id, so Flight.SessionId is the lowest linked
                // session id, or 0 when none is linked.
                sessionVM.Flight.SessionId = sessions.FirstOrDefault() != null ? sessions.FirstOrDefault().Id : 0;
                sessionVM.Flight.SingleMultiEngine = sessionVM.SingleMultiEngine;

                foreach (SessionHttpModel session in sessions)
                {
                    #region Instructors
                    if (session.ListOfInsts != null)
                    {
                        foreach (InstructorSessionHttpModel instructor in session.ListOfInsts)
                        {
                            // Instructors are merged by Code across linked sessions; the Role
                            // comes from the first session listing them.
                            if (!sessionVM.Instructors.Any(i => i.Code == instructor.Code))
                            {
                                InstructorHttpModel instructorHM = tc.Instructors.FirstOrDefault(o => o.Code == instructor.Code);
                                if (instructorHM != null)
                                {
                                    InstructorViewModel instructorVm = new InstructorViewModel()
                                    {
                                        Id = instructorHM.InstructorId,
                                        Code = instructorHM.Code,
                                        FirstName = instructorHM.FN,
                                        LastName = instructorHM.LN,
                                        Role = instructor.Role,
                                        Phone = instructorHM.Phone,
                                        Email = instructorHM.Mail
                                    };

                                    sessionVM.Instructors.Add(instructorVm);
                                }

                            }
                        }
                    }
                    #endregion

                    foreach (TraineeSessionHttpModel trainee in session.ListOfTrns ?? Enumerable.Empty<TraineeSessionHttpModel>())
                    {
                        TraineeHttpModel traineeHM = tc.Trainees.FirstOrDefault(o => o.Id == trainee.Id);
                        if (traineeHM != null)
                        {
                            if (!sessionVM.Customers.Contains(traineeHM.Cust))
                                sessionVM.Customers.Add(traineeHM.Cust);

                            // Trainees are merged by Id. SessionId points, in "code_sessionId"
                            // form, to the first linked session listing the trainee.
                            if (!sessionVM.Trainees.Any(t => t.Id == trainee.Id))
                            {
                                TraineeViewModel traineeVm = new TraineeViewModel()
                                {
                                    Id = traineeHM.Id,
                                    FirstName = traineeHM.FN,
                                    LastName = traineeHM.LN,
                                    Role = trainee.Role,
                                    Crew = trainee.Crew,
                                    Customer = traineeHM.Cust,
                                    HasGradeSheet = session.HasGradeSheet,
                                    GradeSheetStatus = trainee.GradeSheetStatus,
                                    SessionId = $"{sessionVM.TcCode}_{session.Id}",
                                    SessionTcCode = sessionVM.TcCode,
                                    IsSeatActive = trainee.IsSeatActive,
                                };

                                sessionVM.Trainees.Add(traineeVm);
                            }
                        }
                    }
                }//Init Mission
                foreach (TraineeViewModel trainee in sessionVM.Trainees)
                {
                    List<SessionHttpModel> traineeSessions = new List<SessionHttpModel>();
                    // A trainee's sessions are grouped by teaching unit and one is kept per unit:
                    // the session with MissionStatusId 3 if present, otherwise the one with the
                    // highest Id. For example, unit T1 with sessions 10 and 12 keeps 12, unless 10
                    // has status 3. A unit whose highest Id is 0 or less adds nothing.
                    IEnumerable<IGrouping<string, SessionHttpModel>> teachingUnits = sessions.Where(s => s.ListOfTrns != null && s.ListOfTrns.Any(t => t.Id == trainee.Id)).GroupBy(p => p.TU);
                    foreach (IGrouping<string, SessionHttpModel> teachingUnit in teachingUnits)
                    {
                        SessionHttpModel sessionToKeep = new SessionHttpModel();
                        //Get CRS session
                        sessionToKeep = teachingUnit.FirstOrDefault(p => p.MissionStatusId == 3);
                        if (sessionToKeep != null)
                        {
                            traineeSessions.Add(sessionToKeep);
                            continue;
                        }
                        int maxSessionId = teachingUnit.Max(o => o.Id);
                        if (maxSessionId > 0)
                        {
                            //Get session with higher Id.
                            sessionToKeep = teachingUnit.FirstOrDefault(p => p.Id == maxSessionId);
                            traineeSessions.Add(sessionToKeep);
                        }

                    }
                    // Missions are created in ascending session id order, each with a new
                    // InternalParentId.
                    traineeSessions = traineeSessions.OrderBy(o => o.Id).ToList();
                    foreach (SessionHttpModel currentSession in traineeSessions)
                    {
                        trainee.Missions.Add(new FlightMissionViewModel
                        {
                            InternalParentId = Guid.NewGuid(),
                            SessionId = currentSession.Id,
                            TraineeId = trainee.Id,
                            TeachingUnit = GetFullTeachingUnitString(currentSession),
                            HasGradeSheet = currentSession.HasGradeSheet,
                            GradeSheetStatus = currentSession.GradeSheetStatus,
                            GradeSheetIsVisible = currentSession.HasGradeSheet,
                            SelectedStatus = missionStatusListDistinct?.FirstOrDefault(o => o.Id == 0),
                            FromDate = AbInitioHelper.RemoveSecondsFromDateTime(currentSession.From),
                            ToDate = AbInitioHelper.RemoveSecondsFromDateTime(currentSession.To),
                            AllStatusMissions = missionStatusList,
                            IsMissionPax = currentSession.TU == "PAX"
                        });
                    }
                }

                // Instructor missions are built only for no-cursus flights, and only from sessions
                // where the instructor holds role TRN, ignoring case.
                if (flightHttpModel.IsNoCursus)
                {

                    //Init for instructor
                    foreach (InstructorViewModel instructor in sessionVM.Instructors)
                    {
                        // Sorting by descending Id before grouping makes each teaching unit keep
                        // its highest session id; unlike for trainees, MissionStatusId is not
                        // considered. The kept sessions are then ordered by ascending Id.
                        IOrderedEnumerable<SessionHttpModel> instructorSessions = sessions.Where(s => s.ListOfInsts != null && s.ListOfInsts.Any(t => t.Code == instructor.Code && t.Role.Equals("TRN", StringComparison.OrdinalIgnoreCase)))
                                                                                      .OrderByDescending(o => o.Id)
                                                                                      .GroupBy(p => p.TU)
                                                                                      .Select(o => o.FirstOrDefault())
                                                                                      .OrderBy(f => f.Id);
                        foreach (SessionHttpModel instructorSession in instructorSessions)
                        {
                            instructor.Missions.Add(new FlightMissionViewModel
                            {
                                SessionId = instructorSession.Id,
                                InstructorId = instructor.Id,
                                TeachingUnit = GetFullTeachingUnitString(instructorSession),
                                HasGradeSheet = false,
                                GradeSheetIsVisible = false,
                                SelectedStatus = missionStatusListDistinct?.FirstOrDefault(o => o.Id == 0),
                                FromDate = AbInitioHelper.RemoveSecondsFromDateTime(instructorSession.From),
                                ToDate = AbInitioHelper.RemoveSecondsFromDateTime(instructorSession.To),
                                AllStatusMissions = missionStatusList,
                                IsMissionPax = instructorSession.TU == "PAX"
                            });
                        }
                    }
                }

                // The main instructor and both counts are taken after all linked sessions are
                // merged.
                sessionVM.InstructorCode = sessionVM.Instructors.FirstOrDefault(o => o.Role.Equals("Main", StringComparison.OrdinalIgnoreCase))?.Code;
                sessionVM.InstructorNumber = sessionVM.Instructors.Count;
                sessionVM.TraineeNumber = sessionVM.Trainees.Count;
            }
            catch (Exception)
            {
                throw;
            }

            return sessionVM;
        }

        /// <summary>
        /// Appends " - REM" for remedial sessions, otherwise " - SUP" for SUP ones, so remedial
        /// takes precedence: TU "A1" flagged as both gives "A1 - REM". A null session gives null.
        /// </summary>
        private static string GetFullTeachingUnitString(SessionHttpModel session)
        {
            if (session != null)
            {
                if (session.IsRemedial)
                {
                    return session.TU + " - " + "REM";
                }
                else if (session.IsSUP)
                {
                    return session.TU + " - " + "SUP";
                }
                return session.TU;
            }
            return null;
        }

        /// <summary>
        /// Reads the whole Sessions file; a missing file gives an empty list, while a read or
        /// deserialization error is rethrown to the caller.
        /// </summary>
        public static List<SessionViewModel> GetAllSessions()
        {
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Sessions.ToString()))
            {
                try
                {
                    string sessionsFile = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Sessions.ToString());
                    List<SessionViewModel> sessions = JsonConvert.DeserializeObject<List<SessionViewModel>>(sessionsFile);
                    return sessions;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return new List<SessionViewModel>();
        }

        /// <summary>
        /// Replaces the cached session that matches the given one (by FlightId for flights,
        /// SessionId otherwise) with the result of Copy and saves the file. The updated entry moves
        /// to the end of the list. Nothing is written when the file is missing or no entry matches.
        /// </summary>
        public static void UpdateLocalDataSession(SessionViewModel session)
        {
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Sessions.ToString()))
            {
                List<SessionViewModel> sessions = GetAllSessions();

                SessionViewModel sessionToUpdate = new SessionViewModel();
                if (session.IsFlight)
                {
                    sessionToUpdate = sessions.FirstOrDefault(o => o.FlightId == session.FlightId);
                }
                else
                {
                    sessionToUpdate = sessions.FirstOrDefault(o => o.SessionId == session.SessionId);
                }

                if (sessionToUpdate != null)
                {
                    sessions.Remove(sessionToUpdate);
                    sessionToUpdate = sessionToUpdate.Copy(session);
                    sessions.Add(sessionToUpdate);

                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(new List<SessionViewModel>()));
                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(sessions));
                }
            }
        }
        /// <summary>
        /// Filters on CourseId, which has the "code_courseId" form built by the Format methods, not
        /// the raw MyTeam id.
        /// </summary>
        public static List<SessionViewModel> GetSessionsByCourse(string courseId)
        {
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Sessions.ToString()))
            {
                string sessionsFile = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Sessions.ToString());
                List<SessionViewModel> sessions = JsonConvert.DeserializeObject<List<SessionViewModel>>(sessionsFile).Where(o => o.CourseId == courseId).ToList();
                return sessions;
            }

            return new List<SessionViewModel>();
        }

        /// <summary>
        /// Returns the cached courses sorted by start date, or an empty list when the file is
        /// missing.
        /// </summary>
        public static List<CourseViewModel> GetAllCourses()
        {
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Courses.ToString()))
            {
                string coursesFile = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Courses.ToString());
                return JsonConvert.DeserializeObject<List<CourseViewModel>>(coursesFile).OrderBy(o => o.From).ToList();
            }

            return new List<CourseViewModel>();
        }

        /// <summary>
        /// The filters run on the date-sorted list, so the result stays in start-date order.
        /// </summary>
        public static List<CourseViewModel> GetCoursesWithoutBooking()
        {
            return GetAllCourses().Where(o => !o.IsBooking).ToList();
        }

        public static List<CourseViewModel> GetCoursesDigitalWithoutBooking()
        {
            return GetAllCourses().Where(o => !o.IsBooking && o.IsDigitalized).ToList();
        }

        public static List<CourseViewModel> GetTrainingCenterFromSession(int sessionId)
        {
            return GetAllCourses().Where(o => !o.IsBooking && o.IsDigitalized).ToList();
        }

        /// <summary>
        /// Builds the registration form view model for a trainee on a course. AdditionalInfo and
        /// course.Registration are read without checks; LoadPlanning ensures both are non-null
        /// before calling.
        /// </summary>
        private static TraineeRegistrationViewModel FormatTraineeRegistration(TraineeHttpModel traineeHttpModel, TrainingCenterHttpModel tc, CourseHttpModel course)
        {
            TraineeRegistrationViewModel traineeRegistrationVM = new TraineeRegistrationViewModel();

            traineeRegistrationVM.TraineeId = traineeHttpModel.Id;
            traineeRegistrationVM.TcCode = tc.Code;
            traineeRegistrationVM.CourseId = course.Id;
            traineeRegistrationVM.Company = traineeHttpModel.Cust;
            traineeRegistrationVM.CourseDateEnd = course.To;
            traineeRegistrationVM.CourseDateFrom = course.From;
            traineeRegistrationVM.CourseDomain = course.DomainCode;
            traineeRegistrationVM.CourseLocation = course.Loc;
            traineeRegistrationVM.CourseNumber = course.Code;
            traineeRegistrationVM.CourseType = course.CT;
            traineeRegistrationVM.Crew = course.Registration.Crew;

            // DOB AASDTA-2928
            if (!string.IsNullOrEmpty(traineeHttpModel.AdditionalInfo.DateOfBirthStr))
            {
                // The string form takes precedence and must match yyyy-MM-dd exactly; otherwise
                // ParseExact throws and the whole LoadPlanning call ends in its outer catch.
                traineeRegistrationVM.DateOfBirth = DateTime.ParseExact(
                    s: traineeHttpModel.AdditionalInfo.DateOfBirthStr,
                    format: "yyyy-MM-dd",
                    provider: System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                traineeRegistrationVM.DateOfBirth = traineeHttpModel.AdditionalInfo.DateOfBirth;
            }

            traineeRegistrationVM.TraineeOrganization = traineeHttpModel.AdditionalInfo.TraineeOrganization;
            traineeRegistrationVM.FirstName = traineeHttpModel.FN;
            traineeRegistrationVM.LastName = traineeHttpModel.LN;
            traineeRegistrationVM.BirthCity = traineeHttpModel.AdditionalInfo.BirthCity;

            //Initialize Combo box gender
            traineeRegistrationVM.Gender = new ObservableCollection<EntityLightViewModel>(tc.Genders.OrderBy(g => g.Name).ToList());
            // Each combo gets its own ObservableCollection sorted by Name; the three country
            // combos share the same element objects from tc.Countries. A missing id or code
            // selects a new blank EntityLightViewModel, while one not found in the centre's list
            // selects null.
            if (traineeHttpModel.AdditionalInfo.GenderId == null)
                traineeRegistrationVM.GenderSelected = new EntityLightViewModel();
            else
                traineeRegistrationVM.GenderSelected = tc.Genders.FirstOrDefault(g => g.Id == traineeHttpModel.AdditionalInfo.GenderId);

            traineeRegistrationVM.Email = traineeHttpModel.AdditionalInfo.Email;
            traineeRegistrationVM.PersoPhone = traineeHttpModel.AdditionalInfo.PersoPhone;
            traineeRegistrationVM.Hotel = traineeHttpModel.AdditionalInfo.Hotel;
            traineeRegistrationVM.GroupLeadContact = traineeHttpModel.AdditionalInfo.GroupLeadContact;

            //Initialize Combo box birth country
            traineeRegistrationVM.BirthCountry = new ObservableCollection<EntityLightViewModel>(tc.Countries.OrderBy(c => c.Name).ToList());
            if (string.IsNullOrEmpty(traineeHttpModel.AdditionalInfo.BirthCountryCode))
                traineeRegistrationVM.BirthCountrySelected = new EntityLightViewModel();
            else
                traineeRegistrationVM.BirthCountrySelected = tc.Countries.FirstOrDefault(c => c.Code == traineeHttpModel.AdditionalInfo.BirthCountryCode);

            //Initialize Combo box citizenship country
            traineeRegistrationVM.Citizenship = new ObservableCollection<EntityLightViewModel>(tc.Countries.OrderBy(c => c.Name).ToList());
            if (string.IsNullOrEmpty(traineeHttpModel.AdditionalInfo.CitizenshipCode))
                traineeRegistrationVM.CitizenshipSelected = new EntityLightViewModel();
            else
                traineeRegistrationVM.CitizenshipSelected = tc.Countries.FirstOrDefault(c => c.Code == traineeHttpModel.AdditionalInfo.CitizenshipCode);

            traineeRegistrationVM.PassportNumber = traineeHttpModel.AdditionalInfo.PassportNumber;
            traineeRegistrationVM.VisaNumber = traineeHttpModel.AdditionalInfo.VisaNumber;

            //Initialize Combo box prefix rank
            traineeRegistrationVM.PrefixRank = new ObservableCollection<EntityLightViewModel>(tc.PrefixRanks.OrderBy(c => c.Name).ToList());
            if (traineeHttpModel.AdditionalInfo.PrefixRankId == null)
                traineeRegistrationVM.PrefixRankSelected = new EntityLightViewModel();
            else
                traineeRegistrationVM.PrefixRankSelected = tc.PrefixRanks.FirstOrDefault(c => c.Id == traineeHttpModel.AdditionalInfo.PrefixRankId);

            //Initialize Combo box license nationality
            traineeRegistrationVM.LicenseNationality = new ObservableCollection<EntityLightViewModel>(tc.Countries.OrderBy(c => c.Name).ToList());
            if (string.IsNullOrEmpty(traineeHttpModel.AdditionalInfo.LicenseNationalityCode))
                traineeRegistrationVM.LicenseNationalitySelected = new EntityLightViewModel();
            else
                traineeRegistrationVM.LicenseNationalitySelected = tc.Countries.FirstOrDefault(c => c.Code == traineeHttpModel.AdditionalInfo.LicenseNationalityCode);

            return traineeRegistrationVM;
        }
    }
}
