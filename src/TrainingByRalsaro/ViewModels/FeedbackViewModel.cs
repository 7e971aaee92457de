/*
 * Exposes the course list for the feedback page, with two flags that choose between showing the
 * list and an empty-state message.
 */
using System.Collections.ObjectModel;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Common;
using TrainingByRalsaro.Models;

namespace TrainingByRalsaro.ViewModels
{
    public class FeedbackViewModel : PageBaseViewModel
    {
        private ObservableCollection<CourseViewModel> _listCourse = null;

        public ObservableCollection<CourseViewModel> ListCourse
        {
            get { return _listCourse; }
            // Notifies HasFeedback and NoFeedback only when the collection is replaced; adding
            // items to the existing collection does not refresh them.
            set
            {
                _listCourse = value;
                OnPropertyChanged("HasFeedback");
                OnPropertyChanged("NoFeedback");

            }
        }

        public bool HasFeedback
        {
            get
            {
                return ListCourse != null && ListCourse.Count > 0 && !IsBusy;
            }
        }

        /// <summary>
        /// Both flags are false while IsBusy is true.
        /// </summary>
        public bool NoFeedback
        {
            get
            {
                return !HasFeedback && !IsBusy;
            }
        }

        public FeedbackViewModel()
        {
        }
    }
}
