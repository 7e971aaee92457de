/*
 * Drives the tablet flight-hour record page's interactive controls. It filters each pilot's role
 * list when the single/multi-pilot switch changes, steps numeric counter entries up or down,
 * redistributes pilot-flying and pilot-monitoring durations when a pilot's PF/PM switch flips, and
 * marks a tapped pilot as selected. The handlers reach the page view model through a binding
 * context and mutate the shared Session.Pilots view models in place. The PF/PM handler wraps its
 * own writes to each pilot's switch property in a per-pilot guard flag, so a Toggled event raised
 * by those writes returns early instead of recursing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TrainingByRalsaro.Common.Controls;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class FlightHourRecordPage : BaseContentPage
    {
        /// <summary>
        /// Rebuilds each pilot's visible TraineeFhrRoles from TraineeFhrAllRoles in one of three
        /// ways. With the switch on, it keeps roles whose IsRoleMulti is null or true. With the
        /// switch off on a no-cursus flight with a trainee mission, it keeps null or false and
        /// drops "INST" except for instructors. Otherwise it keeps null or false and drops "INST"
        /// for everyone.
        /// </summary>
        private void RefreshSingleMultiPilot()
        {
            // The switch is looked up by name, so this works whatever raised the refresh; if no
            // such switch exists, nothing is changed.
            var switch_ = FindByName("SingleOrMultiPilotSwitch") as Switch;
            if (switch_ != null)
            {
                var vm = (FlightHourRecordPageViewModel)switch_.BindingContext;

                if (switch_.IsToggled)
                {
                    foreach (var pilot in vm.Session.Pilots)
                    {
                        // A role with a null IsRoleMulti passes both the multi and single filters,
                        // so it appears in either mode; a null TraineeFhrAllRoles falls back to an
                        // empty list below.
                        var traineeFhrAllRoles = pilot.TraineeFhrAllRoles?.Where(o => (o.IsRoleMulti == null) || (o.IsRoleMulti == true)).ToList();
                        var traineeFhrAllrolesToshow = new ObservableCollection<TraineeRoleViewModel>(traineeFhrAllRoles ?? Enumerable.Empty<TraineeRoleViewModel>());
                        // Clearing and refilling keeps the same collection instance, so anything
                        // bound to it receives the clear and the adds as change notifications.
                        pilot.TraineeFhrRoles.Clear();
                        // Roles are added in ascending Id order regardless of source order, e.g.
                        // Ids 3, 1, 2 are added as 1, 2, 3.
                        foreach (var role in traineeFhrAllrolesToshow.OrderBy(o => o.Id))
                        {
                            pilot.TraineeFhrRoles.Add(role);
                        }

                        // Runs after the list is rebuilt so the pickers are set up from the
                        // filtered roles.
                        AbInitioHelper.InitTraineeRolePickers(pilot);
                    }
                }
                else if (vm.Session.IsFlightNoCursusWithTraineeMission)
                {
                    foreach (var pilot in vm.Session.Pilots)
                    {
                        var traineeFhrAllRoles = pilot.TraineeFhrAllRoles?.Where(o => (o.IsRoleMulti == null) || (o.IsRoleMulti == false)).ToList();
                        var traineeFhrAllrolesToshow = new ObservableCollection<TraineeRoleViewModel>(traineeFhrAllRoles ?? Enumerable.Empty<TraineeRoleViewModel>());
                        pilot.TraineeFhrRoles.Clear();
                        foreach (var role in traineeFhrAllrolesToshow.OrderBy(o => o.Id))
                        {
                            // Only instructors keep the "INST" role in this branch; every other
                            // pilot type loses it.
                            if (pilot.PilotType == PilotType.Instructor)
                            {
                                pilot.TraineeFhrRoles.Add(role);
                            }
                            else
                            {
                                if (role.Role != "INST")
                                {
                                    pilot.TraineeFhrRoles.Add(role);
                                }
                            }
                        }

                        // Both single-pilot branches reset PF/PM durations, while the multi-pilot
                        // branch leaves existing durations untouched.
                        pilot.PfDuration = null;
                        pilot.PmDuration = null;

                        AbInitioHelper.InitTraineeRolePickers(pilot);
                    }

                }
                else
                {
                    foreach (var pilot in vm.Session.Pilots)
                    {
                        // Unlike the branch above, "INST" is removed here for every pilot,
                        // instructors included.
                        var traineeFhrAllRoles = pilot.TraineeFhrAllRoles?.Where(o => (o.IsRoleMulti == null || o.IsRoleMulti == false) && o.Role != "INST").ToList();
                        var traineeFhrAllrolesToshow = new ObservableCollection<TraineeRoleViewModel>(traineeFhrAllRoles ?? Enumerable.Empty<TraineeRoleViewModel>());
                        pilot.TraineeFhrRoles.Clear();
                        foreach (var role in traineeFhrAllrolesToshow.OrderBy(o => o.Id))
                        {
                            pilot.TraineeFhrRoles.Add(role);
                        }

                        pilot.PfDuration = null;
                        pilot.PmDuration = null;

                        AbInitioHelper.InitTraineeRolePickers(pilot);
                    }
                }
            }
        }

        #region Entry
        /// <summary>
        /// Shows an alert and changes nothing when the entry does not hold an integer; otherwise it
        /// passes the parsed current value and the direction to the helper, which applies the step
        /// to the entry.
        /// </summary>
        private void IncreaseOrDecreaseNumber(Entry entry, bool decrease)
        {
            var isInt = FlightHourRecordHelper.CheckIfEntryContainsAnInt(entry);

            if (!isInt)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the entries in red, they must be numbers.");
                return;
            }

            var result = int.TryParse(entry.Text, out int number);

            FlightHourRecordHelper.IncreaseOrDecreaseFhrEntriesNumber(entry, number, decrease);
        }

        /// <summary>
        /// Each tap handler pairs one counter entry with a direction: true decrements, false
        /// increments.
        /// </summary>
        private void DecreaseNumberOfTakeOffDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfTakeOffDay, true);
        }
        private void IncreaseNumberOfTakeOffDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfTakeOffDay, false);
        }
        private void DecreaseNumberOfTakeOffNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfTakeOffNight, true);
        }
        private void IncreaseNumberOfTakeOffNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfTakeOffNight, false);
        }
        private void DecreaseNumberOfLandingDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfLandingDay, true);
        }
        private void IncreaseNumberOfLandingDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfLandingDay, false);
        }
        private void DecreaseNumberOfLandingNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfLandingNight, true);
        }
        private void IncreaseNumberOfLandingNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfLandingNight, false);
        }
        private void DecreaseNumberOfApproach2DDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach2DDay, true);
        }
        private void IncreaseNumberOfApproach2DDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach2DDay, false);
        }
        private void DecreaseNumberOfApproach2DNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach2DNight, true);
        }
        private void IncreaseNumberOfApproach2DNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach2DNight, false);
        }
        private void DecreaseNumberOfApproach3DDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach3DDay, true);
        }
        private void IncreaseNumberOfApproach3DDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach3DDay, false);
        }
        private void DecreaseNumberOfApproach3DNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach3DNight, true);
        }
        private void IncreaseNumberOfApproach3DNight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproach3DNight, false);
        }
        private void DecreaseNumberOfApproachCATIIDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIIDay, true);
        }
        private void IncreaseNumberOfApproachCATIIDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIIDay, false);
        }
        private void DecreaseNumberOfApproachCATIINight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIINight, true);
        }
        private void IncreaseNumberOfApproachCATIINight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIINight, false);
        }
        private void DecreaseNumberOfApproachCATIIIDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIIIDay, true);
        }
        private void IncreaseNumberOfApproachCATIIIDay_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIIIDay, false);
        }
        private void DecreaseNumberOfApproachCATIIINight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIIINight, true);
        }
        private void IncreaseNumberOfApproachCATIIINight_Tapped(object sender, EventArgs e)
        {
            IncreaseOrDecreaseNumber(EntryNumberOfApproachCATIIINight, false);
        }
        #endregion

        #region Switch
        /// <summary>
        /// The sender is not used; the refresh reads the switch's state by looking it up by name.
        /// </summary>
        private void SingleOrMultiPilotSwitch_Toggled(object sender, EventArgs e)
        {
            RefreshSingleMultiPilot();
        }

        /// <summary>
        /// Reassigns PF and PM time across all pilots from the toggled pilot's switch. Only CAPTAIN
        /// and FIRSTOFF roles receive time; others get zero for both. For example, with a CAPTAIN
        /// A, a FIRSTOFF B and a 1:30 flight, turning A's switch off gives A PM 0 and PF 1:30, and
        /// B PM 1:30 and PF 0. Turning it on gives the reverse.
        /// </summary>
        private void PfOrPmSwitch_Toggled(object sender, EventArgs e)
        {
            var switch_ = (Switch)sender;
            var selectedPilot = (PilotViewModel)switch_.BindingContext;

            // Set while this handler itself writes PfPmSwitchToggle below, so those writes do not
            // start another redistribution.
            if (selectedPilot.AvoidLaunchPfPmSwitchToggleClicked) { return; }

            // The view model comes from the page content rather than the switch, whose binding
            // context is a single pilot.
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // A default TimeSpan is zero and is used for every "no time" assignment.
            var tsZero = new TimeSpan();
            var tsFlightTime = vm.Session.Flight.FlightTime;

            foreach (var pilot in vm.Session.Pilots)
            {
                if (!switch_.IsToggled)
                {
                    // The null-conditional makes a pilot with no selected role compare as neither
                    // role, so that pilot falls through to zero.
                    if (pilot.SelectedTraineeFhrRole?.Role == "CAPTAIN" || pilot.SelectedTraineeFhrRole?.Role == "FIRSTOFF")
                    {
                        if (pilot.Id != selectedPilot.Id)
                        {
                            pilot.PmDuration = tsFlightTime;
                        }
                        else
                        {
                            pilot.PmDuration = tsZero;
                        }
                    }
                    else
                    {
                        pilot.PmDuration = tsZero;
                    }
                }
                else
                {
                    if (pilot.SelectedTraineeFhrRole?.Role == "CAPTAIN" || pilot.SelectedTraineeFhrRole?.Role == "FIRSTOFF")
                    {
                        pilot.PmDuration = pilot.Id != selectedPilot.Id ? tsZero : tsFlightTime;
                    }
                    else
                    {
                        pilot.PmDuration = tsZero;
                    }
                }

                // PF is derived from the PM value just set, so each CAPTAIN/FIRSTOFF pilot gets
                // the flight time in exactly one of the two. If the flight time is zero, PM is
                // zero and PF becomes the zero flight time, so both end up zero.
                if (pilot.SelectedTraineeFhrRole?.Role == "CAPTAIN" || pilot.SelectedTraineeFhrRole?.Role == "FIRSTOFF")
                {
                    pilot.PfDuration = pilot.PmDuration > new TimeSpan() ? tsZero : tsFlightTime;
                }
                else
                {
                    pilot.PfDuration = tsZero;
                }
            }

            // Runs only after every duration is computed, so each switch reflects the final PM
            // value. The flag is raised before the write and lowered after it, so a Toggled event
            // triggered by the write hits the guard.
            foreach (var pilot in vm.Session.Pilots)
            {
                pilot.AvoidLaunchPfPmSwitchToggleClicked = true;
                pilot.PfPmSwitchToggle = pilot.PmDuration > new TimeSpan();
                pilot.AvoidLaunchPfPmSwitchToggleClicked = false;
            }
        }
        #endregion

        #region ListView

        /// <summary>
        /// Makes the given pilot the flight's selected trainee and flags it as the only selected
        /// pilot, matched by Id. First it re-points each mission's SelectedStatus at the
        /// AllStatusMissions entry with the same Code.
        /// </summary>
        private void SelectPilot(PilotViewModel selectedPilot, FlightHourRecordPageViewModel vm)
        {
            try
            {
                if (selectedPilot.Missions != null)
                {
                    foreach (var mission in selectedPilot.Missions)
                    {
                        if (mission.Status != null)
                        {
                            // FirstOrDefault leaves SelectedStatus null when no status in the list
                            // has a matching Code.
                            mission.SelectedStatus = mission.AllStatusMissions.FirstOrDefault(o => o.Code == mission.Status.Code);
                        }
                    }
                }

                vm.Session.Flight.SelectedTrainee = selectedPilot;
                foreach (var pilot in vm.Session.Pilots)
                {
                    // Selection is by Id, so every pilot sharing the selected pilot's Id is marked
                    // selected.
                    pilot.IsSelected = pilot.Id == selectedPilot.Id;
                    // Outside a flight session the selection icon is left as it was.
                    if (vm.Session.IsFlight)
                    {
                        pilot.DisplaySelectedIcon = pilot.IsSelected;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the update at that point; changes already made to missions or
                // pilots stay in place.
                var msg = ex.Message;
            }
        }

        /// <summary>
        /// Clearing SelectedItem raises this event again with a null item, which the first check
        /// stops. Clearing it also lets the same row be tapped again. The mission block is shown
        /// before the pilot is selected.
        /// </summary>
        private void OnSelectedPilot(object s, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) { return; }
            ((ListView)s).SelectedItem = null;

            var selectedPilot = (PilotViewModel)e.SelectedItem;
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;

            AbInitioHelper.DisplayMissionBlock(vm.Session.Flight, true);

            SelectPilot(selectedPilot, vm);
        }

        /// <summary>
        /// Mission rows only have their selection cleared, so they do not stay highlighted and can
        /// be tapped again.
        /// </summary>
        private void OnSelectedPilotMission(object s, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) { return; }
            ((ListView)s).SelectedItem = null;
        }
        #endregion
    }
}
