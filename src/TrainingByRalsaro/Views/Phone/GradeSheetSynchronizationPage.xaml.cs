/*
 * Shows a list of grade sheets waiting for synchronization, lets the user select one by tapping,
 * and saves a chosen one through GradeSheetHelper. The constructor binds the loaded page view
 * model to Content, and both handlers read or replace that same binding context. Saving runs as a
 * task whose continuation either reports a message or reloads the list, preselects the matching
 * entry and swaps the binding context on the main thread. Errors in either handler become an
 * application message sent through MessagingCenter rather than an exception.
 */
using TrainingByRalsaro.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetSynchronizationPage : BaseContentPage
    {

        public GradeSheetSynchronizationPage()
        {
            InitializeComponent();
            Title = "Grade Sheet Synchronization";

            PageGradeSheetSynchronizationViewModel context = GradeSheetHelper.LoadGradeSheetsToSynchronize();
            // The view model goes on Content, not on the page, so the handlers must read and
            // replace Content.BindingContext.
            Content.BindingContext = context;
        }

        private void OnGradeSheetSelected(object sender, EventArgs e)
        {
            try
            {
                // If the event args or the gesture parameter has a different type, the cast throws
                // and the catch below sends the error message instead.
                TappedEventArgs gesture = (TappedEventArgs)e;
                GradeSheetSynchronizationViewModel gradeSheet = (GradeSheetSynchronizationViewModel)gesture.Parameter;
                // Toggling this item and then clearing every item with a different GradeSheetId
                // keeps at most one selected; tapping the selected item again leaves none
                // selected.
                gradeSheet.IsSelected = !gradeSheet.IsSelected;

                PageGradeSheetSynchronizationViewModel context = (PageGradeSheetSynchronizationViewModel)Content.BindingContext;
                foreach (GradeSheetSynchronizationViewModel o in context.GradeSheetsToSynchronize.Where(o => o.GradeSheetId != gradeSheet.GradeSheetId))
                {
                    o.IsSelected = false;
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to read the grade sheet. Please try later.",
                                         MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        private void SaveGradeSheet_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With no INS subscription the handler returns quietly, before any busy flag is
                // set.
                SubscriptionModel subscription = SubscriptionHelper.GetSubscription(Profile.INS);
                if (subscription == null)
                    return;

                GradeSheetSynchronizationViewModel gradeSheet = (GradeSheetSynchronizationViewModel)((Button)sender).CommandParameter;
                // IsBusy is cleared again in both the failure and the success branches of the
                // continuation.
                gradeSheet.IsBusy = true;


                // The outer catch only covers exceptions thrown before this task starts; a faulted
                // or canceled save is handled inside the continuation.
                GradeSheetHelper.SaveGradeSheetToBeSynchronizedToMyTeam(gradeSheet.SessionId, gradeSheet.Trainee.Id).ContinueWith((data) =>
                {
                    if (data.IsFaulted || data.IsCanceled)
                    {
                        gradeSheet.IsBusy = false;
                        // A canceled task carries no Exception, so only faults are tracked.
                        if (data.Exception != null)
                            DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(data.Exception, false);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send(Constants.GRADE_SHEET_READ_LOCALLY,
                                                 MessagingCenterKey.ApplicationMessage.ToString());
                        });
                        return;
                    }

                    // Reload grade sheet to synchronize
                    PageGradeSheetSynchronizationViewModel contextViewModel = GradeSheetHelper.LoadGradeSheetsToSynchronize();

                    // Select all grade sheet of main trainee on the session
                    GradeSheetSynchronizationViewModel gradeSheetUpdate = contextViewModel.GradeSheetsToSynchronize.Where(
                        o => o.Trainee != null && o.Trainee.Id == gradeSheet.Trainee.Id && o.SessionId == gradeSheet.SessionId).FirstOrDefault();
                    // The reloaded list holds new view model objects, so the match by trainee id
                    // and session id decides which entry shows as selected.
                    if (gradeSheetUpdate != null)
                        gradeSheetUpdate.IsSelected = true;

                    gradeSheet.IsBusy = false;

                    // Update UI
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only the binding context swap is marshalled to the main thread here.
                        Content.BindingContext = contextViewModel;
                    });
                }, TaskContinuationOptions.None);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to read the grade sheet. Please try later.",
                                         MessagingCenterKey.ApplicationMessage.ToString());
                });
            }

        }
    }
}
