/*
 * Page state for recording flight hours: the session being edited, an error flag and a comment
 * character counter with a fixed limit of 500.
 */
using TrainingByRalsaro.Common;

namespace TrainingByRalsaro.ViewModels
{
    public class FlightHourRecordPageViewModel : PageBaseViewModel

    {
        public FlightHourRecordPageViewModel()
        {
            // Created here so bindings find a Session before a caller assigns one.
            Session = new SessionViewModel();
            
        }

        private SessionViewModel _Session;
        public SessionViewModel Session
        {
            get { return _Session; }
            set
            {
                _Session = value;
                OnPropertyChanged("Session");
            }
        }

        public bool HasError { get; set; }

        private string _CommentCharacterCount = "0";

        public int CommentMaxLength
        {
            get
            {
                return 500;
            }
        }

        public string CommentCharacterLimit
        {
            get
            {
                return "/" + CommentMaxLength.ToString();
            }
        }

        /// <summary>
        /// Set by the caller as a string, starting at "0"; it is shown with CommentCharacterLimit,
        /// which always reads "/500".
        /// </summary>
        public string CommentCharacterCount
        {
            get { return _CommentCharacterCount; }
            set 
            {
                _CommentCharacterCount = value;
                OnPropertyChanged("CommentCharacterCount");
            }
        }
    }
}
