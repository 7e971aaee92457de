/*
 * Shows the user's planning as a date-ordered session list that is rebuilt whenever a
 * PlanningLoaded message arrives on MessagingCenter. Pull-to-refresh and the refresh button both
 * fetch planning through PlanningHelper and then publish that message, so the list is not updated
 * directly. Each reload goes through the subscription set up in the constructor. LoadSessions
 * builds a fresh view model, rebinds the content and calls ScrollToDate, which moves the list to
 * the session nearest the selected date.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanningPage : BaseContentPage
    {
        /// <summary>
        /// LoadSessions replaces this instance on every reload, so the handlers read it through
        /// this property each time rather than holding an old copy.
        /// </summary>
        public PlanningViewModel PlanningViewModel { get; set; }

        public PlanningPage()
        {
            InitializeComponent();

            Title = "Planning";

            // Set the view model for this view.
            PlanningViewModel = new PlanningViewModel
            {
                IsBusy = true
            };
            // The first view model starts busy, so the page shows as loading until the first
            // PlanningLoaded message clears IsBusy.
            this.Content.BindingContext = PlanningViewModel;

            // LoadSessions runs before the toolbar is rebuilt because the toolbar reads
            // HasSubscriptions and SelectedCourse from the view model that LoadSessions has just
            // created.
            MessagingCenter.Subscribe<PlanningRefreshModel>(this, Enums.MessagingCenterKey.PlanningLoaded.ToString(), (planningRefreshModel) =>
            {
                LoadSessions(planningRefreshModel.IsRedirectPlanningScreen, planningRefreshModel.SelectedCourse, planningRefreshModel.ListSessions);

                if (planningRefreshModel.IsRedirectPlanningScreen)
                {
                    // When the message asks for a redirect, this page is wrapped in a new
                    // NavigationPage and set as Detail. The cast assumes the app's MainPage is a
                    // MainPhonePage.
                    MainPhonePage mainPhonePage = (MainPhonePage)Application.Current.MainPage;
                    mainPhonePage.Detail = new NavigationPage(this);
                }

                // Add toolbar item
                ToolbarItems.Clear();
                // The filter button is offered only when at least one subscription exists. Its
                // icon switches to filterselected.png while a course filter is active.
                if (PlanningViewModel.HasSubscriptions)
                {
                    ToolbarItems.Add(new ToolbarItem("Filter", PlanningViewModel?.SelectedCourse != null ? "filterselected.png" : "filter.png", async () =>
                    {
                        // The current course selection is handed to CoursesPage, which is shown
                        // modally.
                        CoursesPage coursesPage = new CoursesPage(PlanningViewModel.SelectedCourse);
                        await Navigation.PushModalAsync(coursesPage, true);
                    }));
                }

                // Both flags are cleared at the end of every message, including ones carrying
                // empty lists, so the refresh spinner and the busy state stop.
                ListSessions.IsRefreshing = false;
                PlanningViewModel.IsBusy = false;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance is reported to analytics under the sessions-list page name.
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.SessionsList.GetStringValue());
        }

        private async void ListSessions_BindingContextChanged(object sender, EventArgs e)
        {
            // IsScroll comes from IsRedirectPlanningScreen in LoadSessions. The handler waits one
            // second after the rebind before scrolling to the selected date.
            if (PlanningViewModel.IsScroll)
            {
                await Task.Delay(1000);
                ScrollToDate(false);
            }
        }

        private async void ListSessions_Refreshing(object sender, EventArgs e)
        {
            // The token counts as expired when its stored expiration time has passed or when no
            // expiration time has been stored.
            bool isAccessTokenExpired = false;
            if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.TokenExpirationDate.ToString()))
            {
                DateTime tokenExpirationDate = (DateTime)Application.Current.Properties[Enums.ApplicationProperties.TokenExpirationDate.ToString()];

                if (DateTime.Now > tokenExpirationDate)
                    isAccessTokenExpired = true;
            }
            else
            {
                isAccessTokenExpired = true;
            }

            var listSessions = new System.Collections.Generic.List<SessionViewModel>();
            var listTraineeRegVM = new System.Collections.Generic.List<TraineeRegistrationViewModel>();
            if (isAccessTokenExpired)
            {
                // With an expired token, a silent login is tried first. If it fails, both empty
                // lists are still published, so the spinner stops and LoadSessions falls back to
                // stored sessions when no course is selected.
                var loginResult = await SubscriptionHelper.Login(null, null, true);
                if (loginResult.IsOk)
                {
                    var planningResult = await PlanningHelper.LoadPlanning();
                    listSessions = planningResult.Sessions;
                    listTraineeRegVM = planningResult.TraineeRegistrations;
                }
            }
            else 
            {
                var planningResult = await PlanningHelper.LoadPlanning();
                listSessions = planningResult.Sessions;
                listTraineeRegVM = planningResult.TraineeRegistrations;
            }

            // Trainee registrations go out on their own message before the planning message. The
            // planning message keeps the current SelectedCourse and does not redirect.
            MessagingCenter.Send<System.Collections.Generic.List<TraineeRegistrationViewModel>>(listTraineeRegVM, Enums.MessagingCenterKey.TrainneRegistrationLoaded.ToString());
            MessagingCenter.Send(new PlanningRefreshModel { ListSessions = listSessions, IsRedirectPlanningScreen = false, SelectedCourse = PlanningViewModel.SelectedCourse }, Enums.MessagingCenterKey.PlanningLoaded.ToString());
        }

        private void LoadSessions(bool isDisplayScreen, CourseViewModel selectedCourse, System.Collections.Generic.List<SessionViewModel> listSessions = null)
        {
            // A null list, or an empty list with no course filter, is replaced by GetAllSessions.
            // An empty list with a course selected stays empty, so the filtered view shows no
            // sessions.
            if (listSessions == null || (listSessions.Count == 0 && selectedCourse == null))
                listSessions = PlanningHelper.GetAllSessions();

            if (listSessions != null)
            {
                DateTime? currentFromDate = null;
                listSessions = listSessions.OrderBy(o => o.From).ToList();
                // After sorting by From, only the first session of each run with the same FromDate
                // gets IsFirstSessiongroup set. For example, FromDate values 1st, 1st, 2nd flag
                // the first and third sessions.
                foreach (var session in listSessions)
                {
                    if (currentFromDate != null && currentFromDate == session.FromDate)
                        continue;

                    session.IsFirstSessiongroup = true;
                    currentFromDate = session.FromDate;
                }

                // A new view model is built instead of updating the old one, so IsBusy here starts
                // at its default and the whole content is rebound.
                PlanningViewModel = new PlanningViewModel();

                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.LastDateUpdate.ToString()))
                {
                    PlanningViewModel.LastDateUpdate = (DateTime)Application.Current.Properties[Enums.ApplicationProperties.LastDateUpdate.ToString()];
                }

                PlanningViewModel.Sessions = new System.Collections.ObjectModel.ObservableCollection<SessionViewModel>(listSessions);
                PlanningViewModel.HasSubscriptions = SubscriptionHelper.GetAllSubscriptions().Count > 0;
                PlanningViewModel.HasSessions = PlanningViewModel.Sessions.Count > 0;
                // Network partner fields are set only when a course is selected; otherwise they
                // keep the new instance's defaults.
                if (selectedCourse != null)
                {
                    PlanningViewModel.IsNetworkPartner = selectedCourse.IsNetwork;
                    PlanningViewModel.NetworkPartner = selectedCourse.NetworkPartner;
                }
                PlanningViewModel.IsScroll = isDisplayScreen;
                PlanningViewModel.SelectedCourse = selectedCourse;
                this.Content.BindingContext = PlanningViewModel;

                ScrollToDate(false);
            }
        }

        private async void RefreshPlanningClicked(object sender, EventArgs e)
        {
            var planningResult = await PlanningHelper.LoadPlanning();
            // Trainee tasks are reloaded only for a trainee subscription, using the task flags
            // returned with the planning result.
            if (SubscriptionHelper.HasTraineeSubscription())
            {
                var traineeTasks = await TraineeTasksHelper.LoadTraineeTasks(planningResult.HasPtrTasks, planningResult.HasAttendance, planningResult.HasAssessment);

                MessagingCenter.Send(traineeTasks, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
            }

            bool isRedirectPlanningScreen = false;
            
            // Unlike pull-to-refresh, this message leaves SelectedCourse unset, so LoadSessions
            // stores a null course and the filter is dropped.
            MessagingCenter.Send(new PlanningRefreshModel { ListSessions = planningResult.Sessions,
                    IsRedirectPlanningScreen = isRedirectPlanningScreen }, Enums.MessagingCenterKey.PlanningLoaded.ToString());
        }

        private void OnCurrentDateTapped(object sender, System.EventArgs e)
        {
            // Tapping the date label focuses the picker, which opens its date selection.
            CurrentDatePicker.Focus();
        }

        private void CurrentDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            PlanningViewModel.CurrentSelectedDate = e.NewDate;

            ScrollToDate(false);
        }

        /// <summary>
        /// The scroll target depends on where the selected date falls. A date before the first
        /// session scrolls to the first session at Start, and a date after the last FromDate
        /// scrolls to the last session at End. Otherwise the list scrolls to the first session on
        /// or after the date. For example, with sessions on the 3rd and 10th and the 5th picked, it
        /// scrolls to the session on the 10th. This relies on the sorted order LoadSessions leaves.
        /// </summary>
        private void ScrollToDate(bool isAnimation)
        {
            if (PlanningViewModel.Sessions != null && PlanningViewModel.Sessions.Count > 0)
            {
                if (PlanningViewModel.CurrentSelectedDate.Date < PlanningViewModel.Sessions.First().FromDate)
                {
                    var session = PlanningViewModel.Sessions.First();
                    if (session != null)
                        ListSessions.ScrollTo(session, ScrollToPosition.Start, isAnimation);
                }
                else if (PlanningViewModel.CurrentSelectedDate.Date > PlanningViewModel.Sessions.Last().FromDate)
                {
                    var session = PlanningViewModel.Sessions.Last();
                    if (session != null)
                        ListSessions.ScrollTo(session, ScrollToPosition.End, isAnimation);
                }
                else
                {
                    var session = PlanningViewModel.Sessions.Where(o => o.FromDate >= PlanningViewModel.CurrentSelectedDate.Date).FirstOrDefault();
                    if (session != null)
                        ListSessions.ScrollTo(session, ScrollToPosition.Start, isAnimation);
                }
            }
        }

        private async void OnSessionSelected(object sender, EventArgs e)
        {
            // The tapped session arrives as the gesture's parameter, and the cast expects a
            // SessionViewModel there.
            var session = (SessionViewModel)((TappedEventArgs)e).Parameter;
            SessionDetailPage sessionDetailPage = new SessionDetailPage(session);
            await this.Navigation.PushAsync(sessionDetailPage);
        }
    }


}
