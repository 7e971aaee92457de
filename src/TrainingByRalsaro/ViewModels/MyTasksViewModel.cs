using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// My tasks: the attendance, practical (PTR) and assessment tasks to confirm and sign, per training centre.
    /// Saved as such in the TraineeTasks file.
    /// </summary>
    public class MyTasksViewModel : PageBaseViewModel
    {
        private bool _isHistory;
        private MyTasksTypeEnum _selectedMyTasksType;
        private int _nbAttendance;
        private int _nbPTR;
        private int _nbAssessment;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyTasksViewModel"/> class.
        /// </summary>
        public MyTasksViewModel()
        {
            ListAttendance = new List<TCTaskViewModel>();
            ListPTR = new List<TCTaskViewModel>();
            ListAssessment = new List<TCTaskViewModel>();
            SelectedMyTasksType = MyTasksTypeEnum.Attendance;
            ValidateCommand = new Command(Validate);
            CloseHistoryCommand = new Command(CloseHistory);
        }

        #region Data

        /// <summary>
        /// Gets or sets the attendance tasks per training centre.
        /// </summary>
        public List<TCTaskViewModel> ListAttendance { get; set; }

        /// <summary>
        /// Gets or sets the practical tasks per training centre.
        /// </summary>
        public List<TCTaskViewModel> ListPTR { get; set; }

        /// <summary>
        /// Gets or sets the assessment tasks per training centre.
        /// </summary>
        public List<TCTaskViewModel> ListAssessment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether these are the tasks history of a course (read only).
        /// </summary>
        public bool IsHistory
        {
            get { return _isHistory; }
            set
            {
                _isHistory = value;
                OnPropertyChanged(nameof(IsHistory));
                OnPropertyChanged(nameof(IsNotHistory));
            }
        }

        /// <summary>
        /// Gets a value indicating whether these are the tasks to sign.
        /// </summary>
        [JsonIgnore]
        public bool IsNotHistory
        {
            get { return !IsHistory; }
        }

        /// <summary>
        /// Gets or sets the selected tab.
        /// </summary>
        public MyTasksTypeEnum SelectedMyTasksType
        {
            get { return _selectedMyTasksType; }
            set
            {
                _selectedMyTasksType = value;
                OnPropertyChanged(nameof(SelectedMyTasksType));
                OnPropertyChanged(nameof(IsAttendanceSelected));
                OnPropertyChanged(nameof(IsPtrSelected));
                OnPropertyChanged(nameof(IsAssessmentSelected));
                OnPropertyChanged(nameof(AttendanceHeaderBackColor));
                OnPropertyChanged(nameof(AttendanceHeaderColor));
                OnPropertyChanged(nameof(PTRHeaderBackColor));
                OnPropertyChanged(nameof(PTRHeaderColor));
                OnPropertyChanged(nameof(AssessmentHeaderBackColor));
                OnPropertyChanged(nameof(AssessmentHeaderColor));
            }
        }

        #endregion

        #region Counters

        /// <summary>
        /// Gets or sets the number of attendance tasks.
        /// </summary>
        public int NbAttendance
        {
            get { return _nbAttendance; }
            set
            {
                _nbAttendance = value;
                OnPropertyChanged(nameof(NbAttendance));
            }
        }

        /// <summary>
        /// Gets or sets the number of practical tasks.
        /// </summary>
        public int NbPTR
        {
            get { return _nbPTR; }
            set
            {
                _nbPTR = value;
                OnPropertyChanged(nameof(NbPTR));
            }
        }

        /// <summary>
        /// Gets or sets the number of assessment tasks.
        /// </summary>
        public int NbAssessment
        {
            get { return _nbAssessment; }
            set
            {
                _nbAssessment = value;
                OnPropertyChanged(nameof(NbAssessment));
            }
        }

        /// <summary>
        /// Counts the tasks of each tab.
        /// </summary>
        public void CalculateGlobalNbTasks()
        {
            NbAttendance = CountTasks(ListAttendance);
            NbPTR = CountTasks(ListPTR);
            NbAssessment = CountTasks(ListAssessment);
        }

        private static int CountTasks(List<TCTaskViewModel> list)
        {
            return list == null ? 0 : list.Sum(tc => tc.Courses.Sum(c => c.ListGroupTasks.Sum(g => g.ListTasks.Count)));
        }

        #endregion

        #region Tabs

        /// <summary>
        /// Gets the attendance tab (command parameter of its header).
        /// </summary>
        [JsonIgnore]
        public object AttendanceType
        {
            get { return MyTasksTypeEnum.Attendance; }
        }

        /// <summary>
        /// Gets the practical tab (command parameter of its header).
        /// </summary>
        [JsonIgnore]
        public object PTRType
        {
            get { return MyTasksTypeEnum.PTR; }
        }

        /// <summary>
        /// Gets the assessment tab (command parameter of its header).
        /// </summary>
        [JsonIgnore]
        public object AssessmentType
        {
            get { return MyTasksTypeEnum.Assessment; }
        }

        /// <summary>
        /// Gets a value indicating whether the attendance tab is selected.
        /// </summary>
        [JsonIgnore]
        public bool IsAttendanceSelected
        {
            get { return SelectedMyTasksType == MyTasksTypeEnum.Attendance; }
        }

        /// <summary>
        /// Gets a value indicating whether the practical tab is selected.
        /// </summary>
        [JsonIgnore]
        public bool IsPtrSelected
        {
            get { return SelectedMyTasksType == MyTasksTypeEnum.PTR; }
        }

        /// <summary>
        /// Gets a value indicating whether the assessment tab is selected.
        /// </summary>
        [JsonIgnore]
        public bool IsAssessmentSelected
        {
            get { return SelectedMyTasksType == MyTasksTypeEnum.Assessment; }
        }

        /// <summary>
        /// Gets the background colour of the attendance tab header.
        /// </summary>
        [JsonIgnore]
        public Color AttendanceHeaderBackColor
        {
            get { return HeaderBackColor(IsAttendanceSelected); }
        }

        /// <summary>
        /// Gets the text colour of the attendance tab header.
        /// </summary>
        [JsonIgnore]
        public Color AttendanceHeaderColor
        {
            get { return HeaderColor(IsAttendanceSelected); }
        }

        /// <summary>
        /// Gets the background colour of the practical tab header.
        /// </summary>
        [JsonIgnore]
        public Color PTRHeaderBackColor
        {
            get { return HeaderBackColor(IsPtrSelected); }
        }

        /// <summary>
        /// Gets the text colour of the practical tab header.
        /// </summary>
        [JsonIgnore]
        public Color PTRHeaderColor
        {
            get { return HeaderColor(IsPtrSelected); }
        }

        /// <summary>
        /// Gets the background colour of the assessment tab header.
        /// </summary>
        [JsonIgnore]
        public Color AssessmentHeaderBackColor
        {
            get { return HeaderBackColor(IsAssessmentSelected); }
        }

        /// <summary>
        /// Gets the text colour of the assessment tab header.
        /// </summary>
        [JsonIgnore]
        public Color AssessmentHeaderColor
        {
            get { return HeaderColor(IsAssessmentSelected); }
        }

        private static Color HeaderBackColor(bool isSelected)
        {
            return isSelected ? (Color)Application.Current.Resources["MediumBlue"] : Color.White;
        }

        private static Color HeaderColor(bool isSelected)
        {
            return isSelected ? Color.White : (Color)Application.Current.Resources["MediumBlue"];
        }

        #endregion

        #region Actions

        /// <summary>
        /// Gets the background colour of the confirm and sign button: active when a task is ticked.
        /// </summary>
        [JsonIgnore]
        public Color ValidateButtonColor
        {
            get { return HasTaskChecked ? (Color)Application.Current.Resources["LightBlue"] : (Color)Application.Current.Resources["LightGray"]; }
        }

        /// <summary>
        /// Gets the text colour of the confirm and sign button.
        /// </summary>
        [JsonIgnore]
        public Color ValidateButtonTextColor
        {
            get { return HasTaskChecked ? Color.White : (Color)Application.Current.Resources["MediumGray"]; }
        }

        /// <summary>
        /// Gets the command confirming and signing the ticked tasks.
        /// </summary>
        [JsonIgnore]
        public ICommand ValidateCommand { get; }

        /// <summary>
        /// Gets the command leaving the history and showing the tasks to sign again.
        /// </summary>
        [JsonIgnore]
        public ICommand CloseHistoryCommand { get; }

        private bool HasTaskChecked
        {
            get
            {
                return new[] { ListAttendance, ListPTR, ListAssessment }.Any(list => list != null && list.Any(tc => tc.Courses.Any(c => c.ListGroupTasks.Any(g => g.ListTasks.Any(t => t.IsChecked)))));
            }
        }

        /// <summary>
        /// A task was ticked or unticked: refreshes the confirm button and keeps the ticks on the device.
        /// </summary>
        public void RefreshDataToSave()
        {
            OnPropertyChanged(nameof(ValidateButtonColor));
            OnPropertyChanged(nameof(ValidateButtonTextColor));
            if (!IsHistory)
            {
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.TraineeTasks.ToString(), JsonConvert.SerializeObject(this));
            }
        }

        private async void Validate()
        {
            if (IsBusy || IsHistory)
            {
                return;
            }
            if (!HasTaskChecked)
            {
                MessagingCenter.Send<string>("Please tick at least one task to confirm and sign.", MessagingCenterKey.ApplicationMessage.ToString());
                return;
            }

            IsBusy = true;
            try
            {
                DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.TraineeTasks.ToString(), JsonConvert.SerializeObject(this));
                if (await BackendHelper.IsReachable(null, true, true))
                {
                    await TraineeTasksHelper.SaveTraineeTasks(ListAttendance, ListPTR, ListAssessment, SelectedMyTasksType);
                }
                else
                {
                    MessagingCenter.Send<string>("No network connection. Your ticks are kept on this device, please confirm and sign later.", MessagingCenterKey.ApplicationMessage.ToString());
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                MessagingCenter.Send<string>("An error occured while trying to save tasks. Please try later.", MessagingCenterKey.ApplicationMessage.ToString());
            }
            IsBusy = false;
        }

        private void CloseHistory()
        {
            var myTasks = TraineeTasksHelper.GetAllTraineeTasks();
            myTasks.IsHistory = false;
            myTasks.SelectedMyTasksType = SelectedMyTasksType;
            MessagingCenter.Send<MyTasksViewModel>(myTasks, MessagingCenterKey.MyTasksLoaded.ToString());
        }

        #endregion
    }
}
