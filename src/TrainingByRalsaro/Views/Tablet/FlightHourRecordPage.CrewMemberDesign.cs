/*
 * Code-behind for the tablet flight-hour-record page. The constructor subscribes MessagingCenter
 * handlers for mission selection, saved-entry selection, removal, clearing and saving, and
 * OnAppearing builds the FlightHourRecordPageViewModel that those handlers use. Every handler
 * casts BindingContext at the moment its message arrives, so OnAppearing must have assigned the
 * view model before any message is handled. The handlers share state through that view model: its
 * Session and WorkingFlight, Flight, CrewMember, PilotList and SelectedRole. Most handlers end the
 * same way: they push a minimal or full record into UpdateFhrSavedEntries, run Flight.OnSaveFhr,
 * then broadcast RefreshFlight with a fresh view model whose IsBusy is true.
 */
using System;
using System.Linq;
using Enums;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightHourRecordPage : BaseContentPage
    {
        /// <summary>
        /// All the message handlers are registered here, once per page instance. None of them reads
        /// its sender argument; each one gets its data from BindingContext when it runs.
        /// </summary>
        public FlightHourRecordPage()
        {
            // Builds the compiled XAML tree first, so the page's elements exist before any handler
            // can run.
            InitializeComponent();

            // Handles a mission pick. The chosen mission is read from Flight.ListAvailableMission
            // rather than from the sender. A replacement may need the user's confirmation. Once
            // accepted, the session's matching mission supplies the status data, and the pilot
            // list and role are rebuilt before saving.
            MessagingCenter.Subscribe<FlightMissionViewModel>(this, Enums.MessagingCenterKey.SelectMission.ToString(), async (sender) =>
            {
                // Stays false unless a selected mission exists and either needs no confirmation or
                // the user confirms. When false, the handler ends in the branch that deselects
                // every mission.
                bool selectStatus = false;
                // The first mission flagged IsSelected in the flight list. If it is null,
                // selectStatus stays false.
                FlightMissionViewModel savedMission = ((FlightHourRecordPageViewModel)BindingContext).Flight.ListAvailableMission.Where(o => o.IsSelected).FirstOrDefault();
                if (savedMission != null)
                {
                    // With no working flight there is no earlier mission to replace, so the pick
                    // is accepted without asking.
                    if ( !(((FlightHourRecordPageViewModel)BindingContext).Session.WorkingFlight is null))
                    {
                        //If selected mission is different from mission already selected, we ask confirm message
                        if (((FlightHourRecordPageViewModel)BindingContext).Session.WorkingFlight.ListAvailableMission.Where(o => o.SelectedTeachingUnit == savedMission.TeachingUnit).FirstOrDefault() is null)
                        {

                            // The prompt names the TeachingUnit of the working flight's currently
                            // selected mission. It is reached only when the working flight has no
                            // mission whose SelectedTeachingUnit equals the new pick's
                            // TeachingUnit.
                            var action = await DisplayActionSheet($"Your selection will remove your previous mission ({((FlightHourRecordPageViewModel)BindingContext).Session.WorkingFlight.ListAvailableMission.Where(o => o.IsSelected).FirstOrDefault().TeachingUnit}), and removing associated flight hour records. Are you sure ?", "Yes", "No");

                            // Only the exact string "Yes" accepts. "No" or a dismissed sheet
                            // leaves selectStatus false, and every mission is then deselected.
                            if (action =="Yes")
                            {
                                //pop-up must return a positive answer to check the current mission
                                selectStatus = true;
                            }
                        }
                        else
                        {
                            // The working flight already holds a mission for this teaching unit,
                            // so no confirmation is needed.
                            selectStatus = true;
                        }
                    }
                    else
                    {
                        // Accepted directly because there is no working flight.
                        selectStatus = true;
                    }
                }

                // selectStatus can only be true when savedMission is non-null, so savedMission can
                // be dereferenced safely below.
                if (selectStatus)
                {
                    Session session = ((FlightHourRecordPageViewModel)BindingContext).Session;
                    // Looks up the session's own entry for the same TeachingUnit. If the session
                    // has none, the handler does nothing more: no save, no refresh, and the
                    // selection stays as it is.
                    FlightMissionViewModel foundMission = session.ListAvailableMission.Where(o => o.TeachingUnit == savedMission.TeachingUnit).FirstOrDefault();
                    if (foundMission != null)
                    {
                        // Resolves the session mission's status in order: first by Status.Code,
                        // then by SelectedStatus.Code, then by the "PRD" entry. First throws if
                        // "PRD" is absent too.
                        EntityLightViewModel foundMissionStatus = session.ListMissionStatus
                            .FirstOrDefault(o => o.Code == foundMission.Status.Code)
                            ?? session.ListMissionStatus.FirstOrDefault(o => o.Code == foundMission.SelectedStatus.Code)
                            ?? session.ListMissionStatus.First(o => o.Code == "PRD");
                        // Resolves the picked mission's status the same way. Its second fallback
                        // is the session mission's resolved code, so the session status wins when
                        // the pick's own code is not found.
                        EntityLightViewModel missionStatus = session.ListMissionStatus
                            .FirstOrDefault(o => o.Code == savedMission.Status.Code)
                            ?? session.ListMissionStatus.FirstOrDefault(o => o.Code == foundMissionStatus.Code)
                            ?? session.ListMissionStatus.First(o => o.Code == "PRD");
                        // A null Id becomes 0.
                        int oldStatusId = foundMissionStatus.Id ?? 0;
                        // From here on foundMission refers to the picked mission object from the
                        // flight list. The session entry was used only for the status lookups
                        // above.
                        foundMission = savedMission;
                        // The old status id is written first; the next statement then writes the
                        // final value.
                        foundMission.SelectedStatus.Id = oldStatusId;
                        //update status
                        foundMission.SelectedStatus.Id = (missionStatus.Id == 1) ? (session.ListMissionStatus.FirstOrDefault(o => o.Code == "START")?.Id ?? 6) : missionStatus.Id;                        
                        // The final status rule: when the resolved status Id is 1, the "START"
                        // entry's Id is used, or 6 if no such entry exists. For example, Id 1 with
                        // START at 4 gives 4; Id 1 without START gives 6; Id 3 stays 3.
                        foundMission.IsSelected = true;
                        // The pilot list starts with only the pilots whose Id equals the selected
                        // trainee's Id.
                        var pilotList = session.ListPilot.Where(o => o.Id == ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee.Id).ToList();
                        // When the trainee's role is in listRoleFirstOffCaptain, the other pilots
                        // whose roles are not in that list are added after the trainee. Example:
                        // trainee 5 with a listed role, pilot 7 unlisted, pilot 9 listed gives [5,
                        // 7].
                        if (listRoleFirstOffCaptain.Contains((BindingContext as FlightHourRecordPageViewModel).SelectedTrainee.SelectedTraineeFhrRole.Role))
                        {
                            pilotList = pilotList.Concat(session.ListPilot.Where(o => o.Id != ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee.Id && !listRoleFirstOffCaptain.Contains( o.SelectedTraineeFhrRole.Role)).ToList()).ToList();
                        }

                        // Cross-country, ground-handling and other-pilot missions drop the
                        // selected trainee from the list. The example above then becomes [7].
                        if (foundMission.IsXCountry || foundMission.IsGroundHandling || foundMission.IsOtherPilot)
                        {
                            pilotList = pilotList.Where(o => o.Id != ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee.Id).ToList();
                            if (listRoleFirstOffCaptain.Contains((BindingContext as FlightHourRecordPageViewModel).SelectedTrainee.SelectedTraineeFhrRole.Role))
                            {
                                if (foundMission.IsXCountry)
                                {
                                    // Applies the same trainee-Id filter again for cross-country
                                    // missions of a listed role. The list no longer holds that Id,
                                    // so the result is unchanged.
                                    pilotList = pilotList.Where(o => o.Id != ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee.Id).ToList();
                                }
                            }
                        }

                        ((FlightHourRecordPageViewModel)BindingContext).PilotList = pilotList;
                        pilotList = null;
                        // Kept so the current role can be restored for trainees whose role is in
                        // listRoleFirstOffCaptain.
                        string savedSelectedRole = ((FlightHourRecordPageViewModel)BindingContext).SelectedRole;
                        // For other trainees the role becomes "OBS" if the mission's RoleTypes
                        // offers it, or else the first role type.
                        if (!listRoleFirstOffCaptain.Contains((BindingContext as FlightHourRecordPageViewModel).SelectedTrainee.SelectedTraineeFhrRole.Role))
                        {
                            string selectedRole = foundMission.RoleTypes.Where(p => p.Role == "OBS").FirstOrDefault()?.Role ?? foundMission.RoleTypes.FirstOrDefault().Role;
                            ((FlightHourRecordPageViewModel)BindingContext).SelectedRole = selectedRole;
                        }
                        else
                        {
                            ((FlightHourRecordPageViewModel)BindingContext).SelectedRole = savedSelectedRole;
                        }
                        ((FlightHourRecordPageViewModel)BindingContext).CrewMember = ((FlightHourRecordPageViewModel)BindingContext).FillFhrDefaultValueByExternalRessource((BindingContext as FlightHourRecordPageViewModel).CrewMember);
                        ((FlightHourRecordPageViewModel)BindingContext).Flight.UpdateFhrSavedEntries(new FlightHourRecordViewModel()
                        {
                            InternalId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.InternalId,
                            ComputeFlightPhaseWarning = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ComputeFlightPhaseWarning,
                            RefreshRequired = true
                        });


                        // Runs after CrewMember has been refilled from
                        // FillFhrDefaultValueByExternalRessource and the saved entries were told
                        // to refresh that record's InternalId, so the save sees the rebuilt state.
                        await((FlightHourRecordPageViewModel)BindingContext).Flight.OnSaveFhr.Execute();

                        // The broadcast view model exists only to carry IsBusy = true to
                        // RefreshFlight subscribers.
                        MessagingCenter.Send(new FlightHourRecordPageViewModel() { IsBusy = true }, Enums.MessagingCenterKey.RefreshFlight.ToString());
                    }
                }
                else
                {
                    //pop-up must return a negative answer to remove selection on all missions
                    ((FlightHourRecordPageViewModel)BindingContext).Flight.ListAvailableMission.ForEach(o => o.IsSelected = false);
                }

            });


            // Both removal keys run the same Flight.OnRemoveFhr command; the sender record is not
            // passed to it.
            MessagingCenter.Subscribe<FlightHourRecordViewModel>(this, Enums.MessagingCenterKey.OnRemoveFhr.ToString(), async (sender) =>
            {
                await ((FlightHourRecordPageViewModel)BindingContext).Flight.OnRemoveFhr.Execute();
            });

            MessagingCenter.Subscribe<FlightHourRecordViewModel>(this, Enums.MessagingCenterKey.OnRemoveFhr2.ToString(), async (sender) =>
            {
                await ((FlightHourRecordPageViewModel)BindingContext).Flight.OnRemoveFhr.Execute();
            });

            // Handles a tap on a saved entry. The tapped entry becomes the working context:
            // trainee, pilot type and role. The handler then finds the matching record in the
            // working flight and makes it the CrewMember being edited.
            MessagingCenter.Subscribe<FhrSavedEntryViewModel>(this, Enums.MessagingCenterKey.SelectSavedEntry.ToString(), async (sender) =>
            {
                // Taken before the selection flags are cleared on the next line, which would
                // otherwise lose which entry was tapped.
                FhrSavedEntryViewModel selectedFhrSavedEntry = ((FlightHourRecordPageViewModel)BindingContext).Flight.ListFhrSavedEntry.Where(o => o.IsSelected).FirstOrDefault();

                ((FlightHourRecordPageViewModel)BindingContext).Flight.ListFhrSavedEntry.Where(o => o.IsSelected).ToList().ForEach(o=> o.IsSelected = false);
                ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee = ((FlightHourRecordPageViewModel)BindingContext).Session.ListPilot.Where(o => (selectedFhrSavedEntry.PilotType == PilotType.Trainee && o.Id == selectedFhrSavedEntry.TraineeId) || (selectedFhrSavedEntry.PilotType == PilotType.Instructor && o.Id == selectedFhrSavedEntry.InstructorId)).First();
                ((FlightHourRecordPageViewModel)BindingContext).SelectedPilotType = ((FlightHourRecordPageViewModel)BindingContext).Session.ListPilotType.FirstOrDefault(o => o == selectedFhrSavedEntry.PilotType);
                ((FlightHourRecordPageViewModel)BindingContext).SelectedRole = ((FlightHourRecordPageViewModel)BindingContext).Session.ListRole.FirstOrDefault(o => o == selectedFhrSavedEntry.Role);

                // ToBeDeleted is true only for a Trainee entry on a sim flight; every other
                // combination sets it false.
                if (((FlightHourRecordPageViewModel)BindingContext).SelectedPilotType == PilotType.Trainee)
                {
                    if (((FlightHourRecordPageViewModel)BindingContext).Flight.IsSim)
                    {
                        selectedFhrSavedEntry.ToBeDeleted = true;
                    }
                    else
                    {
                        selectedFhrSavedEntry.ToBeDeleted = false;
                    }
                }
                else
                {
                    selectedFhrSavedEntry.ToBeDeleted = false;
                }
                // Flags the entry so the next refresh redraws it.
                selectedFhrSavedEntry.RefreshRequired = true;

                Session session = ((FlightHourRecordPageViewModel)BindingContext).Session;
                // The record to edit is searched in up to five stages, and each stage runs only if
                // the previous one found nothing. All stages require the record not to be
                // ToBeDeleted and its InternalParentGuid to equal the entry's InternalParentId.
                // This first stage matches on TraineeRoleCode alone.
                FlightHourRecordViewModel flightHourRecordToModify = session.WorkingFlight.FhrSavedEntries.Where(o => o.TraineeRoleCode == selectedFhrSavedEntry.TraineeRoleCode && !o.ToBeDeleted && o.InternalParentGuid == selectedFhrSavedEntry.InternalParentId).FirstOrDefault();
                if (flightHourRecordToModify == null)
                {
                    // Second stage: TraineeId equals the selected trainee and InstructorId equals
                    // the selected instructor. A null selection compares against null.
                    flightHourRecordToModify = session.WorkingFlight.FhrSavedEntries.Where(o => o.TraineeId == ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee?.Id && o.InstructorId == ((FlightHourRecordPageViewModel)BindingContext).SelectedInstructor?.Id && !o.ToBeDeleted && o.InternalParentGuid == selectedFhrSavedEntry.InternalParentId).FirstOrDefault();
                }
                if (flightHourRecordToModify == null)
                {
                    // Third stage: TraineeId equals the selected trainee, and InstructorRoleCode
                    // equals the instructor role named by SelectedRole, or the first instructor
                    // role if no role matches.
                    flightHourRecordToModify = session.WorkingFlight.FhrSavedEntries.Where(o => o.TraineeId == ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee?.Id && o.InstructorRoleCode == (session.ListInstructorRole.FirstOrDefault(r => r.Role == ((FlightHourRecordPageViewModel)BindingContext).SelectedRole) ?? session.ListInstructorRole.FirstOrDefault()).Role && !o.ToBeDeleted && o.InternalParentGuid == selectedFhrSavedEntry.InternalParentId).FirstOrDefault();
                }
                if (flightHourRecordToModify == null)
                {
                    // Fourth stage: the selected trainee appears as the instructor, and
                    // TraineeRoleCode equals the trainee role named by SelectedRole, or the first
                    // trainee role.
                    flightHourRecordToModify = session.WorkingFlight.FhrSavedEntries.Where(o => o.InstructorId == ((FlightHourRecordPageViewModel)BindingContext).SelectedTrainee?.Id && o.TraineeRoleCode == (session.ListTraineeRole.FirstOrDefault(r => r.Role == ((FlightHourRecordPageViewModel)BindingContext).SelectedRole) ?? session.ListTraineeRole.FirstOrDefault()).Role && !o.ToBeDeleted && o.InternalParentGuid == selectedFhrSavedEntry.InternalParentId).FirstOrDefault();
                }
                if (flightHourRecordToModify == null)
                {
                    // Fifth stage: the selected instructor appears as the trainee, with the same
                    // trainee-role rule as the fourth stage.
                    flightHourRecordToModify = session.WorkingFlight.FhrSavedEntries.Where(o => o.TraineeId == ((FlightHourRecordPageViewModel)BindingContext).SelectedInstructor?.Id && o.TraineeRoleCode == (session.ListTraineeRole.FirstOrDefault(r => r.Role == ((FlightHourRecordPageViewModel)BindingContext).SelectedRole) ?? session.ListTraineeRole.FirstOrDefault()).Role && !o.ToBeDeleted && o.InternalParentGuid == selectedFhrSavedEntry.InternalParentId).FirstOrDefault();
                }
                try
                {
                    if (flightHourRecordToModify != null)
                    {
                        // The fill step below then receives an empty list instead of null.
                        if (selectedFhrSavedEntry.VoluntaryRequests == null)
                        {
                            selectedFhrSavedEntry.VoluntaryRequests = new System.Collections.Generic.List<EntityLightViewModel>();
                        }
                        ((FlightHourRecordPageViewModel)BindingContext).CrewMember = ((FlightHourRecordPageViewModel)BindingContext).FillFhrDefaultValueByExternalRessource(selectedFhrSavedEntry);
                        ((FlightHourRecordPageViewModel)BindingContext).Flight.UpdateFhrSavedEntries(new FlightHourRecordViewModel()
                        {
                            InternalId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.InternalId,
                            ComputeFlightPhaseWarning = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ComputeFlightPhaseWarning,
                            RefreshRequired = true
                        });
                        ((FlightHourRecordPageViewModel)BindingContext).CrewMember = flightHourRecordToModify;

                        // After CrewMember has been switched to the found record: if that record
                        // has any PF or SE time, every pilot in PilotList with positive PfDuration
                        // is reset to zero. For example, 01:30 becomes 00:00, while zero or
                        // negative values are left as they are.
                        if (flightHourRecordToModify.PfDuration > TimeSpan.Zero || flightHourRecordToModify.SeDuration > TimeSpan.Zero)
                        {
                            ((FlightHourRecordPageViewModel)BindingContext).PilotList.ForEach(o => o.PfDuration = o.PfDuration > TimeSpan.Zero ? TimeSpan.Zero : o.PfDuration);
                        }

                    }
                    else
                    {
                        // When no stage finds a record, control jumps to the catch so the user
                        // gets the same error message as for any other failure.
                        throw new Exception();
                    }
                }
                catch (Exception ex)
                {
                    // Reported through the application-wide message channel rather than a dialog
                    // on this page.
                    MessagingCenter.Send<string>("An error occured while trying to save entry.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                }

                // Sent whether the lookup succeeded or failed.
                MessagingCenter.Send(new FlightHourRecordPageViewModel() { IsBusy = true }, Enums.MessagingCenterKey.RefreshFlight.ToString());

            });

            // Resets the flight-hour record. Saved entries are deselected, the working flight is
            // told to clear the record, and the page's airports, counters, times and AfktObst
            // fields are reset to null, zero or false.
            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.ClearFhr.ToString(), async (sender) =>
            {
                ((FlightHourRecordPageViewModel)BindingContext).Flight.ListFhrSavedEntry.ForEach(o => o.IsSelected = false);
                ((FlightHourRecordPageViewModel)BindingContext).Session.WorkingFlight.UpdateFhrSavedEntries(new FlightHourRecordViewModel { IsSelected = false, ClearFlightHourRecord = true });
                ((FlightHourRecordPageViewModel)BindingContext).AirportFrom = null;
                ((FlightHourRecordPageViewModel)BindingContext).AirportTo = null;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfTakeOffDayRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfTakeOffNightRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfLandingDayRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfLandingNightRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproach2DDayRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproach3DNightRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproach3DDayRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproach2DNightRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproachCatIIDayRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproachCatIINightRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproachCatIIIDayRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NumberOfApproachCatIIINightRalsaro = 0;
                ((FlightHourRecordPageViewModel)BindingContext).NightTime = 0;
                ((FlightHourRecordPageViewModel)BindingContext).Xcountry = 0;
                ((FlightHourRecordPageViewModel)BindingContext).Ifr = 0;
                ((FlightHourRecordPageViewModel)BindingContext).AfktObst = null;
                ((FlightHourRecordPageViewModel)BindingContext).AfktObstPlus = null;
                ((FlightHourRecordPageViewModel)BindingContext).AfktObstMinus = null;
                ((FlightHourRecordPageViewModel)BindingContext).AfktObstDisplayed = false;
                // Saving after the resets is what persists the cleared values.
                await((FlightHourRecordPageViewModel)BindingContext).Flight.OnSaveFhr.Execute();
                MessagingCenter.Send(new FlightHourRecordPageViewModel() { IsBusy = true }, Enums.MessagingCenterKey.RefreshFlight.ToString());
            });


            // Like the clear handler, but ClearFlightHourRecord is false, so only the selection is
            // dropped and the record data is kept.
            MessagingCenter.Subscribe<FlightHourRecordViewModel>(this, Enums.MessagingCenterKey.ClearSelectionFhr.ToString(), async (sender) =>
            {
                try
                {
                    ((FlightHourRecordPageViewModel)BindingContext).Flight.ListFhrSavedEntry.ForEach(o => o.IsSelected = false);
                    ((FlightHourRecordPageViewModel)BindingContext).Session.WorkingFlight.UpdateFhrSavedEntries(new FlightHourRecordViewModel { IsSelected = false, ClearFlightHourRecord = false });
                    // If the save throws, the empty catch swallows it and the RefreshFlight
                    // broadcast after it is skipped.
                    await((FlightHourRecordPageViewModel)BindingContext).Flight.OnSaveFhr.Execute();
                    MessagingCenter.Send(new FlightHourRecordPageViewModel() { IsBusy = true }, Enums.MessagingCenterKey.RefreshFlight.ToString());
                }
                catch
                {

                }
            });

            // Copies every field of CrewMember into a new record and passes it to
            // UpdateFhrSavedEntries with IsSelected false and RefreshSingle false, between two
            // saves.
            MessagingCenter.Subscribe<FlightHourRecordViewModel>(this, Enums.MessagingCenterKey.SaveFhr.ToString(), async (sender) =>
            {
                // The first save runs before the update, so the state as it was is saved before
                // the copy is applied.
                await((FlightHourRecordPageViewModel)BindingContext).Flight.OnSaveFhr.Execute();
                ((FlightHourRecordPageViewModel)BindingContext).Session.WorkingFlight.UpdateFhrSavedEntries(new FlightHourRecordViewModel
                {
                    InternalId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.InternalId,
                    SelectedStartTime = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.SelectedStartTime,
                    Role = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.Role,
                    IsXCountry = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.IsXCountry,
                    PilotType = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.PilotType,
                    TraineeId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.TraineeId,
                    TraineeRoleCode = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.TraineeRoleCode,
                    TraineeFhrId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.TraineeFhrId,
                    InstructorId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.InstructorId,
                    InstructorRoleCode = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.InstructorRoleCode,
                    InstructorFhrId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.InstructorFhrId,
                    IsDoubleSeater = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.IsDoubleSeater,
                    AircraftType = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.AircraftType,
                    ContactType = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ContactType,
                    IsSim = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.IsSim,
                    FlightPhase = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.FlightPhase,
                    FhrCode = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.FhrCode,
                    PfDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.PfDuration,
                    SeDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.SeDuration,
                    NumberOfLanding = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfLanding,
                    CategoryId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.CategoryId,
                    SelectedCategory = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.SelectedCategory,
                    CrewMemberType = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.CrewMemberType,
                    CrewMemberTypeId = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.CrewMemberTypeId,
                    SelectedCrewMemberType = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.SelectedCrewMemberType,
                    NonApplicableCrew = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NonApplicableCrew,
                    PercentCrewUnderSupervision = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.PercentCrewUnderSupervision,
                    RbtimeDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.RbtimeDuration,
                    BlockTimesDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.BlockTimesDuration,
                    NumberOfTakeOffDay = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfTakeOffDay,
                    NumberOfTakeOffNight = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfTakeOffNight,
                    NumberOfLandingDay = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfLandingDay,
                    NumberOfLandingNight = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfLandingNight,
                    NumberOfApproach2DDay = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproach2DDay,
                    NumberOfApproach2DNight = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproach2DNight,
                    NumberOfApproach3DDay = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproach3DDay,
                    NumberOfApproach3DNight = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproach3DNight,
                    NumberOfApproachCatIIDay = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproachCatIIDay,
                    NumberOfApproachCatIINight = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproachCatIINight,
                    NumberOfApproachCatIIIDay = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproachCatIIIDay,
                    NumberOfApproachCatIIINight = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NumberOfApproachCatIIINight,
                    NightTimeDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.NightTimeDuration,
                    XcountryDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.XcountryDuration,
                    IfrDuration = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.IfrDuration,
                    IsSelected = false,
                    AirportFrom = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.AirportFrom,
                    AirportTo = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.AirportTo,
                    IsExamOrCheck = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.IsExamOrCheck,
                    ListEventEntries = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ListEventEntry,
                    AcmsEvents = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.AcmsEvents,
                    Comment = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.Comment,
                    ExercicesPerformed = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ExercicesPerformed,
                    ExercicesToFocus = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ExercicesToFocus,
                    ProceduresPerformed = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ProceduresPerformed,
                    ProceduresDemonstrated = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ProceduresDemonstrated,
                    PointsToCorrect = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.PointsToCorrect,
                    AchievementSkillLevelObserved = (((FlightHourRecordPageViewModel)BindingContext).CrewMember.SelectedAchievementSkillLevelObserved ?? 0) > 0 ? ((FlightHourRecordPageViewModel)BindingContext).CrewMember.SelectedAchievementSkillLevelObserved : null,
                    TrainingTopics = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.TrainingTopics,
                    RefreshRequired = true,
                    RefreshSingle = false,
                    ComputeFlightPhaseWarning = ((FlightHourRecordPageViewModel)BindingContext).CrewMember.ComputeFlightPhaseWarning,
                });

                // The second save persists the copied values. AchievementSkillLevelObserved is
                // sent only when positive: 3 stays 3, while 0 or null becomes null.
                await((FlightHourRecordPageViewModel)BindingContext).Flight.OnSaveFhr.Execute();

                // Same RefreshFlight broadcast as the other handlers, sent after both saves have
                // finished.
                MessagingCenter.Send(new FlightHourRecordPageViewModel() { IsBusy = true }, Enums.MessagingCenterKey.RefreshFlight.ToString());
            });

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // A new view model is built on every appearance. Any messages arriving before the
                // assignment below still see the previous BindingContext.
                FlightHourRecordPageViewModel viewModel = new FlightHourRecordPageViewModel();
                // The trainee is chosen in order: the working flight's SelectedTrainee, then the
                // pilot whose Id equals SubscribedInstructorId, then the first pilot. First throws
                // on an empty pilot list, and that is handled by the catch.
                viewModel.SelectedTrainee = viewModel.Session.WorkingFlight.SelectedTrainee ?? viewModel.Session.WorkingFlight.ListPilot.Where(o => o.Id == viewModel.Session.SubscribedInstructorId).FirstOrDefault() ?? viewModel.Session.WorkingFlight.ListPilot.First();
                // Tells the saved entries to refresh the new CrewMember's InternalId before the
                // page binds to it.
                viewModel.Flight.UpdateFhrSavedEntries(new FlightHourRecordViewModel()
                {
                    InternalId = viewModel.CrewMember.InternalId,
                    ComputeFlightPhaseWarning = viewModel.CrewMember.ComputeFlightPhaseWarning,
                    RefreshRequired = true
                });

                // Assigned last, so if anything above throws, the previous BindingContext stays in
                // place.
                BindingContext = viewModel;
            }
            catch (Exception ex)
            {
                // On any failure the user is told that the page will return to flight selection.
                MessagingCenter.Send<string>("An error occured in FlightHourRecordPage, returning to flight selection.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }
        }

    }
}
