/*
 * Code-behind for the tablet planning page: it loads sessions (cached, or fetched after a fresh
 * login when the token has expired), selects courses and sessions, scrolls both lists to the
 * current date and slides the session detail pane in and out. Refresh handlers do not fill the
 * lists directly; they broadcast the loaded data through MessagingCenter under the PlanningLoaded,
 * TrainneRegistrationLoaded and MyTasksLoaded keys. Course selection and filter clearing instead
 * hand a session list and a binding context to LoadSessions. Handlers that open popups or modal
 * pages share the _userTapped flag, so a second tap is ignored until the first one finishes.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class PlanningPage : BaseContentPage
    {
        /// <summary>
        /// Pull-to-refresh handler. It reloads the planning, logging in again first when the stored
        /// token has expired, and broadcasts the result instead of binding it here.
        /// </summary>
        private async void ListSessions_Refreshing(object sender, EventArgs e)
        {
            // IsBusy is cleared at once, so the refresh indicator does not wait for the load
            // below.
            PlanningViewModel.IsBusy = false;
            bool isExpiredToken = false;

            // A missing TokenExpirationDate property counts as expired. The stored value is cast
            // straight to DateTime and compared with local time.
            if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.TokenExpirationDate.ToString()))
            {
                DateTime tokenExpirationDate = (DateTime)Application.Current.Properties[Enums.ApplicationProperties.TokenExpirationDate.ToString()];
                if (DateTime.Now > tokenExpirationDate)
                {
                    isExpiredToken = true;
                }
            }
            else
            {
                isExpiredToken = true;
            }

            List<SessionViewModel> sessions = new List<SessionViewModel>();
            List<TraineeRegistrationViewModel> TraineeRegistrations = new List<TraineeRegistrationViewModel>();

            if (isExpiredToken)
            {
                // If the silent login fails, no planning is loaded and the two empty lists created
                // above are still broadcast below.
                LoginResult loginResult = await SubscriptionHelper.Login(null, null, isFirstTry: true);
                if (loginResult.IsOk)
                {
                    PlanningResult planningResult = await PlanningHelper.LoadPlanning();
                    sessions = planningResult.Sessions;
                    TraineeRegistrations = planningResult.TraineeRegistrations;
                }
            }
            else
            {
                PlanningResult planningResult = await PlanningHelper.LoadPlanning();
                sessions = planningResult.Sessions;
                TraineeRegistrations = planningResult.TraineeRegistrations;
            }

            // Trainee registrations are sent before the planning. The planning message carries the
            // currently selected course and IsRedirectPlanningScreen false.
            MessagingCenter.Send(TraineeRegistrations, Enums.MessagingCenterKey.TrainneRegistrationLoaded.ToString());
            MessagingCenter.Send(new PlanningRefreshModel() { ListSessions = sessions, IsRedirectPlanningScreen = false, SelectedCourse = PlanningViewModel.SelectedCourse }, Enums.MessagingCenterKey.PlanningLoaded.ToString());
        }
        /// <summary>
        /// Scrolls the sessions list to the session that best matches the selected date. The first
        /// and last entries are treated as the earliest and latest sessions. With sessions on the
        /// 3rd, 5th and 9th, a selected date of the 1st scrolls to the 3rd (Start) and the 12th
        /// scrolls to the 9th (End). The 6th scrolls to the first session dated on or after it, the
        /// 9th (Start).
        /// </summary>
        private void ScrollSessionsToDate(bool isAnimation)
        {
            if (this.PlanningViewModel.Sessions != null && this.PlanningViewModel.Sessions.Count > 0)
            {
                // Only the date part of the selection is compared, while FromDate keeps its time.
                // A session at 14:00 on the selected day therefore still counts as on or after
                // that day.
                if (this.PlanningViewModel.CurrentSelectedDate.Date < this.PlanningViewModel.Sessions.FirstOrDefault().FromDate)
                {
                    SessionViewModel session = this.PlanningViewModel.Sessions.FirstOrDefault();
                    if (session != null)
                    {
                        // ScrollTo is marshalled to the UI thread because this method can run
                        // after an awaited delay.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ListSessions.ScrollTo(session, ScrollToPosition.Start, isAnimation);
                        });
                    }
                }
                else if (this.PlanningViewModel.CurrentSelectedDate.Date > this.PlanningViewModel.Sessions.LastOrDefault().FromDate)
                {
                    SessionViewModel session = this.PlanningViewModel.Sessions.LastOrDefault();
                    if (session != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ListSessions.ScrollTo(session, ScrollToPosition.End, isAnimation);
                        });
                    }
                }
                else
                {
                    SessionViewModel session = this.PlanningViewModel.Sessions.Where(o => o.FromDate >= this.PlanningViewModel.CurrentSelectedDate.Date).FirstOrDefault();
                    if (session != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ListSessions.ScrollTo(session, ScrollToPosition.Start, isAnimation);
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Same date-matching logic as ScrollSessionsToDate, applied to the course list using each
        /// course's From date.
        /// </summary>
        private void ScrollCoursesToDate(bool isAnimation)
        {
            if (this.Courses != null && this.Courses.Count > 0)
            {
                if (this.PlanningViewModel.CurrentSelectedDate.Date < this.Courses.FirstOrDefault().From)
                {
                    CourseViewModel course = this.Courses.FirstOrDefault();
                    if (course != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CoursesListView.ScrollTo(course, ScrollToPosition.Start, isAnimation);
                        });
                    }
                }
                else if (this.PlanningViewModel.CurrentSelectedDate.Date > this.Courses.LastOrDefault().From)
                {
                    CourseViewModel course = this.Courses.LastOrDefault();
                    if (course != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CoursesListView.ScrollTo(course, ScrollToPosition.End, isAnimation);
                        });

                    }
                }
                else
                {
                    CourseViewModel course = this.Courses.Where(o => o.From >= this.PlanningViewModel.CurrentSelectedDate.Date).FirstOrDefault();
                    if (course != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CoursesListView.ScrollTo(course, ScrollToPosition.Start, isAnimation);
                        });
                    }
                }
            }
        }
        /// <summary>
        /// The one-second delay gives the list time to render its new items before scrolling.
        /// Scrolling only happens when the view model's IsScroll is set, and without animation.
        /// </summary>
        private async void ListSessions_BindingContextChanged(object sender, EventArgs e)
        {
            if (this.PlanningViewModel.IsScroll )
            {
                await Task.Delay(1000);
                ScrollSessionsToDate(false);
            }
        }
        /// <summary>
        /// Unlike the sessions list, the course list always scrolls to the selected date after the
        /// same one-second delay.
        /// </summary>
        private async void ListCourses_BindingContextChanged(object sender, EventArgs e)
        {
            await Task.Delay(1000);
            ScrollCoursesToDate(false);
        }
        /// <summary>
        /// The tapped course arrives as the tap gesture's parameter, not through a selection event.
        /// </summary>
        private async void OnCourseSelected(object sender, EventArgs e)
        {
            CourseViewModel vm = (CourseViewModel)((TappedEventArgs)e).Parameter;
            LoadSessionForACourse(vm);
        }
        /// <summary>
        /// Moves the selection highlight to the tapped course, then loads its sessions while the
        /// course spinner shows. The lookup by Id finds the matching item in Courses even when the
        /// passed view model is a different instance.
        /// </summary>
        private async void LoadSessionForACourse (CourseViewModel selectedCourse)
        {
            CourseViewModel currentSelectedCourse = Courses.FirstOrDefault(o => o.IsSelected == true);

            if (currentSelectedCourse != null)
            {
                currentSelectedCourse.IsSelected = false;
            }

            CourseViewModel course = Courses.FirstOrDefault(o => o.Id == selectedCourse.Id);
            if (course != null)
            {
                course.IsSelected = true;
            }

            ShowLoadingCourse(true);

            // The stored copy of the course decides the source. Courses inside the time frame are
            // read locally; others are fetched from the backend by TC code and team id.
            List<CourseViewModel> allCourses = PlanningHelper.GetAllCourses();
            CourseViewModel selectedCourseFromDb = allCourses.FirstOrDefault(o => o.Id == selectedCourse.Id);
            List<SessionViewModel> sessions = new List<SessionViewModel>();
            if (selectedCourseFromDb.IsInTimeFrame)
            {
                sessions = PlanningHelper.GetSessionsByCourse(selectedCourse.Id);
            }
            else
            {
                bool atLeastOneNetwork = await BackendHelper.IsReachable();
                if (atLeastOneNetwork)
                {
                    sessions = await PlanningHelper.LoadPlanningByCourse(selectedCourse.TcCode, selectedCourse.MyTeamId);
                }
                else
                {
                    // Offline, an alert is shown and the empty session list is still passed on, so
                    // the sessions pane is cleared for this course.
                    await DisplayAlert("", "No network connection. Please, check your connectivity.", "Ok");
                }
            }
            // The binding context may be null here if the page content is not bound to a
            // PlanningViewModel.
            LoadSessions(true, selectedCourse, sessions, GetCurrentPlanningBindingContext());
            ShowLoadingCourse(false);
        }
        /// <summary>
        /// Returns the page content's binding context as a PlanningViewModel, or null when there is
        /// none or the cast fails. A failed cast is reported to analytics, not rethrown.
        /// </summary>
        private PlanningViewModel GetCurrentPlanningBindingContext ()
        {
            PlanningViewModel pVm = null;
            if (this.Content.BindingContext != null)
            {
                try
                {
                    pVm = (PlanningViewModel)this.Content.BindingContext;
                }
                catch (Exception e)
                {
                    DependencyService.Get<Helpers.IGoogleAnalyticsHelper>().TrackException(e);
                }
            }
            return pVm;
        }
        /// <summary>
        /// Resets the three session filters and closes the extended filter panel. It then removes
        /// the course selection and reloads every stored session with no course attached. Unlike
        /// GetCurrentPlanningBindingContext, this cast is not guarded.
        /// </summary>
        private void ClearFilterClicked(object sender, EventArgs e)
        {
            PlanningViewModel pVm = (PlanningViewModel)this.Content.BindingContext;
            pVm.FilterShowCancelledFlight = false;
            pVm.FilterShowOnlySessionsWithMissingGradeSheet = false;
            pVm.FilterShowSessionsWithValidatedGradeSheet = false;
            pVm.DisplayExtendedFilters = false;
            CourseViewModel currentSelectedCourse = Courses.FirstOrDefault(o => o.IsSelected == true);

            if (currentSelectedCourse != null)
            {
                currentSelectedCourse.IsSelected = false;
            }

            List<SessionViewModel> sessions = PlanningHelper.GetAllSessions();
            LoadSessions(true, null, sessions, pVm);
        }
        /// <summary>
        /// The spinner's visibility and animation are switched together so a hidden spinner does
        /// not keep running.
        /// </summary>
        private void ShowLoadingCourse (bool show)
        {
            CourseLoading.IsVisible = show;
            CourseLoading.IsRunning = show;
        }
        /// <summary>
        /// Manual refresh: reloads the planning without the token check done on pull-to-refresh.
        /// Trainee tasks are reloaded only for trainee subscriptions, using the task flags returned
        /// with the planning.
        /// </summary>
        private async void RefreshPlanningClicked(object sender, EventArgs e)
        {
            ShowLoadingCourse(true);
            PlanningResult planningResult = await PlanningHelper.LoadPlanning();
            if (SubscriptionHelper.HasTraineeSubscription())
            {
                MyTasksViewModel data = await TraineeTasksHelper.LoadTraineeTasks(planningResult.HasPtrTasks, planningResult.HasAttendance, planningResult.HasAssessment);
                MessagingCenter.Send(data, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
            }
            bool isRedirectPlanningScreen = false;
            // No SelectedCourse is set on this message, unlike the pull-to-refresh broadcast.
            MessagingCenter.Send(new PlanningRefreshModel() { ListSessions = planningResult.Sessions, IsRedirectPlanningScreen = isRedirectPlanningScreen }, Enums.MessagingCenterKey.PlanningLoaded.ToString());
            ShowLoadingCourse(false);
        }
        /// <summary>
        /// Shows the tapped session in the detail pane. All sessions are deselected first, so
        /// exactly one keeps the highlight when a match is found.
        /// </summary>
        private async void OnSessionSelected(object sender, EventArgs e)
        {
            SessionViewModel selectedSession = (SessionViewModel)((TappedEventArgs)e).Parameter;

            this.PlanningViewModel.Sessions.ToList().ForEach(o => {
                o.IsSelected = false;
            });

            // Flights are matched by FlightId and other sessions by Id, because the two kinds of
            // entry are identified differently.
            SessionViewModel session2Selected = PlanningViewModel.Sessions.FirstOrDefault(o => (o.IsFlight == false && o.Id == selectedSession.Id) || (o.IsFlight == true && o.FlightId == selectedSession.FlightId));
            if (session2Selected != null)
            {
                session2Selected.IsSelected = true;
            }
            SessionDetailBuilder.LoadSessionInstructors(InstructorsStackLayout, selectedSession);
            SessionDetailBuilder.LoadSessionTrainees(TraineesStackLayout, selectedSession);
            // Previous conflicts are removed and the panel hidden before any reload, so conflicts
            // from an earlier session never stay on screen.
            this.ConflictsStackLayout.Children.Clear();
            ConflictsStackLayout.IsVisible = false;
            if (selectedSession.IsConflict)
            {
                // The conflict lookup takes the part of the session Id after the first underscore;
                // an Id of "ABC_42" sends "42".
                selectedSession.Conflicts = await PlanningHelper.LoadSessionConflicts(selectedSession.Id.Split('_')[1], selectedSession.TcCode, true);
                SessionDetailBuilder.LoadConflicts(ConflictsStackLayout, selectedSession);
            }
            this.SessionDetailPane.BindingContext = selectedSession;
            // The detail pane is slid in only while PlanningPane sits at X 0.
            if (PlanningPane.X == 0)
            {
                DisplaySessionDetail();
            }
            // When either block-off or block-on time is already saved in the database, the
            // session's local data is updated from the selected session.
            if (selectedSession.IsFlight)
            {
                bool pushReapply = false;
                if (selectedSession.Flight.BlockOffSaveStatus == Constants.FlightSaveStatus.SavedInDatabase)
                {
                    pushReapply = true;
                }
                if (selectedSession.Flight.BlockOnSaveStatus == Constants.FlightSaveStatus.SavedInDatabase)
                {
                    pushReapply = true;
                }
                if (pushReapply)
                {
                    PlanningHelper.UpdateLocalDataSession(selectedSession);
                }
            }
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.SessionDetail.GetStringValue());
        }
        /// <summary>
        /// Opens the time-entry popup to record block-off time for the flight bound to the tapped
        /// button. The _userTapped flag ignores further taps until the popup push completes.
        /// </summary>
        private async void BlockOff(object sender, EventArgs args)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            SessionViewModel selectedSession = (SessionViewModel)((Button)sender).CommandParameter;

            // Title and IsBlockOffSignal are set on the shared flight object, telling the same
            // popup whether this is block off (true) or block on (false).
            selectedSession.Flight.TimeEntryTitle = "Block Off";
            selectedSession.Flight.IsBlockOffSignal = true;

            // The placeholder session created in the initializer is replaced two lines later by
            // the tapped session.
            TimeEntryPageViewModel pageVm = new TimeEntryPageViewModel() { Session = new SessionViewModel() };
            pageVm.IsBlockOnOff = true;
            pageVm.Session = selectedSession;
            pageVm.IsDateFormat = true;
            TimeEntry deleteConfirmation = new TimeEntry(pageVm);
            await PopupNavigation.Instance.PushAsync(deleteConfirmation, true);
            _userTapped = false;
        }
        /// <summary>
        /// Mirror of BlockOff for block-on time. IsBlockOffSignal is false here, which is the only
        /// difference besides the title.
        /// </summary>
        private async void BlockOn(object sender, EventArgs args)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            SessionViewModel selectedSession = (SessionViewModel)((Button)sender).CommandParameter;

            selectedSession.Flight.TimeEntryTitle = "Block On";
            selectedSession.Flight.IsBlockOffSignal = false;

            TimeEntryPageViewModel pageVm = new TimeEntryPageViewModel() { Session = new SessionViewModel() };
            pageVm.IsBlockOnOff = true;
            pageVm.Session = selectedSession;
            pageVm.IsDateFormat = true;
            TimeEntry deleteConfirmation = new TimeEntry(pageVm);
            await PopupNavigation.Instance.PushAsync(deleteConfirmation, true);
            _userTapped = false;
        }
        private void TestSynchro(object sender, EventArgs args)
        {
            AbInitioHelper.SaveFlightToBeSynchronizedToMyTeam().ContinueWith(delegate (System.Threading.Tasks.Task data)
            {
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        /// <summary>
        /// Slides the course, sessions and detail panes left by the course pane's width. Column 1
        /// then takes that width and column 2 the rest of the main page width. With a 1280 page and
        /// a 400 course pane, the columns become 400 and 880 and every pane moves by -400.
        /// </summary>
        public void DisplaySessionDetail(uint speed = 100)
        {
            double SessionsPaneWidth = CoursesPane.Width;
            double SessionDetailPaneWidth = Application.Current.MainPage.Width;
            PlanningViewModel.IsSessionSelected = true;
            // On UWP the date picker is hidden while the detail pane is shown.
            if (Device.RuntimePlatform == Device.UWP)
            {
                CurrentDatePicker.IsVisible = false;
            }
            CoursesPane.TranslateTo(SessionsPaneWidth * -1, 0, speed, Easing.Linear);
            SessionsPane.TranslateTo(SessionsPaneWidth * -1, 0, speed, Easing.Linear);
            PlanningPane.ColumnDefinitions[1].Width = SessionsPaneWidth;
            PlanningPane.ColumnDefinitions[2].Width = SessionDetailPaneWidth - SessionsPaneWidth;
            SessionDetailPane.TranslateTo(SessionsPaneWidth * -1, 0, speed, Easing.Linear);
        }
        /// <summary>
        /// Reverses DisplaySessionDetail over the same 100 ms. The detail pane moves off to the
        /// right by the full page width, the course and sessions panes return to X 0, and column 1
        /// is widened to the page width minus the course pane width.
        /// </summary>
        private void OnFilterCourseBack(object sender, EventArgs e)
        {
            uint speed = 100;
            double SessionsPaneWidth = CoursesPane.Width;
            double SessionDetailPaneWidth = Application.Current.MainPage.Width;
            PlanningViewModel.IsSessionSelected = false;
            // Every session is marked selected when leaving the detail view.
            this.PlanningViewModel.Sessions.ToList().ForEach(o => {
                o.IsSelected = true;
            });
            SessionDetailPane.TranslateTo(SessionDetailPaneWidth, 0, speed, Easing.Linear);
            PlanningPane.ColumnDefinitions[1].Width = SessionDetailPaneWidth - SessionsPaneWidth;
            CoursesPane.TranslateTo(0, 0, speed, Easing.Linear);
            SessionsPane.TranslateTo(0, 0, speed, Easing.Linear);
        }
        /// <summary>
        /// Opens the flight hour record page for the tapped session as the instructor subscribed to
        /// the session's training centre. Any exception in the subscription lookup, the flight
        /// checks or the navigation shows the generic error message, and the tap guard is released
        /// afterwards.
        /// </summary>
        public async void OpenFhr_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            SessionViewModel selectedSession = (SessionViewModel)((Button)sender).CommandParameter;
            try
            {
                // The first instructor (INS) subscription for the session's TC code supplies the
                // subscriber id stored on the session.
                SubscriptionModel instructorSubscription = SubscriptionHelper.GetAllSubscriptions().Where(o => o.Profile == Enums.Profile.INS && o.TC == selectedSession.TcCode).FirstOrDefault();
                int subsciptionId = instructorSubscription.SubscriberId;
                selectedSession.SubscribedInstructorId = subsciptionId;
                // Flights additionally need locally stored airports and equipments. If either
                // check fails, a specific message is sent and the method returns early, releasing
                // the tap guard itself.
                if (selectedSession.IsFlight)
                {
                    bool isSuccess = false;
                    /*Check if Airports are set */
                    isSuccess = AbInitioHelper.CheckAirportsLocalFileContent();
                    if (!isSuccess)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to get the airports.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                        _userTapped = false;
                        return;
                    }

                    /*Check if Equipments are set */
                    isSuccess = AbInitioHelper.CheckEquipmentsLocalFileContent();
                    if (!isSuccess)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("An error occured while trying to get the equipments.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                        _userTapped = false;
                        return;
                    }

                    // The session is replaced with the helper's result, which sets the
                    // single/multi-engine property from the local physical resource. The duration
                    // is then written to the local FHR file before the page opens.
                    selectedSession = AbInitioHelper.SetSingleMultiEnginePropertyWithLocalPhysicalResource(selectedSession);

                    AbInitioHelper.SetSingleMultiEngineDurationInLocalFhrFile(selectedSession);
                }
                FlightHourRecordPage fhrPage = new FlightHourRecordPage(selectedSession);
                await Navigation.PushModalAsync(fhrPage);
            }
            catch (Exception ex)
            {
                string data = ex.Message;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
            _userTapped = false;
        }
        /// <summary>
        /// Opens the grade sheet for the tapped trainee. The session's numeric key is the SessionId
        /// with the "TcCode_" prefix removed: TC code "ABC" and SessionId "ABC_42" give 42.
        /// </summary>
        public async void OpenGradeSheet_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            TraineeViewModel selectedTraineeViewModel = (TraineeViewModel)((Button)sender).CommandParameter;

            // If what remains is not an integer, an error message is sent and no page opens.
            if (!int.TryParse(selectedTraineeViewModel.SessionId.Replace(selectedTraineeViewModel.SessionTcCode + "_", ""), out int sessionPrimaryKey))
            {
                MessagingCenter.Send("An error occured while trying to open the grade sheet. Please try again.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                _userTapped = false;
                return;
            }

            GradeSheetPage gspage = new GradeSheetPage(selectedTraineeViewModel.SessionTcCode, sessionPrimaryKey, selectedTraineeViewModel.Id);
            await Navigation.PushModalAsync(gspage);
            _userTapped = false;
        }
        /// <summary>
        /// Opens a drop-down popup to change the flight's physical resource, or reports missing
        /// equipment data when no resources are linked to the session's TC code.
        /// </summary>
        private async void UpdatePhysicalResources_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            SessionViewModel selectedSession = (SessionViewModel)((Button)sender).CommandParameter;

            bool isPhysicalResourceListAvailable = AbInitioHelper.ArePhysicalResourcesRelatedToTcCode(selectedSession.TcCode);
            if (isPhysicalResourceListAvailable)
            {
                DropDownPopupPageViewModel pageVm = new DropDownPopupPageViewModel();
                // The empty view model created above is replaced by the helper's list. The flight
                // id, current code and item name are then set so the popup knows what it edits.
                pageVm = await AbInitioHelper.GetPhysicalResourcesFhrList(selectedSession.TcCode);
                pageVm.FlightId = selectedSession.Flight.Id;
                pageVm.PhysicalResourceCode = selectedSession.EquipmentsStr;
                pageVm.DropDownItemName = Constants.DropDownItemName.FlightPhysicalResource;
                // The entry whose Code equals the session's EquipmentsStr is pre-selected; if none
                // matches, nothing is highlighted.
                PhysicalResourceViewModel physicalResourceViewModel = pageVm.PhysicalResources.Where(o => o.Code == pageVm.PhysicalResourceCode).FirstOrDefault();
                if (physicalResourceViewModel != null)
                {
                    physicalResourceViewModel.IsSelected = true;
                }
                DropDownPopup deleteConfirmation = new DropDownPopup(pageVm);
                await PopupNavigation.Instance.PushAsync(deleteConfirmation, true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("Equipments information missing. Please re-open the app to get data.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
            _userTapped = false;
        }
    }
}
