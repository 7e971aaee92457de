/*
 * Applies time-picker results and role-picker changes to the flight hour record page's view model,
 * which is read fresh from Content.BindingContext each time. Picked start and end times go to the
 * selected flight hour record or to the trainee's selected mission, and out-of-order pairs are
 * rejected with an application message. Picked night, cross-country and IFR durations are stored
 * without checks. Changing the role tile picker sets each affected trainee's PF/PM switch and the
 * editability, visibility and status of their missions. Which branch runs depends on the
 * single/multi-pilot switch, the session kind and whether the role is in listRoleFirstOffCaptain
 * or listRolePicDcSpica.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using TrainingByRalsaro.Views.Generic;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Helpers;
using Rg.Plugins.Popup.Services;
using System.Linq;
using TrainingByRalsaro.Connectivity.Services;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Views.Mobile;
using Plugin.Connectivity;
using TrainingByRalsaro.Models.Table;
using Xamarin.Essentials;
using System.Timers;
using Constants = TrainingByRalsaro.Helpers.Constants;

namespace TrainingByRalsaro.Views.Tablet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlightHourRecordPage : BaseContentPage
	{
		#region Constructors

		public FlightHourRecordPage()
		{
			InitializeComponent();
            // Both access-time elements are hidden as soon as the XAML is loaded, before any data
            // is bound.
            blvhAccessTimeOff.IsVisible = false;
            blvhAccessTimeOn.IsVisible = false;

            // The page registers itself as subscriber, so each time-picker result published by
            // TimepickerModalPageViewModel under this key runs this handler once.
            MessagingCenter.Subscribe<TimepickerModalPageViewModel, TimeEntryRefreshModel>(this, Enums.MessagingCenterKey.TimeMissionIsRefreshing.ToString(), (s, timeEntryRefreshModel) =>
			{
				var vm = (FlightHourRecordPageViewModel)Content.BindingContext;

				// A start time later than the current end is rejected and the record stays
				// unchanged, while an equal time is accepted. For example, with the end at 10:00,
				// a pick of 10:30 only shows the message. Phase durations for all pilots are
				// recomputed only after an accepted change.
				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightPhaseStartTime)
				{
					if (timeEntryRefreshModel.ValidatedDate > vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd)
					{
						MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
					}
					else
					{
						vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart = timeEntryRefreshModel.ValidatedDate;
						AbInitioHelper.UpdateFlightPhaseDurationForAllPilots(vm);
					}
				}

				// This mirrors the start check: an end time earlier than the start is rejected,
				// and an end equal to the start is accepted.
				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightPhaseEndTime)
				{
					if (timeEntryRefreshModel.ValidatedDate < vm.Session.Flight.SelectedFlightHourRecord.DatetimeStart)
					{
						MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
					}
					else
					{
						vm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd = timeEntryRefreshModel.ValidatedDate;
						AbInitioHelper.UpdateFlightPhaseDurationForAllPilots(vm);
					}
				}                

				// The duration pickers use ValidatedTime rather than ValidatedDate, and the value
				// is stored with no range or ordering check.
				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.NightDurationTime)
				{
					vm.Session.Flight.SelectedFlightHourRecord.NightDuration = timeEntryRefreshModel.ValidatedTime;
				}

				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.XcountryDurationTime)
				{
					vm.Session.Flight.SelectedFlightHourRecord.XcountryDuration = timeEntryRefreshModel.ValidatedTime;
				}

				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.IfrDurationTime)
				{
					vm.Session.Flight.SelectedFlightHourRecord.IfrDuration = timeEntryRefreshModel.ValidatedTime;
				}

				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightMissionStartTime)
				{
					// Only the first mission marked IsSelected on the selected trainee is updated.
					// If none is selected, the picked time is dropped silently.
					var selectedFlightMission = vm.Session.Flight.SelectedTrainee.Missions.Where(o => o.IsSelected).FirstOrDefault();
					if (selectedFlightMission != null)
					{
						if (timeEntryRefreshModel.ValidatedDate > selectedFlightMission.ToDate)
						{
							MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
						}
                        else
                        {
							selectedFlightMission.FromDate = timeEntryRefreshModel.ValidatedDate;
						}
					}
				}

				if (timeEntryRefreshModel.TimePickerType == Constants.FlightTimePicker.FlightMissionEndTime)
				{
					var selectedFlightMission = vm.Session.Flight.SelectedTrainee.Missions.Where(o => o.IsSelected).FirstOrDefault();
					if (selectedFlightMission != null)
					{
						if (timeEntryRefreshModel.ValidatedDate < selectedFlightMission.FromDate)
						{
							MessagingCenter.Send("Please check the date. Start date must be anterior from end date.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
							// Returning here gives the same result as the else branches above,
							// because this is the last check in the handler.
							return;
						}
						selectedFlightMission.ToDate = timeEntryRefreshModel.ValidatedDate;
					}
				}
			});
		}
		#endregion

		/// <summary>
		/// Handles a role change on the tile picker. The role is taken as the string form of
		/// SelectedValue, and the trainee chosen here is replaced in both branches below.
		/// </summary>
		void SelectedRoleHasChanged(object sender, EventArgs e)
		{
			/// <summary>
			/// Set current trainee property.
			/// </summary>
			var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
			var selectedRole = ((TilePicker)sender).SelectedValue.ToString();
			var trainee = vm.Session.Flight.Trainees.Where(o => vm.InitialValuesRoles.Contains(o.SelectedTraineeFhrRole.Role)).FirstOrDefault();

			if (SingleOrMultiPilotSwitch.IsToggled)
			{
				// In single-pilot mode the trainee to update is the first one flagged IsSolo,
				// which may be null.
				trainee = vm.Session.Flight.Trainees.Where(o => o.IsSolo).FirstOrDefault();

				if (listRoleFirstOffCaptain.Contains(selectedRole))
				{
					/// <summary>
					/// Verify whether there is already a captain pilot.
					/// </summary>
					var captains = vm.Session.Flight.Trainees;
					// This is true only when another trainee, one with a different Id, holds a
					// captain-list role and has a PF/PM toggle set to false. A null toggle counts
					// as false here.
					bool captainAlreadyExist = captains.Any(o =>
					{
						if (listRoleFirstOffCaptain.Contains(o.SelectedTraineeFhrRole.Role))
						{
							if (o.Id != trainee?.Id)
							{
								return o.PfPmSwitchToggle.HasValue ? !o.PfPmSwitchToggle.Value : false;
							}
						}
						return false;
					});

					if (trainee != null)
					{
						trainee.IsPfPmSwitchVisible = true;

						// The solo trainee's toggle is set opposite to an existing captain's. If
						// another captain has false, this one gets true. If there is no such
						// captain, it gets false.
						if (captainAlreadyExist)
						{
							trainee.PfPmSwitchToggle = true;
						}
						else
						{
							trainee.PfPmSwitchToggle = false;
						}

						foreach (var fm in trainee.Missions)
						{
							fm.IsEditable = trainee.IsEditable;
							fm.IsStatusVisible = true;
							// The mission status is reset to the entry whose Id is 1. It is copied
							// into Status, or into a new EntityLightViewModel when Status is null,
							// and also set as SelectedStatus.
							var tmp = fm.AllStatusMissions.Where(o => o.Id == 1).FirstOrDefault();
							fm.Status = (fm.Status ?? new EntityLightViewModel()).Copy(tmp, false, true);
							fm.SelectedStatus = tmp;
						}
					}

					// Every other trainee in a captain-list role is compared by reference, so when
					// trainee is null all of them match. Their missions are locked, the status is
					// hidden and the status becomes the entry whose Id is 2.
					var otherTrainees = vm.Session.Flight.Trainees.Where(o => o != trainee && listRoleFirstOffCaptain.Contains(o.SelectedTraineeFhrRole.Role));

					foreach (var otherTrainee in otherTrainees)
					{
						foreach (var other_trainee_mission in otherTrainee.Missions)
						{
							other_trainee_mission.IsEditable = false;
							other_trainee_mission.IsStatusVisible = false;
							var other_tmp = other_trainee_mission.AllStatusMissions.Where(o => o.Id == 2).FirstOrDefault();
							other_trainee_mission.Status = (other_trainee_mission.Status ?? new EntityLightViewModel()).Copy(other_tmp, false, true);
							other_trainee_mission.SelectedStatus = other_tmp;
						}
					}
				}
				else
				{
					// A role outside the captain list hides the solo trainee's PF/PM switch,
					// clears the toggle and returns all their missions to the DEFAULT status.
					if (trainee != null)
					{
						trainee.PfPmSwitchToggle = false;
						trainee.IsPfPmSwitchVisible = false;

						foreach (var attributionValidation in trainee.Missions)
						{
							attributionValidation.IsEditable = false;
							attributionValidation.IsStatusVisible = false;
							var tmp = attributionValidation.AllStatusMissions.Where(o => o.Id == (int)Constants.MissionStatus.DEFAULT).FirstOrDefault();
							attributionValidation.Status = (attributionValidation.Status ?? new EntityLightViewModel()).Copy(tmp, false, true);
							attributionValidation.SelectedStatus = tmp;
						}
					}
				}
			}
			else
			{

				// In multi-pilot mode the trainee is the first one whose current role is in
				// InitialValuesRoles.
				trainee = vm.Session.Flight.Trainees.Where(o => vm.InitialValuesRoles.Contains(o.SelectedTraineeFhrRole.Role)).FirstOrDefault();
				if (vm.Session.IsFlightNoCursusWithTraineeMission)
				{
					if (listRolePicDcSpica.Contains(selectedRole))
					{
						/// <summary>
						/// Pay attention: In a non-course session, an instructor is a student at the same time.
						/// Purpose: Add Training Mission to the trainee.
						/// </summary>

						var studentInstructors = vm.Session.Flight.Trainees.Where(o => listRolePicDcSpica.Contains(o.SelectedTraineeFhrRole.Role));

						foreach (var student in studentInstructors)
						{
							// Only the literal role "PIC" is forced onto these trainees. Other
							// roles in the list leave their current role as it is. FirstOrDefault
							// gives null when a trainee has no PIC option.
							if (selectedRole == "PIC")
							{
								/// <summary>
								/// If then role of Fhr is PIC, the Fhr role of trainee will be set as PIC.
								/// </summary>
								student.SelectedTraineeFhrRole = student.TraineeFhrRoles.Where(o => o.Role == "PIC").FirstOrDefault();
							}

							student.PfPmSwitchToggle = false;
							student.IsPfPmSwitchVisible = false;

							foreach (var attributionValidation in student.Missions)
							{
								attributionValidation.IsEditable = false;
								attributionValidation.IsStatusVisible = false;
								var tmp = attributionValidation.AllStatusMissions.Where(o => o.Id == (int)Constants.MissionStatus.DEFAULT).FirstOrDefault();
								attributionValidation.Status = (attributionValidation.Status ?? new EntityLightViewModel()).Copy(tmp, false, true);
								attributionValidation.SelectedStatus = tmp;
							}
						}

						// This runs after the loop above. If trainee is also in
						// studentInstructors, editability and status visibility are restored, but
						// its statuses stay at DEFAULT.
						if (trainee != null)
						foreach (var attributionValidation in trainee.Missions)
						{
							attributionValidation.IsEditable = trainee.IsEditable;
							attributionValidation.IsStatusVisible = true;
						}
					}
					else
					{
						/// <summary>
						/// Purpose: Remove Training Mission to the trainee.
						/// </summary>
						if (trainee != null)
						{
							trainee.PfPmSwitchToggle = false;
							trainee.IsPfPmSwitchVisible = false;

							foreach (var attributionValidation in trainee.Missions)
							{
								attributionValidation.IsEditable = false;
								attributionValidation.IsStatusVisible = false;
								var tmp = attributionValidation.AllStatusMissions.Where(o => o.Id == (int)Constants.MissionStatus.DEFAULT).FirstOrDefault();
								attributionValidation.Status = (attributionValidation.Status ?? new EntityLightViewModel()).Copy(tmp, false, true);
								attributionValidation.SelectedStatus = tmp;
							}
						}
					}
				}
				else
				{
					if (listRolePicDcSpica.Contains(selectedRole))
					{
						var traineesStudent = vm.Session.Flight.Trainees.Where(o => listRolePicDcSpica.Contains(o.SelectedTraineeFhrRole.Role));

						foreach (var traineeStudent in traineesStudent)
						{
							// In this session kind each matching trainee takes the selected role
							// itself, not just PIC. A trainee with no matching entry in
							// TraineeFhrRoles ends up with a null role.
							traineeStudent.SelectedTraineeFhrRole = traineeStudent.TraineeFhrRoles.Where(o => o.Role == selectedRole).FirstOrDefault();
							traineeStudent.PfPmSwitchToggle = false;
							traineeStudent.IsPfPmSwitchVisible = false;

							foreach (var attributionValidation in traineeStudent.Missions)
							{
								attributionValidation.IsEditable = false;
								attributionValidation.IsStatusVisible = false;
								var tmp = attributionValidation.AllStatusMissions.Where(o => o.Id == (int)Constants.MissionStatus.DEFAULT).FirstOrDefault();
								attributionValidation.Status = (attributionValidation.Status ?? new EntityLightViewModel()).Copy(tmp, false, true);
								attributionValidation.SelectedStatus = tmp;
							}
						}

						// As in the branch above, this re-enables the chosen trainee's missions
						// after the reset without restoring their statuses.
						if (trainee != null)
						foreach (var attributionValidation in trainee.Missions)
						{
							attributionValidation.IsEditable = trainee.IsEditable;
							attributionValidation.IsStatusVisible = true;
						}
					}
					else
					{
						// This is the same reset as the earlier removal branch: the chosen
						// trainee's switch is hidden and all of their missions return to DEFAULT.
						if (trainee != null)
						{
							trainee.PfPmSwitchToggle = false;
							trainee.IsPfPmSwitchVisible = false;

							foreach (var attributionValidation in trainee.Missions)
							{
								attributionValidation.IsEditable = false;
								attributionValidation.IsStatusVisible = false;
								var tmp = attributionValidation.AllStatusMissions.Where(o => o.Id == (int)Constants.MissionStatus.DEFAULT).FirstOrDefault();
								attributionValidation.Status = (attributionValidation.Status ?? new EntityLightViewModel()).Copy(tmp, false, true);
								attributionValidation.SelectedStatus = tmp;
							}
						}
					}
				}
			}
		}
	}
}
