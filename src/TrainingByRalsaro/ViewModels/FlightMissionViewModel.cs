using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Mission (session of a teaching unit) of a pilot on a flight, with its status and times
    /// </summary>
    public class FlightMissionViewModel : PageBaseViewModel
    {
        private DateTime _fromDate;
        private DateTime _toDate;
        private EntityLightViewModel _selectedStatus;
        private bool _isStatusVisible = true;
        private bool _isEditable;
        private bool _isSelected;
        private bool _gradeSheetIsVisible;

        /// <summary>
        /// Ctor
        /// </summary>
        public FlightMissionViewModel()
        {
        }

        /// <summary>
        /// A mission is identified by its session
        /// </summary>
        public int Id => SessionId;

        public int SessionId { get; set; }
        public int TraineeId { get; set; }
        public int InstructorId { get; set; }
        public Guid InternalParentId { get; set; }
        public Guid? FhrInternalGuid { get; set; }
        public string TeachingUnit { get; set; }

        /// <summary>
        /// Saved status of the mission
        /// </summary>
        public EntityLightViewModel Status { get; set; }

        /// <summary>
        /// Status chosen in the picker
        /// </summary>
        public EntityLightViewModel SelectedStatus
        {
            get { return _selectedStatus; }
            set
            {
                _selectedStatus = value;
                OnPropertyChanged("SelectedStatus");
            }
        }

        public List<EntityLightViewModel> AllStatusMissions { get; set; }

        /// <summary>
        /// Code of the saved status
        /// </summary>
        public string StatusCode => Status?.Code;

        /// <summary>
        /// Code of the status of a mission not yet recorded ("-")
        /// </summary>
        public string DefaultStatusCode => Constants.FLIGHT_HOUR_RECORD_MISSION_STATUS_NO_STATUS;

        /// <summary>
        /// The status picker is shown (until told otherwise)
        /// </summary>
        public bool IsStatusVisible
        {
            get { return _isStatusVisible; }
            set
            {
                _isStatusVisible = value;
                OnPropertyChanged("IsStatusVisible");
            }
        }

        /// <summary>
        /// Start of the mission
        /// </summary>
        public DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                _fromDate = value;
                OnPropertyChanged("FromDate");
                OnPropertyChanged("FromTimeStr");
            }
        }

        /// <summary>
        /// End of the mission
        /// </summary>
        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                _toDate = value;
                OnPropertyChanged("ToDate");
                OnPropertyChanged("ToTimeStr");
            }
        }

        /// <summary>
        /// Start time as "hh:mm"
        /// </summary>
        public string FromTimeStr => AbInitioHelper.ConvertDateToTimeString(FromDate);

        /// <summary>
        /// End time as "hh:mm"
        /// </summary>
        public string ToTimeStr => AbInitioHelper.ConvertDateToTimeString(ToDate);

        public bool HasGradeSheet { get; set; }

        public bool GradeSheetIsVisible
        {
            get { return _gradeSheetIsVisible; }
            set
            {
                _gradeSheetIsVisible = value;
                OnPropertyChanged("GradeSheetIsVisible");
            }
        }

        public int GradeSheetStatus { get; set; }

        public GradeSheetTraineePictoColor GradeSheetPictoColor { get; set; }

        /// <summary>
        /// Colour of the grade sheet button: the grade sheet state of the mission (1 pending, 2 validated)
        /// </summary>
        [JsonIgnore]
        public Color GradeSheetAccessColor
        {
            get
            {
                if (GradeSheetPictoColor != null)
                    return GradeSheetPictoColor.Color;
                if (GradeSheetStatus == 1)
                    return ColorHelper.Orange;
                if (GradeSheetStatus == 2)
                    return ColorHelper.StatusOK;
                return ColorHelper.Normal;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        public bool IsMissionPax { get; set; }
    }
}
