/*
 * Validates a flight-phase record before it is saved, running a fixed sequence of checks and
 * stopping at the first failure. The checks cover the phase duration against the session's flight
 * time and already saved entries, the airports, the numeric and time fields, the trainee and
 * instructor roles, the mission times, overlap with other saved entries, and how many pilots hold
 * each role. Each failure shows an alert popup and returns true. In modification mode, saved
 * entries marked IsSelected are left out of both the time total and the overlap comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{

public partial class FlightHourRecordPage : BaseContentPage 
{
		/// <summary>
		/// Returns true once an error has been found and already shown to the user, and false only
		/// when every check passes. Because the checks run in order, the first failing check
		/// decides which message appears.
		/// </summary>
		private bool CheckIfFieldsInfoHaveError(SessionViewModel vm, DateTime startDateFlightPhase, DateTime endDateFlightPhase, bool isModification = false)
		{
            // Vars
            long previousTicksTimeEntries = 0;
			// This flag is reused. It first holds the result of the session-date check, and later
			// the overlap check against other entries overwrites it. If there are no entries to
			// compare, it keeps the session-date result, and the overlap message near the end then
			// reports it.
			bool isNewSavedEntryNotConsistent = false;

			// Gives the phase length, for example 10:00 to 11:30 yields 1h30.
			TimeSpan dateDifference = endDateFlightPhase - startDateFlightPhase;
            FlightViewModel flight = vm.Flight;
			TimeSpan sessionFlightTime = flight.FlightTime;
            var entriesSaved = vm.Flight.FhrSavedEntries;

            // When there are no saved entries, the previous total stays 0, so only the new phase
            // counts toward the session limit.
            if (entriesSaved != null && entriesSaved.Count > 0)
            {
                if (isModification)
                {
                    // Example: saved entries of 1h00 and 0h45, with the 0h45 entry selected, give
                    // a previous total of 1h00 in ticks.
                    previousTicksTimeEntries = entriesSaved.Where(p => p.IsSelected == false).Sum(o => o.FlightTime.Ticks);
                }
                else 
                {
                    previousTicksTimeEntries = entriesSaved.Sum(o => o.FlightTime.Ticks);
                }               
            }

			// 0 - Check Phase start and end time validity

            bool isFhrStandardEntriesValid = CheckIfFhrEntriesAreConsistent();
			// The time pickers are compared against the phase length computed above.
			bool isFhrTimepickerValid = CheckIfFhrTimepickersAreConsistent(dateDifference);
			isNewSavedEntryNotConsistent = FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithSessionDate(flight, startDateFlightPhase, endDateFlightPhase);

            // These checks apply only to flights, in this order: phase longer than the flight
            // time, phase outside the session dates, then invalid airports.
            if (vm.IsFlight)
            {
                bool isAirportEntryFromValid = FlightHourRecordHelper.CheckIfAirportEntryValueIsValid(AirportFromEntry);
                bool isAirportEntryToValid = FlightHourRecordHelper.CheckIfAirportEntryValueIsValid(AirportToEntry);

                // Example: a 2h phase in a session with 1h30 of flight time fails here.
                if (dateDifference.Ticks > sessionFlightTime.Ticks)
                {
                    FlightHourRecordHelper.DisplayAlertPopupMessage("Please check start time and end time flight phase. They are not included to flight time.");
                    return true;
                }

                if (isNewSavedEntryNotConsistent)
                {
                    FlightHourRecordHelper.DisplayAlertPopupMessage("Please check start time and end time flight phase. They are not included to flight time.");
                    return true;
                }

                if (!isAirportEntryFromValid || !isAirportEntryToValid)
                {
                    FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the airports field.");
                    return true;
                } 
            }

            // Example: flight time 3h, previous entries 2h, new phase 1h30 gives 3h30, which is
            // greater than 3h, so this fails. A sum exactly equal to the flight time passes.
            if (sessionFlightTime.Ticks < previousTicksTimeEntries + dateDifference.Ticks && vm.IsFlight)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check current flight time. The sum of it and flight times already added in entries are superior than session time.");
                return true;
            }

			// Both field checks were evaluated earlier but are reported only after the
			// flight-specific checks, so those messages take priority.
			if (!isFhrStandardEntriesValid)
			{
				FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the entries in red, they must be numbers.");
				return true;
			}

			if (!isFhrTimepickerValid)
			{
				FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the times in red, they must be lower or equal than flight phase time.");
				return true;
			}

            // Check all others traineewith mission to check date time consistency
            PilotViewModel pilotTrainee = AbInitioHelper.GetTraineeWithRightRoleForFhr(vm.Pilots);
            if (pilotTrainee != null)
            {
                if (vm.IsFlightNoCursusWithTraineeMission)
                {
                    // At least one instructor must have the INST role. The null-conditional treats
                    // a pilot with no role as not INST instead of throwing.
                    bool oneInstructor = vm.Pilots.Any(o => o.PilotType == PilotType.Instructor && o.SelectedTraineeFhrRole?.Role == "INST");
                    if (!oneInstructor)
                    {
                        FlightHourRecordHelper.DisplayAlertPopupMessage("Please select a role INST for an instructor.");
                        return true;
                    }
                }

                // The overlap check uses the same entry filter as the time total above, so both
                // agree on which entries count as existing.
                if (isModification)
                {
                    var entriesNoSaved = entriesSaved.Where(o => o.IsSelected == false).ToList();

                    if (entriesNoSaved != null && entriesNoSaved.Count > 0)
                    {
                        isNewSavedEntryNotConsistent = FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(entriesNoSaved, startDateFlightPhase, endDateFlightPhase);
                    }
                }
                else
                {
                    var entriesNoSaved = entriesSaved.ToList();

                    if (entriesNoSaved != null && entriesNoSaved.Count > 0)
                    {
                        isNewSavedEntryNotConsistent = FlightHourRecordHelper.CheckNewSavedEntryConsistencyWithExistingSavedEntries(entriesNoSaved, startDateFlightPhase, endDateFlightPhase);
                    }
                }

                // Mission checks run only for flights whose trainee has at least one mission.
                if (vm.IsFlight && pilotTrainee.Missions != null && pilotTrainee.Missions.Count > 0)
                {
                    FlightMissionViewModel mission = AbInitioHelper.GetMissionWithRightStatus(pilotTrainee.Missions);

                    // A null result from the helper means no mission has an acceptable status, and
                    // this is reported as an error.
                    if (mission == null)
                    {
                        FlightHourRecordHelper.DisplayAlertPopupMessage("Please select a mission status for the selected pilot.");
                        return true;
                    }

                    // Only missions whose status code is C or PC are time-checked. Missions with
                    // no status are skipped by the null-conditional.
                    List<FlightMissionViewModel> missions = 
                        pilotTrainee.Missions
                            .Where(o => o.SelectedStatus?.Code == "C" || o.SelectedStatus?.Code == "PC")
                            .ToList();

                    if (missions != null && missions.Count > 0)
                    {
                        // Each kept mission must fall within the phase start and end times.
                        bool isMissionDateNotConsistentWithFlightPhaseDate = FlightHourRecordHelper.CheckMissionDatesConsistencyWithFlightPhaseDate(missions, startDateFlightPhase, endDateFlightPhase);

                        if (isMissionDateNotConsistentWithFlightPhaseDate)
                        {
                            FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the mission times, they are not included to flight phase time.");
                            return true;
                        }

                        // The check that missions do not run at the same time needs at least two
                        // missions.
                        if (missions.Count > 1)
                        {
                            bool isMissionDateNotConsistentBetweenThem = FlightHourRecordHelper.CheckMissionTimesConsistency(missions);

                            if (isMissionDateNotConsistentBetweenThem)
                            {
                                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the mission times. Two or more missions can't be done at the same time.");
                                return true;
                            }
                        }
                    }
                }
            }
                    
            // Check pilot right roles to save FHR
           if (pilotTrainee == null)
            {
                // Reached when the helper found no trainee with an accepted role, after the
                // mission block was skipped.
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the roles and functions. A trainee must be CAPTAIN Pf / FIRSTOFF Pf / SPICA / DC OR PIC.");
                return true;
            }

            // This reports the overlap with other saved entries, or the session-date result if no
            // overlap check ran.
            if (isNewSavedEntryNotConsistent)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check current start and end time. Another pilot is already recorded during this period of time.");
                return true;
            }

            // A role Id of 0 is treated the same as having no role, so every pilot needs a real
            // role.
            PilotViewModel invalidPilot = vm.Pilots.FirstOrDefault(o => o.SelectedTraineeFhrRole == null || o.SelectedTraineeFhrRole.Id == 0);
            if (invalidPilot != null)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please select a role for each pilot.");
                return true;
            }

            // All pilots have a non-null role at this point, so the null-conditionals only guard
            // the counts.
            int captainCount = vm.Pilots.ToList().Where(o => o.SelectedTraineeFhrRole?.Role == "CAPTAIN").Count();
            int firstOffCount = vm.Pilots.ToList().Where(o => o.SelectedTraineeFhrRole?.Role == "FIRSTOFF").Count();
            int spicaCount = vm.Pilots.ToList().Where(o => o.SelectedTraineeFhrRole?.Role == "SPICA").Count();
            int picCount = vm.Pilots.ToList().Where(o => o.SelectedTraineeFhrRole?.Role == "PIC").Count();
            int dcCount = vm.Pilots.ToList().Where(o => o.SelectedTraineeFhrRole?.Role == "DC").Count();
            // Pilots whose PF duration is above zero count as flying, and zero-length durations
            // are ignored.
            int pfDurationCount = vm.Pilots.ToList().Where(o => o.PfDuration > new TimeSpan()).Count();

            // The limits are at most two CAPTAIN and two FIRSTOFF, and at most one each of PF,
            // SPICA, PIC and DC. For example, three captains fail here, while two pass.
            bool isTooManyCaptainRole = captainCount > 2;
            bool isTooManyFirstOffRole = firstOffCount > 2;

            bool isTooManyPfDuration = pfDurationCount > 1;
            bool isTooManySpicaRole = spicaCount > 1;
            bool isTooManyPicRole = picCount > 1;
            bool isTooManyDcRole = dcCount > 1;

            // Role-count errors are reported in this fixed order, so only the first exceeded limit
            // is shown.
            if (isTooManyCaptainRole)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the roles. It should not have more than 2 CAPTAIN.");
                return true;
            }

            if (isTooManyFirstOffRole)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the roles. It should not have more than 2 FIRSTOFF.");
                return true;
            }

            if (isTooManyPfDuration)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the functions. It should not have more than 1 Pf.");
                return true;
            }

            if (isTooManySpicaRole)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the roles. It should not have more than 1 SPICA.");
                return true;
            }

            if (isTooManyPicRole)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the roles. It should not have more than 1 PIC.");
                return true;
            }

            if (isTooManyDcRole)
            {
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the roles. It should not have more than 1 DC.");
                return true;
            }

            // No check failed, so the caller may proceed with saving.
            return false;
		}            
    }
}
