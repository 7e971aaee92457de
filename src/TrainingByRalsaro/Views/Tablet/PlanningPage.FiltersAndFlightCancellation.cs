/*
 * Handles the planning page's flight-cancellation button and its session filter switches.
 * Cancelling loads the cancellation reason labels, tags them with the chosen session's flight id
 * and opens a drop-down popup, or broadcasts an application message when no labels exist. Each
 * filter toggle rebuilds the session list through ReloadSessions.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class PlanningPage : BaseContentPage
    {
        private async void CancelFlight_Clicked(object sender, EventArgs e)
        {
            // The _userTapped flag drops repeat taps while an earlier tap is still being awaited;
            // the flag is cleared only at the end of the handler.
            if (_userTapped) return;
            _userTapped = true;

            // The button's CommandParameter must hold a SessionViewModel, or this cast throws.
            var selectedSession = (SessionViewModel)((Button)sender).CommandParameter;
            var dropDownPopupPageViewModel = new DropDownPopupPageViewModel();
            dropDownPopupPageViewModel = await AbInitioHelper.GetFlightCancellationReasonLabelsList();
            dropDownPopupPageViewModel.FlightId = selectedSession.Flight.Id;
            dropDownPopupPageViewModel.DropDownItemName = Constants.DropDownItemName.FlightCancellationReason;
            // A null or empty label list leaves nothing to pick, so the user gets a message
            // instead of a popup.
            if (dropDownPopupPageViewModel.FlightCancellationReasonLabels != null && dropDownPopupPageViewModel.FlightCancellationReasonLabels.Count > 0)
            {
                var DropDownPopupPage = new DropDownPopup(dropDownPopupPageViewModel);
                await PopupNavigation.Instance.PushAsync(DropDownPopupPage);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("Flight cancellation information missing. Please re-open the app to get data.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    return;
                });
            }

            _userTapped = false;
        }

        private void ShowFiltersClicked(object sender, EventArgs e)
        {
            // Flips the flag that shows or hides the extended filters on the bound view model.
            PlanningViewModel viewModel = (PlanningViewModel)Content.BindingContext;
            viewModel.DisplayExtendedFilters = !viewModel.DisplayExtendedFilters;
        }

        private void FilterShowSessionsWithValidatedGradeSheet_Toggled(object sender, EventArgs e)
        {
            ReloadSessions();
        }

        private void FilterShowSessionsWithValidatedFHR_Toggled(object sender, EventArgs e)
        {
            ReloadSessions();
        }

        private void FilterShowCancelledFlight_Toggled(object sender, EventArgs e)
        {
            ReloadSessions();
        }

        private void ReloadSessions()
        {
            PlanningViewModel viewModel = (PlanningViewModel)Content.BindingContext;
            // With a course selected, only that course's sessions are reloaded; otherwise every
            // session is broadcast.
            if(viewModel != null && viewModel.SelectedCourse != null)
            {
                LoadSessionForACourse(viewModel.SelectedCourse);
            }
            else
            {
                List<SessionViewModel> allSessions = PlanningHelper.GetAllSessions();
                // Sends the full list with no course and with redirect turned off under the
                // PlanningLoaded key.
                MessagingCenter.Send(new PlanningRefreshModel() { ListSessions = allSessions, IsRedirectPlanningScreen = false, SelectedCourse = null }, Enums.MessagingCenterKey.PlanningLoaded.ToString());
            }
        }
    }
}
