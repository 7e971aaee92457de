using System.Collections.ObjectModel;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Tablet site info: the training centres and the one shown.
    /// </summary>
    public class SiteInfoTabletViewModel : PageBaseViewModel
    {
        private ObservableCollection<TrainingCenterViewModel> trainingCenters;
        private TrainingCenterViewModel selectedTrainingCenter;

        /// <summary>
        /// Gets or sets the training centres.
        /// </summary>
        public ObservableCollection<TrainingCenterViewModel> TrainingCenters
        {
            get { return trainingCenters; }
            set
            {
                trainingCenters = value;
                OnPropertyChanged(nameof(TrainingCenters));
            }
        }

        /// <summary>
        /// Gets or sets the training centre shown (it gets IsSelected, the others lose it).
        /// </summary>
        public TrainingCenterViewModel SelectedTrainingCenter
        {
            get { return selectedTrainingCenter; }
            set
            {
                selectedTrainingCenter = value;

                if (TrainingCenters != null)
                {
                    foreach (TrainingCenterViewModel trainingCenter in TrainingCenters)
                    {
                        trainingCenter.IsSelected = trainingCenter == value;
                    }
                }

                OnPropertyChanged(nameof(SelectedTrainingCenter));
            }
        }
    }
}
