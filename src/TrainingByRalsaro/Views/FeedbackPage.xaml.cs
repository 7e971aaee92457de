/*
 * Shows trainee courses that are due for feedback and opens the feedback survey for a tapped
 * course. InitListFeedback builds the list when a PlanningLoaded message arrives or the list is
 * pulled to refresh, and only if the user has a trainee subscription. It keeps courses inside a
 * date window after each course ends and, when the survey-template setting is on, attaches
 * templates and drops courses without one. Tapping a course goes through OnFeedbackSelected, which
 * builds a URL from stored subscriptions and course data, opens it, then marks the course done
 * both in the bound item and in the stored courses file. Both paths broadcast
 * RefreshFeedbackNumber on success and report errors through analytics and an ApplicationMessage.
 */
#pragma warning disable 1591

#pragma warning disable 0414

#pragma warning disable 0219

namespace TrainingByRalsaro.Views {
    using System;
    using System.Linq;
    
    
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : TrainingByRalsaro.Views.BaseContentPage {
        
        public System.Collections.ObjectModel.ObservableCollection<TrainingByRalsaro.ViewModels.CourseViewModel> Courses { get; set; }
        
        /// <summary>
        /// Bound to the page content; replaced with a new instance on every list rebuild.
        /// </summary>
        public TrainingByRalsaro.ViewModels.FeedbackViewModel feedbackVm { get; set; }
        
        /// <summary>
        /// Starts with a busy view model; the constructor loads nothing, so the list stays empty
        /// until a PlanningLoaded message triggers the first load.
        /// </summary>
        public FeedbackPage() {
            this.InitializeComponent();
            this.Title = "Feedback";
            this.feedbackVm = new TrainingByRalsaro.ViewModels.FeedbackViewModel() {
                IsBusy = true
            };
            base.Content.BindingContext = this.feedbackVm;
            // The null source accepts PlanningLoaded from any sender; the payload is ignored.
            Xamarin.Forms.MessagingCenter.Subscribe<TrainingByRalsaro.Models.PlanningRefreshModel>(this, Enums.MessagingCenterKey.PlanningLoaded.ToString(), (planningRefreshModel) => 
            {
                if (TrainingByRalsaro.Helpers.SubscriptionHelper.HasTraineeSubscription()) {
                    this.InitListFeedback();
                }
            }
            , null);
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // Records a page view under the TraineeFeedback tracking name each time the page
            // appears.
            Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IGoogleAnalyticsHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).TrackPage(TrainingByRalsaro.Helpers.ExtensionMethods.GetStringValue(Enums.TrackingPage.TraineeFeedback));
        }
        
