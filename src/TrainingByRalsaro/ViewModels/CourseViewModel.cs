/*
 * Describes one course of the planning for display and storage. Plain properties are serialised
 * with Json.NET. The [JsonIgnore] members are derived from them and recomputed on every read, so
 * they never need storing. IsFeedbackDone and IsSelected raise change notifications for themselves
 * and for each property derived from them, so bound views refresh their feedback marker and
 * colours. The colours are looked up in the current application's resources, so they can only be
 * read once Application.Current has loaded them.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A course of the planning. Kept in the Courses file.
    /// </summary>
    public class CourseViewModel : PageBaseViewModel
    {
        /// <summary>
        /// Backing fields of the only two properties here that raise change notifications.
        /// </summary>
        private bool _isSelected;
        private bool _isFeedbackDone;

        /// <summary>
        /// "TC_id" of the course
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the course in the training centre
        /// </summary>
        public int MyTeamId { get; set; }
        public string Code { get; set; }
        public string TcCode { get; set; }
        public bool IsBooking { get; set; }
        public bool IsNetwork { get; set; }
        public string NetworkPartner { get; set; }
        public string CourseType { get; set; }
        public string CTRev { get; set; }
        public string CourseDomain { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string Location { get; set; }
        public Enums.CourseProfile Profile { get; set; }

        /// <summary>
        /// The course overlaps the time frame of the planning: its sessions are on the device
        /// </summary>
        public bool IsInTimeFrame { get; set; }

        /// <summary>
        /// Derived from IsInTimeFrame, so it is left out of serialisation and never disagrees with
        /// the stored flag.
        /// </summary>
        [JsonIgnore]
        public bool IsOutOfTimeFrame => !IsInTimeFrame;

        public bool IsDigitalized { get; set; }
        public int NbTrainees { get; set; }

        #region Feedback
        public bool IsFeedbackDone
        {
            get { return _isFeedbackDone; }
            set
            {
                _isFeedbackDone = value;
                OnPropertyChanged("IsFeedbackDone");
                // FeedbackToDo is computed from this value, so its bindings must be notified as
                // well.
                OnPropertyChanged("FeedbackToDo");
            }
        }

        [JsonIgnore]
        public bool FeedbackToDo => !IsFeedbackDone;

        public string URL { get; set; }
        public string SurveyTemplate { get; set; }
        public string CourseTypeName { get; set; }
        public string CourseTypeFamilyName { get; set; }
        #endregion

        #region UI
        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                // All three colours depend on IsSelected; any new property derived from it needs
                // its own notification here.
                OnPropertyChanged("BoxColor");
                OnPropertyChanged("TextColor");
                OnPropertyChanged("FlagSelectedColor");
            }
        }

        /// <summary>
        /// Selected gives the LightGray resource and unselected gives plain white. The resource is
        /// looked up on every get.
        /// </summary>
        [JsonIgnore]
        public Color BoxColor => IsSelected ? (Color)Application.Current.Resources["LightGray"] : Color.White;

        [JsonIgnore]
        public Color TextColor => IsSelected ? (Color)Application.Current.Resources["LightBlue"] : (Color)Application.Current.Resources["MediumBlue"];

        [JsonIgnore]
        public Color FlagSelectedColor => IsSelected ? (Color)Application.Current.Resources["LightBlue"] : Color.Transparent;
        #endregion
    }
}
