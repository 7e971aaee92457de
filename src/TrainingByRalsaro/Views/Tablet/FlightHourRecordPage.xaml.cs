/*
 * Code-behind for a tablet page where flight hour records for a session are edited, saved as
 * entries and then validated. The constructor subscribes to two MessagingCenter keys.
 * RefreshFlight swaps the page's binding context. RefreshTimePicker writes validated times from
 * pickers into the selected record or mission. Button handlers read the current view model from
 * Content.BindingContext and pass the session to AbInitioHelper and FlightHourRecordHelper for
 * duration updates, read-only state, local removal and final validation. A shared tap flag keeps
 * the close and validate handlers from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using TrainingByRalsaro.Common.Controls;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightHourRecordPage : BaseContentPage
    {
        /// <summary>
        /// Shared by CloseCurrentPage and ValidateFlightHourRecords_Clicked, so while one of them
        /// is awaiting, taps on either are ignored until the flag is cleared.
        /// </summary>
        private bool _userTapped;
        private FlightHourRecordPageViewModel _viewModel;
        private int previousTraineeRoleSelectedIndex = -1;
        private List<string> listRoleFirstOffCaptain = new List<string>() { "CAPTAIN", "FIRSTOFF" };
        /// <summary>
        /// Role codes for which validation may first open the comment popup instead of asking for
        /// confirmation.
        /// </summary>
        private List<string> listRolePicDcSpica = new List<string>() { "PIC", "SPICA", "DC" };

        #region .ctor

        /// <summary>
        /// Never used, just for XAML validation
        /// </summary>
        public FlightHourRecordPage()
        {
        }

        /// <summary>
        /// Order matters here: the RefreshFlight subscription must exist before the busy
        /// placeholder is sent. InitFlightHourRecord runs before RefreshFlight is queued, so the
        /// refresh works on the initialized session.
        /// </summary>
        public FlightHourRecordPage(SessionViewModel sessionVm)
        {
            InitializeComponent();
            Title = "Flight Hour Record";

            OnAppearing();
            // Only on UWP is the instructor picker's title blanked; other platforms keep the title
            // set in XAML.
            if (Device.RuntimePlatform == "UWP")
            {
                pickerInstructor.Title = "";
            }

            _viewModel = new FlightHourRecordPageViewModel();

            #region Messaging Center

            // Each RefreshFlight message rebinds the whole content to the sent view model. Every
            // handler below then reads that view model back from Content.BindingContext.
            MessagingCenter.Subscribe<FlightHourRecordPageViewModel>(
                this, Enums.MessagingCenterKey.RefreshFlight.ToString(), (vm) =>
                {
                    Content.BindingContext = vm;
                    RefreshSingleMultiPilot();
                }
            );

            // Each branch checks one picker type and changes only the selected flight hour record
            // or the selected mission of the selected trainee. A rejected date only posts an
            // application message and leaves the model unchanged.
            MessagingCenter.Subscribe<TimeEntryRefreshModel>(
                this, Enums.MessagingCenterKey.RefreshTimePicker.ToString(), (timeEntryRefreshModel) =>
                {
                    var pageVm = (FlightHourRecordPageViewModel)Content.BindingContext;
                    var fhrVm = pageVm.Session.Flight.SelectedFlightHourRecord;

                    // update of flight phase start date
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightPhaseStartTime)
                    {
                        // Strict comparison, so a start equal to the end is accepted. With end
                        // 09:00, a start of 10:00 is rejected, while 09:00 is stored.
                        if (timeEntryRefreshModel.ValidatedDate > fhrVm.DatetimeEnd)
                            MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        else
                        {
                            fhrVm.DatetimeStart = timeEntryRefreshModel.ValidatedDate;
                            // Phase durations depend on both bounds, so they are recomputed for
                            // every pilot after each accepted start or end change.
                            AbInitioHelper.UpdateFlightPhaseDurationForAllPilots(pageVm);
                        }

                    }

                    // update of flight phase end date
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightPhaseEndTime)
                    {
                        if (timeEntryRefreshModel.ValidatedDate < fhrVm.DatetimeStart)
                            MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        else
                        {
                            fhrVm.DatetimeEnd = timeEntryRefreshModel.ValidatedDate;
                            AbInitioHelper.UpdateFlightPhaseDurationForAllPilots(pageVm);
                        }
                    }

                    // Update night duration
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.NightDurationTime)
                    {
                        // Night, cross-country and IFR durations are stored as given, with no
                        // check against the phase bounds.
                        fhrVm.NightDuration = timeEntryRefreshModel.ValidatedTime;
                    }

                    // Update x-country duration
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.XcountryDurationTime)
                    {
                        fhrVm.XcountryDuration = timeEntryRefreshModel.ValidatedTime;

                    }

                    // Update ifr duration
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.IfrDurationTime)
                    {
                        fhrVm.IfrDuration = timeEntryRefreshModel.ValidatedTime;
                    }

                    // update of mission start time
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightMissionStartTime)
                    {
                        // Uses the first mission flagged IsSelected. If no mission is selected,
                        // the picker value is dropped silently.
                        var selectedMission = pageVm.Session.Flight.SelectedTrainee.Missions.Where(o => o.IsSelected).FirstOrDefault();
                        if (selectedMission != null)
                        {
                            if (timeEntryRefreshModel.ValidatedDate > selectedMission.ToDate)
                                MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            else
                                selectedMission.FromDate = timeEntryRefreshModel.ValidatedDate;
                        }
                    }

                    // update of mission end time
                    if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightMissionEndTime)
                    {
                        var selectedMission = pageVm.Session.Flight.SelectedTrainee.Missions.Where(o => o.IsSelected).FirstOrDefault();
                        if (selectedMission != null)
                        {

                            // Mirror of the start check: the end may equal FromDate but not
                            // precede it.
                            if (timeEntryRefreshModel.ValidatedDate < selectedMission.FromDate)
                                MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            else
                                selectedMission.ToDate = timeEntryRefreshModel.ValidatedDate;
                        }

                    }

                }
            );

            #endregion

            // Sends a throwaway view model with IsBusy set, so the page shows a busy state until
            // RefreshFlight binds the real data.
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(new FlightHourRecordPageViewModel { IsBusy = true }, Enums.MessagingCenterKey.RefreshFlight.ToString());
            });

            FlightHourRecordHelper.InitFlightHourRecord(sessionVm);

            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshFlight(sessionVm);
            });

        }
        #endregion

        /// <summary>
        /// From here on, RefreshFlight messages no longer rebind this page's content.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<FlightHourRecordPageViewModel>(this, Enums.MessagingCenterKey.RefreshFlight.ToString());
        }

        #region Navigation

        /// <summary>
        /// The flag blocks repeated taps while the modal pop is in progress, so only one
        /// PopModalAsync runs at a time.
        /// </summary>
        async void CloseCurrentPage(object sender, EventArgs e)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            await Navigation.PopModalAsync();

            _userTapped = false;
        }

        #endregion

        #region Business

        private void OnAirportFromEntryUnfocus(object sender, EventArgs e)
        {
            CheckAirportEntryValue(AirportFromEntry);
        }

        private void OnAirportToEntryUnfocus(object sender, EventArgs e)
        {
            CheckAirportEntryValue(AirportToEntry);
        }

        /// <summary>
        /// The validity result is inverted because ManageEntryError takes an "has error" flag: an
        /// invalid airport turns the error state on, and a valid one clears it.
        /// </summary>
        private void CheckAirportEntryValue(Entry entry)
        {
            var isValueOk = FlightHourRecordHelper.CheckIfAirportEntryValueIsValid(entry);
            FlightHourRecordHelper.ManageEntryError(entry, !isValueOk);
        }

        /// <summary>
        /// Reloads the airports JSON file on each call and matches the entry text, upper-cased,
        /// against stored codes. The match is copied into a new AirportViewModel, and the from flag
        /// picks whether the session's departure or arrival airport is set.
        /// </summary>
        private void SaveAirportInVm(Entry entry, bool from)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;

            //Get airport
            var text = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Airports.ToString());
            var airportsList = JsonConvert.DeserializeObject<AirportsModel>(text);

            if (airportsList != null)
            {
                var record = airportsList.Airports.Where(o => o.Code == entry.Text.ToUpper()).FirstOrDefault();
                var airportVm = new AirportViewModel()
                {
                    Id = record.Id,
                    Code = record.Code,
                    Name = record.Name
                };

                // update session
                if (from)
                    vm.Session.SelectedAirportFrom = airportVm;
                else
                    vm.Session.SelectedAirportTo = airportVm;

            }
        }

        /// <summary>
        /// The flow is: an optional comment popup for PIC, DC or SPICA trainees, then a yes/no
        /// confirmation, then validation through AbInitioHelper. It only proceeds when the flight
        /// has at least one record.
        /// </summary>
        private async void ValidateFlightHourRecords_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
                return;
            _userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var sessionVm = vm.Session;
            if (sessionVm.Flight.FlightHourRecords != null && sessionVm.Flight.FlightHourRecords.Count > 0)
            {
                // display comment page is trainee code is PIC, DC or SPICA and no fhr info have bben saved

                if (sessionVm.Flight.IsFlight && !sessionVm.IsFlightNoCursus)
                {
                    // The role comes from the first record that has a trainee. If none has one,
                    // the code is null, the Contains check is false and the popup step is skipped.
                    var traineeRoleCode = sessionVm.Flight.FlightHourRecords.Where(o => o.TraineeId != null).FirstOrDefault()?.TraineeRoleCode;
                    if (listRolePicDcSpica.Contains(traineeRoleCode))
                    {
                        // try to find trainne and mission with no status comment
                        var traineeAndMissionCommentWithNoStatus = AbInitioHelper.GetTraineeAndMissionWithNoStatus(sessionVm);
                        // A non-empty result means some trainee or mission still lacks a status,
                        // so the comment popup is shown instead of validating.
                        if (traineeAndMissionCommentWithNoStatus != null && traineeAndMissionCommentWithNoStatus != string.Empty)
                        {
                            var textComment = sessionVm.Flight.Comment;
                            var numberMaxOfchar = 500;

                            // Any existing flight comment is kept first, with "\r" separating it
                            // from the generated text.
                            if (textComment != null && textComment != string.Empty)
                                traineeAndMissionCommentWithNoStatus = textComment + "\r" + traineeAndMissionCommentWithNoStatus;

                            // The cut keeps the start of the text. A 450-character comment plus
                            // "\r" plus 100 generated characters makes 551 characters, which
                            // becomes 500, so the tail of the generated text is lost.
                            if (traineeAndMissionCommentWithNoStatus.Length > numberMaxOfchar)
                                traineeAndMissionCommentWithNoStatus = traineeAndMissionCommentWithNoStatus.Substring(0, numberMaxOfchar);

                            vm.Session.Flight.FlightFHRComment = traineeAndMissionCommentWithNoStatus;
                            // The flag is reset before returning, because the popup takes over and
                            // validation does not run on this tap.
                            await PopupNavigation.Instance.PushAsync(new FlightHourRecordCommentPage(vm), true);
                            _userTapped = false;
                            return;
                        }
                    }
                }


                var answer = await DisplayAlert("", "This action will validate the flight hour record / debriefing. Are you sure to continue?", "Yes", "No");
                if (answer)
                {
                    vm.IsBusy = true;
                    vm.HasError = false;

                    try
                    {
                        #region Validation

                        // Any exception ends in a generic popup on the main thread. The finally
                        // block clears IsBusy whether validation succeeds or fails.
                        await AbInitioHelper.ValidateFlightHourRecords(sessionVm);

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        var message = ex.Message;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FlightHourRecordHelper.DisplayAlertPopupMessage("An error occured while trying to validate this flight hour record.");
                        });
                    }
                    finally
                    {
                        vm.IsBusy = false;
                    }
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    FlightHourRecordHelper.DisplayAlertPopupMessage("There is no flight hour record to validate.");
                });
            }

            // Reached after the no-record message, a declined confirmation, or a finished
            // validation, so the next tap is accepted again.
            _userTapped = false;
        }

        /// <summary>
        /// Deletes a saved entry along with every flight hour record sharing its
        /// InternalParentGuid, then clears the selection and reinitializes the form as editable.
        /// Any exception becomes an application message.
        /// </summary>
        private async void RemoveSavedEntry_Clicked(object sender, EventArgs e)
        {
            try
            {
                var answer = await DisplayAlert("", "The selected entry will be deleted. Are you sure to continue?", "Yes", "No");
                if (answer)
                {
                    // The button's CommandParameter is expected to be the saved entry of its row.
                    var currentItemToRemove = (FhrSavedEntryViewModel)((Button)sender).CommandParameter;
                    var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
                    var linkedFhrShouldBeRemoved = new List<FlightHourRecordViewModel>();

                    // The saved-entry list is reached through its own binding context, and the
                    // linked records through the page's view model.
                    var grid = (ListView)FindByName("SavedEntrySimuGrid");
                    var gridVm = (FlightHourRecordPageViewModel)grid.BindingContext;
                    var collection = gridVm.Session.Flight.FhrSavedEntries;

                    if (collection != null && collection.Count > 0)
                    {
                        var guidSelectedEntry = currentItemToRemove.InternalParentGuid;
                        // The entry and its records are linked only by InternalParentGuid, so this
                        // guid decides what is deleted.
                        var entryToRemove = collection.Where(o => o.InternalParentGuid == guidSelectedEntry).FirstOrDefault();
                        if (entryToRemove != null)
                        {
                            var entryToRemoveTraineeId = entryToRemove.TraineeId;
                            var entryToRemoveTraineeRoleCode = entryToRemove.TraineeRoleCode;

                            var fhrCollection = vm.Session.Flight.FlightHourRecords;
                            if (fhrCollection != null && fhrCollection.Count > 0)
                            {
                                var linkedFhrToEntry = fhrCollection.Where(o => o.InternalParentGuid == guidSelectedEntry).ToList();
                                if (linkedFhrToEntry != null && linkedFhrToEntry.Count > 0)
                                {
                                    foreach (var itemToRemove in linkedFhrToEntry)
                                    {
                                        // Both flags are set on each linked record before it
                                        // leaves the collection.
                                        itemToRemove.IsModified = true;
                                        itemToRemove.ToBeDeleted = true;

                                        linkedFhrShouldBeRemoved.Add(itemToRemove);
                                    }
                                }
                            }

                            // remove the item from collectionInGrid
                            collection.Remove(entryToRemove);

                            // removed linkedFHR that need to be rmeoved
                            if (linkedFhrShouldBeRemoved != null && linkedFhrShouldBeRemoved.Count > 0)
                            {
                                // Records are removed from a separate list built with ToList.
                                // Removing them while enumerating the deferred Where query over
                                // the same collection would throw.
                                foreach (var itemToRemove in linkedFhrShouldBeRemoved)
                                {
                                    fhrCollection.Remove(itemToRemove);
                                }
                            }

                            //remove local deleted entrie and all linked fhr
                            FlightHourRecordHelper.RemoveLocalFHREntryAndLinkedFHRs(entryToRemove);

                        }
                    }
                    // Passing false resets the add/save entry button, keeping the current
                    // visibility of the add option.
                    ChangeAddSaveEntryButtonValue(vm.Session.Flight, false, vm.Session.Flight.CanAddEntryVisible);

                    // If entries remain, all of them are deselected. If the last entry was
                    // removed, the switch buttons become editable again.
                    if (vm.Session.Flight.FhrSavedEntries != null && vm.Session.Flight.FhrSavedEntries.Count > 0)
                    {
                        vm.Session.Flight.FhrSavedEntries.ToList().ForEach(o => o.IsSelected = false);
                    }
                    else
                        AbInitioHelper.SetSwitchButtonsEditableModel(vm.Session.Flight, true);

                    InitializeFhrFields(vm, true);
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to remove entry.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Resets every trainee's phase duration to zero, so a newly initialized form starts with
        /// no carried-over time.
        /// </summary>
        private void InitFlightDurationTimePickerTrainee(List<PilotViewModel> trainees)
        {
            foreach (var trainee in trainees)
            {
                trainee.FlightPhaseDuration = new TimeSpan();
            }
        }

        /// <summary>
        /// All flight time goes to one engine category. When SingleMultiEngine is true, a 1:30
        /// flight gives multi-engine 1:30 and single-engine 0:00. When it is false or null, the
        /// split is reversed.
        /// </summary>
        private void InitSwitchToggle(FlightViewModel flight, bool isToggled = false)
        {
            if (flight.SingleMultiEngine != null)
            {

                if (flight.SingleMultiEngine == true)
                {
                    flight.MeDuration = flight.FlightTime;
                    flight.SeDuration = new TimeSpan();
                }
            }
            // A null value is treated the same as single engine.
            if (flight.SingleMultiEngine == null || (flight.SingleMultiEngine != null && flight.SingleMultiEngine == false))
            {
                flight.SeDuration = flight.FlightTime;
                flight.MeDuration = new TimeSpan();
            }
        }

        /// <summary>
        /// Order of steps: copy the session's flight flag to each pilot, pick the selected record,
        /// zero the trainee durations, split the engine time, apply read-only state to the record
        /// and the saved entries, select the first pilot, and hide the mission block.
        /// </summary>
        private void InitializeFhrFields(FlightHourRecordPageViewModel pageVm, bool isEditable = false, bool initWithFirstSavedEntries = false)
        {
            pageVm.Session.Pilots.ForEach(x => { x.IsFlight = pageVm.Session.IsFlight; });

            AbInitioHelper.InitializeSelectedFhr(pageVm, isEditable, initWithFirstSavedEntries);

            InitFlightDurationTimePickerTrainee(pageVm.Session.Pilots);
            InitSwitchToggle(pageVm.Session.Flight);

            AbInitioHelper.MakeFhrReadOnly(pageVm.Session, isEditable);
            AbInitioHelper.MakeSavedEntryReadOnly(pageVm.Session.Flight.FhrSavedEntries, isEditable);

            ListView pilotListView = FindByName("pilotList") as ListView;
            // Selects the first pilot in the list, or clears the selection when there are no
            // pilots.
            pilotListView.SelectedItem = pageVm.Session.Pilots.FirstOrDefault();

            AbInitioHelper.DisplayMissionBlock(pageVm.Session.Flight, false);
        }

        #endregion



        /// <summary>
        /// The start is the latest ToDate among saved entries when there are any, and the flight's
        /// own start otherwise. With entries ending at 10:00 and 11:30, the start is 11:30. The end
        /// is always the flight's end, and durations are recomputed for all pilots.
        /// </summary>
        private void UpdateStartAndEndFlightTime_Clicked(object sender, EventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var startValue = vm.Session.Flight.DateTimeStart;

            if (vm.Session.Flight.FhrSavedEntries != null && vm.Session.Flight.FhrSavedEntries.Count > 0)
            {
                startValue = vm.Session.Flight.FhrSavedEntries.OrderByDescending(o => o.ToDate).Select(o => o.ToDate)
                    .FirstOrDefault();
            }

            vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart = startValue;
            vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd = vm.Session.Flight.DateTimeEnd;

            AbInitioHelper.UpdateFlightPhaseDurationForAllPilots(vm);
        }
    }
}