        /// <summary>
        /// An async void event handler, so every exception, including a failed cast or a First with
        /// no match, is caught below rather than escaping to the UI thread.
        /// </summary>
        private async void OnFeedbackSelected(object sender, EventArgs e) {
            try {
                var listCourseExisting = new System.Collections.Generic.List<TrainingByRalsaro.ViewModels.CourseViewModel>();
                var listAllCreneauTrainee = new System.Collections.Generic.List<TrainingByRalsaro.Models.SubscriptionModel>();
                // Expects a tap gesture whose parameter is the tapped course view model.
                var selectedCourse = (TrainingByRalsaro.ViewModels.CourseViewModel)((Xamarin.Forms.TappedEventArgs)e).Parameter;
                if (Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IFileHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).Exists(Enums.ApplicationFiles.Subscriptions.ToString())) {
                    var jsonAllCreneauTrainee = Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IFileHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).LoadText(Enums.ApplicationFiles.Subscriptions.ToString());
                    listAllCreneauTrainee = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<TrainingByRalsaro.Models.SubscriptionModel>>(jsonAllCreneauTrainee).ToList();
                    // Takes the Customer of the first subscription whose TC equals the course's
                    // TcCode with the TRN profile; First throws if none matches, which ends in the
                    // error message.
                    var trigram = listAllCreneauTrainee.First(x => x.TC == selectedCourse.TcCode && x.Profile == Enums.Profile.TRN).Customer;
                    if (Constants.LIST_CHECK_TRIGRAM_FEEDBACK.Contains(trigram.ToUpper()) || trigram.ToUpper().StartsWith("/")) {
                        trigram = "*AI";
                    }

                    string urlFeedback;
                    if (TrainingByRalsaro.Helpers.MyFeedbackHelper.GetQualtricsAppParamValue()) {
                        // The course URL is a format string: {0} SurveyTemplate, {1} CourseType,
                        // {2} trigram, {3} Code, {4} From and {5} To as dd/MM/yyyy, {6}
                        // CourseTypeName, {7} Location, {8} NbTrainees, {9} CourseTypeFamilyName.
                        // The "/" in the date pattern is the current culture's date separator.
                        urlFeedback = string.Format(selectedCourse.URL, selectedCourse.SurveyTemplate, selectedCourse.CourseType, trigram, selectedCourse.Code, selectedCourse.From.ToString("dd/MM/yyyy"), selectedCourse.To.ToString("dd/MM/yyyy"), selectedCourse.CourseTypeName, selectedCourse.Location, selectedCourse.NbTrainees.ToString(), selectedCourse.CourseTypeFamilyName);
                        // If the platform reports it cannot open the URL, nothing opens, yet the
                        // course is still marked as done below.
                        var canOpen = await Xamarin.Essentials.Launcher.CanOpenAsync(urlFeedback);
                        if (canOpen) {
                            await Xamarin.Essentials.Launcher.OpenAsync(urlFeedback);
                        }
                    } else {
                        // Uses the FeedbackUrl application property as a format string with {0}
                        // the course code and {1} the trigram; the indexer throws if the property
                        // is missing.
                        urlFeedback = string.Format(Xamarin.Forms.Application.Current.Properties[Enums.ApplicationProperties.FeedbackUrl.ToString()].ToString(), selectedCourse.Code, trigram);
                        var canOpen = await Xamarin.Essentials.Launcher.CanOpenAsync(urlFeedback);
                        if (canOpen) {
                            await Xamarin.Essentials.Launcher.OpenAsync(urlFeedback);
                        }
                    }
                }

                // Set even when no subscriptions file exists and nothing was opened; this updates
                // the item shown in the list.
                selectedCourse.IsFeedbackDone = true;

