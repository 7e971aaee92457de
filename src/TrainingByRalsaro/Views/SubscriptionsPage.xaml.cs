/*
 * Shows the user's saved subscriptions and lets them delete one or reset its PIN. The page is set
 * up through messages: InitSubscriptions builds a fresh view model from company data and the
 * subscriptions file, RefreshSubscriptions reloads that file into the bound view model, and
 * RedirectSubscriptionPage brings the page to the front. Deleting and resetting both check the
 * backend is reachable, ask for confirmation with a warning about linked subscriptions, then call
 * RemoveSubscription. RemoveSubscription saves the reduced list, tells the menu what to hide, logs
 * in again, reloads planning and tasks, and broadcasts the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrainingByRalsaro.Common;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Views.Phone;
using TrainingByRalsaro.Views.Tablet;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionsPage : BaseContentPage
    {
        #region Properties
        /// <summary>
        /// Stays null until the InitSubscriptions message arrives, so the page has no usable view
        /// model before that.
        /// </summary>
        public SubscriptionViewModel SubscriptionViewModel { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// Set while a PIN reset is in progress so repeated taps during the awaits are ignored.
        /// </summary>
        private bool _userClicked;

        #endregion

        #region Constructors
        public SubscriptionsPage()
        {
            InitializeComponent();

            Title = "Subscriptions";

            // Binds the current property value, which is still null here; the real view model is
            // bound when InitSubscriptions is handled.
            Content.BindingContext = SubscriptionViewModel;

            // Message received to refresh the list of subscriptions on the screen
            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.RefreshSubscriptions.ToString(), (param) =>
            {
                // The message text is ignored; any RefreshSubscriptions message triggers a reload
                // from the subscriptions file.
                RefreshSubscriptions();
            });

            // Message received to refresh subscriptions on the screen
            MessagingCenter.Subscribe<List<CompanyInfoModel>>(this, MessagingCenterKey.InitSubscriptions.ToString(), (listCompanyInfoModel) =>
            {
                // A new view model is created on each InitSubscriptions message, so earlier
                // training centers and subscriptions are dropped rather than merged.
                SubscriptionViewModel = new SubscriptionViewModel();
                
                foreach (CompanyInfoModel companyInfo in listCompanyInfoModel)
                {
                    #region SetTrainingCenters
                    // Training centers from every company are combined into one list, and only
                    // active ones are copied into the lighter view model.
                    foreach (TrainingCenterViewModel trainingCenter in companyInfo.TrainingCenters)
                    {
                        if (trainingCenter.IsActive)
                        {
                            TrainingCenterLightViewModel light = new TrainingCenterLightViewModel();
                            light.Code = trainingCenter.Code;
                            light.Name = trainingCenter.Name;
                            SubscriptionViewModel.TrainingCenters.Add(light);
                        }
                    }
                    #endregion

                    // The three feedback settings are written under fixed keys, so with several
                    // companies each one overwrites the last; the final company in the list wins.
                    if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackStartDayCourse.ToString()))
                        Application.Current.Properties[Enums.ApplicationProperties.FeedbackStartDayCourse.ToString()] = companyInfo.FeedbackStartDayCourse;
                    else
                        Application.Current.Properties.Add(Enums.ApplicationProperties.FeedbackStartDayCourse.ToString(), companyInfo.FeedbackStartDayCourse);

                    if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackEndDayCourse.ToString()))
                        Application.Current.Properties[Enums.ApplicationProperties.FeedbackEndDayCourse.ToString()] = companyInfo.FeedbackEndDayCourse;
                    else
                        Application.Current.Properties.Add(Enums.ApplicationProperties.FeedbackEndDayCourse.ToString(), companyInfo.FeedbackEndDayCourse);

                    if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackUrl.ToString()))
                        Application.Current.Properties[Enums.ApplicationProperties.FeedbackUrl.ToString()] = companyInfo.FeedbackUrl;
                    else
                        Application.Current.Properties.Add(Enums.ApplicationProperties.FeedbackUrl.ToString(), companyInfo.FeedbackUrl);
                }

                #region Load saved subscriptions
                // With no subscriptions file the list stays empty and the page still binds to the
                // new view model.
                if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.Subscriptions.ToString()))
                {
                    try
                    {
                        string subscriptionsJson = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.Subscriptions.ToString());
                        // If the JSON can't be parsed the exception is caught before anything is
                        // added, so the list stays empty; a null result, such as for the JSON text
                        // null, is also skipped.
                        List<SubscriptionModel> subscriptions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SubscriptionModel>>(subscriptionsJson);
                        if (subscriptions != null)
                        {
                            foreach (var subscription in subscriptions)
                            {
                                SubscriptionViewModel.Subscriptions.Add(subscription);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Error
                    }
                }
                #endregion

                // Rebinding only after the view model is filled means the UI sees the finished
                // lists.
                Content.BindingContext = SubscriptionViewModel;
            });

            // Message received to redirect subscriptions on the screen
            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.RedirectSubscriptionPage.ToString(), message =>
            {
                // The cast below requires the main page to be a MainPhonePage on phones and a
                // MainTabletPage otherwise, or it throws.
                if (DeviceHelper.IsPhone())
                {
                    MainPhonePage mainPhonePage = (MainPhonePage)Application.Current.MainPage;
                    // On phones this page replaces the master-detail Detail, wrapped in a new
                    // NavigationPage each time.
                    mainPhonePage.Detail = new NavigationPage(this);
                }
                else
                {
                    MainTabletPage mainTabletPage = (MainTabletPage)Application.Current.MainPage;
                    // On tablets the page is reached by selecting the third tab, index 2, of the
                    // tabbed main page.
                    mainTabletPage.CurrentPage = mainTabletPage.Children[2];
                }
            });
        }
        #endregion

        #region Events

        #region Xamarin.Forms events

        #region Appearing
        protected override void OnAppearing()
        {
            base.OnAppearing();

            #region Track GoogleAnalytics
            // Records a page view each time the page appears, using the string value of the
            // Subscriptions tracking entry.
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(TrackingPage.Subscriptions.GetStringValue());
            #endregion
        }
        #endregion

        #endregion

        #region Forms Events

        #region OnDeleteSubscription
        private async void OnDeleteSubscriptionTapped(object sender, EventArgs e)
        {
            // The network check comes first, so without a connection the user sees only the
            // connectivity alert and nothing is removed.
            if (await TrainingByRalsaro.Helpers.BackendHelper.IsReachable(null, true, true))
            {
                // The subscription comes from the tap gesture's parameter; if it isn't a
                // SubscriptionModel the handler does nothing.
                SubscriptionModel subscription = (e as TappedEventArgs).Parameter as SubscriptionModel;

                if (subscription != null)
                {
                    string additionalMessageForConfirmation = GetAdditionalMessageForConfirmation(subscription);
                    // The linked-subscription warning, if any, is put in front of the confirmation
                    // question.
                    bool answer = await DisplayAlert("Subscription", additionalMessageForConfirmation + Environment.NewLine + "Do you confirm deletion of this subscription?", "Yes", "No");

                    if (answer)
                    {
                        // Remove all subscription element with the same LinkedId
                        await RemoveSubscription(subscription);
                    }
                }
            }
            else
            {
                await this.DisplayAlert("Subscription", "No network connection. Please, check your connectivity before deleting your subscription.", "Ok");
            }
        }

        /// <summary>
        /// Check weither we need a sentence/information to append to the confirmation message before deleting a subscription
        /// </summary>
        /// <param name="subscription"></param>
        /// <returns>Additional information to warn the user that a linked subscription may be impacted</returns>
        private string GetAdditionalMessageForConfirmation(SubscriptionModel subscription)
        {
            // Returns an empty string for a null subscription, an empty LinkedId, or a LinkedId
            // shared by no other entry.
            string additionalMessageForConfirmation = string.Empty;

            // Subscription found
            if (subscription != null)
            {
                List<SubscriptionModel> subscriptionsLinked = new List<SubscriptionModel>();
                List<SubscriptionModel> subscriptionsLinkedOtherThanThisOne = new List<SubscriptionModel>();
                string listOfProfileOfLinkedSubscription = string.Empty;

                // An empty LinkedId means the subscription stands alone, so subscriptionsLinked
                // stays empty and no warning is built.
                if (subscription.LinkedId != Guid.Empty)
                {
                    // The match includes the subscription itself, so one linked partner gives a
                    // count of 2.
                    subscriptionsLinked = SubscriptionViewModel.Subscriptions.Where(o => o.LinkedId == subscription.LinkedId).ToList();

                    // Matching on EntityId leaves out the tapped subscription and keeps only its
                    // partners, whose profiles are listed.
                    subscriptionsLinkedOtherThanThisOne = subscriptionsLinked.Where(o => o.EntityId != subscription.EntityId).ToList();

                    if (subscriptionsLinkedOtherThanThisOne.Count > 0)
                    {
                        // Every profile other than TRN is shown as Instructor. Example: a trainee
                        // entry linked to one instructor entry gives " (type of profile of the
                        // linked subscription Instructor)".
                        listOfProfileOfLinkedSubscription = " (type of profile of the linked subscription " + string.Join(",", subscriptionsLinkedOtherThanThisOne.Select(o => o.Profile == (int)Profile.TRN ? "Trainee" : "Instructor")) + ")";
                    }
                }

                // The subscription is linked (subscriptions on the same TC with the same Email)
                additionalMessageForConfirmation = subscriptionsLinked.Count > 1 ? "This subscription is linked to other subscriptions on the same training center and the action will be valid for all of them" + listOfProfileOfLinkedSubscription + "." + Environment.NewLine : string.Empty;
            }

            return additionalMessageForConfirmation;
        }
        #endregion

        #region OnResetPINSubscription
        private async void OnResetPINSubscriptionTapped(object sender, EventArgs e)
        {
            // Drops a second tap while an earlier reset is still awaiting, so only one
            // confirmation and one reset request run at a time.
            if (_userClicked)
            {
                return;
            }

            _userClicked = true;

            if (await TrainingByRalsaro.Helpers.BackendHelper.IsReachable(null, true, true))
            {
                // Unlike delete, the subscription is read from the button's CommandParameter, so
                // the sender has to be a Button.
                SubscriptionModel subscription = (SubscriptionModel)((Button)sender).CommandParameter;
                if (subscription != null)
                {
                    string additionalMessageForConfirmation = GetAdditionalMessageForConfirmation(subscription);
                    bool answer = await DisplayAlert("Reset PIN", "You are about to reset the PIN of this subscription (TC " + subscription.TC + ")." + Environment.NewLine + additionalMessageForConfirmation + Environment.NewLine + "An email will be sent to " + subscription.Login + "." + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Yes", "No");

                    if (answer)
                    {
                        // On success the subscription is removed locally, linked entries included,
                        // because its PIN has been reset; on failure the list is left unchanged.
                        bool result = await SubscriptionHelper.ResetPIN(subscription, subscription.Login, true);
                        if (result)
                        {
                            // Remove all subscription element with the same LinkedId
                            await RemoveSubscription(subscription);

                            await this.DisplayAlert("Reset Subscription PIN", "Subscription's PIN has been reset. Please check your emails to find your new PIN.", "Ok");
                        }
                        else
                        {
                            await this.DisplayAlert("Reset Subscription PIN", "An error occured while trying to reset the PIN. Your account may be inactive. Please try again or contact support.", "Ok");
                        }
                    }
                }
            }
            else
            {
                await this.DisplayAlert("Reset Subscription PIN", "No network connection. Please, check your connectivity before reseting the PIN of your subscription.", "Ok");
            }

            // Cleared on every path that reaches here, including no network, a declined
            // confirmation and a failed reset, so the button works again afterwards.
            _userClicked = false;
        }
        #endregion

        #endregion

        #region Messaging Center Events

        #region RefreshSubscriptions
        // Refresh subscriptions
        private void RefreshSubscriptions()
        {
            // The view model is read from the binding, not from the property; before
            // InitSubscriptions has bound one, the refresh does nothing.
            SubscriptionViewModel viewModel = (SubscriptionViewModel)Content.BindingContext;
            if (viewModel == null)
            {
                return;
            }

            // We need to clear subscriptions cache
            viewModel.Subscriptions.Clear();

            #region Load saved subscriptions
            if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.Subscriptions.ToString()))
            {
                // Clearing first means a missing file or an empty result leaves the list empty
                // rather than showing stale entries.
                string subscriptionsJson = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.Subscriptions.ToString());
                List<SubscriptionModel> subscriptions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SubscriptionModel>>(subscriptionsJson);
                if (subscriptions != null)
                {
                    foreach (var subscription in subscriptions)
                    {
                        viewModel.Subscriptions.Add(subscription);
                    }
                }
            }
            #endregion

            // Rebinds the same instance once its contents have been reloaded.
            Content.BindingContext = viewModel;
        }
        #endregion

        #endregion

        #endregion

        #region RemoveSubscription
        private async Task RemoveSubscription(SubscriptionModel subscription)
        {
            // Linked subscriptions are removed together, matching the warning shown in the
            // confirmation dialog.
            if (subscription.LinkedId != Guid.Empty)
            {
                // ToList copies the matches first, so the loop below doesn't change the collection
                // it is enumerating.
                List<SubscriptionModel> subscriptionModelsToDelete = SubscriptionViewModel.Subscriptions.Where(o => o.LinkedId == subscription.LinkedId).ToList();
                foreach (var subscriptionModelToDelete in subscriptionModelsToDelete)
                {
                    SubscriptionViewModel.Subscriptions.Remove(subscriptionModelToDelete);
                }
            }
            else
            {
                // A standalone subscription is removed by instance, so the caller must pass the
                // object held in the list.
                SubscriptionViewModel.Subscriptions.Remove(subscription);
            }

            // To check whether we need to refresh menu
            bool apiBHasTraineeSubscription = SubscriptionHelper.HasTraineeSubscription();

            // Persists the reduced list so later reads and refreshes see the removal.
            SubscriptionHelper.SaveSubscriptions(SubscriptionViewModel.Subscriptions.ToList());

            bool apiCHasTraineeSubscription = SubscriptionHelper.HasTraineeSubscription();

            if (!apiCHasTraineeSubscription && apiBHasTraineeSubscription)
            {
                MessagingCenter.Send<string>("", MessagingCenterKey.RefreshMenuRemoveMyTasks.ToString());
                MessagingCenter.Send<string>("", MessagingCenterKey.RefreshMenuRemoveMyProfile.ToString());
            }

            // To check whether we need to refresh menu
            bool apiBHasInstructorSubscription = SubscriptionHelper.HasInstructorSubscription();
            // Sent whenever no instructor subscription is left, even if there was none before;
            // MyProfile removal may therefore be sent twice.
            if (!apiBHasInstructorSubscription)
            {
                MessagingCenter.Send<string>("", MessagingCenterKey.RefreshMenuRemoveSynchronization.ToString());
                MessagingCenter.Send<string>("", MessagingCenterKey.RefreshMenuRemoveMyProfile.ToString());
            }

            // Logs in again with the remaining subscriptions and reloads planning before the
            // dependent tasks and planning messages go out.
            LoginResult login = await SubscriptionHelper.Login(SubscriptionViewModel.Subscriptions.ToList(), null, true);
            PlanningResult planningResult = await PlanningHelper.LoadPlanning(true);

            // Trainee tasks are loaded only when a trainee subscription remains, using the
            // planning result's PTR task, attendance and assessment flags.
            if (SubscriptionHelper.HasAtLeastOneTraineeSubscription)
            {
                MyTasksViewModel tasks = await TraineeTasksHelper.LoadTraineeTasks(planningResult.HasPtrTasks, planningResult.HasAttendance, planningResult.HasAssessment, true);
                MessagingCenter.Send<MyTasksViewModel>(tasks, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
            }

            bool isRedirectPlanningScreen = false;
            // Sends the reloaded sessions with IsRedirectPlanningScreen set to false.
            MessagingCenter.Send<PlanningRefreshModel>(new PlanningRefreshModel() { ListSessions = planningResult.Sessions, IsRedirectPlanningScreen = isRedirectPlanningScreen }, Enums.MessagingCenterKey.PlanningLoaded.ToString());

            // Queues the profile reload message on the main thread after all the loading above has
            // finished.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Refresh user profile in Menu
                MessagingCenter.Send<string>("", Enums.MessagingCenterKey.LoadMyProfile.ToString());
            });
        }
        #endregion
    }
}
