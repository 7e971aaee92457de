/*
 * Turns the crew details entered on the tablet page into flight hour records when the add-entry
 * button is clicked. The click handler validates the form, builds one saved-entry summary, one
 * record per session pilot and, for cursus sessions, one instructor record. It adds each to the
 * view model's lists and saves each locally. The helpers below set single- or multi-engine
 * durations and work out the PIC name from the pilots' selected roles. Both depend on the page's
 * switch controls, so they read the current UI state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Xamarin.Forms;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.Views.Tablet {
	public partial class FlightHourRecordPage : global::TrainingByRalsaro.Views.BaseContentPage {
		/// <summary>
		/// Every record made by one click shares the same start, end and duration, taken from the
		/// flight's selected record. For example, 09:00 to 10:30 gives a flight time of 1h30 for
		/// all of them.
		/// </summary>
		private void AddSavedEntry_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
                var trainees = new List<FlightMissionViewModel>();
                var instructors = new List<FlightMissionViewModel>();
                var dateFrom = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
                var dateTo = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd;
                var flightTime = dateTo - dateFrom;

                var localFhrSavedEntries = vm.Session.Flight.FhrSavedEntries;
                // This list comes from the saved-entry list view's binding context, not from vm,
                // so the new summary goes into whatever view model that grid is bound to.
                var savedEntries = ((ListView)FindByName("SavedEntrySimuGrid")).BindingContext;
                var savedEntrySimulated = ((FlightHourRecordPageViewModel)savedEntries).Session.Flight.FhrSavedEntries;

                var Pilots = vm.Session.Pilots;
                var equipments = vm.Session.EquipmentsStr;
                var savedEntry = new FhrSavedEntryViewModel();

                // When the field check reports an error, the whole handler does nothing, and no
                // entry or record is created.
                bool isIncorrectCrewRecordProperties = CheckIfFieldsInfoHaveError(vm.Session, dateFrom, dateTo, false);

                if (!isIncorrectCrewRecordProperties)
                {
                    // This parent GUID goes on the saved entry and on every record created below,
                    // which ties them together as one entry.
                    var simulatedFhrParentGuid = Guid.NewGuid();
                    // The pilot chosen here alone supplies the saved entry's id, role and name. It
                    // also decides later whether the instructor record gets a PIC name and HMI
                    // values.
                    PilotViewModel pilotWithRightRoleForSavedEntrySimulated = AbInitioHelper.GetTraineeWithRightRoleForFhr(vm.Session.Pilots);

                    var oldSavedEntries = localFhrSavedEntries.Where(o => o.IsSelected == false).ToList();

                    if (vm.Session.IsFlight)
                    {
                        SaveAirportInVm(AirportFromEntry, true);
                        SaveAirportInVm(AirportToEntry, false);
                    }

                    // A session id of zero is replaced by the flight's session id, so the saved
                    // entry and later records carry a real session.
                    if(vm.Session.SessionId == 0)
                    {
                        vm.Session.SessionId = vm.Session.Flight.SessionId;
                    }

                    savedEntry.FlightId = vm.Session.FlightId;
                    savedEntry.SessionId = vm.Session.SessionId;
                    savedEntry.InternalParentGuid = simulatedFhrParentGuid;
                    // Only one of the trainee and instructor ids is filled, depending on the
                    // chosen pilot's type. The other stays null.
                    savedEntry.TraineeId = pilotWithRightRoleForSavedEntrySimulated.PilotType == PilotType.Trainee ? (int?)pilotWithRightRoleForSavedEntrySimulated.Id : null;
                    savedEntry.InstructorId = pilotWithRightRoleForSavedEntrySimulated.PilotType == PilotType.Instructor ? (int?)pilotWithRightRoleForSavedEntrySimulated.Id : null;
                    savedEntry.PilotType = pilotWithRightRoleForSavedEntrySimulated.PilotType;
                    savedEntry.Pilot = pilotWithRightRoleForSavedEntrySimulated.Name;
                    savedEntry.Role = pilotWithRightRoleForSavedEntrySimulated.SelectedTraineeFhrRole.Role;
                    savedEntry.TraineeRoleId = pilotWithRightRoleForSavedEntrySimulated.SelectedTraineeFhrRole.Id;
                    savedEntry.TraineeRoleCode = pilotWithRightRoleForSavedEntrySimulated.SelectedTraineeFhrRole.Role;
                    savedEntry.FromDate = dateFrom;
                    savedEntry.ToDate = dateTo;
                    savedEntry.FlightTime = flightTime;
                    savedEntry.FromStr = AbInitioHelper.ConvertDateToTimeString(dateFrom);
                    savedEntry.ToStr = AbInitioHelper.ConvertDateToTimeString(dateTo);
                    savedEntry.FlightTimeStr = FlightHourRecordHelper.FormatTimeSpanToStringWithHoursAndMinutes(flightTime);
                    savedEntry.IsEditable = true;

                    // The instructor is the one whose id matches the subscribed instructor. Every
                    // pilot record and the instructor record need it.
                    var instructor = vm.Session.Instructors.FirstOrDefault(o => o.Id == vm.Session.SubscribedInstructorId);

                    // This check runs before anything is added or saved locally, so a failure
                    // leaves the lists untouched. The airport and session id changes made above
                    // still remain.
                    if (instructor == null)
                    {
                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send("An error occured while trying to add entry." + " The current user is not an instructor on this session", Enums.MessagingCenterKey.ApplicationMessage.ToString()); });
                        return;
                    }

                    savedEntrySimulated.Add(savedEntry);
                    FlightHourRecordHelper.SaveLocalFHREntry(savedEntry);

                    // This is computed before the loop below overwrites PF and PM durations. It
                    // therefore reflects the durations the pilots had before this click.
                    var isPicFhrPropertiesToSet = Pilots.Any(o => o.PfDuration != null && o.PfDuration > TimeSpan.Zero);
                    var picName = GetPicNameAccordingToMatrixRoles(vm, vm.Session.IsFlightNoCursus);
                    var singleOrMultiPilotSwitch = FlightHourRecordHelper.GetSwitchButtonValue(SingleOrMultiPilotSwitch);
                    var singleOrMultiEngineSwitch = FlightHourRecordHelper.GetSwitchButtonValue(SingleMultiEngineSwitch);

                    foreach (var pilot in Pilots)
                    {
                        var internalFhrGuid = Guid.NewGuid();

                        // A missing airport falls back to the literal code "TLS". For no-cursus
                        // flights, the instructor role fields copy the pilot's own trainee role.
                        // Otherwise, they copy the subscribed instructor's role.
                        var fhrVm = new FlightHourRecordViewModel
                        {
                            InternalGuid = internalFhrGuid,
                            FlightId = vm.Session.FlightId,
                            LocationStart = vm.Session.AirportFrom?.Code ?? "TLS",
                            LocationEnd = vm.Session.AirportTo?.Code ?? "TLS",
                            AirportFromId = vm.Session.SelectedAirportFrom?.Id,
                            AirportToId = vm.Session.SelectedAirportTo?.Id,
                            InternalParentGuid = simulatedFhrParentGuid,
                            TraineeId = pilot.PilotType == PilotType.Trainee ? (int?)pilot.Id : null,
                            TraineeRoleId = pilot.SelectedTraineeFhrRole.Id,
                            TraineeRoleCode = pilot.SelectedTraineeFhrRole.Role,
                            InstructorId = pilot.PilotType == PilotType.Instructor ? pilot.Id : instructor.Id,
                            InstructorRoleId = vm.Session.IsFlightNoCursus ? pilot.SelectedTraineeFhrRole.Id : instructor.SelectedInstructorFhrRole.Id,
                            InstructorRoleCode = vm.Session.IsFlightNoCursus ? pilot.SelectedTraineeFhrRole.Role : instructor.SelectedInstructorFhrRole.Role,
                            TotalFlightDuration = flightTime,
                            IsModified = true,
                            IsEditable = true,
                            PhysicalResourceId = vm.Session.Flight.PhysicalResourceId,
                            DatetimeStart = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart,
                            DatetimeEnd = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd,
                            Comment = FhrComment.Text,
                            PicName = picName,
                            Missions = new List<FlightMissionViewModel>()
                        };


                        // In multi-pilot mode, each pilot's whole flight time goes to either PF or
                        // PM, based on the pilot's toggle, and the other is zeroed. This change is
                        // made on both the pilot and the record. With a 1h30 flight and the toggle
                        // off, PF becomes 1h30 and PM becomes 0.
                        if (singleOrMultiPilotSwitch)
                        {
                            if (pilot.PfPmSwitchToggle == false)
                            {
                                pilot.PfDuration = flightTime;
                                fhrVm.PfDuration = flightTime;
                                pilot.PmDuration = TimeSpan.Zero;
                                fhrVm.PmDuration = TimeSpan.Zero;
                            }
                            else if (pilot.PfPmSwitchToggle == true)
                            {
                                pilot.PmDuration = flightTime;
                                fhrVm.PmDuration = flightTime;
                                pilot.PfDuration = TimeSpan.Zero;
                                fhrVm.PfDuration = TimeSpan.Zero;
                            }

                        }
                        else
                        {
                            // In single-pilot mode, the new record gets engine time from the
                            // switch. Every record already in the flight is also recalculated, so
                            // earlier records match the current engine switch. The new record is
                            // not in that list yet, so the loop skips it.
                            SetSingleMultiEngineDurationToFhr(fhrVm, singleOrMultiEngineSwitch, flightTime);
                            var flightHourRecords = vm.Session.Flight.FlightHourRecords;
                            if (flightHourRecords != null && flightHourRecords.Count > 0)
                            {
                                foreach (FlightHourRecordViewModel flightHourRecordVm in flightHourRecords)
                                {
                                    ConvertSingleMultiEngineDurationToFhr(flightHourRecordVm, singleOrMultiEngineSwitch);
                                }
                            }
                        }

                        //SFS session duration to passed in order to calculate total flight duration for instructor
                        if (!vm.Session.IsFlight)
                        {
                            // For non-flight sessions, the flight's time is copied onto the record
                            // as the session duration.
                            fhrVm.FFSSessionDuration = vm.Session.Flight.FlightTime;
                        }

                        //Fill HMI into FHR of Trainee
                        if (isPicFhrPropertiesToSet && singleOrMultiPilotSwitch)
                        {
                            // PfDuration here is the value just set in the multi-pilot branch, so
                            // only pilots marked as flying get HMI values. In every other case,
                            // each record is filled.
                            if (pilot.PfDuration > TimeSpan.Zero)
                            {
                                FillFlightHourRecordPropertiesWithValuesFromHMI(fhrVm);
                            }
                        }
                        else
                        {
                            FillFlightHourRecordPropertiesWithValuesFromHMI(fhrVm);
                        }


                        //set missions
                        if (vm.Session.IsFlight)
                        {
                            // Only missions whose selected status has an id above zero are copied.
                            // The status is first written back onto the source mission model, then
                            // the model is copied into a new mission on the record.
                            foreach (FlightMissionViewModel missionModel in pilot.Missions)
                            {
                                if (missionModel.SelectedStatus != null && missionModel.SelectedStatus.Id > 0)
                                {
                                    var mission = new FlightMissionViewModel();

                                    missionModel.Status = missionModel.Status ?? new EntityLightViewModel();
                                    missionModel.Status = missionModel.Status.Copy(missionModel.SelectedStatus, false, true);

                                    mission = mission.Copy(missionModel, false, true);
                                    fhrVm.Missions.Add(mission);
                                }
                                    
                            }
                        }

                        // The record is added to the flight's in-memory list and then saved
                        // locally, in that order, for each pilot.
                        vm.Session.Flight.FlightHourRecords.Add(fhrVm);
                        FlightHourRecordHelper.SaveLocalFHR(fhrVm);
                    }

                    // Cursus sessions get one more record for the instructor. It has no trainee id
                    // and shares the same parent GUID and times.
                    if (!vm.Session.IsFlightNoCursus)
                    {
                        var instructorFhrInternalGuid = Guid.NewGuid();
                        FlightHourRecordViewModel instructorFhr = new FlightHourRecordViewModel();
                        instructorFhr = new FlightHourRecordViewModel
                        {
                            InternalGuid = instructorFhrInternalGuid,
                            FlightId = vm.Session.FlightId,
                            LocationStart = vm.Session.AirportFrom?.Code ?? "TLS",
                            LocationEnd = vm.Session.AirportTo?.Code ?? "TLS",
                            AirportFromId = vm.Session.SelectedAirportFrom?.Id,
                            AirportToId = vm.Session.SelectedAirportTo?.Id,
                            InternalParentGuid = simulatedFhrParentGuid,
                            InstructorId = instructor.Id,
                            InstructorRoleId = instructor.SelectedInstructorFhrRole.Id,
                            InstructorRoleCode = instructor.SelectedInstructorFhrRole.Role,
                            PhysicalResourceId = vm.Session.Flight.PhysicalResourceId,
                            TotalFlightDuration = flightTime,
                            IsModified = true,
                            IsEditable = true,
                            Comment = FhrComment.Text,
                        };

                        if (!vm.Session.IsFlight)
                        {
                            instructorFhr.FFSSessionDuration = vm.Session.Flight.FlightTime;
                        }

                        // The engine duration handling only happens in single-pilot mode and
                        // mirrors the pilot branch. Existing records are recalculated again from
                        // their own times.
                        if (!singleOrMultiPilotSwitch)
                        {
                            SetSingleMultiEngineDurationToFhr(instructorFhr, singleOrMultiEngineSwitch, flightTime);
                            var flightHourRecords = vm.Session.Flight.FlightHourRecords;
                            if (flightHourRecords != null && flightHourRecords.Count > 0)
                            {
                                foreach (FlightHourRecordViewModel flightHourRecordVm in flightHourRecords)
                                {
                                    ConvertSingleMultiEngineDurationToFhr(flightHourRecordVm, singleOrMultiEngineSwitch);
                                }
                            }
                        }

                        instructorFhr.DatetimeStart = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
                        instructorFhr.DatetimeEnd = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd;
                        // The instructor record gets no PIC name when the chosen pilot's role is
                        // "PIC", because that pilot is then the PIC alone.
                        instructorFhr.PicName = (pilotWithRightRoleForSavedEntrySimulated.SelectedTraineeFhrRole.Role != "PIC") ? picName : "";

                        //set duration to FHR of instructor if single pilot and pilot role not PIC
                        if (!singleOrMultiPilotSwitch && pilotWithRightRoleForSavedEntrySimulated.SelectedTraineeFhrRole.Role != "PIC")
                        {
                            FillFlightHourRecordPropertiesWithValuesFromHMI(instructorFhr);
                        }
                   
                        vm.Session.Flight.FlightHourRecords.Add(instructorFhr);
                        FlightHourRecordHelper.SaveLocalFHR(instructorFhr);
                    }

                    // After a successful add, the page resets. It updates the add/save button,
                    // makes the switches read-only and reinitializes the entry fields.
                    ChangeAddSaveEntryButtonValue(vm.Session.Flight, false, vm.Session.Flight.CanAddEntryVisible);
                    AbInitioHelper.SetSwitchButtonsEditableModel(vm.Session.Flight, false);
                    InitializeFhrFields(vm, true, false);
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                // Any exception leads to a generic message sent on the main thread. Items added to
                // the lists before the exception stay there.
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send("An error occured while trying to add entry.", Enums.MessagingCenterKey.ApplicationMessage.ToString()); });
            }

        }
        /// <summary>
        /// The engine switch decides which duration gets the full time. True sets ME, false sets
        /// SE, and the other is zeroed. For example, with 1h30 and the switch false, SE is 1h30 and
        /// ME is 0.
        /// </summary>
        private void SetSingleMultiEngineDurationToFhr(FlightHourRecordViewModel fhrVm, bool singleOrMultiEngineSwitch, TimeSpan positiveFlightTimePicker)
        {
            if (singleOrMultiEngineSwitch)
            {
                fhrVm.MeDuration = positiveFlightTimePicker;
                fhrVm.SeDuration = TimeSpan.Zero;
            }
            else
            {
                fhrVm.SeDuration = positiveFlightTimePicker;
                fhrVm.MeDuration = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Unlike the method above, the duration comes from the record's own end minus start. A
        /// record from 08:00 to 09:15 therefore gets 1h15 in ME or SE.
        /// </summary>
        private void ConvertSingleMultiEngineDurationToFhr(FlightHourRecordViewModel fhrVm, bool singleOrMultiEngineSwitch)
        {
            if (singleOrMultiEngineSwitch)
            {
                fhrVm.MeDuration = fhrVm.DatetimeEnd - fhrVm.DatetimeStart;
                fhrVm.SeDuration = TimeSpan.Zero;
            }
            else
            {
                fhrVm.SeDuration = fhrVm.DatetimeEnd - fhrVm.DatetimeStart;
                fhrVm.MeDuration = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The result is built from role codes counted across all session pilots, plus the
        /// subscribed instructor's full name. If no instructor matches, the name is null and is
        /// concatenated as empty.
        /// </summary>
        private string GetPicNameAccordingToMatrixRoles(FlightHourRecordPageViewModel vm, bool isFlightNoCursus)
        {
            int countCaptainPilots = vm.Session.Pilots.Where(o => o.SelectedTraineeFhrRole.Role == "CAPTAIN").Count();
            int countFirstOffPilots = vm.Session.Pilots.Where(o => o.SelectedTraineeFhrRole.Role == "FIRSTOFF").Count();
            // More than one CAPTAIN or more than one FIRSTOFF marks the crew as young pilots,
            // which changes how the name is built.
            var isYoungPilot = ((countCaptainPilots > 1) || (countFirstOffPilots > 1));
            var picName = "";
            var instructorName = vm.Session.Instructors.Where(o => o.Id == vm.Session.SubscribedInstructorId).Select(p => p.FirstAndLastName).FirstOrDefault();
            var pilotWithRightRoleForFhr = AbInitioHelper.GetTraineeWithRightRoleForFhr(vm.Session.Pilots);
            // This reads the multi-pilot switch control directly. It does not use the switch
            // helper.
            if (SingleOrMultiPilotSwitch.IsToggled)
            {
                if (isYoungPilot)
                {
                    if (countCaptainPilots > 1)
                    {
                        List<string> captainNames = vm.Session.Pilots.Where(o => o.SelectedTraineeFhrRole.Role == "CAPTAIN").Select(p => p.TraineeName).ToList();
                        foreach (string name in captainNames)
                        {
                            picName += " " + name;
                        }
                        picName += " " + instructorName;
                    }
                    else if (countFirstOffPilots > 1)
                    {
                        // When there are several first officers and at most one captain, the
                        // instructor alone is PIC.
                        picName = instructorName;
                    }
                }
                else
                {
                    // In the normal multi-pilot case, the first CAPTAIN's name is followed by the
                    // instructor's. With no captain, the result is " " plus the instructor name.
                    picName = vm.Session.Pilots.Where(o => o.SelectedTraineeFhrRole.Role == "CAPTAIN").Select(p => p.TraineeName).FirstOrDefault();
                    picName += " " + instructorName;
                }
            }
            else 
            {
                // In single-pilot mode, the chosen pilot's role decides the name. SPICA gives
                // pilot and instructor, DC gives the instructor only, and PIC gives the pilot
                // only.
                if (pilotWithRightRoleForFhr.SelectedTraineeFhrRole.Role == "SPICA")
                {
                    picName = pilotWithRightRoleForFhr.TraineeName + " " + instructorName;
                }
                else if (pilotWithRightRoleForFhr.SelectedTraineeFhrRole.Role == "DC")
                {
                    picName = instructorName;
                }
                else if (pilotWithRightRoleForFhr.SelectedTraineeFhrRole.Role == "PIC")
                {
                    picName = pilotWithRightRoleForFhr.TraineeName;
                }
            }
            // Any other single-pilot role, or a young-pilot crew matched by neither count branch,
            // returns an empty string.
            return picName;
        }

    }
}