                // Reloads the stored courses so the flag reaches persistent storage, not only the
                // in-memory list.
                if (Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IFileHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).Exists(Enums.ApplicationFiles.Courses.ToString())) {
                    var jsonCourses = Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IFileHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).LoadText(Enums.ApplicationFiles.Courses.ToString());
                    listCourseExisting = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<TrainingByRalsaro.ViewModels.CourseViewModel>>(jsonCourses).OrderBy(o => o.From).ToList();
                }

                // If the courses file is absent the list is empty, First throws, nothing is saved
                // and the error message is shown.
                listCourseExisting.First(c => c.Id == selectedCourse.Id).IsFeedbackDone = true;
                // Rewrites the whole courses file, now in ascending From order.
                Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IFileHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).SaveText(Enums.ApplicationFiles.Courses.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(listCourseExisting));

                // Broadcasts RefreshFeedbackNumber after a course is marked done.
                Xamarin.Forms.MessagingCenter.Send("", Enums.MessagingCenterKey.RefreshFeedbackNumber.ToString());
            }
            catch (Exception ex) {
                Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IGoogleAnalyticsHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).TrackException(ex, false);
                // The error text itself is the message sender, sent under the ApplicationMessage
                // key.
                Xamarin.Forms.MessagingCenter.Send("An error occured while trying to redirect feedback website.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
        }
        
        private void ListFeedback_Refreshing(object sender, EventArgs e) {
            if (TrainingByRalsaro.Helpers.SubscriptionHelper.HasTraineeSubscription()) {
                this.InitListFeedback();
            }
        }

        /// <summary>
        /// Builds a fresh view model from courses without booking: keeps trainee courses inside the
        /// feedback window, optionally enriches them with survey templates, then rebinds the page.
        /// </summary>
        private void InitListFeedback() {
            try {
                this.feedbackVm = new TrainingByRalsaro.ViewModels.FeedbackViewModel();
                var dateNow = DateTime.Now;
                // By default the window runs from the start of the course's end day to seven days
                // after its end time; application properties can override both bounds.
                var FeedbackStartDayCourse = 0;
                var FeedbackEndDayCourse = 7;
                var courses = TrainingByRalsaro.Helpers.PlanningHelper.GetCoursesWithoutBooking();

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackStartDayCourse.ToString())) {
                    FeedbackStartDayCourse = Convert.ToInt32(Xamarin.Forms.Application.Current.Properties[Enums.ApplicationProperties.FeedbackStartDayCourse.ToString()].ToString());
                }

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackEndDayCourse.ToString())) {
                    FeedbackEndDayCourse = Convert.ToInt32(Xamarin.Forms.Application.Current.Properties[Enums.ApplicationProperties.FeedbackEndDayCourse.ToString()].ToString());
                }

                // With defaults 0 and 7, a course whose To is day 10 at 17:00 is listed from day
                // 10 at 00:00, because the start uses To.Date, until day 17 at 17:00, because the
                // end keeps To's time of day.
                courses = courses.Where(c => c.Profile == Enums.CourseProfile.Trainee && dateNow >= c.To.Date.AddDays(FeedbackStartDayCourse) && dateNow <= c.To.AddDays(FeedbackEndDayCourse)).ToList();

                if (TrainingByRalsaro.Helpers.MyFeedbackHelper.GetQualtricsAppParamValue()) {
                    var surveyTemplateList = TrainingByRalsaro.Helpers.MyFeedbackHelper.GetSurveyTemplatesFromLocalStorage();
                    if (surveyTemplateList != null && surveyTemplateList.SurveyTemplates != null && surveyTemplateList.SurveyTemplates.Count > 0) {
                        foreach (var course in courses) {
                            // Matches CTRev against CodeRev and takes the first template; the URL
                            // format string comes from the list, not from the template.
                            var surveyTemplate = surveyTemplateList.SurveyTemplates.Where(o => o.CodeRev == course.CTRev).FirstOrDefault();
                            if (surveyTemplate != null) {
                                course.CourseTypeName = surveyTemplate.CourseTypeName;
                                course.CourseTypeFamilyName = surveyTemplate.CourseTypeFamilyName;
                                course.SurveyTemplate = surveyTemplate.SurveyTemplate;
                                course.URL = surveyTemplateList.URL;
                            }
                        }
                    }
                    // Drops courses still without a SurveyTemplate, so when no templates are
                    // stored only courses that already carried one remain.
                    courses = courses.Where(c => !string.IsNullOrEmpty(c.SurveyTemplate)).ToList();
                }

                this.feedbackVm.ListCourse = new System.Collections.ObjectModel.ObservableCollection<TrainingByRalsaro.ViewModels.CourseViewModel>(courses);

                // Stops the list's pull-to-refresh indicator.
                this.ListFeedback.IsRefreshing = false;
                this.feedbackVm.IsBusy = false;
                // Rebinding is needed because feedbackVm was replaced; without it the content
                // would stay bound to the previous instance.
                base.Content.BindingContext = this.feedbackVm;

                Xamarin.Forms.MessagingCenter.Send("", Enums.MessagingCenterKey.RefreshFeedbackNumber.ToString());
            }
            catch (Exception ex) {
                // On failure the refresh indicator and busy flag keep their previous values; the
                // error is tracked and a message broadcast.
                Xamarin.Forms.DependencyService.Get<TrainingByRalsaro.Helpers.IGoogleAnalyticsHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).TrackException(ex, false);
                Xamarin.Forms.MessagingCenter.Send("An error occured while trying to get feedback.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
        }
    }
}

#pragma warning restore 1591
