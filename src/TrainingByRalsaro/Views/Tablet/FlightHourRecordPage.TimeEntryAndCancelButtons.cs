/*
 * Event handlers for a tablet flight-hour record page. Most of them open a popup time picker for a
 * duration, a flight-phase start or end, or a mission start or end, and seed it from the selected
 * record or from the mission bound to the tapped button; TimePickerType tells the picker which
 * value it is editing. Each popup handler shares the _userTapped flag: it sets the flag before
 * awaiting PushAsync and clears it after, so repeated taps during that await are ignored. The
 * remaining handlers copy the record's end-minus-start span into the night, cross-country or IFR
 * duration, or copy the record's start and end onto a mission, or cancel the current entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class FlightHourRecordPage : BaseContentPage
    {
        async void NightDurationButtonClicked(object sender, EventArgs args)
        {
            // A second tap arriving while a push is still awaited returns here, so only one picker
            // popup is opened per tap sequence.
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // GetValueOrDefault means an unset duration opens the picker at the default value of
            // its type instead of failing on null.
            var entryPvm = new TimeEntryPageViewModel
            {
                Time = vm.Session.Flight.SelectedFlightHourRecord.NightDuration.GetValueOrDefault(),
                TimePickerType = Constants.FlightTimePicker.NightDurationTime,
                TimeEntryTitle = "Night duration"
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        async void XcountryDurationButtonClicked(object sender, EventArgs args)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var entryPvm = new TimeEntryPageViewModel
            {
                Time = vm.Session.Flight.SelectedFlightHourRecord.XcountryDuration.GetValueOrDefault(),
                TimePickerType = Constants.FlightTimePicker.XcountryDurationTime,
                TimeEntryTitle = "X-country duration"
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        async void IfrDurationButtonClicked(object sender, EventArgs args)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var entryPvm = new TimeEntryPageViewModel
            {
                Time = vm.Session.Flight.SelectedFlightHourRecord.IfrDuration.GetValueOrDefault(),
                TimePickerType = Constants.FlightTimePicker.IfrDurationTime,
                TimeEntryTitle = "Ifr duration"
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        async void StartTimeFlightPhaseButtonClicked(object sender, EventArgs args)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Flight-phase pickers are seeded with the record's start date and set IsDateFormat,
            // and no TimeEntryTitle is assigned here, unlike the duration pickers.
            var entryPvm = new TimeEntryPageViewModel
            {
                Date = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart,
                TimePickerType = Constants.FlightTimePicker.FlightPhaseStartTime,
                IsDateFormat = true
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        async void EndTimeFlightPhaseButtonClicked(object sender, EventArgs args)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var entryPvm = new TimeEntryPageViewModel
            {
                Date = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd,
                TimePickerType = Constants.FlightTimePicker.FlightPhaseEndTime,
                IsDateFormat = true
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        async void FromTimeMissionButtonClicked(object sender, EventArgs args)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Clearing every mission for the selected pilot and then setting IsSelected on the
            // tapped one leaves that mission as the only one marked selected while its picker is
            // open.
            AbInitioHelper.UnselectAllMissionsForSelectedPilot(vm);

            // The button's CommandParameter must hold a FlightMissionViewModel, or this cast
            // throws.
            var mission = (FlightMissionViewModel)((Button)sender).CommandParameter;
            mission.IsSelected = true;
            var entryPvm = new TimeEntryPageViewModel
            {
                Date = mission.FromDate,
                TimePickerType = Constants.FlightTimePicker.FlightMissionStartTime,
                IsDateFormat = true
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        async void ToTimeMissionButtonClicked(object sender, EventArgs args)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            AbInitioHelper.UnselectAllMissionsForSelectedPilot(vm);

            // Same selection steps as the start-time handler, but the picker is seeded with the
            // mission's ToDate and typed as a mission end time.
            var mission = (FlightMissionViewModel)((Button)sender).CommandParameter;
            mission.IsSelected = true;
            var entryPvm = new TimeEntryPageViewModel
            {
                Date = mission.ToDate,
                TimePickerType = Constants.FlightTimePicker.FlightMissionEndTime,
                IsDateFormat = true
            };

            var page = new TimeEntry(entryPvm);
            await PopupNavigation.Instance.PushAsync(page);
            _userTapped = false;
        }

        /// <summary>
        /// These synchronous handlers need no _userTapped guard because nothing is awaited between
        /// tap and assignment.
        /// </summary>
        void UpdateNightDurationFlightTime_Clicked(object sender, EventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Night duration becomes the whole record span, for example a start of 10:00 and an
            // end of 11:30 give 1:30.
            vm.Session.Flight.SelectedFlightHourRecord.NightDuration = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd - vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
        }


        void UpdateXcountryDurationFlightTime_Clicked(object sender, EventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Same span calculation as for night duration, stored as the cross-country duration.
            vm.Session.Flight.SelectedFlightHourRecord.XcountryDuration = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd - vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
        }

        void UpdateMissionDuration_Clicked(object sender, EventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var mission = (FlightMissionViewModel)((Button)sender).CommandParameter;
            // A button with no mission as its parameter leaves everything unchanged.
            if (mission != null)
            {
                // The mission is stretched to cover the record's full start-to-end range.
                mission.FromDate = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
                mission.ToDate = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd;
            }
        }

        void UpdateIfrDurationFlightTime_Clicked(object sender, EventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Same span calculation, stored as the IFR duration.
            vm.Session.Flight.SelectedFlightHourRecord.IfrDuration = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd - vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
        }

        void CancelEntry_Clicked(object sender, EventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Passes false along with the flight's current CanAddEntryVisible value.
            ChangeAddSaveEntryButtonValue(vm.Session.Flight, false, vm.Session.Flight.CanAddEntryVisible);
            // Skips the deselection when there are no saved entries or the collection is null;
            // ToList makes a List so ForEach can clear IsSelected on each entry.
            if (vm.Session.Flight.FhrSavedEntries != null && vm.Session.Flight.FhrSavedEntries.Count > 0)
                vm.Session.Flight.FhrSavedEntries.ToList().ForEach(o => o.IsSelected = false);
            // Fields are re-initialized only after the saved entries have been deselected.
            InitializeFhrFields(vm, true, false);
        }
    }
}
