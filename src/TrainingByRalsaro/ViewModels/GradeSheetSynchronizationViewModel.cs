using System;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Grade sheet kept on the device that waits to be sent to MyTeam.
    /// </summary>
    public class GradeSheetSynchronizationViewModel : PageBaseViewModel
    {
        private bool _isSelected;

        public int GradeSheetId { get; set; }
        public int GradeSheetTypeId { get; set; }
        public string GradeSheetTypeName { get; set; }
        public string TeachingUnitCode { get; set; }
        public string CourseCode { get; set; }
        public string CourseTypeFamilyCode { get; set; }
        public DateTime SessionsStartDateTime { get; set; }
        public DateTime SessionsEndDateTime { get; set; }
        public int SessionId { get; set; }
        public TraineeViewModel Trainee { get; set; }
        public string Message { get; set; }
        public bool HasError { get; set; }

        /// <summary>
        /// Gets the title of the line: the teaching unit of the session.
        /// </summary>
        public new string Title => TeachingUnitCode;

        /// <summary>
        /// Gets or sets a value indicating whether the details of the line are shown.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
