using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A person on board of a flight or a session (trainee or instructor), with his flight hour record data
    /// </summary>
    public class PilotViewModel : PageBaseViewModel
    {
        private byte[] _photoBytes;
        private bool _displayPhoto;
        private ObservableCollection<TraineeRoleViewModel> _traineeFhrRoles;
        private TraineeRoleViewModel _selectedTraineeFhrRole;
        private TimeSpan? _pfDuration;
        private TimeSpan? _pmDuration;
        private TimeSpan _flightPhaseDuration;
        private bool? _pfPmSwitchToggle;
        private bool _isPfPmSwitchVisible;
        private bool _isEditable;
        private bool _isSelected;
        private bool _displaySelectedIcon;
        private bool _hasGradeSheet;

        public PilotViewModel()
        {
            Missions = new List<FlightMissionViewModel>();
            TraineeFhrAllRoles = new ObservableCollection<TraineeRoleViewModel>();
            TraineeFhrRoles = new ObservableCollection<TraineeRoleViewModel>();
        }

        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Role { get; set; }

        /// <summary>
        /// First and last name
        /// </summary>
        [JsonIgnore]
        public string Name => $"{FirstName} {LastName}";

        /// <summary>
        /// Last and first name, as written in the flight hour records
        /// </summary>
        [JsonIgnore]
        public string TraineeName => $"{LastName} {FirstName}";

        [JsonIgnore]
        public virtual PilotType PilotType => PilotType.Trainee;

        /// <summary>
        /// Url of the photo (null when the pilot has none)
        /// </summary>
        [JsonIgnore]
        public virtual string UrlPhoto => null;

        public bool IsPhoto { get; set; }

        [JsonIgnore]
        public byte[] PhotoBytes
        {
            get { return _photoBytes; }
            set
            {
                _photoBytes = value;
                OnPropertyChanged("PhotoBytes");
            }
        }

        public bool DisplayPhoto
        {
            get { return _displayPhoto; }
            set
            {
                _displayPhoto = value;
                OnPropertyChanged("DisplayPhoto");
            }
        }

        #region Flight hour record
        public List<FlightMissionViewModel> Missions { get; set; }

        /// <summary>
        /// Teaching units of the missions
        /// </summary>
        [JsonIgnore]
        public string MissionsStr => Missions == null ? "" : string.Join(", ", Missions.Select(o => o.TeachingUnit));

        [JsonIgnore]
        public bool HasMissions => Missions != null && Missions.Count > 0;

        /// <summary>
        /// Every role a pilot can take in a flight hour record
        /// </summary>
        public ObservableCollection<TraineeRoleViewModel> TraineeFhrAllRoles { get; set; }

        /// <summary>
        /// Roles offered in the picker
        /// </summary>
        public ObservableCollection<TraineeRoleViewModel> TraineeFhrRoles
        {
            get { return _traineeFhrRoles; }
            set
            {
                _traineeFhrRoles = value;
                OnPropertyChanged("TraineeFhrRoles");
            }
        }

        public TraineeRoleViewModel SelectedTraineeFhrRole
        {
            get { return _selectedTraineeFhrRole; }
            set
            {
                _selectedTraineeFhrRole = value;
                OnPropertyChanged("SelectedTraineeFhrRole");
            }
        }

        /// <summary>
        /// The pilot only flies as passenger (every mission is a PAX one): observer, no role to choose
        /// </summary>
        [JsonIgnore]
        public bool IsTraineePax => Missions != null && Missions.Count > 0 && Missions.All(o => o.IsMissionPax);

        [JsonIgnore]
        public bool IsTraineePickerEditable => IsEditable && !IsTraineePax;

        public TimeSpan? PfDuration
        {
            get { return _pfDuration; }
            set
            {
                _pfDuration = value;
                OnPropertyChanged("PfDuration");
            }
        }

        public TimeSpan? PmDuration
        {
            get { return _pmDuration; }
            set
            {
                _pmDuration = value;
                OnPropertyChanged("PmDuration");
            }
        }

        /// <summary>
        /// Duration of the flight phase of the pilot
        /// </summary>
        public TimeSpan FlightPhaseDuration
        {
            get { return _flightPhaseDuration; }
            set
            {
                _flightPhaseDuration = value;
                OnPropertyChanged("FlightPhaseDuration");
                OnPropertyChanged("FlightPhaseDurationStr");
            }
        }

        [JsonIgnore]
        public string FlightPhaseDurationStr => FlightHourRecordHelper.FormatTimeSpanToStringWithHoursAndMinutes(FlightPhaseDuration);

        /// <summary>
        /// Pilot flying (false) or pilot monitoring (true)
        /// </summary>
        public bool? PfPmSwitchToggle
        {
            get { return _pfPmSwitchToggle; }
            set
            {
                _pfPmSwitchToggle = value;
                OnPropertyChanged("PfPmSwitchToggle");
            }
        }

        public bool IsPfPmSwitchVisible
        {
            get { return _isPfPmSwitchVisible; }
            set
            {
                _isPfPmSwitchVisible = value;
                OnPropertyChanged("IsPfPmSwitchVisible");
            }
        }

        /// <summary>
        /// Set while the code changes the PF/PM switch, so that its Toggled handler does nothing
        /// </summary>
        [JsonIgnore]
        public bool AvoidLaunchPfPmSwitchToggleClicked { get; set; }
        #endregion

        #region UI
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                OnPropertyChanged("IsEditable");
                OnPropertyChanged("IsTraineePickerEditable");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("BorderColor");
            }
        }

        public bool DisplaySelectedIcon
        {
            get { return _displaySelectedIcon; }
            set
            {
                _displaySelectedIcon = value;
                OnPropertyChanged("DisplaySelectedIcon");
            }
        }

        /// <summary>
        /// Border of the pilot in the flight hour record list: blue when selected
        /// </summary>
        [JsonIgnore]
        public Color BorderColor => IsSelected ? (Color)Application.Current.Resources["LightBlue"] : (Color)Application.Current.Resources["LightGray"];

        public bool IsFlight { get; set; }
        public bool HasGradeSheet
        {
            get { return _hasGradeSheet; }
            set
            {
                _hasGradeSheet = value;
                OnPropertyChanged("HasGradeSheet");
            }
        }
        #endregion
    }
}
