namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Assessment guidance popup: which of its two tabs is shown.
    /// </summary>
    public class GradeSheetAssessmentGuidanceViewModel : PageBaseViewModel
    {
        private bool _isOutcomeOfTemActive;

        /// <summary>
        /// Gets or sets a value indicating whether the "Outcome of TEM" tab is shown (else the competency assessment tab).
        /// </summary>
        public bool IsOutcomeOfTemActive
        {
            get => _isOutcomeOfTemActive;
            set
            {
                _isOutcomeOfTemActive = value;
                OnPropertyChanged(nameof(IsOutcomeOfTemActive));
            }
        }
    }
}
