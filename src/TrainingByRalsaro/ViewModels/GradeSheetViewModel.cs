using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Grade sheet of one trainee for one session: its type, its graded topics, its validation and its save state.
    /// </summary>
    public class GradeSheetViewModel : PageBaseViewModel
    {
        private bool _validate;
        private bool _isValidated;
        private string _validationComment;

        public GradeSheetViewModel()
        {
            GradeSheetAssessmentsTopics = new ObservableCollection<GradeSheetAssessmentTopicViewModel>();
            HistoInstructors = new List<InstructorViewModel>();
        }

        #region Identity and type

        /// <summary>
        /// Gets or sets the grade sheet id (0 while the sheet has never been saved in MyTeam).
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the grade sheet type id.
        /// </summary>
        public int GradeSheetTypeId { get; set; }

        /// <summary>
        /// Gets or sets the grade sheet type.
        /// </summary>
        public GradeSheetTypeViewModel GradeSheetType { get; set; }

        /// <summary>
        /// Gets or sets the version of the topics (1: indicators and word pictures, 2: observable behaviors).
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the topics are in version 2.
        /// </summary>
        public bool IsVersion2 { get; set; }

        /// <summary>
        /// Gets or sets the row version of the sheet in MyTeam.
        /// </summary>
        public string RowVerStr { get; set; }

        #endregion

        #region People and session

        /// <summary>
        /// Gets or sets the graded trainee.
        /// </summary>
        public TraineeViewModel Trainee { get; set; }

        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        public SessionViewModel Session { get; set; }

        /// <summary>
        /// Gets or sets the grading instructor.
        /// </summary>
        public InstructorViewModel Instructor { get; set; }

        /// <summary>
        /// Gets or sets the instructors of the previous sessions.
        /// </summary>
        public List<InstructorViewModel> HistoInstructors { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets the graded topics.
        /// </summary>
        public ObservableCollection<GradeSheetAssessmentTopicViewModel> GradeSheetAssessmentsTopics { get; set; }

        #region Validation

        /// <summary>
        /// Gets or sets a value indicating whether the instructor validates the sheet.
        /// </summary>
        public bool Validate
        {
            get => _validate;
            set
            {
                _validate = value;
                OnPropertyChanged(nameof(Validate));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether MyTeam holds the sheet as validated.
        /// </summary>
        public bool IsValidated
        {
            get => _isValidated;
            set
            {
                _isValidated = value;
                OnPropertyChanged(nameof(IsValidated));
            }
        }

        /// <summary>
        /// Gets or sets the validation comment.
        /// </summary>
        public string ValidationComment
        {
            get => _validationComment;
            set
            {
                _validationComment = value;
                OnPropertyChanged(nameof(ValidationComment));
            }
        }

        public string ValidationDate { get; set; }
        public string MissingMission { get; set; }
        public bool NeedExtraTraining { get; set; }
        public bool? IsPassed { get; set; }
        public bool SaveWithoutValidation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sheet may be edited (false when the app version is obsolete).
        /// </summary>
        public bool IsEditable { get; set; }

        #endregion

        #region Save state

        /// <summary>
        /// Gets or sets the save state of the sheet.
        /// </summary>
        public GradeSheetSaveStatus SaveStatus { get; set; }

        /// <summary>
        /// Gets a value indicating whether one of the topics of the sheet waits to be sent to MyTeam.
        /// </summary>
        public bool HasPendingChanges => GradeSheetAssessmentsTopics != null && GradeSheetAssessmentsTopics.Any(o => o.SaveStatus == GradeSheetSaveStatus.Draft || o.SaveStatus == GradeSheetSaveStatus.SavedLocally);

        /// <summary>
        /// Gets or sets a value indicating whether the last synchronization of the sheet failed.
        /// </summary>
        public bool HasError { get; set; }

        #endregion

        #region Validation popup flags

        public bool HasCurrentCriticalNotation { get; set; }
        public bool HasHistoricalCriticalNotation { get; set; }
        public bool EditableNeedExtraTraining { get; set; }
        public bool IsNeedExtraTraining { get; set; }
        public bool DisplayNeedExtraTraining { get; set; }
        public bool DisplayCheckSessionFailed { get; set; }
        public bool IsCheckSessionFailed { get; set; }

        #endregion
    }
}
