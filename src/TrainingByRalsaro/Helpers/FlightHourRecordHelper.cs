/*
 * Static helpers for a flight hour record screen. They seed a SessionViewModel with role lists,
 * colour Xamarin.Forms entries and buttons red or black as their text passes or fails checks, and
 * test time ranges for overlap. Persistence goes through the IFileHelper dependency service, which
 * stores JSON text under names taken from Enums.ApplicationFiles: the FHRs file holds
 * FlightHourRecordViewModel lists and the FHRSavedEntries file holds FhrSavedEntryViewModel lists.
 * Every save or remove reads the whole list, changes it in memory and writes all of it back, and
 * saving or removing a saved entry then sends RefreshPlanningFHR through MessagingCenter with that
 * entry's session id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
	public class FlightHourRecordHelper
    {
		/// <summary>
		/// Does nothing unless vm.Instructors holds an instructor whose Id equals
		/// SubscribedInstructorId. In that case it copies the airports for a flight, gives the
		/// instructor three instructor roles, gives each pilot eight trainee roles with an empty
		/// selection list, and sets the flight's switches from IsFlight.
		/// </summary>
		public static void InitFlightHourRecord(SessionViewModel vm)
        {
			vm.CurrentInstructor = vm.Instructors.FirstOrDefault(o => o.Id == vm.SubscribedInstructorId);

			if (vm.CurrentInstructor != null)
			{
				if (vm.IsFlight)
				{
					vm.SelectedAirportFrom = vm.AirportFrom;
					vm.SelectedAirportTo = vm.AirportTo;
				}

				vm.CurrentInstructor.InstructorFhrRoles = new ObservableCollection<InstructorRoleViewModel>()
				{
					new InstructorRoleViewModel(){ Id = 1, Role = "INST" },
					new InstructorRoleViewModel(){ Id = 2, Role = "OBS" },
					new InstructorRoleViewModel(){ Id = 3, Role = "EXAM" },
				};

				// Each pilot gets new collection instances, so editing one pilot's roles does not
				// reach another pilot, and calling this again drops any roles already chosen in
				// TraineeFhrRoles.
				foreach (var pilot in vm.Pilots)
				{
					// Init trainee allroles
					pilot.TraineeFhrAllRoles = new ObservableCollection<TraineeRoleViewModel>()
                    {
						new TraineeRoleViewModel(){ Id= 0, Role = "-" },
						new TraineeRoleViewModel(){ Id= 1, Role = "SPICA", IsRoleMulti = false },
						new TraineeRoleViewModel(){ Id= 2, Role = "CAPTAIN", IsRoleMulti = true },
						new TraineeRoleViewModel(){ Id= 3, Role = "FIRSTOFF", IsRoleMulti = true },
						new TraineeRoleViewModel(){ Id= 4, Role = "DC", IsRoleMulti = false },
						new TraineeRoleViewModel(){ Id= 5, Role = "PIC", IsRoleMulti = false },
						new TraineeRoleViewModel(){ Id= 6, Role = "OBS" },
						new TraineeRoleViewModel(){ Id= 7, Role = "INST" },
					};

					pilot.TraineeFhrRoles = new ObservableCollection<TraineeRoleViewModel>();
				}

				// The single or multi pilot switch starts off for a flight and on otherwise.
				vm.Flight.SingleOrMultiPilotSwitchToggle = !vm.IsFlight;
				vm.Flight.AreSwitchesEditable = true;
				vm.Flight.IsFlight = vm.IsFlight;

				// The role kept in the end is the one looked up on the next step, which is the
				// INST item of InstructorFhrRoles itself rather than a separate object with the
				// same values.
				vm.CurrentInstructor.SelectedInstructorFhrRole = new InstructorRoleViewModel(){ Id = 1, Role = "INST" };

				// Init Instructor roles
				vm.CurrentInstructor.SelectedInstructorFhrRole = vm.CurrentInstructor.InstructorFhrRoles.FirstOrDefault(o => o.Role == "INST");
            }
        }

		/// <summary>
		/// Returns false when the upper-cased text matches no Code in the airports file, and true
		/// when it matches or when the file deserializes to null. The comparison is exact after
		/// upper-casing, so typed "abc" matches a stored "ABC"; null text matches nothing and gives
		/// false. The entry's colour is left unchanged here.
		/// </summary>
		public static bool CheckIfAirportEntryValueIsValid(Entry entry)
		{
			string lastTypedAirportCode = entry.Text?.ToUpper();

			var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Airports.ToString());
			var airportsModel = JsonConvert.DeserializeObject<AirportsModel>(resultString);

			if (airportsModel != null)
            {
				List<string> allAirportsCodes = airportsModel.Airports.Select(o => o.Code).ToList();
				string correspondingAirportCode = allAirportsCodes.Where(o => o.Equals(lastTypedAirportCode)).FirstOrDefault();

				if (correspondingAirportCode == null)
				{
					return false;
                }
            }

			return true;
		}

		/// <summary>
		/// A null id, a null airports model or an unknown id all return null; otherwise the stored
		/// airport's Id, Code and Name are copied into a new AirportViewModel. The airports file is
		/// read and parsed again on every call.
		/// </summary>
		public static AirportViewModel GetAirportWithAirportId(int? id)
		{
			if (id != null)
			{
				var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Airports.ToString());
				var airportsModel = JsonConvert.DeserializeObject<AirportsModel>(resultString);

				if (airportsModel != null)
				{
                    var correspondingAirport = airportsModel.Airports.Where(o => o.Id == id).FirstOrDefault();

					if (correspondingAirport == null)
					{
						return null;
					}

                    var viewModel = new AirportViewModel
					{
						Id = correspondingAirport.Id,
						Code = correspondingAirport.Code,
						Name = correspondingAirport.Name,
					};

					return viewModel;
				}
			}

			return null;
		}

		/// <summary>
		/// Red marks an error and black marks a valid value, the same colours the check methods
		/// below set on their own.
		/// </summary>
		public static void ManageEntryError(Entry entry, bool error)
		{
			if (error)
			{
				entry.TextColor = Color.Red;
            }
            else
            {
				entry.TextColor = Color.Black;
			}
		}

		/// <summary>
		/// Null or empty text counts as zero: the entry is rewritten to "0" and passes. Otherwise
		/// int.TryParse decides, so "12" passes and turns black, while "12a" or "1.5" fails and
		/// turns red.
		/// </summary>
		public static bool CheckIfEntryContainsAnInt(Entry entry)
		{
			string content = entry.Text;

			if (content != null && content != "")
			{
                if (int.TryParse(content, out int result))
                {
                    entry.TextColor = Color.Black;
                    return true;
                }
                else
                {
					entry.TextColor = Color.Red;
				}
			}
			else
			{
				entry.Text = "0";
				entry.TextColor = Color.Black;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The button text is turned into a TimeSpan by AbInitioHelper and compared by ticks. A
		/// time equal to the limit passes, so with a limit of 02:00 a text worth 02:00 stays black
		/// and one worth 02:01 turns red.
		/// </summary>
		public static bool CheckIfTimePickerIsCorrect(Button buttonTime, TimeSpan limit)
		{
			TimeSpan time = AbInitioHelper.ConvertFormattedStringToTimeSpan(buttonTime.Text);

			if (time.Ticks > limit.Ticks)
			{
				buttonTime.TextColor = Color.Red;
				return false;
			}
			else
			{
				buttonTime.TextColor = Color.Black;
			}

			return true;
		}

		/// <summary>
		/// Pads hours and minutes to two digits, so 7 h 5 min gives "07:05" and 12 h 30 min gives
		/// "12:30"; seconds and whole days are not part of the result.
		/// </summary>
		public static string FormatTimeSpanToStringWithHoursAndMinutes(TimeSpan time)
		{
			string h = time.Hours >= 10 ? time.Hours.ToString() ?? "" : "0"+ time.Hours.ToString();
			string m = time.Minutes >= 10 ? time.Minutes.ToString() ?? "" : "0"+ time.Minutes.ToString();
			return h + ":" + m;
		}

		/// <summary>
		/// The message string is sent as the sender under the ApplicationMessage key, queued on the
		/// main thread so that subscribers run on the UI thread.
		/// </summary>
		public static void DisplayAlertPopupMessage(string message)
		{
			Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(message, Enums.MessagingCenterKey.ApplicationMessage.ToString()); });
		}

		/// <summary>
		/// Returns true as soon as one saved entry overlaps the new range, and false for a null or
		/// empty list. The four branches cover an entry that contains the range, one that ends
		/// inside it, one that starts inside it, and one lying strictly inside it. Touching ends do
		/// not count: with an entry from 10:00 to 11:00, a new phase from 11:00 to 12:00 passes,
		/// while 10:30 to 12:00 hits the second branch.
		/// </summary>
		public static bool CheckNewSavedEntryConsistencyWithExistingSavedEntries(List<FhrSavedEntryViewModel> fhrSavedEntries, DateTime startDateTimeFlightPhase, DateTime endDateTimeFlightPhase)
		{
			bool isInconsistent = false;

			if (fhrSavedEntries != null && fhrSavedEntries.Count > 0)
			{
				foreach (var entry in fhrSavedEntries)
				{
					if (entry.FromDate <= startDateTimeFlightPhase && entry.ToDate >= endDateTimeFlightPhase)
					{
						isInconsistent = true;
					}
					else if (entry.FromDate <= startDateTimeFlightPhase && entry.ToDate > startDateTimeFlightPhase && entry.ToDate < endDateTimeFlightPhase)
					{
						isInconsistent = true;
					}
					else if (entry.FromDate > startDateTimeFlightPhase && entry.FromDate < endDateTimeFlightPhase && entry.ToDate >= endDateTimeFlightPhase)
					{
						isInconsistent = true;
					}
					else if (entry.FromDate > startDateTimeFlightPhase && entry.ToDate < endDateTimeFlightPhase)
					{
						isInconsistent = true;
					}

					if (isInconsistent) break;
				}
			}

			return isInconsistent;
		}

        /// <summary>
        /// Check if the dates of the entry are within the date of the session.
        /// </summary>
        /// <param name="flight"></param>
        /// <param name="startDateTime"></param>
        /// <param name="endDateTime"></param>
        /// <returns>Returns true if the dates of the entry are outside the date of the session.</returns>
        public static bool CheckNewSavedEntryConsistencyWithSessionDate(FlightViewModel flight, DateTime startDateTime, DateTime endDateTime)
		{
			bool isInconsistent = false;

			// Both bounds are inclusive: a session from 08:00 to 12:00 accepts an entry from 08:00
			// to 12:00, but one starting at 07:30 or ending at 12:15 is flagged.
			if (flight.DateTimeStart > startDateTime)
			{
				isInconsistent = true;
			}
			else if (flight.DateTimeEnd < endDateTime)
			{
				isInconsistent = true;
			}

			return isInconsistent;
		}

		/// <summary>
		/// Compares each pair of missions once, with j always after i, using the same four overlap
		/// cases as the saved entry check, and stops at the first overlap. A list of zero or one
		/// mission runs no comparison and returns false; missions from 09:00 to 10:00 and from
		/// 10:00 to 11:00 only touch and pass.
		/// </summary>
		public static bool CheckMissionTimesConsistency(List<FlightMissionViewModel> flightMissions)
		{
			bool isInconsistent = false;

			for (int i = 0; i < flightMissions.Count - 1; i++)
			{
				DateTime currentFromDate = flightMissions[i].FromDate;
				DateTime currentToDate = flightMissions[i].ToDate;

				for (int j = i + 1; j < flightMissions.Count; j++)
				{
					if (flightMissions[j].FromDate <= currentFromDate && flightMissions[j].ToDate >= currentToDate)
					{
						isInconsistent = true;
					}
					else if (flightMissions[j].FromDate <= currentFromDate && flightMissions[j].ToDate > currentFromDate && flightMissions[j].ToDate < currentToDate)
					{
						isInconsistent = true;
					}
					else if (flightMissions[j].FromDate > currentFromDate && flightMissions[j].FromDate < currentToDate && flightMissions[j].ToDate >= currentToDate)
					{
						isInconsistent = true;
					}
					else if (flightMissions[j].FromDate > currentFromDate && flightMissions[j].ToDate < currentToDate)
                    {
						isInconsistent = true;
					}

					if (isInconsistent) break;
				}

				if (isInconsistent) break;
			}

			return isInconsistent;
		}

        /// <summary>
        /// Check if the dates of the missions are within the date of the entry.
        /// </summary>
        /// <param name="flightMissions"></param>
        /// <param name="startDateTimeFlightPhase"></param>
        /// <param name="endDateTimeFlightPhase"></param>
        /// <returns>Returns true if the mission is outside the date of the entry.</returns>
        public static bool CheckMissionDatesConsistencyWithFlightPhaseDate(List<FlightMissionViewModel> flightMissions, DateTime startDateTimeFlightPhase, DateTime endDateTimeFlightPhase)
		{
			bool isInconsistent = false;

			if (flightMissions != null && flightMissions.Count > 0)
			{
				foreach (var mission in flightMissions)
				{
					// Bounds are inclusive: a mission from 08:00 to 09:00 in a phase from 08:30 to
					// 10:00 fails on its start, while one from 08:30 to 10:00 passes.
					if (mission.FromDate < startDateTimeFlightPhase)
					{
						isInconsistent = true;
					}
					if (mission.ToDate > endDateTimeFlightPhase)
					{
						isInconsistent = true;
					}

					if (isInconsistent) break;
				}
			}

			return isInconsistent;
		}

		/// <summary>
		/// Steps the value by one and writes it to the entry, holding it at 0 when decreasing and
		/// at 99 when increasing: 0 with decrease writes "0", 99 with increase writes "99", and 5
		/// with decrease writes "4". Only those two exact values stop the step, so a number already
		/// outside the range keeps moving.
		/// </summary>
		public static void IncreaseOrDecreaseFhrEntriesNumber(Entry entry, int number, bool decrease)
		{
			int Min = 0;
			int Max = 99;

			// && binds tighter than ||, so this reads as (at the minimum and decreasing) or (at
			// the maximum and increasing).
			if (number == Min && decrease || number == Max && !decrease)
			{
				entry.Text = number.ToString();
				return;
			}

			if (decrease)
			{
				number--;
			}
			else
			{
				number++;
			}

			entry.Text = number.ToString();
		}

		public static bool GetSwitchButtonValue(Switch switchButton)
		{
			return switchButton.IsToggled;
		}

		/// <summary>
		/// Replaces or appends by InternalGuid: a record in the FHRs file with the same guid is
		/// replaced in place, keeping its position, and any other record is added at the end. A
		/// missing file starts from an empty list.
		/// </summary>
		public static void SaveLocalFHR(FlightHourRecordViewModel vm)
        {
			var fileData = new List<FlightHourRecordViewModel>();

			if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRs.ToString()))
			{
				var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRs.ToString());
				fileData = JsonConvert.DeserializeObject<List<FlightHourRecordViewModel>>(resultString);
			}

			var matchingEntry = fileData.FirstOrDefault(fhr => fhr.InternalGuid == vm.InternalGuid);
			int index = fileData.IndexOf(matchingEntry);

			if (index != -1)
				fileData[index] = vm;
			else
				fileData.Add(vm);

			DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRs.ToString(), JsonConvert.SerializeObject(fileData));
		}

		/// <summary>
		/// Same read, replace or append and write cycle as SaveLocalFHR, but keyed on
		/// InternalParentGuid, so a new entry replaces the first stored one sharing its parent
		/// guid. The planning refresh message is sent only after the file is written.
		/// </summary>
		public static void SaveLocalFHREntry(FhrSavedEntryViewModel vm)
        {
			var fileData = new List<FhrSavedEntryViewModel>();

            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRSavedEntries.ToString()))
            {
                var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRSavedEntries.ToString());
                fileData = JsonConvert.DeserializeObject<List<FhrSavedEntryViewModel>>(resultString);
            }

            var matchingEntry = fileData.FirstOrDefault(fhr => fhr.InternalParentGuid == vm.InternalParentGuid);
            int index = fileData.IndexOf(matchingEntry);

            if (index != -1)
                fileData[index] = vm;
            else
                fileData.Add(vm);

			DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRSavedEntries.ToString(), JsonConvert.SerializeObject(fileData));

			MessagingCenter.Send(new SimplePlanningRefreshModel{ ListSessionIds = new List<int>{ (int)vm.SessionId }}, Enums.MessagingCenterKey.RefreshPlanningFHR.ToString());
		}

		/// <summary>
		/// Deletes every saved entry and every flight hour record whose InternalParentGuid equals
		/// the given one, writing the entries file first and the FHRs file second, then asks the
		/// planning for the entry's session to refresh. Both files are written even when nothing
		/// matches, and a missing file is created holding an empty list.
		/// </summary>
		public static void RemoveLocalFHREntryAndLinkedFHRs(FhrSavedEntryViewModel vm)
		{
			// Update local entries file
            var fileDataEntries = new List<FhrSavedEntryViewModel>();

            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRSavedEntries.ToString()))
            {
                var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRSavedEntries.ToString());
                fileDataEntries = JsonConvert.DeserializeObject<List<FhrSavedEntryViewModel>>(resultString);
            }

			fileDataEntries.RemoveAll(entry => 
										entry.InternalParentGuid == vm.InternalParentGuid);

            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRSavedEntries.ToString(), JsonConvert.SerializeObject(fileDataEntries));

			// Update local fhrs file
			var fileData = new List<FlightHourRecordViewModel>();

			if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRs.ToString()))
			{
				var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRs.ToString());
				fileData = JsonConvert.DeserializeObject<List<FlightHourRecordViewModel>>(resultString);
			}

			fileData.RemoveAll(fhr => 
								fhr.InternalParentGuid == vm.InternalParentGuid);

			DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRs.ToString(), JsonConvert.SerializeObject(fileData));

			MessagingCenter.Send(new SimplePlanningRefreshModel{ ListSessionIds = new List<int>{ (int)vm.SessionId }}, Enums.MessagingCenterKey.RefreshPlanningFHR.ToString());
		}

		/// <summary>
		/// Returns an empty list when the FHRs file does not exist yet, otherwise the list as
		/// stored.
		/// </summary>
		public static List<FlightHourRecordViewModel> GetFHRLocalData()
		{
			var fileData = new List<FlightHourRecordViewModel>();

			if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRs.ToString()))
			{
				var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRs.ToString());
				fileData = JsonConvert.DeserializeObject<List<FlightHourRecordViewModel>>(resultString);
			}

			return fileData;
		}

		/// <summary>
		/// Works like GetFHRLocalData, but reads the saved entries file.
		/// </summary>
		public static List<FhrSavedEntryViewModel> GetFHRSavedEntriesLocalData()
		{
			var fileData = new List<FhrSavedEntryViewModel>();

			if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRSavedEntries.ToString()))
			{
				var resultString = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRSavedEntries.ToString());
				fileData = JsonConvert.DeserializeObject<List<FhrSavedEntryViewModel>>(resultString);
			}

			return fileData;
		}
	}
}
