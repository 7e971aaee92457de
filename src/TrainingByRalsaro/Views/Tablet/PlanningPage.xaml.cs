/*
 * Keeps a tablet planning page in step with local data through MessagingCenter messages subscribed
 * in the constructor. The PlanningLoaded message rebuilds the session list through LoadSessions.
 * LoadSessions sorts and filters stored sessions, marks the first session of each day, and
 * replaces PlanningViewModel and the page's binding context. The handler then rebuilds the course
 * list. The other messages change picto colours, physical resource or cancellation state on
 * sessions already shown in ListSessions; the grade sheet and FHR refreshes also write the whole
 * stored session list back to the Sessions file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanningPage : BaseContentPage
    {
        /// <summary>
        /// Replaced as a whole on each PlanningLoaded message and set as the ItemsSource of
        /// CoursesListView, rather than being updated item by item.
        /// </summary>
        public ObservableCollection<CourseViewModel> Courses { get; set; }
        private bool _userTapped;
        /// <summary>
        /// LoadSessions swaps in a new instance, so code must read this property when it runs
        /// instead of keeping an earlier reference.
        /// </summary>
        public PlanningViewModel PlanningViewModel { get; set; }

        public PlanningPage()
        {
            InitializeComponent();
            Title = "Planning";
            // The first instance is created busy, and nothing on it clears IsBusy, so it stays
            // busy until the PlanningLoaded handler replaces it.
            PlanningViewModel = new PlanningViewModel
            {
                IsBusy = true
            };
            Content.BindingContext = PlanningViewModel;

            // Sessions are loaded first with the current binding context passed along, so the
            // filter choices carry over to the new view model before the panes and course list are
            // updated.
            MessagingCenter.Subscribe<PlanningRefreshModel>(this, Enums.MessagingCenterKey.PlanningLoaded.ToString(), (planningRefreshModel) =>
            {
                LoadSessions(planningRefreshModel.IsRedirectPlanningScreen, planningRefreshModel.SelectedCourse, planningRefreshModel.ListSessions, GetCurrentPlanningBindingContext());

                if (planningRefreshModel.IsRedirectPlanningScreen)
                {
                    // The cast requires the application's main page to be a MainTabletPage; any
                    // other page type throws InvalidCastException here.
                    var mainTabletPage = ((MainTabletPage)Application.Current.MainPage);
                    mainTabletPage.CurrentPage = mainTabletPage.Children[0];
                    // The planning pane slides left by the courses pane width over 250 ms, and the
                    // detail pane takes x and width of PlanningPane.Width minus CoursesPane.Width;
                    // with 1200 and 380 that gives x 820 and width 820.
                    PlanningPane.TranslateTo(CoursesPane.Width * -1, 0, 250,null);
                    SessionDetailPane.LayoutTo(new Rectangle(PlanningPane.Width - CoursesPane.Width, 0, PlanningPane.Width - CoursesPane.Width, SessionDetailPane.Height), 250);
                }

                // Build the courses list
                var courses = PlanningHelper.GetCoursesWithoutBooking();

                if (courses != null)
                {
                    // Courses sharing an Id collapse to the first one in list order; ids 3, 5, 3
                    // become 3, 5.
                    courses = courses.GroupBy(o => o.Id).Select(o => o.First()).ToList();
                }

                // A null course result becomes an empty collection, so the list view never gets a
                // null source.
                Courses = new ObservableCollection<CourseViewModel>(courses ?? new List<CourseViewModel>());
                CoursesListView.ItemsSource = Courses;

                PlanningViewModel.IsBusy = false;


                // The first column is fixed at 380 and the second takes the rest of the main page
                // width; a 1280-wide page gives 900.
                double columnWidth = 380;
                double width = Application.Current.MainPage.Width;
                double height = Application.Current.MainPage.Height;
                PlanningPane.ColumnDefinitions[0].Width = columnWidth;
                PlanningPane.ColumnDefinitions[1].Width = width - columnWidth;

                PlanningViewModel.IsSessionSelected = false;
            });

            MessagingCenter.Subscribe<SimplePlanningRefreshModel>(this, Enums.MessagingCenterKey.RefreshPlanningGradeSheet.ToString(), (planningRefreshModel) =>
            {
                // When ListSessions does not hold an ObservableCollection of SessionViewModel,
                // such as before the first load, this message changes nothing.
                var pilotlistview = ListSessions.ItemsSource as ObservableCollection<SessionViewModel>;

                if (pilotlistview != null)
                {
                    // The stored list is read once, updated by each matching shown session in
                    // turn, and then saved as JSON to the Sessions file, even when no session
                    // matched.
                    var sessions = PlanningHelper.GetAllSessions();
                    // A shown session matches when its own id is in the message's list. It also
                    // matches when it has a Flight and either the flight's session id or the
                    // session id of any mission of any of its pilots is in the list.
                    foreach (var session in pilotlistview.Where(s => planningRefreshModel.ListSessionIds.Contains(s.SessionId) || (s.Flight != null && (planningRefreshModel.ListSessionIds.Contains(s.Flight.SessionId) || s.Pilots.Any(p => p.Missions.Any(m => planningRefreshModel.ListSessionIds.Contains(m.SessionId)))))))
                    {
                        session.RefreshGradeSheetPictoColor();
                        sessions = PlanningHelper.SetGradeSheetPictoInSessionLocalData(sessions, session);
                    }

                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(sessions));
                }
            });

            MessagingCenter.Subscribe<SimplePlanningRefreshModel>(this, Enums.MessagingCenterKey.RefreshPlanningFHR.ToString(), (planningRefreshModel) =>
            {
                var pilotlistview = ListSessions.ItemsSource as ObservableCollection<SessionViewModel>;

                if (pilotlistview != null)
                {
                    var sessions = PlanningHelper.GetAllSessions();
                    // Unlike the grade sheet refresh, pilot missions are not checked here; only
                    // the session id and the flight's session id count.
                    foreach (var session in pilotlistview.Where(s => planningRefreshModel.ListSessionIds.Contains(s.SessionId) || (s.Flight != null && planningRefreshModel.ListSessionIds.Contains(s.Flight.SessionId))))
                    {
                        session.RefreshFlightHourRecordPictoColor();
                        sessions = PlanningHelper.SetFhrPictoColorInSessionLocalData(sessions, session);
                    }

                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(sessions));
                }
            });

            MessagingCenter.Subscribe<PhysicalResourcePlanningRefreshModel>(this, Enums.MessagingCenterKey.RefreshPhysicalResourcePlanning.ToString(), (physicalResourcePlanningRefreshModel) =>
            {
                var pilotlistview = ListSessions.ItemsSource as ObservableCollection<SessionViewModel>;

                if (pilotlistview != null)
                {
                    // Only the first shown session whose flight id matches is updated; when none
                    // matches, the message is ignored.
                    var session = pilotlistview.Where(s => s.Flight != null && physicalResourcePlanningRefreshModel.FlightId == s.Flight.Id).FirstOrDefault();

                    if (session != null)
                    {
                        session.Flight.PhysicalResourceCode = physicalResourcePlanningRefreshModel.PhysicalResourceCode;
                        // After the code is set, a change is raised for EquipmentsStr so that
                        // bindings on that property read it again.
                        session.OnPropertyChanged("EquipmentsStr");

                        // The message's SavedInDatabase flag picks one of two save statuses for
                        // the physical resource.
                        if (physicalResourcePlanningRefreshModel.SavedInDatabase)
                        {
                            session.Flight.PhysicalResourceSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                        }
                        else
                        {
                            session.Flight.PhysicalResourceSaveStatus = Constants.FlightSaveStatus.SavedLocally;
                        }
                    }
                }
            });

            MessagingCenter.Subscribe<FlightPlanningRefreshModel>(this, Enums.MessagingCenterKey.RefreshFlightCancellationPlanning.ToString(), (flightCancellationPlanningRefreshModel) =>
            {
                var pilotlistview = ListSessions.ItemsSource as ObservableCollection<SessionViewModel>;

                if (pilotlistview != null)
                {
                    var session = pilotlistview.Where(s => s.Flight != null && flightCancellationPlanningRefreshModel.FlightId == s.Flight.Id).FirstOrDefault();

                    if (session != null)
                    {
                        // Marks the flight as unplanned and the session as cancelled; on the next
                        // LoadSessions, cancelled flights are shown only when
                        // FilterShowCancelledFlight is set.
                        session.Flight.IsFlightPlanned = false;
                        session.IsFlightCancelled = true;

                        if (flightCancellationPlanningRefreshModel.SavedInDatabase)
                        {
                            session.Flight.CancellationReasonSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                        }
                        else
                        {
                            session.Flight.CancellationReasonSaveStatus = Constants.FlightSaveStatus.SavedLocally;
                        }
                    }
                }
            });
        }

        protected async override void OnAppearing()
        {
            // DisplaySessionDetail runs after 500 ms only when some session is unselected.
            // Task.Run returns as soon as the delay is scheduled, so the await does not wait for
            // the delay. The continuation runs on a thread-pool thread, and the tracking below
            // goes ahead at once.
            if (PlanningViewModel.Sessions.Any(o => !o.IsSelected))
            {
                await Task.Run(() =>
                {
                    Task.Delay(500).ContinueWith(data =>
                    {
                        DisplaySessionDetail();
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
                });
            }

            // Enregistrement dans les statistiques GA 
            var googleAnalyticsHelper = DependencyService.Get<IGoogleAnalyticsHelper>();
            // Records a page view each time the page appears.
            googleAnalyticsHelper.TrackPage(Enums.TrackingPage.SessionsList.GetStringValue());
        }

        /// <summary>
        /// On UWP a tap toggles the picker's visibility, and only while no session is selected; on
        /// other platforms it focuses the picker.
        /// </summary>
        void OnCurrentDateTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "UWP")
            {
                if (!PlanningViewModel.IsSessionSelected)
                {
                    if (!CurrentDatePicker.IsVisible)
                    {
                        CurrentDatePicker.IsVisible = true;
                    }
                    else
                    {
                        CurrentDatePicker.IsVisible = false;
                    }
                }
            }
            else
            {
                CurrentDatePicker.Focus();
            }
        }

        private void CurrentDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The date is stored before ScrollSessionsToDate runs. On UWP the picker is then
            // hidden, so the next tap shows it again.
            PlanningViewModel.CurrentSelectedDate = e.NewDate;
            ScrollSessionsToDate(false);

            if (Device.RuntimePlatform == "UWP")
            {
                CurrentDatePicker.IsVisible = false;
            }
        }

        /// <summary>
        /// Charge les séances dans la liste en fonction du programme sélectionné
        /// </summary>
        private void LoadSessions(bool isDisplayScreen, CourseViewModel selectedCourse, List<SessionViewModel> listSessions = null, PlanningViewModel currentPlanningViewModel = null)
        {
            // Falls back to all stored sessions when no list is passed, or when the list is empty
            // and no course is given. An empty list with a course is kept and yields an empty
            // planning.
            if (listSessions == null || (listSessions.Count == 0 && selectedCourse == null))
            {
                listSessions = PlanningHelper.GetAllSessions();
            }

            // If the stored list is also null, nothing is changed and the current view model and
            // binding stay as they are.
            if (listSessions != null)
            {
                bool hasFHREntries = false;

                // On récupère les saisies fhr
                var fhrEntries = FlightHourRecordHelper.GetFHRSavedEntriesLocalData();

                // The flag lets the loop skip FHR lookups when no entries are saved.
                if (fhrEntries != null && fhrEntries.Count > 0)
                {
                    hasFHREntries = true;
                }

                DateTime? date = null;
                // Sorting by From is needed because the day grouping below compares each visible
                // session's FromDate with the previous visible one.
                listSessions = listSessions.OrderBy(o => o.From).ToList();

                List<SessionViewModel> filteredListSessions = new List<SessionViewModel>();

                foreach (SessionViewModel session in listSessions)
                {
                    // On vérifie si la session a une PFR non envoyée
                    if (hasFHREntries && session.FlightHourRecordPictoColor != null && session.FlightHourRecordPictoColor?.Color == ColorHelper.Normal)
                    {
                        FhrSavedEntryViewModel currentEntry = new FhrSavedEntryViewModel();

                        if (session.IsFlight)
                        {
                            currentEntry = fhrEntries.Where(o => o.FlightId == session.FlightId).FirstOrDefault();
                        }
                        else
                        {
                            currentEntry = fhrEntries.Where(o => o.SessionId == session.SessionId).FirstOrDefault();
                        }

                        if (currentEntry != null)
                        {
                            session.FlightHourRecordPictoColor.Color = ColorHelper.Orange;
                        }
                    }

                    // Both cancelled flights and landed, validated flights take their visibility
                    // from FilterShowCancelledFlight.
                    if (session.IsFlight)
                    {
                        if (session.IsFlightCancelled)
                        {
                            session.IsVisible = PlanningFilterHelper.FilterShowCancelledFlight;
                        }

                        if (session.Flight.IsFlightLanded && session.Flight.Validate)
                        {
                            session.IsVisible = PlanningFilterHelper.FilterShowCancelledFlight;
                        }
                    }

                    // With this filter on, a session is visible only if it has a grade sheet
                    // coloured Normal, Orange or StatusKO, which overrides the flight rules above.
                    // A StatusOK sheet is then settled by the next check, which runs last.
                    // Sessions that no rule touches keep the IsVisible value they came with.
                    if (PlanningFilterHelper.FilterShowOnlySessionsWithMissingGradeSheet)
                    {
                        if (session.HasGradeSheet && (session.GradeSheetPictoColor?.Color == ColorHelper.Normal || session.GradeSheetPictoColor?.Color == ColorHelper.Orange || session.GradeSheetPictoColor?.Color == ColorHelper.StatusKO))
                        {
                            session.IsVisible = true;
                        }
                        else
                        {
                            session.IsVisible = false;
                        }
                    }

                    if (session.HasGradeSheet && session.GradeSheetPictoColor?.Color == ColorHelper.StatusOK)
                    {
                        session.IsVisible = PlanningFilterHelper.FilterShowSessionsWithValidatedGradeSheet;
                    }

                    if (session.IsVisible)
                    {
                        // Flags the first visible session of each day; visible sessions dated 3,
                        // 3, 4 flag the first and the third.
                        if (date == null || date != session.FromDate)
                        {
                            session.IsFirstSessiongroup = true;
                            date = session.FromDate;
                        }

                        filteredListSessions.Add(session);
                    }
                }

                // A fresh view model replaces the old one. Only the four filter properties are
                // copied from currentPlanningViewModel; everything else starts at its default.
                PlanningViewModel = new PlanningViewModel();

                // On garde le résultat des filtres
                if (currentPlanningViewModel != null)
                {
                    PlanningViewModel.FilterShowCancelledFlight = currentPlanningViewModel.FilterShowCancelledFlight;
                    PlanningViewModel.FilterShowOnlySessionsWithMissingGradeSheet = currentPlanningViewModel.FilterShowOnlySessionsWithMissingGradeSheet;
                    PlanningViewModel.FilterShowSessionsWithValidatedGradeSheet = currentPlanningViewModel.FilterShowSessionsWithValidatedGradeSheet;
                    PlanningViewModel.DisplayExtendedFilters = currentPlanningViewModel.DisplayExtendedFilters;
                }

                // On récupère la date de dernière mise à jour
                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.LastDateUpdate.ToString()))
                {
                    // The stored value must be a DateTime, or the cast throws.
                    PlanningViewModel.LastDateUpdate = (DateTime)Application.Current.Properties[Enums.ApplicationProperties.LastDateUpdate.ToString()];
                }

                PlanningViewModel.Sessions = new ObservableCollection<SessionViewModel>(filteredListSessions);
                // HasSessions counts the filtered list, so it is false when the filters hide every
                // session even though sessions exist.
                PlanningViewModel.HasSubscriptions = SubscriptionHelper.GetAllSubscriptions().Count > 0;
                PlanningViewModel.HasSessions = PlanningViewModel.Sessions.Count > 0;

                // Network partner fields are set only for a given course; without one they keep
                // their defaults.
                if (selectedCourse != null)
                {
                    PlanningViewModel.IsNetworkPartner = selectedCourse.IsNetwork;
                    PlanningViewModel.NetworkPartner = selectedCourse.NetworkPartner;
                }

                PlanningViewModel.IsScroll = isDisplayScreen;
                PlanningViewModel.SelectedCourse = selectedCourse;

                // The binding context must be reset because the view model instance changed;
                // otherwise bindings would stay on the old instance.
                Content.BindingContext = PlanningViewModel;

                ScrollSessionsToDate(false);
            }
        }
    }
}
