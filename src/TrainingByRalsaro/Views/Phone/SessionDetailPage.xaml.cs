/*
 * Shows one training session on a phone. The constructor binds the session and fills the
 * instructor and trainee lists, and each time the page appears it logs a page view and, for
 * conflicting sessions, loads and draws the conflicts behind a loading indicator.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionDetailPage : ContentPage
    {
        public SessionViewModel Session { get; set; }
        
        public SessionDetailPage(SessionViewModel session)
        {
            InitializeComponent();
            Title = "Session detail";
            
            BindingContext = session;

            SessionDetailBuilder.LoadSessionInstructors(InstructorsStackLayout, session);
            SessionDetailBuilder.LoadSessionTrainees(TraineesStackLayout, session);

            // Kept for OnAppearing, which reads it each time the page appears.
            this.Session = session;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.SessionDetail.GetStringValue());

            if (Session.IsConflict)
            {
                ConflictsLoadingIndicator.IsVisible = true;

                // Passes the text between the first and second underscores of Id, so an Id of
                // "a_b" passes "b"; an Id with no underscore throws.
                Session.Conflicts = await PlanningHelper.LoadSessionConflicts(Session.Id.Split('_')[1], Session.TcCode, true);
                SessionDetailBuilder.LoadConflicts(ConflictsStackLayout, Session);

                ConflictsLoadingIndicator.IsVisible = false;
            }
        }
    }
}
