using System;
using TrainingByRalsaro.Enums;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Backend helpers.
    /// </summary>
    public class BackendHelper
    {
        #region attributs

        /// <summary>
        /// The application environment.
        /// </summary>
        public static Enums.ApplicationEnvironment ApplicationEnvironment;

        /// <summary>
        /// The TokenAuthent param.
        /// </summary>
        public static string TokenAuthent = "tokenAuthent";

        /// <summary>
        /// The CourseId param.
        /// </summary>
        public static string CourseIdParam = "courseid";

        /// <summary>
        /// The MyTrainingCenter param.
        /// </summary>
        public static string TrainingCenterParam = "tc";
        
        /// <summary>
        /// The Session Id param.
        /// </summary>
        public static string SessionIdParam = "sessionId";

        /// <summary>
        /// The Session Ids param.
        /// </summary>
        public static string SessionIdsParam = "sessionIds";

        /// <summary>
        /// The InstructorId param.
        /// </summary>
        public static string InstructorIdParam = "instructorId";

        #endregion

        #region URL services

        /// <summary>
        /// Gets the url base.
        /// </summary>
        /// <value>The url base.</value>
        public static string UrlBase
        {
            get
            {
                var suffix = "MyControlTowerService.svc/rest/";

                switch (ApplicationEnvironment)
                {
                    case ApplicationEnvironment.DEV:
                        { break; }
                    case ApplicationEnvironment.INT:
                    case ApplicationEnvironment.INT2:
                    case ApplicationEnvironment.VAL:
                    case ApplicationEnvironment.MERGE:
                    case ApplicationEnvironment.ISOPROD:
                    case ApplicationEnvironment.PROD:
                    default:
                        {
                            suffix = "ws/" + suffix;
                            break;
                        }
                }

                return UrlMCTBase + suffix;
            }
        }

        public static string UrlMCTWSBase
        {
            get
            {
                // DEV stays empty, giving the bare host. Everything else gets an upper-case "WS/",
                // unlike the lower-case "ws/" used in UrlBase.
                var suffix = string.Empty;
                // for DEV, the WSMCT prefix is not required
                switch (ApplicationEnvironment)
                {
                    case ApplicationEnvironment.DEV:
                    {
                        break;
                    }
                    case ApplicationEnvironment.INT:
                    case ApplicationEnvironment.INT2:
                    case ApplicationEnvironment.VAL:
                    case ApplicationEnvironment.MERGE:
                    case ApplicationEnvironment.ISOPROD:
                    case ApplicationEnvironment.PROD:
                    default:
                    {
                        suffix = "WS/";
                        break;
                    }
                }

                return UrlMCTBase + suffix;
            }
        }

        public static string UrlMCTBase
        {
            get
            {
                // Setting RALSARO_BACKEND_URL replaces the host of the environment.
                string urlSetting = Environment.GetEnvironmentVariable("RALSARO_BACKEND_URL");
                if (!string.IsNullOrEmpty(urlSetting))
                {
                    return urlSetting.EndsWith("/") ? urlSetting : urlSetting + "/";
                }

                switch (ApplicationEnvironment)
                {
                    case ApplicationEnvironment.DEV:
                        return "https://dev-tunnel.example/";
                    case ApplicationEnvironment.INT:
                        return "https://mycontroltower-int.example/";
                    case ApplicationEnvironment.INT2:
                        return "https://mycontroltower-int2.example/";
                    case ApplicationEnvironment.ISOPROD:
                        return "https://mycontroltower-isoprod.example/";
                    case ApplicationEnvironment.PROD:
                        return "https://mycontroltower.example/";
                    case ApplicationEnvironment.MERGE:
                    // MERGE and any unlisted enum value use the val host.
                    default:
                        return "https://mycontroltower-val.example/";
                }
            }
        }

        /// <summary>
        /// Gets the URL webservice echo.
        /// </summary>
        /// <value>The URL webservice echo.</value>
        public static string UrlWebServiceEcho
        {
            get { return string.Format(@"{0}LionelRichie", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice url for planning.
        /// </summary>
        /// <value>The URL web service get planning.</value>
        public static string UrlWebServiceGetPlanning
        {
            get { return string.Format(@"{0}Planning", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice url for todo list.
        /// </summary>
        /// <value>The URL web service get todo list.</value>
        public static string UrlWebServiceGetTodoList
        {
            get { return string.Format(@"{0}GetToDoList", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice url for a trainee tasks history.
        /// </summary>
        /// <value>The URL web service get a trainee tasks history.</value>
        public static string UrlWebServiceGetTraineeTasksHistory
        {
            get { return string.Format(@"{0}GetTraineeTasksHistory", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice url for update todo list.
        /// </summary>
        /// <value>The URL web service update todo list.</value>
        public static string UrlWebServiceUpdateTodoList
        {
            get { return string.Format(@"{0}UpdateToDoList", UrlBase); }
        }

        /// <summary>
        /// Gets the URL login webservice.
        /// </summary>
        /// <value>The URL web service login.</value>
        public static string UrlWebServiceLogin
        {
            get { return string.Format(@"{0}Login", UrlBase); }
        }

        /// <summary>
        /// Gets the  URL web service get global infos.
        /// </summary>
        /// <value>The URL web service get global infos.</value>
        public static string UrlWebServiceGetGlobalInfo
        {
            get { return string.Format(@"{0}GlobalInfo", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice get airports.
        /// </summary>
        /// <value>The URL web service get airports.</value>
        public static string UrlWebServiceGetAirports
        {
            get { return string.Format(@"{0}GetAirports", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice get grade sheet global infos.
        /// </summary>
        /// <value>The URL web service get grade sheet global infos.</value>
        public static string UrlWebServiceGetGradeSheetGlobalInfos
        {
            get { return string.Format(@"{0}GetGradeSheetGlobalInfos", UrlBase); }
        }

        /// <summary>
        /// Gets the URL webservice get session conflicts.
        /// </summary>
        /// <value>The URL web service get session conflicts.</value>
        public static string UrlWebServiceGetSessionConflicts
        {
            get { return string.Format(@"{0}GetSessionConflicts", UrlBase); }
        }

        /// <summary>
        /// Gets the URL API RSS.
        /// </summary>
        /// <value>The URL API RSS.</value>
        public static string UrlApiRss
        {
            // RALSARO_RSS_URL replaces the default feed endpoint only when the variable is set.
            get { return Environment.GetEnvironmentVariable("RALSARO_RSS_URL") ?? "https://api.rss2json.com/v1/api.json"; }
        }

        /// <summary>
        /// Gets the URL web service SetRegistration.
        /// </summary>
        public static string UrlWebServiceSetRegistration
        {
            get
            {
                return $"{UrlBase}{"SaveRegistration"}";
            }
        }

        /// <summary>
        /// Gets the URL web service ResetPIN.
        /// </summary>
        public static string UrlWebServiceResetPIN
        {
            get
            {
                return $"{UrlBase}{"ResetPIN"}";
            }
        }
        #endregion
        
        /// <summary>
        /// Determines whether the webservice is reachable.
        /// </summary>
        /// <returns><c>true</c> if this instance is reachable the specified url; 
        /// otherwise, <c>false</c>.</returns>
        /// <param name="url">URL.</param>
        /// <param name="isFirstTry">If this is a first attempt ?</param>
        /// <param name="refreshIndicator">Send an event to update network connectivity components ?</param>
        public static async System.Threading.Tasks.Task<bool> IsReachable(string url = null, bool isFirstTry = true, bool refreshIndicator = true)
        {
            bool isReachable = false;
            try
            {
                // Null means probe the echo endpoint of the current environment.
                if (url == null)
                {
                    url = BackendHelper.UrlWebServiceEcho;
                }

                //A client configured using the ModernHttpClient
                using (var client = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    //Set the Timeout to 5 Minutes for Netwwork timeouts
                    client.Timeout = System.TimeSpan.FromSeconds(300);
                    using (var response = await client.GetAsync(url))
                    {
                        // A reply with a non-success status counts as unreachable, not only a
                        // transport failure.
                        if (response.IsSuccessStatusCode)
                        {
                            isReachable = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is tracked, including timeouts that are then retried.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                // Only cancellation and timeouts are retried. With the 300 s client timeout, an
                // HttpClient timeout surfaces as TaskCanceledException. Any other exception leaves
                // isReachable false.
                if (ex is System.Threading.Tasks.TaskCanceledException
                    || ex is TimeoutException
                    || ex is Java.Net.SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(0.3));
                        // Retries only once. The retry passes isFirstTry false, and
                        // refreshIndicator falls back to its default of true whatever the caller
                        // asked for. The retry's result is returned directly, so the outer call
                        // sends no second message.
                        return await IsReachable(url, false);
                    }

                }
            }

            if (refreshIndicator)
            {
                // Sent on the main thread so subscribers can update UI directly. The payload is
                // the bool as text ("True" or "False").
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                        MessagingCenter.Send(isReachable.ToString(), Enums.MessagingCenterKey.NetworkConnectivityChanged.ToString());
                });
            }
            return isReachable;
        }

        public static string UrlWebServiceGetGradeSheet
        {
            get { return string.Format(@"{0}GradeSheet", UrlBase); }
        }

        public static string UrlWebServiceSaveGradeSheet
        {
            get { return string.Format(@"{0}SaveGradeSheet", UrlBase); }
        }

        public static string UrlWebServiceGetFlightGlobalInfos
        {
            get { return string.Format(@"{0}Abinitio/GetFlightGlobalInfos", UrlMCTWSBase); }
        }
        
        public static string UrlWebServiceGetFlightHourRecord
        {
            get { return string.Format(@"{0}Abinitio/GetFlights", UrlMCTWSBase); }
        }
        
        public static string UrlWebServiceSaveFlightHourRecords
        {
            get { return string.Format(@"{0}Abinitio/SaveFlightHourRecords", UrlMCTWSBase); }
        }

        public static string UrlWebServiceCreateFlightObjectForSimu
        {
            get { return string.Format(@"{0}Abinitio/CreateFlightObjectForSimu", UrlMCTWSBase); }
        }

        public static string UrlWebServiceSaveFlightBlockOnOff
        {
            get { return string.Format(@"{0}Abinitio/SaveFlightBlockOnOff", UrlMCTWSBase); }
        }

        public static string UrlWebServiceSavePhysicalResourceFhr
        {
            get { return string.Format(@"{0}Abinitio/SavePhysicalResourceFhr", UrlMCTWSBase); }
        }

        public static string UrlWebServiceSaveFlightCancellation
        {
            get { return string.Format(@"{0}Abinitio/SaveFlightCancellation", UrlMCTWSBase); }
        }

        public static string UrlWebServiceSaveMyExportFhr
        {
            get { return string.Format(@"{0}Abinitio/SaveMyExportFhr", UrlMCTWSBase); }
        }

        public static string UrlWebServiceGetPersonalData
        {
            get { return string.Format(@"{0}/GetPersonalData", UrlMCTWSBase); }
        }
        public static string UrlWebServiceGetSurveyTemplates
        {
            get { return string.Format(@"{0}/GetSurveyTemplates", UrlMCTWSBase); }
        }

        // Network available
        public static bool HasNetwork { get; set; }

        /// <summary>
        /// Starts a fire-and-forget loop and returns at once. The token is checked only at the top
        /// of each pass, and the 30 s delay does not observe it. A cancel can therefore take up to
        /// one full pass to take effect.
        /// </summary>
        public static void BackgroundTreatment(System.Threading.CancellationToken token)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                // These flags keep the two sync jobs from overlapping. Each is false only while
                // its save task is in flight.
                bool synchroGradeSheet = true;
                bool synchroFHR_BlockOffBlockOn = true;

                while (true)
                {

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        // The wait comes first, so the first check happens 30 s after the loop
                        // starts.
                        await System.Threading.Tasks.Task.Delay(30000);

                        // Reset first so a failed or faulted check leaves HasNetwork false. The
                        // continuation below runs only on completion. IsReachable already sends
                        // the connectivity message itself, so a completed check posts it twice.
                        HasNetwork = false;

                        //Call la methode pour verifier le reseau
                        await IsReachable(null, true, true).ContinueWith((data) =>
                        {
                            HasNetwork = data.Result;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send(HasNetwork.ToString(), Enums.MessagingCenterKey.NetworkConnectivityChanged.ToString());
                            });
                        },
                          System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);

                        //Call la methode pour pousser chercher les GradeSheet ou les Fhr, Block off, Block On en attente de syncho
                        if (HasNetwork)
                        {
                            // GradeSheet
                            if (synchroGradeSheet)
                            {
                                // si instructeur connecté...
                                Models.SubscriptionModel userInfo = SubscriptionHelper.GetSubscription(Enums.Profile.INS);
                                    
                                // Sync runs only while an instructor subscription exists.
                                // Otherwise the flag stays true and the check repeats next pass.
                                if (userInfo != null)
                                {
                                    // Cleared before the save starts so the next passes skip it
                                    // while it runs. The save is not awaited, so the loop does not
                                    // wait on it.
                                    synchroGradeSheet = false;
                                    GradeSheetHelper.SaveGradeSheetToBeSynchronizedToMyTeam().ContinueWith((data) =>
                                    {
                                        // Runs with TaskContinuationOptions.None, so the flag is
                                        // restored whether the save succeeds, faults or is
                                        // cancelled. Without this, one failure would stop grade
                                        // sheet sync for good.
                                        synchroGradeSheet = true;
                                    },
                                      System.Threading.Tasks.TaskContinuationOptions.None);
                                }
                            }
                            if (synchroFHR_BlockOffBlockOn)
                            {
                                // si instructeur connecté...
                                Models.SubscriptionModel userInfo = SubscriptionHelper.GetSubscription(Enums.Profile.INS);

                                if (userInfo != null)
                                {
                                    synchroFHR_BlockOffBlockOn = false;
                                    AbInitioHelper.SaveFlightToBeSynchronizedToMyTeam().ContinueWith((data) =>
                                    {
                                        // Restored on any outcome, for the same reason as the
                                        // grade sheet flag.
                                        synchroFHR_BlockOffBlockOn = true;
                                    },
                                      System.Threading.Tasks.TaskContinuationOptions.None);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in a pass is logged and the loop keeps going. Only
                        // cancellation ends it.
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                        continue;
                    }
                }
            }).ContinueWith((data) =>
            { },
              System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
        }
    }
}
