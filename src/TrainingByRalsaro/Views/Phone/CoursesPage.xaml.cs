/*
 * Shows a modal list of courses for picking, in one of two modes: filtering the planning by a
 * course, or choosing a digital course to view its task history. The constructor fills the list
 * from PlanningHelper according to the mode. A tap on a row loads that course's sessions or task
 * history, publishes the result through MessagingCenter under PlanningLoaded or MyTasksLoaded, and
 * then closes the modal. The mode is kept in isHistoryTask, which the constructor sets and the tap
 * handler reads.
 */
using TrainingByRalsaro.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoursesPage : ContentPage
    {
        public ObservableCollection<ViewModels.CourseViewModel> Courses { get; set; }
        /// <summary>
        /// Assigned only when viewHistoryTask is true, so in filter mode it keeps its default of
        /// false.
        /// </summary>
        private Boolean isHistoryTask;
        public CoursesPage(ViewModels.CourseViewModel currentSelectedCourse, Boolean viewHistoryTask = false)
        {
            InitializeComponent();
            
            List<ViewModels.CourseViewModel> listCourses = new List<ViewModels.CourseViewModel>();
            if (viewHistoryTask)
            {
                isHistoryTask = viewHistoryTask;
                //get courses digital only
                listCourses = Helpers.PlanningHelper.GetCoursesDigitalWithoutBooking();
                foreach (ViewModels.CourseViewModel course in listCourses)
                {
                    // Every digital course is flagged as outside the time frame. The history
                    // branch of the tap handler never reads this flag.
                    course.IsInTimeFrame = false;
                }
                ButtonClearFilter.IsVisible = !isHistoryTask;
                LabelForHistory.IsVisible = isHistoryTask;
                LabelForHistory.Text = "You may access your course data. Please selected one course for display tasks history.";
            }
            else
            {
                // isHistoryTask is still false here, so the clear-filter button is shown and the
                // history label is hidden.
                ButtonClearFilter.IsVisible = !isHistoryTask;
                LabelForHistory.IsVisible = isHistoryTask;
                listCourses = Helpers.PlanningHelper.GetCoursesWithoutBooking();
                if (currentSelectedCourse != null)
                {
                    // Matching is by Id against the freshly loaded list. If no entry has that Id,
                    // no course is marked as selected.
                    var course = listCourses.FirstOrDefault(o => o.Id == currentSelectedCourse.Id);
                    if(course != null)
                    {
                        course.IsSelected = true;
                    }
                }
            }
            Courses = new ObservableCollection<ViewModels.CourseViewModel>(listCourses);
            this.CoursesListView.ItemsSource = Courses;
        }

        void OnClosePopupTapped(System.Object sender, EventArgs e)
        {
            Navigation.PopModalAsync(true);            
        }

        async void OnCourseSelected(System.Object sender, EventArgs e)
        {
            // The tapped course arrives as the tap gesture's parameter. The cast throws if the
            // event args are not TappedEventArgs.
            var selectedCourse = (ViewModels.CourseViewModel)((TappedEventArgs)e).Parameter;
            // ImageClose is hidden while a load runs, so taps that arrive during a load do
            // nothing.
            if (ImageClose.IsVisible)
            {
                if (isHistoryTask)
                {
                    if (await Helpers.BackendHelper.IsReachable())
                    {
                        var stackLayout = (StackLayout)sender;
                        stackLayout.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["LightGray"];
                        ((StackLayout)((StackLayout)stackLayout.Children.Last()).Children.Last()).BackgroundColor = (Color)Application.Current.Resources["LightBlue"];
                        CourseLoading.IsVisible = true;
                        CourseLoading.IsRunning = true;
                        ImageClose.IsVisible = false;

                        var myTasks = await Helpers.TraineeTasksHelper.LoadTraineeTasksHistory(selectedCourse.TcCode, selectedCourse.MyTeamId.ToString());

                        // Subscribers receive the history before the modal is popped.
                        MessagingCenter.Send<ViewModels.MyTasksViewModel>(myTasks, MessagingCenterKey.MyTasksLoaded.ToString());

                        await this.Navigation.PopModalAsync(true);
                        // Restores the loading indicator and close image after the pop completes.
                        CourseLoading.IsVisible = false;
                        CourseLoading.IsRunning = false;
                        ImageClose.IsVisible = true;
                    }
                    else
                    {
                        await DisplayAlert("", "No network connection. Please, check your connectivity.", "Ok");
                    }
                }
                else
                {
                    var stackLayout = (StackLayout)sender;
                    stackLayout.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
                    ((StackLayout)((StackLayout)stackLayout.Children.Last()).Children.Last()).BackgroundColor = (Color)Application.Current.Resources["LightBlue"];
                    CourseLoading.IsVisible = true;
                    CourseLoading.IsRunning = true;
                    ImageClose.IsVisible = false;

                    List<ViewModels.SessionViewModel> sessions = new List<ViewModels.SessionViewModel>();
                    // Courses inside the time frame are read from locally held sessions. All other
                    // courses are fetched from the backend by TcCode and MyTeamId.
                    if (selectedCourse.IsInTimeFrame)
                    {
                        sessions = Helpers.PlanningHelper.GetSessionsByCourse(selectedCourse.Id);
                    }
                    else
                    {
                        if (await Helpers.BackendHelper.IsReachable())
                        {
                            sessions = await Helpers.PlanningHelper.LoadPlanningByCourse(selectedCourse.TcCode, selectedCourse.MyTeamId);
                        }
                        else
                        {
                            // When offline, sessions stays the empty list created above. That
                            // empty list is still published below and the page still closes.
                            await DisplayAlert("", "No network connection. Please, check your connectivity.", "Ok");
                        }
                    }

                    // IsRedirectPlanningScreen is false, and SelectedCourse tells subscribers
                    // which course the sessions belong to.
                    MessagingCenter.Send<Models.PlanningRefreshModel>(new Models.PlanningRefreshModel() { ListSessions = sessions, IsRedirectPlanningScreen = false, SelectedCourse = selectedCourse }, MessagingCenterKey.PlanningLoaded.ToString());
                    await this.Navigation.PopModalAsync(true);
                    CourseLoading.IsVisible = false;
                    CourseLoading.IsRunning = false;
                    ImageClose.IsVisible = true;
                }
            }
            
           
        }

        void ClearFilterClicked(System.Object sender, EventArgs e)
        {
            // Clearing the filter publishes every session under the same PlanningLoaded key, with
            // SelectedCourse set to null, so subscribers get the full planning with no course
            // selected.
            List<ViewModels.SessionViewModel> allSessions = Helpers.PlanningHelper.GetAllSessions();
                              
            MessagingCenter.Send<Models.PlanningRefreshModel>(new Models.PlanningRefreshModel() { ListSessions = allSessions, IsRedirectPlanningScreen = false, SelectedCourse = null }, MessagingCenterKey.PlanningLoaded.ToString());
            // The pop is not awaited, so this handler returns before the modal has closed.
            this.Navigation.PopModalAsync(true);
        }
    }
}
