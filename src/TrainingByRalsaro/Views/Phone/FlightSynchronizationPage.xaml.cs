/*
 * Lists the flights and sessions waiting to be synchronized and lets the user select one and save
 * it. The constructor loads a PageFlightSynchronizationViewModel from AbInitioHelper and binds it
 * to the page content. A tap toggles one entry and clears the others. The save button sends the
 * entry to AbInitioHelper. When that save succeeds, a freshly loaded view model replaces the
 * binding context, with the saved entry selected again. Errors are reported to the user through
 * MessagingCenter under the ApplicationMessage key.
 */
using TrainingByRalsaro.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightSynchronizationPage : BaseContentPage
    {
        public FlightSynchronizationPage()
        {
            InitializeComponent();
            this.Title = "";
            // The list is loaded synchronously in the constructor, so the page has data as soon as
            // it is shown.
            PageFlightSynchronizationViewModel viewModel = AbInitioHelper.LoadFlightsToSynchronize();
            // The view model is bound to Content rather than to the page itself, and the handlers
            // below read it back from Content.BindingContext.
            this.Content.BindingContext = viewModel;
        }
        private void OnFlightSelected(object sender, EventArgs args)
        {
            try
            {
                var tapData = (TappedEventArgs)args;
                // The tap gesture must pass the tapped FlightSynchronizationViewModel as its
                // parameter. Any other argument fails the cast and ends in the catch block below.
                var flight = (FlightSynchronizationViewModel)tapData.Parameter;
                flight.IsSelected = !flight.IsSelected;

                var contextViewModel = (PageFlightSynchronizationViewModel)this.Content.BindingContext;
                // Entries are compared by SessionId. For example, if the tapped entry has
                // SessionId 7, every entry with another SessionId is cleared, while entries that
                // share SessionId 7 keep their state.
                foreach(var item in contextViewModel.FhrsToSynchronize.Where(o => o.SessionId != flight.SessionId))
                {
                    item.IsSelected = false;
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() => 
                    MessagingCenter.Send<string>("An error occured while trying to read the flight hour record / debriefing. Please try later.",
                        MessagingCenterKey.ApplicationMessage.ToString()));
            }
        }

        private void SaveFlight_Clicked(object sender, EventArgs e)
        {
            try
            {
                SubscriptionModel subscription = SubscriptionHelper.GetSubscription(Profile.INS);
                // Without an INS subscription, nothing is saved and no message is shown.
                if (subscription == null)
                {
                    return;
                }

                var flight = (FlightSynchronizationViewModel)((Button)sender).CommandParameter;
                // IsBusy stays true until the continuation clears it, on success and on failure.
                flight.IsBusy = true;

                if (flight.IsFlight)
                {
                    // Flights are saved by FlightId with a null session id, while the else branch
                    // saves sessions by SessionId with a null flight id.
                    AbInitioHelper.SaveFlightToBeSynchronizedToMyTeam(null, flight.FlightId).ContinueWith(
                        (data) =>
                        {
                            // On a failed or cancelled save, the list is not reloaded and only the
                            // busy flag is reset.
                            if (data.IsFaulted || data.IsCanceled)
                            {
                                flight.IsBusy = false;
                                Device.BeginInvokeOnMainThread(() =>
                                    MessagingCenter.Send<string>(Constants.FLIGHT_HOUR_RECORD_READ_LOCALLY,
                                        MessagingCenterKey.ApplicationMessage.ToString()));
                                return;
                            }
                            // The whole list is reloaded after the save, so the entry objects
                            // bound so far are replaced by new ones.
                            PageFlightSynchronizationViewModel contextViewModel = AbInitioHelper.LoadFlightsToSynchronize();
                            // The new copy of the saved entry is matched by FlightId so that it
                            // can be shown as selected again.
                            FlightSynchronizationViewModel flightSynch = contextViewModel.FhrsToSynchronize.Where(o => o.FlightId == flight.FlightId).FirstOrDefault();
                            // Reselect 
                            if (flightSynch != null)
                            {
                                flightSynch.IsSelected = true;
                            }
                            // The busy flag is cleared on the old entry object, which the view
                            // stops showing once the binding context is replaced.
                            flight.IsBusy = false;
                            // This continuation is not tied to the UI thread, so the binding
                            // context is swapped through the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // We reinit b/c a complex object has changed. Really bad habit, but very useful and sometimes mandatory :p
                                this.Content.BindingContext = contextViewModel;
                            });
                        }, TaskContinuationOptions.None);
                }
                else
                {
                    AbInitioHelper.SaveFlightToBeSynchronizedToMyTeam(flight.SessionId, null).ContinueWith(
                        (data) =>
                        {
                            if (data.IsFaulted || data.IsCanceled)
                            {
                                flight.IsBusy = false;
                                Device.BeginInvokeOnMainThread(() =>
                                    MessagingCenter.Send<string>(Constants.FLIGHT_HOUR_RECORD_READ_LOCALLY,
                                        MessagingCenterKey.ApplicationMessage.ToString()));
                                return;
                            }
                            PageFlightSynchronizationViewModel contextViewModel = AbInitioHelper.LoadFlightsToSynchronize();
                            // Sessions are matched by SessionId here, because they are saved
                            // without a FlightId.
                            FlightSynchronizationViewModel flightSynch = contextViewModel.FhrsToSynchronize.Where(o => o.SessionId == flight.SessionId).FirstOrDefault();
                            // Reselect 
                            if (flightSynch != null)
                            {
                                flightSynch.IsSelected = true;
                            }
                            flight.IsBusy = false;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // We reinit b/c a complex object has changed. Really bad habit, but very useful and sometimes mandatory :p
                                this.Content.BindingContext = contextViewModel;
                            });
                        }, TaskContinuationOptions.None);
                }
            }
            catch (Exception ex)
            {
                // This catch only covers the synchronous part: the subscription check, the casts
                // and starting the save. Failures of the save task itself are handled in the
                // continuations.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                Device.BeginInvokeOnMainThread(() =>
                    MessagingCenter.Send<string>("An error occured while trying to read the flight hour record / debriefing. Please try later.",
                        MessagingCenterKey.ApplicationMessage.ToString()));
            }
        }
    }
}
