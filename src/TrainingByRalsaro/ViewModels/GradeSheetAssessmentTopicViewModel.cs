/*
 * Holds one assessment topic of a grade sheet for display and grading: its descriptions, word
 * pictures, performance indicators, observable behaviors and past sessions. The grade itself lives
 * in a TraineeValueViewModel. This class subscribes to it and turns its Value, SaveStatus and
 * HasError changes into notifications for its own derived flags, so views bound to the topic
 * refresh. A toggle between the performance indicator and word picture panels recolors the two
 * info buttons. The small classes at the end hold word picture text and performance indicators
 * with their indented detail lines.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class GradeSheetAssessmentTopicViewModel : PageBaseViewModel
    {
        private bool _IsPerformanceIndicatorActive { get; set; }
        private Color _WordPictureButtonInfoColor;
        private Color _PerformanceIndicatorButtonInfoColor;

        private TraineeValueViewModel _traineeValue;

        /// <summary>
        /// Assigning through the TraineeValue setter rather than the field attaches the change
        /// handler from the start. It also gives the getters that read Value a non-null object.
        /// </summary>
        public GradeSheetAssessmentTopicViewModel()    
        {
            TraineeValue = new TraineeValueViewModel();
            HistoSessions = new List<HistoSessionViewModel>();
            DisplayHistoSessions = new List<HistoSessionViewModel>();
            DisplayHistoSessionsInCard = new List<HistoSessionViewModel>();
            DisplayLastTraineeHistoSession = new HistoSessionViewModel();
        }

        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public string HistoryTitle => "History";
        public string PerformanceIndicatorTitle => "Performance indicators";
        public string WordPictureTitle => "Word pictures";

        /// <summary>
        /// Each name joins a section title and the topic name; for example, Name "Communication"
        /// gives "History - Communication".
        /// </summary>
        public string HistoryName => HistoryTitle + " - " + Name;
        public string PerformanceIndicatorName => PerformanceIndicatorTitle + " - " + Name;
        public string WordPictureName => WordPictureTitle + " - " + Name;


        public bool IsGradeSheetTraining { get; set; } = false;
        public bool IsNO { get; set; } = false;
        public bool IsNA { get; set; } = false;

        public bool IsNoNaTopicFromTU { get; set; } = false; // pour le style
        /// <summary>
        /// White by default, or the app's LightGray resource when IsNoNaTopicFromTU is set. No
        /// notification is raised, so a binding shows the flag as it was when it read the color.
        /// </summary>
        public Color AssessmentCardBackgroundColor
        {
            get
            {
                Color result = Color.White;
                if (this.IsNoNaTopicFromTU)
                {
                    result = (Color)Application.Current.Resources["LightGray"];
                }
                return result;
            }
        }


        /// <summary>
        /// Exactly one of the two info buttons is StrongBlue at a time: the performance indicator
        /// button when true, the word picture button when false. The color setters raise their own
        /// notifications.
        /// </summary>
        public bool IsPerformanceIndicatorActive
        {
            get => _IsPerformanceIndicatorActive;
            set
            {
                _IsPerformanceIndicatorActive = value;

                if (_IsPerformanceIndicatorActive)
                {
                    PerformanceIndicatorButtonInfoColor = ColorHelper.StrongBlue;
                    WordPictureButtonInfoColor = Color.Black;                   
                }
                else
                {
                    PerformanceIndicatorButtonInfoColor = Color.Black;
                    WordPictureButtonInfoColor = ColorHelper.StrongBlue;
                }
               OnPropertyChanged(nameof(IsPerformanceIndicatorActive));
            }
        }

        public Color WordPictureButtonInfoColor
        {
            get => _WordPictureButtonInfoColor;
            set
            {
                _WordPictureButtonInfoColor = value;
                OnPropertyChanged(nameof(WordPictureButtonInfoColor));
            }
        }

        private String _ObservableCountStr { get; set; }

        public String ObservableCountStr 
        {
            get => _ObservableCountStr;
            set
            {
                _ObservableCountStr = value;
                OnPropertyChanged(nameof(ObservableCountStr));
            }
        }
     
        public Color PerformanceIndicatorButtonInfoColor
        {
            get => _PerformanceIndicatorButtonInfoColor;
            set
            {
                _PerformanceIndicatorButtonInfoColor = value;
                OnPropertyChanged(nameof(PerformanceIndicatorButtonInfoColor));
            }
        }

        public string Description { get; set; }

        public List<WordPictureViewModel> WordPictures { get; set; }
        public List<PerformanceIndicatorViewModel> PerformanceIndicators { get; set; }
        public List<ObservableBehaviorInfoViewModel> ObservableBehaviors { get; set; }

        public List<int> SelectedObservables { get; set; }
        public bool IsValidateVisible { get; set; }
        public bool _IsValidateActivated { get; set; }
        /// <summary>
        /// Notifies on change so the validate control can follow it; IsValidateVisible is a plain
        /// property and does not notify.
        /// </summary>
        public bool IsValidateActivated
        {
            get => _IsValidateActivated;
            set
            {
                _IsValidateActivated = value;
                OnPropertyChanged(nameof(IsValidateActivated));
            }
        }

        /// <summary>
        /// Observables are required only for grades 1 and 2; any other Value, including 0 and -1,
        /// leaves them optional.
        /// </summary>
        public bool IsObservableMandatory => TraineeValue.Value == 1 || TraineeValue.Value == 2;
        public int TotalNumberOfPoint { get; set; }
        public int Version { get; set; }
        public int Order { get; set; }
        public bool IsVersion1 => Version == 1;

        private bool _IsVersion1Visible { get; set; }

        public bool IsVersion1Visible 
        {
            get => _IsVersion1Visible;
            set
            {
                _IsVersion1Visible = value;
                OnPropertyChanged(nameof(IsVersion1Visible));
            }
        }

        private String _OBTitle { get; set; }

        public String OBTitle
        {
          get => _OBTitle;
          set
          {
            _OBTitle = value;
            OnPropertyChanged(nameof(OBTitle));
          }
        }

        /// <summary>
        /// The new value must not be null, since the setter subscribes to its PropertyChanged.
        /// Every assignment raises the full set of value-derived notifications.
        /// </summary>
        public TraineeValueViewModel TraineeValue
        {
            get => _traineeValue;
            set
            {
                _traineeValue = value;
                _traineeValue.PropertyChanged += ValueChanged;
                OnTraineeValueChanged();
            }
        }

        /// <summary>
        /// A new Value refreshes TraineeValue and the status flags. A SaveStatus or HasError change
        /// refreshes SaveStatus and the same flags. Any other property name is ignored.
        /// </summary>
        private void ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
           switch (e.PropertyName)
           {
               case nameof(TraineeValueViewModel.Value):
                   OnTraineeValueChanged();
                   break;
               case nameof(TraineeValueViewModel.SaveStatus):
               case nameof(TraineeValueViewModel.HasError):
                   OnTraineeValueStatusChanged();
                   break;
           }
        }

        private void OnTraineeValueChanged()
        {
            OnPropertyChanged(nameof(TraineeValue));
            OnPropertyChanged(nameof(IsModified));
            OnPropertyChanged(nameof(SavedLocally));
            OnPropertyChanged(nameof(SavedInDatabase));
            OnPropertyChanged(nameof(HasError));
        }

        private void OnTraineeValueStatusChanged()
        {
            OnPropertyChanged(nameof(SaveStatus));
            OnPropertyChanged(nameof(IsModified));
            OnPropertyChanged(nameof(SavedLocally));
            OnPropertyChanged(nameof(SavedInDatabase));
            OnPropertyChanged(nameof(HasError));
        }

        public List<HistoSessionViewModel> HistoSessions { get; set; }
        public List<HistoSessionViewModel> DisplayHistoSessions { get; set; }
        public List<HistoSessionViewModel> DisplayHistoSessionsInCard { get; set; }
        public HistoSessionViewModel DisplayLastTraineeHistoSession { get; set; }
        /// <summary>
        /// Both a null list and an empty list give false.
        /// </summary>
        public bool HasHistoSessions => HistoSessions != null && HistoSessions.Count > 0;
        /// <summary>
        /// Value 0 stands for a not-applicable grade and -1 for no grade yet.
        /// </summary>
        public bool IsCurrentTraineeNotationNA => TraineeValue.Value == 0;
        public bool IsCurrentTraineeNotationNull => TraineeValue.Value == -1;

        [JsonIgnore]
        public bool HasError => TraineeValue != null && TraineeValue.HasError;

        /// <summary>
        /// Gets a value indicating whether the grade of the topic can no longer be changed.
        /// </summary>
        public bool IsNotEditable => TraineeValue != null && TraineeValue.IsNotEditable;

        /// <summary>
        /// Falls back to New when no grade object is set. Each of the three flags below tests for a
        /// single status, so at most one of them is true.
        /// </summary>
        public GradeSheetSaveStatus SaveStatus => TraineeValue != null ? TraineeValue.SaveStatus : GradeSheetSaveStatus.New;

        public bool IsModified => SaveStatus == GradeSheetSaveStatus.Draft;
        public bool SavedLocally => SaveStatus == GradeSheetSaveStatus.SavedLocally;
        public bool SavedInDatabase => SaveStatus == GradeSheetSaveStatus.SavedInDatabase;
    }
    public class WordPictureViewModel
    {
        public int Note { get; set; }
        public string Description { get; set; }
    }

    public class PerformanceIndicatorViewModel
    {
        public int Order { get; set; }
        /// <summary>
        /// Prefixes a hollow bullet so indicators read as a list. Details use a five-space indent
        /// and a dash, which places them under their indicator.
        /// </summary>
        public string DescriptionFormatted => "◦ " + Description;
        public string Description { get; set; }
        /// <summary>
        /// True only when PIS holds at least one detail; null and empty both give false.
        /// </summary>
        public bool IsExistDescriptionDetail => PIS != null && PIS.Count > 0 ? true : false;
        public List<PerformanceIndicatorDetailViewModel> PIS { get; set; }
    }

    public class PerformanceIndicatorDetailViewModel
    {
        public string DescriptionDetail { get; set; }
        public string DescriptionDetailFormatted => "     - " + DescriptionDetail;      
    }
}
