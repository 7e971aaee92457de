using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A trainee of a session, with his grade sheet state
    /// </summary>
    public class TraineeViewModel : PilotViewModel
    {
        private GradeSheetTraineePictoColor _gradeSheetPictoColor;
        private bool _isSeatActive;
        private bool _displayLastGradeSheetComment;

        public override PilotType PilotType => PilotType.Trainee;

        /// <summary>
        /// Url of the photo; {0} is the training centre code
        /// </summary>
        public override string UrlPhoto => BackendHelper.UrlMCTWSBase + "Trainee/" + Id + "/Photo?tc={0}";

        public string Crew { get; set; }
        public string Customer { get; set; }
        public string Position { get; set; }

        [JsonIgnore]
        public bool HasRole => !string.IsNullOrEmpty(Role);

        [JsonIgnore]
        public string TraineeNameAndCrew => $"{FirstName} {LastName} {Crew}";

        #region Session
        /// <summary>
        /// Id of the session: "TC_id"
        /// </summary>
        public string SessionId { get; set; }
        public string SessionTcCode { get; set; }

        /// <summary>
        /// 1 no-show or not finished, 2 validated
        /// </summary>
        public int GradeSheetStatus { get; set; }

        public GradeSheetTraineePictoColor GradeSheetPictoColor
        {
            get { return _gradeSheetPictoColor; }
            set
            {
                _gradeSheetPictoColor = value;
                OnPropertyChanged("GradeSheetPictoColor");
            }
        }

        /// <summary>
        /// The trainee's seat is active: his grade sheet can be opened
        /// </summary>
        public bool IsSeatActive
        {
            get { return _isSeatActive; }
            set
            {
                _isSeatActive = value;
                OnPropertyChanged("IsSeatActive");
            }
        }
        #endregion

        #region Previous grade sheet
        public bool DisplayLastGradeSheetComment
        {
            get { return _displayLastGradeSheetComment; }
            set
            {
                _displayLastGradeSheetComment = value;
                OnPropertyChanged("DisplayLastGradeSheetComment");
            }
        }

        public string ValidationCommentPreviousGradeSheet { get; set; }
        public string MissingMissionPreviousGradeSheet { get; set; }
        public bool? IsLastGradeSheetValidated { get; set; }
        public bool? IsLastGradeSheetAvailable { get; set; }
        #endregion
    }
}
