using System;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Grade given to a trainee on one topic, with its save state.
    /// </summary>
    public class TraineeValueViewModel : PageBaseViewModel
    {
        private int _value = -1;
        private GradeSheetSaveStatus _saveStatus;
        private bool _hasError;
        private bool _isNotEditable;
        private string _result;

        /// <summary>
        /// Gets or sets the grade: -1 not graded, 0 NA/NO, 1 to 5.
        /// </summary>
        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Gets or sets the save state of the grade.
        /// </summary>
        public GradeSheetSaveStatus SaveStatus
        {
            get => _saveStatus;
            set
            {
                _saveStatus = value;
                OnPropertyChanged(nameof(SaveStatus));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether MyTeam refused the grade.
        /// </summary>
        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// Gets or sets the result MyTeam gave for the grade ("success", or an error such as "ERROR").
        /// </summary>
        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                HasError = !string.IsNullOrEmpty(value) && !string.Equals(value, "success", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grade can no longer be changed.
        /// </summary>
        public bool IsNotEditable
        {
            get => _isNotEditable;
            set
            {
                _isNotEditable = value;
                OnPropertyChanged(nameof(IsNotEditable));
            }
        }

        public string RowVerStr { get; set; }
        public int GradeSheetId { get; set; }
        public int TraineeId { get; set; }
        public int GradeSheetTypeId { get; set; }
    }
}
