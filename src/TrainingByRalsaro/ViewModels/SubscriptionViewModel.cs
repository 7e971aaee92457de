/*
 * Collects a training-center choice, an email and a PIN, validates them in a fixed order, and
 * registers the subscription through the backend helper, replacing the local subscription list
 * with the one the server returns. Validation failures and a missing connection are reported as
 * ApplicationMessage strings through MessagingCenter rather than thrown. After a successful
 * registration it clears the form, then reloads grade sheet info, planning and, for trainee
 * subscriptions, tasks, broadcasting each result under its own MessagingCenter key.
 * HasSubscriptions and NoSubscription are derived from Subscriptions, whose setter wires change
 * notifications for them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TrainingByRalsaro.Models;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class SubscriptionViewModel : PageBaseViewModel
    {
        public SubscriptionViewModel()
        {
            TrainingCenters = new ObservableCollection<TrainingCenterLightViewModel>();
            // Assigning through the property setter attaches the CollectionChanged handler, so the
            // two derived flags notify from the start.
            Subscriptions = new ObservableCollection<SubscriptionModel>();
            RegisterCommand = new Command(OnRegister);
        }

        public ICommand RegisterCommand { get; }

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        private string _PIN;
        public string PIN
        {
            get { return _PIN; }
            set
            {
                _PIN = value;
                OnPropertyChanged("PIN");
            }
        }

        private TrainingCenterLightViewModel _selectedTrainingCenter;
        public TrainingCenterLightViewModel SelectedTrainingCenter
        {
            get { return _selectedTrainingCenter; }
            set
            {
                _selectedTrainingCenter = value;
                OnPropertyChanged("SelectedTrainingCenter");
            }
        }

        private ObservableCollection<TrainingCenterLightViewModel> _trainingCenters;
        public ObservableCollection<TrainingCenterLightViewModel> TrainingCenters
        {
            get { return _trainingCenters; }
            set
            {
                _trainingCenters = value;
                OnPropertyChanged("TrainingCenters");
            }
        }

        private ObservableCollection<SubscriptionModel> _subscriptions;
        public ObservableCollection<SubscriptionModel> Subscriptions
        {
            get { return _subscriptions; }
            set
            {
                _subscriptions = value;
                if (_subscriptions != null)
                {
                    // The derived flags have no setters, so add and remove events on the list must
                    // raise their change notifications here.
                    _subscriptions.CollectionChanged += (sender, e) => { OnPropertyChanged("HasSubscriptions"); OnPropertyChanged("NoSubscription"); };
                }
                OnPropertyChanged("Subscriptions");
                OnPropertyChanged("HasSubscriptions");
                OnPropertyChanged("NoSubscription");
            }
        }

        public bool HasSubscriptions
        {
            // A null list counts as having no subscriptions, so this is always the exact opposite
            // of NoSubscription.
            get { return Subscriptions != null && Subscriptions.Count > 0; }
        }

        public bool NoSubscription
        {
            get { return Subscriptions == null || Subscriptions.Count == 0; }
        }

        public object MessageCenter { get; private set; }

        /// <summary>
        /// Only the first failing check is reported. IsBusy stays true while the backend calls
        /// below are awaited.
        /// </summary>
        public async void OnRegister()
        {
            IsBusy = true;

            if (SelectedTrainingCenter == null)
            {
                MessagingCenter.Send("Please select a training center.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
            else if (string.IsNullOrEmpty(Email))
            {
                MessagingCenter.Send("Please enter an email.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
            else if (!IsValidEmail(Email))
            {
                MessagingCenter.Send("Please enter a valid email.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
            else if (string.IsNullOrEmpty(PIN))
            {
                MessagingCenter.Send("Please enter a PIN.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
            else if (Subscriptions.Any(o => o.TC == SelectedTrainingCenter.Code && o.Login == Email && o.PIN == PIN))
            {
                MessagingCenter.Send("This subscription already exists.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
            else if (await Helpers.BackendHelper.IsReachable(null, true, true))
            {
                var subscription = new SubscriptionModel
                {
                    TC = SelectedTrainingCenter.Code,
                    Login = Email,
                    PIN = PIN
                };

                LoginResult loginResult = await Helpers.SubscriptionHelper.AddSubscription(subscription);

                // If the result or its list is null, nothing changes, no message is sent, and the
                // form keeps its values.
                if (loginResult != null && loginResult.ListSubscriptions != null)
                {
                    // Going through the setter notifies Subscriptions and both derived flags and
                    // hooks the new collection's CollectionChanged event.
                    Subscriptions = new ObservableCollection<SubscriptionModel>(loginResult.ListSubscriptions);

                    // A result that is not OK still replaces the list above. Only success with a
                    // non-empty list clears the form and triggers the reloads.
                    if (loginResult.IsOk && Subscriptions.Count > 0)
                    {
                        Email = "";
                        PIN = "";
                        SelectedTrainingCenter = null;

                        await Helpers.InitHelper.GetGradeSheetGlobalInfos(true);

                        // Planning is loaded after grade sheet info. Its flags decide what the
                        // trainee task load below requests.
                        var planningResult = await Helpers.PlanningHelper.LoadPlanning(true);
                        var refreshListSessions = planningResult.Sessions;
                        if (planningResult.TraineeRegistrations != null)
                            MessagingCenter.Send(planningResult.TraineeRegistrations, Enums.MessagingCenterKey.TrainneRegistrationLoaded.ToString());

                        // The redirect flag is true only on phones, so those devices switch to the
                        // planning screen.
                        MessagingCenter.Send(new Models.PlanningRefreshModel() { ListSessions = refreshListSessions, IsRedirectPlanningScreen = Helpers.DeviceHelper.IsPhone() }, Enums.MessagingCenterKey.PlanningLoaded.ToString());

                        // Trainee tasks are loaded only when a trainee subscription exists.
                        if (Helpers.SubscriptionHelper.HasTraineeSubscription())
                        {
                            var myTaskVM = await Helpers.TraineeTasksHelper.LoadTraineeTasks(planningResult.HasPtrTasks, planningResult.HasAttendance, planningResult.HasAssessment, true);
                            MessagingCenter.Send(myTaskVM, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The payload is empty. Only the LoadMyProfile key matters, and it is
                            // sent on the main thread.
                            MessagingCenter.Send("", Enums.MessagingCenterKey.LoadMyProfile.ToString());
                        });
                    }
                }
            }
            else
            {
                MessagingCenter.Send("No network connection. Please, check your connectivity.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }

            IsBusy = false;
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(email, @"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,6})$");
            }
            catch (Exception ex)
            {
                // A regex exception is logged without being rethrown, and the email is treated as
                // invalid.
                DependencyService.Get<Helpers.IGoogleAnalyticsHelper>().TrackException(ex, false);
                return false;
            }
        }
    }
}
