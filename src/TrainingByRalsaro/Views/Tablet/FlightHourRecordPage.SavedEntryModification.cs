/*
 * Applies the form's current values to the selected saved entry and to the flight hour records
 * linked to it, saves each one locally, then resets the form. The selected entry is found and the
 * fields are validated. Flight time is taken from the selected record's start and end, and the
 * entry's pilot, role, dates and display strings are rewritten and saved. Each record sharing the
 * entry's parent guid then takes its trainee or instructor branch, which sets roles, durations,
 * HMI fields and mission copies before it is saved. Any exception shows a generic popup instead of
 * reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms.Internals;

namespace TrainingByRalsaro.Views.Tablet
{
	public partial class FlightHourRecordPage : TrainingByRalsaro.Views.BaseContentPage
	{
		private void SaveSavedEntry_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The cast throws if the page content is bound to another type; the catch block
				// below turns that into the error popup.
				TrainingByRalsaro.ViewModels.FlightHourRecordPageViewModel vm = (TrainingByRalsaro.ViewModels.FlightHourRecordPageViewModel)base.Content.BindingContext;
				// Only the first selected entry is modified, even if several are flagged
				// IsSelected.
				TrainingByRalsaro.ViewModels.FhrSavedEntryViewModel fsev = vm.Session.Flight.FhrSavedEntries.Where(x => x.IsSelected).FirstOrDefault();
				if (fsev == null)
				{
					TrainingByRalsaro.Helpers.FlightHourRecordHelper.DisplayAlertPopupMessage("Please select a saved entry before modifying and saving it.");
					return;
				}
				// The index is captured before the entry changes so the updated object can be
				// written back to the same slot.
				int indexSavedEntrySelected = vm.Session.Flight.FhrSavedEntries.IndexOf(fsev);
				DateTime fhrFrom = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
				DateTime fhrTo = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd;
				// Example: start 08:00, end 09:30 gives 1:30, which feeds the entry, every matched
				// record and the PF/PM or engine durations.
				TimeSpan flightTime = fhrTo - fhrFrom;
				// isModification tells the check that an existing entry is being edited; on error
				// the handler stops before anything is written.
				bool fieldsInfoHaveError = CheckIfFieldsInfoHaveError(vm.Session, fhrFrom, fhrTo, isModification: true);
				if (fieldsInfoHaveError)
				{
					return;
				}
				// This guid ties the saved entry to its flight hour records; the loop below
				// selects records by it.
				Guid? savedEntryGuid = fsev.InternalParentGuid;
				PilotViewModel traineeWithNewValue = TrainingByRalsaro.Helpers.AbInitioHelper.GetTraineeWithRightRoleForFhr(vm.Session.Pilots);
				InstructorViewModel instructor = vm.Session.Instructors.FirstOrDefault(i => i.IsSelected);
				// The airport entries are pushed into the view model only for flights, so
				// SelectedAirportFrom and SelectedAirportTo read later reflect the typed values.
				if (vm.Session.IsFlight)
				{
					SaveAirportInVm(AirportFromEntry, from: true);
					SaveAirportInVm(AirportToEntry, from: false);
				}
				string picName = GetPicNameAccordingToMatrixRoles(vm, vm.Session.IsFlightNoCursus);
				bool SOMPilotSwitchValue = TrainingByRalsaro.Helpers.FlightHourRecordHelper.GetSwitchButtonValue(SingleOrMultiPilotSwitch);
				bool SMEngineSwitchValue = TrainingByRalsaro.Helpers.FlightHourRecordHelper.GetSwitchButtonValue(SingleMultiEngineSwitch);
				// TraineeId and InstructorId are set so at most one is filled: a trainee fills
				// TraineeId, an instructor fills InstructorId, and any other pilot type leaves
				// both null.
				fsev.TraineeId = ((traineeWithNewValue.PilotType != PilotType.Trainee) ? null : new int?(traineeWithNewValue.Id));
				fsev.InstructorId = ((traineeWithNewValue.PilotType != PilotType.Instructor) ? null : new int?(traineeWithNewValue.Id));
				fsev.PilotType = traineeWithNewValue.PilotType;
				fsev.Pilot = traineeWithNewValue.Name;
				fsev.Role = traineeWithNewValue.SelectedTraineeFhrRole.Role;
				fsev.TraineeRoleId = traineeWithNewValue.SelectedTraineeFhrRole.Id;
				fsev.TraineeRoleCode = traineeWithNewValue.SelectedTraineeFhrRole.Role;
				fsev.FromDate = fhrFrom;
				fsev.ToDate = fhrTo;
				fsev.FlightTime = flightTime;
				fsev.FromStr = TrainingByRalsaro.Helpers.AbInitioHelper.ConvertDateToTimeString(fhrFrom);
				fsev.ToStr = TrainingByRalsaro.Helpers.AbInitioHelper.ConvertDateToTimeString(fhrTo);
				fsev.FlightTimeStr = TrainingByRalsaro.Helpers.FlightHourRecordHelper.FormatTimeSpanToStringWithHoursAndMinutes(flightTime);
				// The entry is saved locally before the collection slot is replaced.
				TrainingByRalsaro.Helpers.FlightHourRecordHelper.SaveLocalFHREntry(fsev);
				vm.Session.Flight.FhrSavedEntries[indexSavedEntrySelected] = fsev;
				// On UWP only, the saved entries are copied in order into a new
				// ObservableCollection that replaces the old one, so bindings receive a new
				// collection instance.
				if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
				{
					List<FhrSavedEntryViewModel> olds = new List<FhrSavedEntryViewModel>();
					foreach (FhrSavedEntryViewModel fhrSavedEntryViewModel in vm.Session.Flight.FhrSavedEntries)
					{
						olds.Add(fhrSavedEntryViewModel);
					}
					ObservableCollection<FhrSavedEntryViewModel> fhrSavedEntries = new ObservableCollection<FhrSavedEntryViewModel>();
					foreach (FhrSavedEntryViewModel fhrSavedEntryViewModel2 in olds)
					{
						fhrSavedEntries.Add(fhrSavedEntryViewModel2);
					}
					vm.Session.Flight.FhrSavedEntries = fhrSavedEntries;
				}
				// Computed once before the loop; it decides below whether a trainee's PF time
				// gates the HMI fields.
				bool traineeExist = vm.Session.Pilots.Any(p => p.PilotType == PilotType.Trainee);
				// Nullable equality means a null entry guid matches records whose
				// InternalParentGuid is also null.
				foreach (FlightHourRecordViewModel flightHourRecordToModify in vm.Session.Flight.FlightHourRecords.Where(g => g.InternalParentGuid == savedEntryGuid))
				{
					int? traineeId = flightHourRecordToModify.TraineeId;
					// Records with a positive TraineeId take this branch; otherwise a positive
					// InstructorId takes the instructor branch; records with neither are only
					// saved again unchanged.
					if (traineeId.GetValueOrDefault() > 0 && traineeId.HasValue)
					{
						PilotViewModel trainee = vm.Session.Pilots.FirstOrDefault((PilotViewModel t) => t.Id == flightHourRecordToModify.TraineeId);
						flightHourRecordToModify.DatetimeStart = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
						flightHourRecordToModify.DatetimeEnd = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd;
						flightHourRecordToModify.AirportFromId = vm.Session.SelectedAirportFrom?.Id;
						flightHourRecordToModify.AirportToId = vm.Session.SelectedAirportTo?.Id;
						flightHourRecordToModify.TraineeRoleId = trainee.SelectedTraineeFhrRole.Id;
						flightHourRecordToModify.TraineeRoleCode = trainee.SelectedTraineeFhrRole.Role;
						flightHourRecordToModify.TotalFlightDuration = flightTime;
						flightHourRecordToModify.IsModified = true;
						flightHourRecordToModify.Comment = FhrComment.Text;
						flightHourRecordToModify.PicName = picName;
						// With the single/multi pilot switch on, the trainee's PF/PM toggle sends
						// the whole flight time to one side: false gives PF 1:30 and PM 0 for a
						// 1:30 flight, true gives the reverse, and null leaves both durations as
						// they were.
						if (SOMPilotSwitchValue)
						{
							bool? pfPmSwitchToggle = trainee.PfPmSwitchToggle;
							if (!pfPmSwitchToggle.GetValueOrDefault() && pfPmSwitchToggle.HasValue)
							{
								trainee.PfDuration = flightTime;
								flightHourRecordToModify.PfDuration = flightTime;
								trainee.PmDuration = TimeSpan.Zero;
								flightHourRecordToModify.PmDuration = TimeSpan.Zero;
							}
							else
							{
								pfPmSwitchToggle = trainee.PfPmSwitchToggle;
								if (pfPmSwitchToggle.GetValueOrDefault() && pfPmSwitchToggle.HasValue)
								{
									trainee.PmDuration = flightTime;
									flightHourRecordToModify.PmDuration = flightTime;
									trainee.PfDuration = TimeSpan.Zero;
									flightHourRecordToModify.PfDuration = TimeSpan.Zero;
								}
							}
						}
						else
						{
							// With the switch off, engine durations are set on this record, and
							// then every record of the flight is converted, not only the matched
							// ones.
							SetSingleMultiEngineDurationToFhr(flightHourRecordToModify, SMEngineSwitchValue, flightTime);
							List<FlightHourRecordViewModel> flightHourRecords = vm.Session.Flight.FlightHourRecords;
							if (flightHourRecords != null && flightHourRecords.Count > 0)
							{
								foreach (FlightHourRecordViewModel item in flightHourRecords)
								{
									ConvertSingleMultiEngineDurationToFhr(item, SMEngineSwitchValue);
								}
							}
						}
						// When a trainee exists and the switch is on, HMI values are copied only
						// if the trainee flew as PF; a PM-only trainee gets the fields cleared.
						if (traineeExist && SOMPilotSwitchValue)
						{
							if (trainee.PfDuration > TimeSpan.Zero)
							{
								FillFlightHourRecordPropertiesWithValuesFromHMI(flightHourRecordToModify);
							}
							else
							{
								ClearFlightHourRecordProperties(flightHourRecordToModify);
							}
						}
						else
						{
							FillFlightHourRecordPropertiesWithValuesFromHMI(flightHourRecordToModify);
						}
						// Missions are rebuilt from scratch on every save so that stale or
						// deselected missions do not remain.
						if (flightHourRecordToModify.Missions == null)
						{
							flightHourRecordToModify.Missions = new List<FlightMissionViewModel>();
						}
						else
						{
							flightHourRecordToModify.Missions.Clear();
						}
						if (trainee.Missions != null && trainee.Missions.Count > 0)
						{
							foreach (FlightMissionViewModel traineeMission in trainee.Missions)
							{
								// Only missions whose selected status has a positive id are
								// copied, each into a new instance with its status copied from the
								// selected status.
								if (traineeMission.SelectedStatus != null)
								{
									int? statusId = traineeMission.SelectedStatus.Id;
									if (statusId.GetValueOrDefault() > 0 && statusId.HasValue)
									{
										FlightMissionViewModel missionInstance = new FlightMissionViewModel();
										missionInstance = missionInstance.Copy(traineeMission, false, true);
										missionInstance.Status = missionInstance.Status.Copy(missionInstance.SelectedStatus, false, true);
										flightHourRecordToModify.Missions.Add(missionInstance);
									}
								}
							}
						}
					}
					else if (flightHourRecordToModify.InstructorId > 0)
					{
						InstructorViewModel instructorToModify = vm.Session.Instructors.FirstOrDefault((InstructorViewModel i) => i.Id == flightHourRecordToModify.InstructorId);
						// On a flight without cursus, the role comes from the trainee role, taken
						// from traineeWithNewValue when it is the same person as this instructor;
						// with a cursus, the instructor's own instructor role is used.
						flightHourRecordToModify.InstructorRoleId = (vm.Session.IsFlightNoCursus ? ((traineeWithNewValue.Id == instructorToModify.Id) ? traineeWithNewValue.SelectedTraineeFhrRole.Id : instructorToModify.SelectedTraineeFhrRole.Id) : instructorToModify.SelectedInstructorFhrRole.Id);
						flightHourRecordToModify.InstructorRoleCode = (vm.Session.IsFlightNoCursus ? ((traineeWithNewValue.Id == instructorToModify.Id) ? traineeWithNewValue.SelectedTraineeFhrRole.Role : instructorToModify.SelectedTraineeFhrRole.Role) : instructorToModify.SelectedInstructorFhrRole.Role);
						if (vm.Session.IsFlightNoCursus)
						{
							// Without a cursus, the record's trainee role mirrors the instructor
							// role chosen above.
							flightHourRecordToModify.TraineeRoleId = flightHourRecordToModify.InstructorRoleId;
							flightHourRecordToModify.TraineeRoleCode = flightHourRecordToModify.InstructorRoleCode;
						}
						flightHourRecordToModify.AirportFromId = vm.Session.SelectedAirportFrom?.Id;
						flightHourRecordToModify.AirportToId = vm.Session.SelectedAirportTo?.Id;
						flightHourRecordToModify.TotalFlightDuration = flightTime;
						flightHourRecordToModify.IsModified = true;
						flightHourRecordToModify.Comment = FhrComment.Text;
						flightHourRecordToModify.DatetimeStart = vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
						flightHourRecordToModify.DatetimeEnd = vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd;
						// The PIC name is kept without a cursus; with a cursus it is blank when
						// the trainee's role is "PIC".
						if (vm.Session.IsFlightNoCursus)
						{
							flightHourRecordToModify.PicName = picName;
						}
						else if (traineeWithNewValue.SelectedTraineeFhrRole.Role != "PIC")
						{
							flightHourRecordToModify.PicName = picName;
						}
						else
						{
							flightHourRecordToModify.PicName = "";
						}
						// Same engine-duration handling as the trainee branch, applied only when
						// the single/multi pilot switch is off.
						if (!SOMPilotSwitchValue)
						{
							SetSingleMultiEngineDurationToFhr(flightHourRecordToModify, SMEngineSwitchValue, flightTime);
							List<FlightHourRecordViewModel> flightHourRecords4 = vm.Session.Flight.FlightHourRecords;
							if (flightHourRecords4 != null && flightHourRecords4.Count > 0)
							{
								foreach (FlightHourRecordViewModel item in flightHourRecords4)
								{
									ConvertSingleMultiEngineDurationToFhr(item, SMEngineSwitchValue);
								}
							}
						}
						// Example: a cursus flight with the switch off and a trainee role other
						// than PIC fills the HMI fields; a no-cursus flight with role PIC also
						// fills them; every other combination clears them.
						if (!SOMPilotSwitchValue && !vm.Session.IsFlightNoCursus && traineeWithNewValue.SelectedTraineeFhrRole.Role != "PIC")
						{
							FillFlightHourRecordPropertiesWithValuesFromHMI(flightHourRecordToModify);
						}
						else if (vm.Session.IsFlightNoCursus && traineeWithNewValue.SelectedTraineeFhrRole.Role == "PIC")
						{
							FillFlightHourRecordPropertiesWithValuesFromHMI(flightHourRecordToModify);
						}
						else
						{
							ClearFlightHourRecordProperties(flightHourRecordToModify);
						}
						if (flightHourRecordToModify.Missions == null)
						{
							flightHourRecordToModify.Missions = new List<FlightMissionViewModel>();
						}
						else
						{
							flightHourRecordToModify.Missions.Clear();
						}
						if (instructorToModify.Missions != null && instructorToModify.Missions.Count > 0)
						{
							foreach (FlightMissionViewModel instructorMission in instructorToModify.Missions)
							{
								if (instructorMission.SelectedStatus != null)
								{
									int? statusId2 = instructorMission.SelectedStatus.Id;
									if (statusId2.GetValueOrDefault() > 0 && statusId2.HasValue)
									{
										FlightMissionViewModel missionInstance2 = new FlightMissionViewModel();
										missionInstance2 = missionInstance2.Copy(instructorMission, false, true);
										// Unlike the trainee branch, the status copy here passes
										// true as its first flag.
										missionInstance2.Status = missionInstance2.Status.Copy(missionInstance2.SelectedStatus, true, true);
										flightHourRecordToModify.Missions.Add(missionInstance2);
									}
								}
							}
						}
					}
					// Every record matched by the guid is saved, including those that matched
					// neither branch.
					TrainingByRalsaro.Helpers.FlightHourRecordHelper.SaveLocalFHR(flightHourRecordToModify);
				}
				// Entries are deselected before the buttons and fields are reset, so the form
				// returns to a non-editing state without reloading the first saved entry.
				vm.Session.Flight.FhrSavedEntries.ForEach(x => x.IsSelected = false);
				ChangeAddSaveEntryButtonValue(vm.Session.Flight, saveButtonEditable: false, vm.Session.Flight.CanAddEntryVisible);
				InitializeFhrFields(vm, isEditable: true, initWithFirstSavedEntries: false);
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
				// The popup is posted to the main thread, so it can be shown whatever thread the
				// exception arose on.
				Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
				{
					TrainingByRalsaro.Helpers.FlightHourRecordHelper.DisplayAlertPopupMessage("Une erreur est survenue lors de la sauvegarde.");
				});
			}
		}
	}
}
