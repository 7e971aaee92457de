/*
 * Handles the trainee-role and mission-status pickers on the flight hour record page, and loads
 * the flight shown on that page. The role handler checks how many pilots hold each role across the
 * session, resets the picker when a limit is exceeded, and then adjusts PF/PM switches, grade
 * sheet visibility and the mission block. RefreshFlight fetches the flight through
 * AbInitioHelper.GetFlight and merges the result into the caller's SessionViewModel. It then puts
 * that session back on the page view model and sets which parts can be edited. Every handler
 * catches its own exceptions, reports them to analytics and posts a user message through
 * MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class FlightHourRecordPage : BaseContentPage
    {
        /// <summary>
        /// Runs when a trainee's role picker changes; the picker's BindingContext is the
        /// PilotViewModel being edited and Content.BindingContext is the page view model that holds
        /// all session pilots.
        /// </summary>
        private void PickerTraineeRoleSelectedIndexChanged(object sender, System.EventArgs args)
        {
            try
            {
                Picker picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;
                // A null SelectedItem, for example while the picker is being cleared, skips all
                // processing.
                var traineeRolesSelected = (TraineeRoleViewModel)picker.SelectedItem;
                if (traineeRolesSelected != null)
                {

                    var selectedRole = traineeRolesSelected.Role;
                    var selectedTrainee = (PilotViewModel)picker.BindingContext;
                    // Index -1 means nothing is selected, so no limits or visibility rules are
                    // applied.
                    if (selectedIndex != -1)
                    {
                        previousTraineeRoleSelectedIndex = selectedIndex;

                        var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
                        List<PilotViewModel> trainees = vm.Session.Pilots;

                        // Counts CAPTAIN and FIRSTOFF together across every pilot, so at most two
                        // pilots can fly in those seats; for example CAPTAIN, FIRSTOFF and
                        // FIRSTOFF gives a count of 3, which is more than 2, and the change is
                        // rejected.
                        if (trainees.Where(o => o.SelectedTraineeFhrRole != null && (o.SelectedTraineeFhrRole.Role == "CAPTAIN" || o.SelectedTraineeFhrRole.Role == "FIRSTOFF")).Count() > 2)
                        {
                            // Rejecting a role puts this trainee back on the entry whose Id is 0
                            // rather than on the previous index, then returns before any switch or
                            // grade sheet state is touched.
                            selectedTrainee.SelectedTraineeFhrRole = selectedTrainee.TraineeFhrAllRoles.Where(o => o.Id == 0).FirstOrDefault();
                            // The message is posted on the UI thread so that whichever subscriber
                            // shows ApplicationMessage can display it safely from inside the
                            // picker event.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send("Please check the roles. It should not have more than 2 FIRSTOFF or CAPTAIN.", MessagingCenterKey.ApplicationMessage.ToString());
                            });

                            return;
                        }

                        // The single-holder limits on INST, SPICA, DC and PIC apply only to
                        // sessions flagged IsFlightNoCursusWithTraineeMission; in other sessions
                        // any number of pilots may share those roles.
                        if (vm.Session.IsFlightNoCursusWithTraineeMission)
                        {
                            if (trainees.Where(o => o.SelectedTraineeFhrRole != null && o.SelectedTraineeFhrRole.Role == "INST").Count() > 1)
                            {
                                selectedTrainee.SelectedTraineeFhrRole = selectedTrainee.TraineeFhrAllRoles.Where(o => o.Id == 0).FirstOrDefault();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Please check the roles. It should not have more than 1 INST.", MessagingCenterKey.ApplicationMessage.ToString());
                                });

                                return;
                            }

                            if (trainees.Where(o => o.SelectedTraineeFhrRole != null && o.SelectedTraineeFhrRole.Role == "SPICA").Count() > 1)
                            {
                                selectedTrainee.SelectedTraineeFhrRole = selectedTrainee.TraineeFhrAllRoles.Where(o => o.Id == 0).FirstOrDefault();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Please check the roles. It should not have more than 1 SPICA.", MessagingCenterKey.ApplicationMessage.ToString());
                                });

                                return;
                            }

                            if (trainees.Where(o => o.SelectedTraineeFhrRole != null && o.SelectedTraineeFhrRole.Role == "DC").Count() > 1)
                            {
                                selectedTrainee.SelectedTraineeFhrRole = selectedTrainee.TraineeFhrAllRoles.Where(o => o.Id == 0).FirstOrDefault();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Please check the roles. It should not have more than 1 DC.", MessagingCenterKey.ApplicationMessage.ToString());
                                });

                                return;
                            }

                            if (trainees.Where(o => o.SelectedTraineeFhrRole != null && o.SelectedTraineeFhrRole.Role == "PIC").Count() > 1)
                            {
                                selectedTrainee.SelectedTraineeFhrRole = selectedTrainee.TraineeFhrAllRoles.Where(o => o.Id == 0).FirstOrDefault();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Please check the roles. It should not have more than 1 PIC.", MessagingCenterKey.ApplicationMessage.ToString());
                                });

                                return;
                            }
                        }

                        // Only the two seat roles get the PF/PM switch; picking any other role
                        // hides it.
                        selectedTrainee.IsPfPmSwitchVisible = selectedRole == "CAPTAIN" || selectedRole == "FIRSTOFF";
                        // A switch that has never been set defaults to true when another visible
                        // pilot is already set to false, so the two seats start opposite; for
                        // example, if pilot A is false and pilot B picks CAPTAIN, B becomes true.
                        // With no such pilot, B becomes false.
                        if (selectedTrainee.IsPfPmSwitchVisible && selectedTrainee.PfPmSwitchToggle == null)
                            selectedTrainee.PfPmSwitchToggle = trainees.Any(o => o.Id != selectedTrainee.Id && o.IsPfPmSwitchVisible && o.PfPmSwitchToggle == false);

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            
                        });

                        if (vm != null && vm.Session != null)
                        {
                            // OBS, "-" and INST are not graded, so their grade sheets are hidden;
                            // for non-flight sessions one flag on the trainee controls this, and
                            // for flights each mission has its own visibility flag.
                            if (selectedRole == "OBS" || selectedRole == "-" || selectedRole == "INST")
                            {
                                if (!vm.Session.IsFlight)
                                {
                                    selectedTrainee.HasGradeSheet = false;
                                }
                                else
                                {
                                    foreach (FlightMissionViewModel fmvm in selectedTrainee.Missions)
                                    {
                                        fmvm.GradeSheetIsVisible = false;
                                    }
                                }
                            }
                            else
                            {
                                if (!vm.Session.IsFlight)
                                {
                                    // Graded roles in a non-flight session inherit the session's
                                    // grade sheet setting.
                                    selectedTrainee.HasGradeSheet = vm.Session.HasGradeSheet;
                                }
                                else
                                {
                                    foreach (FlightMissionViewModel fmvm in selectedTrainee.Missions)
                                    {
                                        // In a flight, each mission shows its grade sheet only if
                                        // that mission has one.
                                        fmvm.GradeSheetIsVisible = fmvm.HasGradeSheet;
                                    }
                                }
                            }
                        }

                        // Set from each pilot's role in turn, so it ends true as soon as one pilot
                        // holds a role other than "-" or OBS.
                        bool hasInactiveTrainee = false;

                        foreach (PilotViewModel pVm in vm.Session.Pilots)
                        {
                            // A pilot with no role leaves the flag as it was; it can only still be
                            // false here because the loop stops at the first true.
                            if (vm.Session.Pilots != null && vm.Session.Pilots.Count > 0 && pVm.SelectedTraineeFhrRole != null)
                            {
                                hasInactiveTrainee = pVm.SelectedTraineeFhrRole.Role != "-" && pVm.SelectedTraineeFhrRole.Role != "OBS";
                            }

                            if (hasInactiveTrainee)
                            {
                                // The mission block is shown once any pilot has an active role;
                                // the break stops later pilots from resetting the flag.
                                AbInitioHelper.DisplayMissionBlock(vm.Session.Flight, true);
                                break;
                            }
                        }

                        if (!hasInactiveTrainee)
                        {
                            // No pilot holds an active role, so the mission block is hidden.
                            AbInitioHelper.DisplayMissionBlock(vm.Session.Flight, false);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged to analytics as non-fatal and the user gets a general message
                // instead of a crash.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to select the trainee role.", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Runs when a mission's status picker changes; the picker's BindingContext is the
        /// FlightMissionViewModel whose status is being set.
        /// </summary>
        private void PickerMissionStatusSelectedIndexChanged(object sender, System.EventArgs args)
        {
            try
            {
                Picker picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;
                var missionStatusSelected = (EntityLightViewModel)picker.SelectedItem;

                if (missionStatusSelected != null)
                {
                    int? selectedId = missionStatusSelected.Id;
                    var selectedMission = (FlightMissionViewModel)picker.BindingContext;
                    if (selectedMission != null)
                    {
                        var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
                        List<FlightMissionViewModel> missionsSelectedInTheOthersPilots = vm.Session.Pilots
                            .Where(o => o.Id == selectedMission.TraineeId)
                            .Select(o => o.Missions)
                            .FirstOrDefault();

                        if (selectedIndex != -1)
                        {
                            // Status is replaced by the result of Copy on the current Status,
                            // built from SelectedStatus, rather than being changed in place, and
                            // only while a real index is selected.
                            selectedMission.Status = selectedMission.Status.Copy(selectedMission.SelectedStatus, true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to select the trainee role.", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Loads the flight for sessionVm and rebuilds the page state. It is async void, so callers
        /// cannot await it and every failure has to be handled in the catch below.
        /// </summary>
        private async void RefreshFlight(SessionViewModel sessionVm)
        {
            // Falls back to a new page view model when Content has none, so the IsBusy and Session
            // assignments below always have an object to work on.
            FlightHourRecordPageViewModel pageVM = Content.BindingContext as FlightHourRecordPageViewModel ?? new FlightHourRecordPageViewModel();

            try
            {
                pageVM.IsBusy = true;

                if (sessionVm.IsFlight)
                {
                    pageVM.Session.FlightId = sessionVm.FlightId;
                    // For a flight, every session linked to a pilot's mission is gathered so that
                    // one GetFlight call returns the whole flight.
                    List<int> sessionIds = new List<int>();
                    foreach (PilotViewModel pilot in sessionVm.Pilots)
                    {
                        if (pilot.Missions != null)
                        {
                            sessionIds.AddRange(pilot.Missions
                                .Select(o => o.SessionId).ToList());
                        }
                    }
                    // Instructors' missions are added only for flights without a cursus.
                    if (sessionVm.IsFlightNoCursus)
                    {
                        foreach (InstructorViewModel instructors in sessionVm.Instructors)
                        {
                            if (instructors.Missions != null)
                            {
                                sessionIds.AddRange(instructors.Missions
                                    .Select(o => o.SessionId).ToList());
                            }
                        }
                    }

                    // Removes duplicate ids, since several pilots can have missions in the same
                    // session; for example, ids 5, 5 and 7 become 5 and 7.
                    sessionIds = sessionIds.Distinct().GroupBy(o => o).Select(o => o.FirstOrDefault()).ToList();
                    pageVM = await AbInitioHelper.GetFlight(sessionVm.TcCode, sessionIds, sessionVm.SubscribedInstructorId, sessionVm);
                }
                else
                {
                    // A non-flight session asks for its own single session id and passes no
                    // session view model.
                    pageVM = await AbInitioHelper.GetFlight(sessionVm.TcCode, new List<int>() { sessionVm.SessionId }, sessionVm.SubscribedInstructorId, null);
                }

                // A validated state already held in the local session is kept even if the fetched
                // flight is not marked validated.
                if (sessionVm.Flight.Validate)
                {
                    pageVM.Session.Flight.Validate = sessionVm.Flight.Validate;
                }

                // A validated flight is shown read-only: the fetched flight is placed on the
                // caller's session, pilots and instructors are locked, and fields are initialised
                // with editing off.
                if (pageVM.Session.Flight.Validate)
                {
                    var validateFlight = pageVM.Session.Flight;
                    sessionVm.Flight = validateFlight;
                    pageVM.Session = sessionVm;
                    pageVM.Session.Pilots.ForEach(x => { x.IsEditable = false; });
                    pageVM.Session.Instructors.ForEach(x => { x.IsEditable = false; });
                    pageVM.Session.Flight.IsFlight = pageVM.Session.IsFlight;
                    if (pageVM.Session.Flight.FhrSavedEntries.Count > 0)
                    {
                        // Saved entries stay editable even in a validated flight.
                        pageVM.Session.Flight.FhrSavedEntries.ForEach(o => o.IsEditable = true);
                    }
                    InitializeFhrFields(pageVM, false, false);
                }
                else
                {
                    FlightViewModel fullFlightVM = new FlightViewModel();

                    var existingFhrHr = pageVM.Session.Flight.FlightHourRecords;
                    var existingFhrSh = pageVM.Session.Flight.FhrSavedEntries;
                    // When the fetched flight already has hour records, they and the saved entries
                    // are copied onto the local session's flight, so the server's records replace
                    // any local ones.
                    if (existingFhrHr != null && existingFhrHr.Count > 0)
                    {
                        sessionVm.Flight.FlightHourRecords = existingFhrHr;
                        sessionVm.Flight.FhrSavedEntries = existingFhrSh;
                    }
                    else
                    {
                        fullFlightVM = pageVM.Session.Flight;
                    }

                    // A non-flight session has no flight times of its own, so the session's From,
                    // To and SessionId are used.
                    if (!sessionVm.IsFlight)
                    {
                        sessionVm.Flight.DateTimeStart = sessionVm.From;
                        sessionVm.Flight.DateTimeEnd = sessionVm.To;
                        sessionVm.Flight.SessionId = sessionVm.SessionId;
                    }

                    // From here on the page works on the caller's SessionViewModel, not on the
                    // session returned by GetFlight.
                    pageVM.Session = sessionVm;

					// An obsolete app version shows the flight but blocks editing; the same flag
					// is passed to InitializeFhrFields below.
					pageVM.Session.Flight.IsEditable = !VersionHelper.IsObsoleteVersion;
					if (pageVM.Session.HasTrainees && pageVM.Session.Pilots.Count > 0)
                    {
                        // The first pilot becomes the selected trainee by default; only flights
                        // also show the selection icon.
                        pageVM.Session.Flight.SelectedTrainee = pageVM.Session.Pilots.FirstOrDefault();

                        pageVM.Session.Pilots.ForEach(x => { x.IsEditable = true; });
                        var firstPilot = pageVM.Session.Pilots.FirstOrDefault();
                        firstPilot.IsSelected = true;
                        if (pageVM.Session.IsFlight)
                        {
                            firstPilot.DisplaySelectedIcon = true;
                        }
					}

                    // The save button starts disabled, and the add button follows the flight's
                    // CanAddEntryVisible.
                    ChangeAddSaveEntryButtonValue(pageVM.Session.Flight, false, pageVM.Session.Flight.CanAddEntryVisible);

                    pageVM.Session.Instructors.ForEach(x => { x.IsEditable = true; });
                    pageVM.Session.Flight.IsFlight = pageVM.Session.IsFlight;

                    // Saved entries are made editable and deselected, so no entry is open for
                    // editing when the page loads.
                    pageVM.Session.Flight.FhrSavedEntries.ForEach(o => o.IsEditable = true);
                    pageVM.Session.Flight.FhrSavedEntries.ForEach(o => o.IsSelected = false);
                    InitializeFhrFields(pageVM, !VersionHelper.IsObsoleteVersion, false);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured while trying to get flight. Please try again later.", MessagingCenterKey.ApplicationMessage.ToString());
                });
                // After an error the modal page is closed, because nothing usable was loaded.
                await Navigation.PopModalAsync();
            }

            // Runs after both success and error, clearing IsBusy on whichever page view model
            // pageVM refers to at that point.
            pageVM.IsBusy = false;
        }

        /// <summary>
        /// Sets both button flags on the flight and swaps the shared application resources that the
        /// entry buttons use for their styles.
        /// </summary>
        private void ChangeAddSaveEntryButtonValue(FlightViewModel flightViewModel, bool saveButtonEditable, bool addButtonEditable)
        {
            flightViewModel.IsAddEntryButtonEditable = addButtonEditable;
            flightViewModel.IsSaveEntryButtonEditable = saveButtonEditable;

            // These keys live in Application.Current.Resources, so the change reaches every view
            // that uses them as dynamic resources, not just this flight.
            Application.Current.Resources["saveEntryButtonStyle"] = saveButtonEditable ? Application.Current.Resources["PrimaryClickableButton"] : Application.Current.Resources["PrimaryDisableButton"];
            Application.Current.Resources["addEntryButtonStyle"] = addButtonEditable ? Application.Current.Resources["PrimaryClickableButton"] : Application.Current.Resources["PrimaryDisableButton"];
            // The set-flight-time button is disabled only when both add and save are disabled; if
            // either is enabled it stays clickable.
            Application.Current.Resources["setFlightTimeButtonStyle"] = !addButtonEditable && !saveButtonEditable ? Application.Current.Resources["SecondaryDisableButton"] : Application.Current.Resources["SecondaryClickableButton"];
        }
    }
}
