/*
 * Loads a saved flight hour record entry back into the tablet page, reads, clears and checks the
 * counters and time pickers of a record, and opens grade sheets. A tap on a saved entry reaches
 * OnFhrSavedEntrySelected, which queues LoadSavedEntryData on the main thread. LoadSavedEntryData
 * marks that entry as selected and sets the engine and pilot switches. It then copies roles,
 * durations and missions into the session's pilots and instructors from every record sharing the
 * entry's InternalParentGuid. Finally it takes the trainee's own record for airports and times and
 * selects that trainee. The two grade sheet handlers share the _userTapped flag, so a second tap
 * is ignored while a page is being opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class FlightHourRecordPage : BaseContentPage
    {
        /// <summary>
        /// Every record read here is found through the entry's InternalParentGuid. An exception
        /// anywhere is caught and only shown as a retry popup, so fields already filled stay as
        /// they are.
        /// </summary>
        private void LoadSavedEntryData(FhrSavedEntryViewModel selectedFhrSavedEntry, FlightHourRecordPageViewModel fhrVm)
        {
            try
            {
                var pilotType = selectedFhrSavedEntry.PilotType;
                var traineeFhrId = selectedFhrSavedEntry.TraineeId;
                var instructorFhrId = selectedFhrSavedEntry.InstructorId;
                string traineeFhrRoleCode = selectedFhrSavedEntry.TraineeRoleCode;
                var internalParentId = selectedFhrSavedEntry.InternalParentGuid;

                #region Fill Session.Flight static information

                AbInitioHelper.DisplayMissionBlock(fhrVm.Session.Flight, true);

                // Every saved entry is cleared before the chosen one is set, so exactly one entry
                // shows as selected.
                fhrVm.Session.Flight.FhrSavedEntries.ToList().ForEach(savedEntine => savedEntine.IsSelected = false);
                selectedFhrSavedEntry.IsSelected = true;  

                // Multi-engine is on when at least one record of the entry has a multi-engine
                // duration above zero.
                if (!fhrVm.Session.Flight.FlightHourRecords.Any(o => o.InternalParentGuid == internalParentId && o.MeDuration > TimeSpan.Zero))
                {
                    SingleMultiEngineSwitch.IsToggled = false;
                }
                else
                {
                    SingleMultiEngineSwitch.IsToggled = true;
                }
                // The test is on null, not on zero: a record holding a PF or PM duration of 00:00
                // still turns the multi-pilot switch on.
                if (fhrVm.Session.Flight.FlightHourRecords.Any(o => o.InternalParentGuid == internalParentId && (o.PfDuration != null || o.PmDuration != null)))
                {
                    fhrVm.Session.Flight.SingleOrMultiPilotSwitchToggle = true;
                }
                else
                {
                    fhrVm.Session.Flight.SingleOrMultiPilotSwitchToggle = false;
                }
                var commonFlightHourRecords = fhrVm.Session.Flight.FlightHourRecords.Where(x => x.InternalParentGuid == internalParentId);
                foreach (var flightHourRecord in commonFlightHourRecords)
                {
                    #region Fill Pilots

                    foreach (var pilot in fhrVm.Session.Pilots)
                    {
                        // A record belongs to a pilot through TraineeId. A record with no trainee
                        // is matched on InstructorId instead, so the pilot with that instructor's
                        // id is filled from it.
                        if (flightHourRecord.TraineeId == pilot.Id || (flightHourRecord.TraineeId == null && flightHourRecord.InstructorId == pilot.Id))
                        {
                            var foundTraineeRole = pilot.TraineeFhrRoles.FirstOrDefault(tfr => tfr.Role == flightHourRecord.TraineeRoleCode);
                            if (foundTraineeRole != null)
                            {
                                // Only roles in these two lists make the pilot editable. For other
                                // roles IsEditable keeps its current value; it is not set to
                                // false.
                                if (listRoleFirstOffCaptain.Contains(foundTraineeRole.Role) || listRolePicDcSpica.Contains(foundTraineeRole.Role))
                                {
                                    pilot.IsEditable = true;
                                }
                                pilot.SelectedTraineeFhrRole = foundTraineeRole;
                            }

                            // Duration PF/PM
                            if (flightHourRecord.PfDuration > TimeSpan.Zero)
                            {
                                pilot.PfDuration = flightHourRecord.PfDuration;
                                pilot.PmDuration = new TimeSpan();
                            }
                            else
                            {
                                pilot.PmDuration = flightHourRecord.PmDuration;
                                pilot.PfDuration = new TimeSpan();
                            }
                            // The switch shows the PM side only when the PM duration is positive.
                            pilot.PfPmSwitchToggle = pilot.PmDuration > TimeSpan.Zero;

                            if (pilot.Missions != null && pilot.Missions.Count > 0)
                            {
                                // The missions are copied into a separate list because the loop
                                // below assigns pilot.Missions[missionIndex], and that must not
                                // change the sequence being enumerated.
                                var savedMissions = new List<FlightMissionViewModel>();
                                savedMissions.AddRange(pilot.Missions);

                                // missionIndex follows savedMission's position in pilot.Missions.
                                // It starts at -1 because it is incremented before use.
                                int missionIndex = -1;
                                foreach (var savedMission in savedMissions)
                                {
                                    missionIndex++;
                                    // Missions are matched by Id against the record's own
                                    // missions. A record with null Missions gives no match and
                                    // goes to the default branch.
                                    FlightMissionViewModel foundMission = flightHourRecord.Missions?.Where(mis => mis.Id == savedMission.Id).FirstOrDefault();
                                    if (foundMission != null)
                                    {
                                        // Matched mission: the record's mission takes the grade
                                        // sheet flags and status list from the pilot's mission.
                                        // The pilot's mission takes the dates and status from the
                                        // record, both looked up by the record's StatusCode.
                                        var foundMissionStatus = savedMission.AllStatusMissions.Where(ms => ms.Code == foundMission.StatusCode).FirstOrDefault();
                                        foundMission.HasGradeSheet = savedMission.HasGradeSheet;
                                        foundMission.GradeSheetIsVisible = savedMission.GradeSheetIsVisible;
                                        foundMission.IsStatusVisible = true;
                                        foundMission.AllStatusMissions = savedMission.AllStatusMissions;
                                        foundMission.SelectedStatus = foundMission.AllStatusMissions.FirstOrDefault(ms => ms.Code == foundMissionStatus.Code);
                                        pilot.Missions[missionIndex].ToDate = foundMission.ToDate;
                                        pilot.Missions[missionIndex].FromDate = foundMission.FromDate;
                                        pilot.Missions[missionIndex].Status = savedMission.Status.Copy(foundMissionStatus);
                                        pilot.Missions[missionIndex].SelectedStatus = savedMission.AllStatusMissions.FirstOrDefault(ms => ms.Code == foundMission.StatusCode);
                                    }
                                    else
                                    {
                                        // Unmatched mission: from and to both become the default
                                        // DateTime, so the mission has no duration. Its status
                                        // falls back to the one with DefaultStatusCode and is made
                                        // visible.
                                        savedMission.FromDate = new DateTime();
                                        savedMission.ToDate = savedMission.FromDate;
                                        var defaultStatus = savedMission.AllStatusMissions.FirstOrDefault(m => m.Code == savedMission.DefaultStatusCode);
                                        savedMission.Status = savedMission.Status.Copy(defaultStatus);
                                        savedMission.SelectedStatus = defaultStatus;
                                        savedMission.IsStatusVisible = true;
                                        pilot.Missions[missionIndex] = savedMission;
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    #region Fill Instructors

                    foreach (var instructor in fhrVm.Session.Instructors)
                    {
                        if (instructor.Id == flightHourRecord.InstructorId)
                        {
                            // An instructor without a role list, or without the record's role
                            // code, keeps the role already selected.
                            var foundInstructorRole = instructor.InstructorFhrRoles?.FirstOrDefault(infr => infr.Role == flightHourRecord.InstructorRoleCode);
                            if (foundInstructorRole != null)
                            {
                                instructor.SelectedInstructorFhrRole = foundInstructorRole;
                            }
                        }
                    }

                    #endregion
                }

                // This is the trainee's own record for the entry: SessionIdEntry 0, the same
                // parent guid and the entry's TraineeId. The airports, the selected record and the
                // phase durations below all come from it.
                var selectedFlightRecord = fhrVm.Session.Flight.FlightHourRecords?.FirstOrDefault(fhr => fhr.SessionIdEntry == 0 && fhr.InternalParentGuid == internalParentId && fhr.TraineeId == traineeFhrId);

                //load airports
                if (fhrVm.Session.IsFlight)
                {
                    AirportViewModel airportFrom = FlightHourRecordHelper.GetAirportWithAirportId(selectedFlightRecord.AirportFromId);
                    AirportViewModel airportTo = FlightHourRecordHelper.GetAirportWithAirportId(selectedFlightRecord.AirportToId);
                    fhrVm.Session.SelectedAirportFrom = airportFrom;
                    fhrVm.Session.SelectedAirportTo = airportTo;
                }

                fhrVm.Session.Flight.SelectedFlightHourRecord = selectedFlightRecord;
                // Every pilot gets the same phase duration, end minus start. For example, 09:00 to
                // 11:30 gives 02:30.
                foreach (var pilot in fhrVm.Session.Pilots)
                {
                    pilot.FlightPhaseDuration = (selectedFlightRecord.DatetimeEnd - selectedFlightRecord.DatetimeStart);
                }
                fhrVm.Session.Flight.SelectedFlightHourRecord.DatetimeStart = selectedFlightRecord.DatetimeStart;
                fhrVm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd = selectedFlightRecord.DatetimeEnd;
                // The add/save button state is set from the current editable flag before
                // AbInitioHelper.MakeFhrReadOnly runs on the session.
                ChangeAddSaveEntryButtonValue(fhrVm.Session.Flight, fhrVm.Session.Flight.IsEditable, false);
                AbInitioHelper.MakeFhrReadOnly(fhrVm.Session);

                #endregion

                // The entry's trainee is selected through SelectPilot. If no pilot has that id,
                // the current selection stays.
                var foundPilot = fhrVm.Session.Pilots.Where(pilot => pilot.Id == selectedFhrSavedEntry.TraineeId).FirstOrDefault();
                if (foundPilot != null)
                {
                    SelectPilot(foundPilot, fhrVm);
                }
            }
            catch (Exception ex)
            {
                // The popup is queued on the main thread and the exception goes no further.
                Device.BeginInvokeOnMainThread(() =>
                {
                    FlightHourRecordHelper.DisplayAlertPopupMessage("An error occured while loading the saved entry. Please try again.");
                });
            }
        }

        private void OnFhrSavedEntrySelected(object sender, EventArgs e)
        {
            // The tap's parameter must be a FhrSavedEntryViewModel; it is cast directly, with no
            // check.
            FhrSavedEntryViewModel selectedFhrSavedEntry = (FhrSavedEntryViewModel)((TappedEventArgs)e).Parameter;
            FlightHourRecordPageViewModel fhrVm = (FlightHourRecordPageViewModel)Content.BindingContext;
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadSavedEntryData(selectedFhrSavedEntry, fhrVm);
            });
        }

        /// <summary>
        /// Fill the flight hour record properties with values from the user view
        /// <param name="fhrVm">FhR ViewModel</param> 
        /// </summary>
        private void FillFlightHourRecordPropertiesWithValuesFromHMI(FlightHourRecordViewModel fhrVm)
        {
            // Convert.ToInt16 gives 0 for null text. It throws on empty or non-numeric text and on
            // values above 32767. CheckIfFhrEntriesAreConsistent checks the same twelve entries.
            // For example, "3" gives 3.
            fhrVm.NumberOfTakeOffDay = Convert.ToInt16(EntryNumberOfTakeOffDay.Text);
            fhrVm.NumberOfTakeOffNight = Convert.ToInt16(EntryNumberOfTakeOffNight.Text);
            fhrVm.NumberOfLandingDay = Convert.ToInt16(EntryNumberOfLandingDay.Text);
            fhrVm.NumberOfLandingNight = Convert.ToInt16(EntryNumberOfLandingNight.Text);
            fhrVm.NumberOfApproach2dDay = Convert.ToInt16(EntryNumberOfApproach2DDay.Text);
            fhrVm.NumberOfApproach2dNight = Convert.ToInt16(EntryNumberOfApproach2DNight.Text);
            fhrVm.NumberOfApproach3dDay = Convert.ToInt16(EntryNumberOfApproach3DDay.Text);
            fhrVm.NumberOfApproach3dNight = Convert.ToInt16(EntryNumberOfApproach3DNight.Text);
            fhrVm.NumberOfApproachCatIIDay = Convert.ToInt16(EntryNumberOfApproachCATIIDay.Text);
            fhrVm.NumberOfApproachCatIINight = Convert.ToInt16(EntryNumberOfApproachCATIINight.Text);
            fhrVm.NumberOfApproachCatIIIDay = Convert.ToInt16(EntryNumberOfApproachCATIIIDay.Text);
            fhrVm.NumberOfApproachCatIIINight = Convert.ToInt16(EntryNumberOfApproachCATIIINight.Text);
            // The three durations are parsed from the pickers' formatted text by AbInitioHelper.
            fhrVm.NightDuration = AbInitioHelper.ConvertFormattedStringToTimeSpan(TimePickerNightDuration.Text);
            fhrVm.XcountryDuration = AbInitioHelper.ConvertFormattedStringToTimeSpan(TimePickerXcountryDuration.Text);
            fhrVm.IfrDuration = AbInitioHelper.ConvertFormattedStringToTimeSpan(TimePickerIfrDuration.Text);
        }

        /// <summary>
        /// Clear the flight hour record properties
        /// <param name="fhrVm">FhR ViewModel</param> 
        /// </summary>
        private void ClearFlightHourRecordProperties(FlightHourRecordViewModel fhrVm)
        {
            // Clearing sets all twelve counters and all three durations to null, not to 0, so a
            // cleared record differs from one filled with zeros.
            fhrVm.NumberOfTakeOffDay = null;
            fhrVm.NumberOfTakeOffNight = null;
            fhrVm.NumberOfLandingDay = null;
            fhrVm.NumberOfLandingNight = null;
            fhrVm.NumberOfApproach2dDay = null;
            fhrVm.NumberOfApproach2dNight = null;
            fhrVm.NumberOfApproach3dDay = null;
            fhrVm.NumberOfApproach3dNight = null;
            fhrVm.NumberOfApproachCatIIDay = null;
            fhrVm.NumberOfApproachCatIINight = null;
            fhrVm.NumberOfApproachCatIIIDay = null;
            fhrVm.NumberOfApproachCatIIINight = null;
            fhrVm.NightDuration = null;
            fhrVm.XcountryDuration = null;
            fhrVm.IfrDuration = null;
        }

        /// <summary>
        /// Method to check if all fields are completed with automatic count Int16 (a value of 0 is acceptable)
        /// return boolean 
        /// </summary>
        private bool CheckIfFhrEntriesAreConsistent()
        {
            // Every entry is checked before the results are combined, so all twelve checks run
            // even when an earlier one fails.
            var takeOffDay = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfTakeOffDay);
            var landingDay = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfLandingDay);
            var approach2DDay = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproach2DDay);
            var approach3DDay = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproach3DDay);
            var approachCatIIDay = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproachCATIIDay);
            var approachCatIIIDay = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproachCATIIIDay);
            var takeOffNight = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfTakeOffNight);
            var landingNight = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfLandingNight);
            var approach2DNight = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproach2DNight);
            var approach3DNight = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproach3DNight);
            var approachCatIINight = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproachCATIINight);
            var approachCatIIINight = FlightHourRecordHelper.CheckIfEntryContainsAnInt(EntryNumberOfApproachCATIIINight);

            return (takeOffDay && landingDay && approach2DDay && approach3DDay && approachCatIIDay
                && approachCatIIIDay && takeOffNight && landingNight && approach2DNight && approach3DNight
                && approachCatIINight && approachCatIIINight);
        }

        /// <summary>
        /// Method to calculate time picker values are correct
        /// param name="flightPhaseTime">Duration of the phase</param> 
        /// return boolean 
        /// </summary>
        private bool CheckIfFhrTimepickersAreConsistent(TimeSpan flightPhaseTime)
        {
            // Each of the three pickers is checked against the phase duration, and all three
            // checks run before the results are combined.
            var nightTime = FlightHourRecordHelper.CheckIfTimePickerIsCorrect(TimePickerNightDuration, flightPhaseTime);
            var xCountryTime = FlightHourRecordHelper.CheckIfTimePickerIsCorrect(TimePickerXcountryDuration, flightPhaseTime);
            var iftTime = FlightHourRecordHelper.CheckIfTimePickerIsCorrect(TimePickerIfrDuration, flightPhaseTime);

            return nightTime && xCountryTime && iftTime;
        }

        /// <summary>
        /// Method to display the GradeSheetPage
        /// </summary>
        public async void OpenGradeSheet_Clicked(object sender, EventArgs e)
        {
            // The flag drops taps while a grade sheet is being opened. Every path below resets it
            // before leaving.
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;
            TraineeViewModel currentTrainee = (TraineeViewModel)((Button)sender).CommandParameter;

            // SessionId has the form "TC_id". Removing "{SessionTcCode}_" leaves the number: with
            // code "ABC" and id "ABC_42", the text "42" parses to 42. Text that is not a number
            // stops here with a message.
            if (!int.TryParse(currentTrainee.SessionId.Replace(currentTrainee.SessionTcCode + "_", ""), out int sessionId))
            {
                // The error goes out as a MessagingCenter message under the ApplicationMessage key
                // instead of a popup.
                MessagingCenter.Send($"An error occured while trying to open the grade sheet. Please try again.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                _userTapped = false;
                return;
            }
            GradeSheetPage gradeSheetPage = new GradeSheetPage(currentTrainee.SessionTcCode, sessionId, currentTrainee.Id);
            // The flag is reset only after the modal push completes, so taps made during the
            // navigation are ignored.
            await Navigation.PushModalAsync(gradeSheetPage);
            _userTapped = false;
        }

        /// <summary>
        /// Method to display the GradeSheetPage from a mission
        /// </summary>
        public async void OpenGradeSheetFromMission_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;
            FlightMissionViewModel currentMission = (FlightMissionViewModel)((Button)sender).CommandParameter;
            FlightHourRecordPageViewModel fhrVm = (FlightHourRecordPageViewModel)Content.BindingContext;
            // Grading from a mission is allowed only once the flight is no longer editable. Until
            // then a popup asks for the FHR to be validated.
            if (fhrVm.Session.Flight.IsEditable)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("The FHR shall be validated in order to allow the grading.");
            }
            else
            {
                // The session id and trainee come from the mission, while the training centre code
                // comes from the page's session.
                GradeSheetPage gradeSheetPage = new GradeSheetPage(fhrVm.Session.TcCode, currentMission.SessionId, currentMission.TraineeId);
                await Navigation.PushModalAsync(gradeSheetPage);
            }
            _userTapped = false;
        }
    }
}
