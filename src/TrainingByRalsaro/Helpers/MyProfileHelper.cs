/*
 * Builds and refreshes the view model for the profile page, sends export requests and fetches a
 * subscriber's personal data from the backend. Loading starts with the locally stored
 * subscriptions, keeps only the granted ones, and selects the first. Personal data for that
 * selection is then fetched on a background task. When the device is offline, has no active
 * subscription or has no stored token, personal data comes from a local JSON cache instead. Every
 * successful online fetch is merged back into that cache. Both backend calls log in again and
 * retry themselves when the server reports an expired token.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.Bases;
using Xamarin.Forms;
using TrainingByRalsaro.Enums;
using System.Threading;
using TrainingByRalsaro.Communication;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Stateless helper: every member is static and works only on the view models passed in or
    /// returned.
    /// </summary>
    public class MyProfileHelper
    {
        /// <summary>
        /// The subscription list is filled synchronously, but personal data for the selected
        /// subscription arrives later from the background task started in RefreshSubscriptionList.
        /// </summary>
        public static MyProfilePageViewModel LoadMyProfilePage()
        {
            var myProfilePageVm = new MyProfilePageViewModel() { IsBusy = false };

            RefreshSubscriptionList(myProfilePageVm);

            return myProfilePageVm;
        }

        /// <summary>
        /// Rebuilds SubscriptionList in place rather than replacing the collection, so anything
        /// already bound to it sees the changes. With no granted subscriptions the list ends up
        /// empty and SelectedSubscription keeps its previous value.
        /// </summary>
        public static void RefreshSubscriptionList(MyProfilePageViewModel myProfilePageVm)
        {
            var list = LoadMyProfileSubscription();

            myProfilePageVm.SubscriptionList.Clear();

            if(list != null && list.Count > 0)
            {
                foreach (var id in list)
                {
                    myProfilePageVm.SubscriptionList.Add(id);
                }

                // The first granted subscription becomes the default selection; the list is known
                // to be non-empty here, so first is not null.
                var first = list.FirstOrDefault();
                first.IsSelected = true;

                myProfilePageVm.SelectedSubscription = first;

                // Not awaited: this method returns before personal data arrives. The continuation
                // reads SelectedSubscription again, so it targets whatever is selected when the
                // fetch completes.
                Task.Run(async () =>
                {
                    MyProfilePersonalDataViewModel personalDataVm = await GetPersonalData(myProfilePageVm.SelectedSubscription);
                    myProfilePageVm.SelectedSubscription.MyProfilePersonalData = personalDataVm;

                    // The export section's busy flag is cleared only once personal data has been
                    // assigned, even when GetPersonalData fell back to an empty or cached view
                    // model.
                    myProfilePageVm.SelectedSubscription.MyExportFhr.IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Always returns a list, possibly empty and never null. Each granted subscription maps to
        /// one entry, and UserProfile holds the string form of Profile.
        /// </summary>
        public static List<MyProfileSubscriptionViewModel> LoadMyProfileSubscription()
        {
            List<SubscriptionModel> myProfileSubscription = SubscriptionHelper.GetAllSubscriptions();
            // Only subscriptions whose status is Granted reach the profile page; pending or
            // refused ones are dropped here.
            myProfileSubscription = myProfileSubscription.Where(o => o.Status == SubscriptionStatus.Granted).ToList();

            var list = new List<MyProfileSubscriptionViewModel>();

            if(myProfileSubscription != null && myProfileSubscription.Count > 0)
            {
                foreach (var subscription in myProfileSubscription)
                {
                    var model = new MyProfileSubscriptionViewModel()
                    {
                        Id = subscription.SubscriberId,
                        Email = subscription.Login,
                        TC = subscription.TC,
                        TCName = subscription.TCName,
                        UserProfile= subscription.Profile.GetStringValue(),
                        Profile= subscription.Profile,
                    };

                    list.Add(model);
                }
                
            }

            return list;
        }


        /// <summary>
        /// Posts an export request for the selected subscription and reports the outcome through
        /// MyExportFhr.Message and HasError. The same view model instance is always returned,
        /// including after a token-refresh retry.
        /// </summary>
        public static async Task<MyProfilePageViewModel> SaveExportFhr(MyProfilePageViewModel vm)
        {
            try
            {
                // With no active subscription on the device nothing is sent and the view model
                // comes back unchanged.
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    return vm;
                }

                if (await BackendHelper.IsReachable(null))
                {
                    try
                    {
                        MyExportFhrModel myExportFhrModel = new MyExportFhrModel()
                        {                        
                            StartDateTime = vm.SelectedSubscription.MyExportFhr.StartDateTime,
                            EndDateTime = vm.SelectedSubscription.MyExportFhr.EndDateTime,
                            Email = vm.SelectedSubscription.Email,
                            TC = vm.SelectedSubscription.TC               
                        };

                        // Profile decides which id field is filled. For example, a subscription
                        // with Id 42 and profile TRN sends TraineeId 42 and InstructorId null. Any
                        // profile other than TRN or INS sends both ids as null.
                        myExportFhrModel.TraineeId = vm.SelectedSubscription.Profile == Profile.TRN ? (int?)vm.SelectedSubscription.Id : null;
                        myExportFhrModel.InstructorId = vm.SelectedSubscription.Profile == Profile.INS ? (int?)vm.SelectedSubscription.Id : null;
                        myExportFhrModel.RequestedOn = DateTime.Now;
                        myExportFhrModel.JobTaskStatusId = 1;

                        // The request time comes from the local device clock (DateTime.Now), not
                        // from the server.
                        string data = JsonConvert.SerializeObject(myExportFhrModel);

                        HttpResponseMessage response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceSaveMyExportFhr, data);

                        // A non-success HTTP status is ignored silently, and vm is returned
                        // unchanged.
                        if (response.IsSuccessStatusCode)
                        {
                            var contents = await response.Content.ReadAsStringAsync();

                            var result = JsonConvert.DeserializeObject<MctResponseHttpModel<bool>>(contents);

                            // UnauthorizedAccess and Warning leave the view model untouched.
                            switch (result.ResponseType)
                            {
                                case MctResponseTypeEnum.UnauthorizedAccess:
                                case MctResponseTypeEnum.Warning:
                                    break;
                                case MctResponseTypeEnum.Success:
                                    
                                    
                                    // Data false means the server did not accept a new request,
                                    // shown as an error; true means the request was queued.
                                    if(result.Data == false)
                                    {
                                        vm.SelectedSubscription.MyExportFhr.Message = "An export fhr file request has already been sent.";
                                        vm.SelectedSubscription.MyExportFhr.HasError = true;
                                    }
                                    else
                                    {
                                        vm.SelectedSubscription.MyExportFhr.Message = "Your export fhr file request has been sent successfully.";
                                        vm.SelectedSubscription.MyExportFhr.HasError = false;
                                    }

                                    // Fire-and-forget timer: the message is shown, then hidden
                                    // five seconds later, while this method returns immediately.
                                    Task.Run(async () => 
                                    {
                                        vm.SelectedSubscription.MyExportFhr.ShowMessage = true;
                                        await Task.Delay(5000);
                                        vm.SelectedSubscription.MyExportFhr.ShowMessage = false;
                                    });
                                    break;
                                // After a successful re-login the whole method runs again with the
                                // refreshed token and that result is returned. If the login fails
                                // or returns null, execution falls to the break and vm is returned
                                // as it was.
                                case MctResponseTypeEnum.TokenExpired:
                                    try
                                    {
                                        var loginResult = await SubscriptionHelper.Login();
                                    
                                        if (loginResult != null)
                                        {
                                            if (loginResult.IsOk)
                                            {
                                                var myProfilePageVm = await SaveExportFhr(vm);
                                                return myProfilePageVm;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {  
                                        throw new Exception(ex.Message, ex);
                                    }
                                    
                                    break;
                                // This exception and any rethrown login failure are caught by the
                                // inner catch below. They are only tracked and no application
                                // message is sent.
                                case MctResponseTypeEnum.Error:

                                    throw new Exception("An error occured, please try again or contact support.");
                            }
                        }
                    }
                    catch (Exception requestException)
                    {
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(requestException);
                    }
                }
                else
                {
                    // Reached when the backend is unreachable. The message is posted on the UI
                    // thread because subscribers may update views.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("No network available. Please try later.", MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
            }
            catch (Exception ex)
            {
                // Only exceptions outside the inner try, such as from the subscription or
                // reachability checks, reach this handler and produce a user-facing message.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to save your request. Please try later.", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }

            return vm;
        }               

        /// <summary>
        /// Never returns null: on any failure the caller gets a view model that is fresh or only
        /// partly filled.
        /// </summary>
        public static async Task<MyProfilePersonalDataViewModel> GetPersonalData(MyProfileSubscriptionViewModel vm)
        {
            MyProfilePersonalDataViewModel viewModel = new MyProfilePersonalDataViewModel();
            try
            {

                // All three conditions must hold to go online: an active subscription, a reachable
                // backend, and a stored token. Otherwise the local cache is read.
                if (SubscriptionHelper.DeviceHasActiveSubscriptions() && await BackendHelper.IsReachable(null) && Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                {

                    // The request carries a single item; the response list is still searched by
                    // id, training center and profile instead of taken by position.
                    GetPersonalDataRequestHttpModel myRequest = new GetPersonalDataRequestHttpModel()
                    {
                        ListOfPersonalDataRequest = new List<PersonalData>()
                        {
                            new PersonalData()
                            {
                                Profile = vm.Profile,
                                SubcriberId = vm.Id,
                                TrainingCenterCode = vm.TC,
                            }
                        }
                    };

                    string data = JsonConvert.SerializeObject(myRequest);
                    
                    HttpResponseMessage response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceGetPersonalData, data);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        var contents = await response.Content.ReadAsStringAsync();

                        var myResult = JsonConvert.DeserializeObject<MctResponseHttpModel<List<GetPersonalDataResultHttpModel>>>(contents);

                        switch (myResult.ResponseType)
                        {
                            case MctResponseTypeEnum.UnauthorizedAccess:
                            case MctResponseTypeEnum.Warning:
                                break;
                            case MctResponseTypeEnum.Success:


                                var data2 = myResult.Data;

                                // Only the first result group is used. It is saved locally even
                                // when none of its items match this subscription.
                                var data3 = data2.FirstOrDefault();

                                if(data3 != null)
                                {
                                    // A match needs all three keys equal. If none match, viewModel
                                    // stays as a fresh object.
                                    PersonalDataResult personalDataResult = data3.ResponseItem.FirstOrDefault(o => o.SubcriberId == vm.Id && o.TrainingCenterCode == vm.TC && o.Profile == vm.Profile);

                                    if(personalDataResult != null)
                                    {
                                        // The subscription's login email is not part of the server
                                        // item, so it is copied in before formatting.
                                        personalDataResult.SubscriptionEmail = vm.Email;
                                        viewModel = FormatPersonalDataToViewModel(personalDataResult);
                                    }


                                    MyProfileHelper.SavePersonalDataLocal(data3);
                                }

                                // Photo loading starts without being awaited, so PhotoBytes and
                                // DisplayPhoto are filled in on the same view model later.
                                if (viewModel.IsPhoto)
                                {
                                    CancellationTokenSource cts = new CancellationTokenSource();
                                    InitPhoto(viewModel, cts.Token);
                                }

                                break;
                            // Re-logs in and recurses once the token is refreshed. A failed login
                            // leaves the fresh view model as the result.
                            case MctResponseTypeEnum.TokenExpired:
                                try
                                {
                                    var loginResult = await SubscriptionHelper.Login();

                                    if (loginResult != null)
                                    {
                                        if (loginResult.IsOk)
                                        {
                                            viewModel = await GetPersonalData(vm);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(ex.Message, ex);
                                }

                                break;
                            // Caught by the outer handler, which tracks it, sends the error
                            // message and returns the fresh view model.
                            case MctResponseTypeEnum.Error:

                                throw new Exception("An error occured, please try again or contact support.");
                        }
                    }
                }
                else
                {
                    // Offline path: the cache is a GetPersonalDataResultHttpModel whose
                    // ResponseItem is searched with the same three keys as online.
                    var fileData = GetPersonalDataLocalData();
                    var data = fileData?.ResponseItem?.FirstOrDefault(o => o.SubcriberId == vm.Id && o.TrainingCenterCode == vm.TC && o.Profile == vm.Profile);

                    if (data != null)
                    {
                        data.SubscriptionEmail = vm.Email;
                        viewModel = FormatPersonalDataToViewModel(data);
                    }
                    else
                    {
                        // No cached entry: only the identifying fields are filled so the page can
                        // still show which subscription it is.
                        viewModel.Profile = vm.Profile;
                        viewModel.Id = vm.Id;
                        viewModel.SubscriptionEmail = vm.Email;
                    }

                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to get your personal data. Please try later.", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }

            return viewModel;
        }





        /// <summary>
        /// Plain field copy. A null input yields a new, unfilled view model instead of null.
        /// </summary>
        private static MyProfilePersonalDataViewModel FormatPersonalDataToViewModel(PersonalDataResult personalDataResult)
        {
            MyProfilePersonalDataViewModel vm = new MyProfilePersonalDataViewModel();

            if (personalDataResult != null)
            {
                vm.FirstName = personalDataResult.FirstName;
                vm.LastName = personalDataResult.LastName;
                vm.HasGradeSheet = personalDataResult.HasGradeSheet;
                vm.HasFHR = personalDataResult.HasFHR;
                vm.Id = personalDataResult.SubcriberId;
                vm.ProfessionalEmail = personalDataResult.ProfessionalEmail;
                vm.PersonalEmail = personalDataResult.PersonalEmail;
                vm.Profile = personalDataResult.Profile;
                vm.SubscriptionEmail = personalDataResult.SubscriptionEmail;
                vm.SubscriptionEmail = personalDataResult.SubscriptionEmail;
                vm.Code = personalDataResult.Code;
                vm.TrainingCenterCode = personalDataResult.TrainingCenterCode;

                vm.IsPhoto= personalDataResult.IsPhoto;
                
            }

            return vm;
        }




        /// <summary>
        /// Starts the photo download and returns at once. The result is written to viewModel from a
        /// continuation on a pool thread.
        /// </summary>
        public static void InitPhoto(MyProfilePersonalDataViewModel viewModel, CancellationToken ct)
        {
            try
            {

                // Without a photo URL nothing is downloaded and DisplayPhoto is left as it was.
                if (string.IsNullOrEmpty(viewModel.UrlPhoto)) return;

                // The first continuation runs only when the download completes normally. It shows
                // the photo only when both the result and its Data are non-null.
                DowloadHelper.DownloadPicture(viewModel.UrlPhoto, ct)
                    .ContinueWith(result =>
                        {
                            try
                            {
                                if (result.Result != null && result.Result.Data != null)
                                {
                                    viewModel.PhotoBytes = result.Result.Data;
                                    viewModel.DisplayPhoto = true;
                                }
                                else
                                {
                                    viewModel.DisplayPhoto = false;
                                }
                                return;
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.Message, ex);
                            }
                        },
                    TaskContinuationOptions.OnlyOnRanToCompletion)
                    .ContinueWith(error =>
                        {
                            // This continuation is chained to the previous continuation, not to
                            // the download, so it runs only if that continuation faults.
                            viewModel.DisplayPhoto = false;
                            return;
                        },
                    TaskContinuationOptions.OnlyOnFaulted)
                    .ContinueWith(cancel =>
                        {
                            return;
                        },
                    TaskContinuationOptions.OnlyOnCanceled);
            }
            catch (Exception ex)
            {
                // Catches only exceptions thrown while starting the download; failures inside the
                // continuations do not reach here.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex);
                return;
            }
        }








        /// <summary>
        /// Returns a new, empty model when the cache file does not exist, so callers need no
        /// existence check.
        /// </summary>
        public static GetPersonalDataResultHttpModel GetPersonalDataLocalData()
        {
            GetPersonalDataResultHttpModel fileData = new GetPersonalDataResultHttpModel();

            if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.PersonalData.ToString()))
            {
                try
                {
                    var jsonFile = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.PersonalData.ToString());

                    // A successfully parsed file replaces the empty default built above.
                    fileData = JsonConvert.DeserializeObject<GetPersonalDataResultHttpModel>(jsonFile);
                }
                catch (Exception)
                {
                    // An unreadable or malformed cache file is overwritten with an empty model,
                    // and the empty default is returned.
                    DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.PersonalData.ToString(), JsonConvert.SerializeObject(new GetPersonalDataResultHttpModel() { }));
                }
            }

            return fileData;
        }

        /// <summary>
        /// Read-merge-write: the existing cache is loaded, the new group merged in through AddData,
        /// and the whole model serialized back over the file.
        /// </summary>
        public static void SavePersonalDataLocal(GetPersonalDataResultHttpModel data)
        {
            GetPersonalDataResultHttpModel fileData = GetPersonalDataLocalData();

            fileData.AddData(data);

            DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.PersonalData.ToString(), JsonConvert.SerializeObject(fileData));
        }
    }
}
