/*
 * Keeps the device's list of training-center subscriptions in a JSON file and syncs it with the
 * backend login service. Login is the hub: it reads the stored list, sends every subscription's
 * credentials plus a device id and saved token to the server, and rebuilds the list from the
 * per-subscription statuses the server returns. It then saves the list, stores the new token in
 * Application.Current.Properties, and sends MessagingCenter notices so menus and badges refresh.
 * AddSubscription and ResetPIN go through Login. The remaining methods answer questions about the
 * saved file; Has* methods also cache their answer in static flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Helpers
{
    public class SubscriptionHelper
    {
        /// <summary>
        /// Cached result of the last HasTraineeSubscription call; it is only updated when that
        /// method runs, so it can lag behind the file if the list changes without a call.
        /// </summary>
        public static bool HasAtLeastOneTraineeSubscription { get; set; }
        /// <summary>
        /// Cached result of the last HasInstructorSubscription call, with the same lag as the
        /// trainee flag.
        /// </summary>
        public static bool HasAtLeastOneInstructorSubscription { get; set; }

        /// <summary>
        /// Returns Login's result, or null if an exception escapes Login. Callers must handle a
        /// null return as well as IsOk being false.
        /// </summary>
        public static async Task<LoginResult> AddSubscription(SubscriptionModel subscription)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);
                    // With nullOnError set, an unreadable file yields null. Login then rereads the
                    // file itself and stops with IsOk false, so a server reply never overwrites a
                    // list that could not be loaded.
                    var listSubscriptions = GetAllSubscriptions(true);
                    // Login appends the new subscription to the list it sends. It keeps or drops
                    // it according to the server's status for it.
                    LoginResult result = await Login(listSubscriptions, subscription);
                    //Implemented in case authentication is refused
                    if (result.IsOk && result.ListSubscriptions.Count == 0)
                    {
                        // Covers a success reply that lists no subscriptions at all. Login reports
                        // that case as IsOk true, so the refusal message has to be raised here.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send(string.Format("You're not authorized to subscribe to training center {0}. Please check your credentials.", subscription.TC), MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and shown as a generic message. The null return then
                // tells the caller that no result exists.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(e);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to register subscription.", MessagingCenterKey.ApplicationMessage.ToString());
                });
                return null;
            }
        }

        /// <summary>
        /// Missing file, a file whose JSON deserializes to null, or a parse or IO error all give an
        /// empty list. The one exception is nullOnError: with it, an error gives null, so callers
        /// can tell an empty list from an unreadable one.
        /// </summary>
        public static List<SubscriptionModel> GetAllSubscriptions(bool nullOnError = false)
        {
            var lstReturn = new List<SubscriptionModel>();
            try
            {
                if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.Subscriptions.ToString()))
                {
                    string jsonAllSubscriptions = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.Subscriptions.ToString());
                    var listsubscriptions = JsonConvert.DeserializeObject<List<SubscriptionModel>>(jsonAllSubscriptions);
                    if (listsubscriptions != null)
                    {
                        lstReturn = listsubscriptions;
                    }
                }
            }
            catch (Exception e)
            {
                var mess = e.Message;
                if (nullOnError)
                {
                    lstReturn = null;
                }
            }

            return lstReturn;
        }

        /// <summary>
        /// Overwrites the whole file with the given list. No merging is done, so the list passed in
        /// must be complete.
        /// </summary>
        public static void SaveSubscriptions(List<SubscriptionModel> listSubscriptions)
        {
            DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.Subscriptions.ToString(), JsonConvert.SerializeObject(listSubscriptions));
        }

        /// <summary>
        /// Serializes SaveSubscriptions calls made from concurrent Login runs so two writes to the
        /// file cannot interleave. Reads of the file are not taken under this lock.
        /// </summary>
        static readonly object loginLocalFileWriteLock = new object();
        /// <summary>
        /// Arguments are all optional. With no list, the stored one is read. newSubscription is
        /// added for this call only, and isFirstTry allows one retry after a timeout. IsOk starts
        /// true and any problem sets it to false. ListSubscriptions holds the list the caller
        /// should display: the server's list on success, or the previous list on failure.
        /// </summary>
        public static async Task<LoginResult> Login(List<SubscriptionModel> listSubscriptions = null, SubscriptionModel newSubscription = null, bool isFirstTry = true)
        {
            LoginResult result = new LoginResult()
            {
                IsOk = true
            };
            if (listSubscriptions == null)
            {
                listSubscriptions = GetAllSubscriptions(true);
                //Stored subscriptions unreadable: don't overwrite them with the server result
                if (listSubscriptions == null)
                {
                    result.IsOk = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("An error occured while trying to register subscription.: error on reading the saved subscriptions", MessagingCenterKey.ApplicationMessage.ToString());
                    });
                    return result;
                }
            }

            // Connectivity is checked before anything is sent, and the result is broadcast so
            // listeners can update their online state.
            var HasNetwork = await BackendHelper.IsReachable(null, true, true);

            Device.BeginInvokeOnMainThread(() =>
            {
                // ReSharper disable once PossibleNullReferenceException
                MessagingCenter.Send(HasNetwork.ToString(), MessagingCenterKey.NetworkConnectivityChanged.ToString());
            });

            // Captured before the server reply is saved. Later they are compared with the same
            // checks run on the new file, to spot a first trainee subscription.
            bool hasTraineeSubscriptionBefore = SubscriptionHelper.HasTraineeSubscription();
            bool hasInstructorSubscriptionBefore = SubscriptionHelper.HasInstructorSubscription();

            // Offline is not treated as an error: IsOk stays true and the stored list comes back
            // unchanged. A pending newSubscription is neither added nor kept.
            if (!HasNetwork)
            {
                result.ListSubscriptions = listSubscriptions;
                return result;
            }

            //Add to list for future checks in response (error/Refused)
            if (newSubscription != null)
            {
                // The new entry goes into the same list that is sent, so the server returns a
                // status for it alongside the existing ones. Every failure path below removes it
                // again.
                listSubscriptions.Add(newSubscription);
            }

            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);
                    var authentRequest = new LoginRequestHttpModel();
                    // Credentials for every subscription are sent in one request, so one call
                    // revalidates them all.
                    foreach (var subscription in listSubscriptions)
                    {
                        authentRequest.Subscriptions.Add(new SubscriptionRequestHttpModel
                        {
                            TC = subscription.TC,
                            Login = subscription.Login,
                            PIN = subscription.PIN
                        });
                    }

                    //Set DeviceId for case notification
                    string deviceId;
                    try
                    {
                        // A failure to get the device id only shows a message. The login still
                        // goes ahead without a DeviceId.
                        deviceId = string.Empty;
                        // On iOS the id is read from the application properties rather than from
                        // the notification helper.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            //on iOS DependencyService cause crash because of the context received
                            if (Application.Current.Properties.ContainsKey(ApplicationProperties.DeviceId.GetStringValue()))
                            {
                                // ReSharper disable once PossibleNullReferenceException
                                deviceId = Application.Current.Properties[ApplicationProperties.DeviceId.GetStringValue()].ToString();
                            }
                        }
                        else
                        {
                            deviceId = DependencyService.Get<INotificationHelper>().GetRegistrationID();
                        }

                        // An empty value or the string "-1" leaves DeviceId unset on the request.
                        if (!string.IsNullOrEmpty(deviceId) && deviceId != "-1")
                        {
                            authentRequest.DeviceId = deviceId;
                        }
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to register subscription.: error on get device id for notification", MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }

                    // When no token is stored, or the stored value is null, an empty token header
                    // is still sent.
                    string token = "";
                    if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                    {
                        if (Application.Current.Properties[ApplicationProperties.Token.ToString()] != null)
                        {
                            // ReSharper disable once PossibleNullReferenceException
                            token = (Application.Current.Properties[ApplicationProperties.Token.ToString()]).ToString();
                        }
                    }
                    client.DefaultRequestHeaders.Add(BackendHelper.TokenAuthent, token);
                    // The request object is wrapped in a property named value before
                    // serialization.
                    string serializedRequest = JsonConvert.SerializeObject(new { value = authentRequest });
                    var response = await client.PostAsync(BackendHelper.UrlWebServiceLogin, new StringContent(serializedRequest, Encoding.UTF8, "text/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var authentResult = JsonConvert.DeserializeObject<MctResponseHttpModel<LoginResultHttpModel>>(json);
                        if (authentResult.ResponseType == MctResponseTypeEnum.Success)
                        {
                            //Save token locally
                            // ReSharper disable once PossibleNullReferenceException
                            Application.Current.Properties[ApplicationProperties.Token.ToString()] = authentResult.Data.TokenAuthent;
                            // The token and its expiration date replace the previous ones before
                            // any subscription status is processed.
                            Application.Current.Properties[ApplicationProperties.TokenExpirationDate.ToString()] = authentResult.Data.ExpirationDate;

                            // The saved list is rebuilt from the server's reply alone, so an entry
                            // the server does not return is dropped when it is saved.
                            listSubscriptions = new List<SubscriptionModel>();
                            foreach (var subResult in authentResult.Data.Subscriptions)
                            {
                                //Check subscription result. Invalidate the new subscription if refused or error
                                switch (subResult.Status)
                                {
                                    // Granted entries are added in server order. For example, if
                                    // two granted TRN entries share TC code A, the first is kept,
                                    // the second is left out, and IsOk becomes false. Instructor
                                    // entries have no such limit.
                                    case SubscriptionStatus.Granted:
                                        //Refuse multiple trainee subscription on the same training center
                                        if (subResult.Profile == Profile.TRN && listSubscriptions.Any(o => o.Profile == Profile.TRN && o.TC == subResult.TC))
                                        {
                                            result.IsOk = false;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                MessagingCenter.Send(string.Format("A trainee subscription already exists on this training center. Please remove it before registering a new one.", subResult.TC), MessagingCenterKey.ApplicationMessage.ToString());
                                            });
                                        }
                                        else
                                        {
                                            listSubscriptions.Add(subResult);
                                        }
                                        break;
                                    // A refused entry that matches newSubscription on Login, TC
                                    // and PIN is not kept, so a failed attempt to add is not
                                    // saved. Refused entries that were already stored are kept so
                                    // they stay visible.
                                    case SubscriptionStatus.Refused:
                                        result.IsOk = false;
                                        if (newSubscription == null || (
                                                newSubscription != null && (
                                                    subResult.Login != newSubscription.Login ||
                                                    subResult.TC != newSubscription.TC ||
                                                    subResult.PIN != newSubscription.PIN)))
                                        {
                                            listSubscriptions.Add(subResult);
                                        }

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(string.Format("You're not authorized to subscribe to training center {0}. Please check your credentials.", subResult.TC), MessagingCenterKey.ApplicationMessage.ToString());
                                        });
                                        break;
                                    // Expired, unavailable, error and unknown statuses are all
                                    // kept in the list and set IsOk to false. Each one shows its
                                    // own message naming the training center.
                                    case SubscriptionStatus.Expired:
                                        result.IsOk = false;
                                        listSubscriptions.Add(subResult);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(string.Format("Your subscription on Training center {0} has expired. Please reset its PIN from the 'Subscriptions' screen.", subResult.TC), MessagingCenterKey.ApplicationMessage.ToString());
                                        });
                                        break;
                                    case SubscriptionStatus.Unavailable:
                                        result.IsOk = false;
                                        listSubscriptions.Add(subResult);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(string.Format("Training center {0} is not available. Please try to subscribe later.", subResult.TC), MessagingCenterKey.ApplicationMessage.ToString());
                                        });
                                        break;
                                    case SubscriptionStatus.Error:
                                        result.IsOk = false;
                                        listSubscriptions.Add(subResult);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(string.Format("An error occured while trying to subscribe to training center {0}.", subResult.TC), MessagingCenterKey.ApplicationMessage.ToString());
                                        });
                                        break;
                                    default:
                                        result.IsOk = false;
                                        listSubscriptions.Add(subResult);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(string.Format("An error occured while trying to subscribe to training center {0}.", subResult.TC), MessagingCenterKey.ApplicationMessage.ToString());
                                        });
                                        break;
                                }
                            }

                            // Names are filled in before saving so they are written to the file
                            // too.
                            SetTCNames(listSubscriptions);

                            // From here on the file holds the server's list, so the Has* checks
                            // below read the new state.
                            lock (loginLocalFileWriteLock)
                            {
                                //Save locally
                                SaveSubscriptions(listSubscriptions);
                            }

                            // Calling HasTraineeSubscription also updates
                            // HasAtLeastOneTraineeSubscription from the new file.
                            bool hasSubTR = HasTraineeSubscription();
                            if(hasSubTR)
                            {
                                //First trainee subscription: refresh feedback menu
                                if (!hasTraineeSubscriptionBefore)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenter.Send("", MessagingCenterKey.RefreshMenuFeedback.ToString());
                                    });
                                }

                                // Sent only when IsDigital exists and is true. If the stored value
                                // is not a bool, the cast throws, and the outer catch reports the
                                // login as failed.
                                if (Application.Current.Properties.ContainsKey(ApplicationProperties.IsDigital.ToString()))
                                {
                                    bool isDigital = (bool)Application.Current.Properties[ApplicationProperties.IsDigital.ToString()];
                                    if (isDigital )
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send("", MessagingCenterKey.RefreshTasksNumber.ToString());
                                        });
                                    }
                                }
                                //Force refresh feedback badge and profile menu
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("", MessagingCenterKey.RefreshFeedbackNumber.ToString());

                                    // Subscribers run inside Send. An exception from a
                                    // profile-menu subscriber is therefore caught here and shown
                                    // as a message instead of escaping on the main thread.
                                    try
                                    {
                                        MessagingCenter.Send("", MessagingCenterKey.RefreshMenuMyProfile.ToString());
                                    }
                                    catch (Exception)
                                    {
                                        MessagingCenter.Send("An error occured while trying to register subscription.: error on loading MyProfile", MessagingCenterKey.ApplicationMessage.ToString());
                                    }
                                });
                            }
                            
                            //At last refresh subscription menu
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Sent for every successful reply, whatever the statuses, so the
                                // subscriptions screen always reflects the saved file.
                                MessagingCenter.Send("", MessagingCenterKey.RefreshSubscriptions.ToString());
                            });

                            // Also updates HasAtLeastOneInstructorSubscription. The
                            // synchronization and profile menus refresh whenever an instructor
                            // subscription exists, not only on its first appearance.
                            var hasSubInstructor = HasInstructorSubscription();
                            if (hasSubInstructor)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    //Force refresh menu (in case of no valid subscription before, menu wasn't accessible)
                                    MessagingCenter.Send("", MessagingCenterKey.RefreshMenuSynchronization.ToString());

                                    try
                                    {
                                        MessagingCenter.Send("", MessagingCenterKey.RefreshMenuMyProfile.ToString());
                                    }
                                    catch (Exception)
                                    {
                                        MessagingCenter.Send("An error occured while trying to register subscription.: error on loading MyProfile", MessagingCenterKey.ApplicationMessage.ToString());
                                    }
                                });
                            }
                        }
                        else
                        {
                            // The reply was received but not marked Success. The list returns to
                            // what it was before the call and is not saved.
                            result.IsOk = false;
                            if (newSubscription != null)
                            {
                                listSubscriptions.Remove(newSubscription);
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send("An error occured while trying to register subscription.: error on the data received from the server", MessagingCenterKey.ApplicationMessage.ToString());
                            });
                        }
                    }
                    else
                    {
                        // Same rollback for a non-success HTTP status: the pending subscription is
                        // removed and the file is left as it was.
                        result.IsOk = false;
                        if (newSubscription != null)
                        {
                            listSubscriptions.Remove(newSubscription);
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to register subscription.: error when calling the server", MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }

                // On success this is the server's list. On failure it is the prior list without
                // newSubscription.
                result.ListSubscriptions = listSubscriptions;
                return result;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                // Only timeouts and cancellations qualify for a retry, including the Android
                // socket-timeout type. Any other exception goes straight to the failure path
                // below.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is Java.Net.SocketTimeoutException)
                {
                    if (isFirstTry)//If not first try, consider it as unreachable server
                    {
                        //if error is a timeout or Server is not reachable, retry 1 time
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to register subscription.: a timeout has occurred, we are trying to reconnect", MessagingCenterKey.ApplicationMessage.ToString());
                        });

                        // Waits 0.4 s and retries once with isFirstTry false, so there are at most
                        // two attempts. A second timeout ends in the generic failure below.
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        // The pending subscription is removed before the retry because the
                        // recursive call appends it again. Without this it would be sent twice.
                        listSubscriptions.Remove(newSubscription);
                        var result2 = await Login(listSubscriptions, newSubscription, false);
                        return result2;
                    }
                }

                // The list is rolled back, as on the other failure paths. The stored file was not
                // written on any path that reaches here.
                result.IsOk = false;
                if (newSubscription != null)
                {
                    listSubscriptions.Remove(newSubscription);
                }
                result.ListSubscriptions = listSubscriptions;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to register subscription.: an exception was thrown", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
            // Reached only after the catch block has handled a failure without retrying. Each path
            // inside the try returns earlier.
            return result;
        }

        /// <summary>
        /// Fills in TCName from the training-center list by matching an active center's Code with
        /// the subscription's TC. If none matches, for example because the center is inactive, the
        /// existing TCName is left unchanged.
        /// </summary>
        static void SetTCNames(List<SubscriptionModel> listSubscriptions)
        {
            var allTC = TrainingCenterHelper.GetAllTrainingCenters();
            foreach (var subscription in listSubscriptions)
            {
                //Set TCName depending on all tcs
                TrainingCenterViewModel tc = allTC.FirstOrDefault(o => o.IsActive && o.Code == subscription.TC);
                if (tc != null)
                {
                    subscription.TCName = tc.Name;
                }
            }
        }

        /// <summary>
        /// Reads the file on each call. A missing or unreadable file counts as having no
        /// subscriptions.
        /// </summary>
        public static bool HasSubscriptions()
        {
            var subs = GetAllSubscriptions();
            return subs != null && subs.Count > 0;
        }

        /// <summary>
        /// Reads the file on each call and updates the static trainee flag as a side effect. The
        /// expired status of an entry does not affect the answer.
        /// </summary>
        public static bool HasTraineeSubscription()
        {
            List<SubscriptionModel> subscriptions = GetAllSubscriptions();
            bool res = false;
            // ReSharper disable once PossibleNullReferenceException
            if (subscriptions != null)
            {
                if ( subscriptions.Any(o => o.Profile == Profile.TRN) )
                {
                    res = true;
                }
            }
            SubscriptionHelper.HasAtLeastOneTraineeSubscription = res;
            return res;
        }

        /// <summary>
        /// Same as the trainee check, but for the INS profile; it updates the instructor flag.
        /// </summary>
        public static bool HasInstructorSubscription()
        {
            List<SubscriptionModel> subscriptions = GetAllSubscriptions();
            bool res = false;
            // ReSharper disable once PossibleNullReferenceException
            if (subscriptions != null)
            {
                if (subscriptions.Any(o => o.Profile == Profile.INS))
                {
                    res = true;
                }
            }
            SubscriptionHelper.HasAtLeastOneInstructorSubscription = res;
            return res;
        }

        /// <summary>
        /// Returns the first stored subscription with the profile in file order, or null if none
        /// has it. Other matches are ignored, and expired entries are not skipped.
        /// </summary>
        public static SubscriptionModel GetSubscription(Profile profile)
        {
            var subscriptions = GetAllSubscriptions();
            if (subscriptions != null)
            {
                var subscription = subscriptions.FirstOrDefault(o => o.Profile == profile);
                return subscription;
            }
            return null;
        }

        /// <summary>
        /// Returns every stored subscription with the profile, in file order. No match gives an
        /// empty list.
        /// </summary>
        public static List<SubscriptionModel> GetAllSubscriptionsByProfile(Profile profile)
        {
            var subscriptions = GetAllSubscriptions();
            if (subscriptions != null)
            {
                var subscription = subscriptions.Where(o => o.Profile == profile).ToList();
                return subscription;
            }
            return null;
        }

        /// <summary>
        /// Sends the subscription's TC, current login and PIN, plus the new address and profile, to
        /// the reset-PIN service. It returns the server's Success flag. Every failure returns false
        /// instead of throwing.
        /// </summary>
        public static async Task<bool> ResetPIN(SubscriptionModel subscription, string newMailAddress, bool isFirstTry = true)
        {
            var result = new PlanningResult();
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);
                    var random = new Random();
                    // Each value is URL-escaped, and null fields are sent as empty strings. The
                    // profile is sent as its integer value. NoCache takes a random value from 1 to
                    // 9999, so repeated calls use different URLs.
                    string url = $"{BackendHelper.UrlWebServiceResetPIN}?tcCode={Uri.EscapeDataString(subscription.TC ?? string.Empty)}&oldEmail={Uri.EscapeDataString(subscription.Login ?? string.Empty)}&pin={Uri.EscapeDataString(subscription.PIN ?? string.Empty)}&newEmail={Uri.EscapeDataString(newMailAddress ?? string.Empty)}&profile={(int)subscription.Profile}&NoCache={random.Next(1, 10000)}";

                    // Unlike in Login, a stored null token is not checked for here. ToString on it
                    // throws, and the catch below turns that into a false result.
                    string token = "";
                    if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        token = (Application.Current.Properties[ApplicationProperties.Token.ToString()]).ToString();
                    }
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.Add(BackendHelper.TokenAuthent, token);

                    var response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var resultHttp = JsonConvert.DeserializeObject<MctResponseHttpModel<ResetPINResult>>(json);
                        switch (resultHttp.ResponseType)
                        {
                            case MctResponseTypeEnum.Success:
                                ResetPINResult data = resultHttp.Data;
                                return data.Success;
                            // An expired token triggers a full Login with the stored list. If that
                            // succeeds, the reset is retried with isFirstTry false, which turns
                            // off the timeout retry for that call.
                            case MctResponseTypeEnum.TokenExpired:
                                try
                                {
                                    //Retry after login again
                                    if ((await SubscriptionHelper.Login()).IsOk)
                                    {
                                        //Retry 1 time after a successfull login
                                        var newResponse = await SubscriptionHelper.ResetPIN(subscription, newMailAddress, false);
                                        return newResponse;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions are rewrapped here. The outer catch then logs the
                                    // wrapper, and because it is not a timeout type, the result is
                                    // false.
                                    throw new Exception(ex.Message, ex);
                                }
                                // Reached when the new login reports IsOk false. Control then
                                // drops to the false return below.
                                break;
                            case MctResponseTypeEnum.Error:
                            default:
                                return false;
                        }
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                // As in Login, one retry after 0.4 s is allowed, but only for a timeout on the
                // first attempt. No message is shown for the retry.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is Java.Net.SocketTimeoutException)
                {
                    if (isFirstTry)//If not first try, consider it as unreachable server
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.4));
                        var result2 = await ResetPIN(subscription, newMailAddress, false);
                        return result2;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the other readers, this one parses the file directly with no try/catch, so a
        /// parse or IO error reaches the caller. It returns true when at least one stored
        /// subscription has IsExpired false, and false when the file is missing or empty.
        /// </summary>
        public static bool DeviceHasActiveSubscriptions()
        {
            bool res = false;

            if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.Subscriptions.ToString()))
            {
                string jsonAllSubscriptions = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.Subscriptions.ToString());
                var subscriptions = JsonConvert.DeserializeObject<List<SubscriptionModel>>(jsonAllSubscriptions);
                if (subscriptions != null)
                {
                    if (subscriptions.Where(s => s.IsExpired == false).Any())
                    {
                        res = true;
                    }
                }
            }

            return res;
        }
    }
}
