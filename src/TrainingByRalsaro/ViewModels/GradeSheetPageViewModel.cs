/*
 * Holds the state of the grade sheet page: the session, instructor, trainees, grade sheet types
 * and the grade sheet being filled. It listens to the current grade sheet's PropertyChanged events
 * and re-raises the sheet's validation state as page notifications. Validation is offered only
 * once two confirmations are ticked and a comment is entered. The page also exposes character
 * counters, the session time text and the topic card selected by index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.ViewModels
{
    public class GradeSheetPageViewModel : PageBaseViewModel
    {
        private GradeSheetTypeViewModel _selectedGradeSheetType;
        private TraineeViewModel _selectedTrainee;
        private bool _isNetwork;

        private string _CommentCharacterCount = "0";
        private string _MissingExerciseCharacterCount = "0";

        /// <summary>
        /// Every collection and child model starts non-null. CurrentGradeSheet is set through its
        /// setter so that its handler is attached.
        /// </summary>
        public GradeSheetPageViewModel()
        {
            Instructor = new InstructorViewModel();
            Session = new SessionViewModel();
            Trainees = new List<TraineeViewModel>();
            GradeSheets = new List<GradeSheetViewModel>();
            GradeSheetTypes = new List<GradeSheetTypeViewModel>();
            CurrentGradeSheet = new GradeSheetViewModel();
        }

        public List<GradeSheetViewModel> GradeSheets { get; set; }
        private GradeSheetViewModel _currentGradeSheet { get; set; }

        /// <summary>
        /// Each assignment subscribes the handler to the new sheet; a null value is stored without
        /// subscribing.
        /// </summary>
        public GradeSheetViewModel CurrentGradeSheet
        {
            get => _currentGradeSheet;
            set
            {
                _currentGradeSheet = value;
                if (_currentGradeSheet != null)
                    _currentGradeSheet.PropertyChanged += CurrentGradeSheetPropertyChanged;
                OnPropertyChanged(nameof(CurrentGradeSheet));
            }
        }
        

        /// <summary>
        /// Validate and IsValidated changes on the sheet become the page's IsValidated and Validate
        /// notifications. Every sheet change, whatever its name, also refreshes CanBeValidate, so
        /// editing the validation comment re-evaluates it.
        /// </summary>
        private void CurrentGradeSheetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GradeSheetViewModel.Validate):
                case nameof(GradeSheetViewModel.IsValidated):
                    OnPropertyChanged(nameof(IsValidated));
                    OnPropertyChanged(nameof(Validate));
                    break;
            }
            OnPropertyChanged(nameof(CanBeValidate));
        }

        public List<GradeSheetTypeViewModel> GradeSheetTypes { get; set; }
        public GradeSheetTypeViewModel SelectedGradeSheetType
        {
            get => _selectedGradeSheetType;
            set
            {
                _selectedGradeSheetType = value;
                OnPropertyChanged(nameof(SelectedGradeSheetType));
            }
        }
        /// <summary>
        /// True only when exactly one type is loaded.
        /// </summary>
        public bool IsOnlyOneGradeSheetType => GradeSheetTypes.Count == 1;

        public List<TraineeViewModel> Trainees { get; set; }
        public TraineeViewModel SelectedTrainee
        {
            get => _selectedTrainee;
            set
            {
                _selectedTrainee = value;
                OnPropertyChanged(nameof(SelectedTrainee));
            }
        }

        public InstructorViewModel Instructor { get; set; }
        public SessionViewModel Session { get; set; }
        public string CourseCode { get; set; }
        public string CourseTypeCode { get; set; }
        public string CourseTypeFamilyCode { get; set; }
        public string SessionName { get; set; }
        public string SessionTypeCode { get; set; }
        public string ExaminerName { get; set; }
        public string ExaminerCode { get; set; }
        public string TraineePosition { get; set; }
        /// <summary>
        /// Uses the same comment test as CanBeValidate, without the confirmations.
        /// </summary>
        public bool IsComment => !String.IsNullOrEmpty(this.CurrentGradeSheet?.ValidationComment);
        public bool IsValidateButtonEnabled { get; set; }
        public DateTime SessionDate => Session.From;

        /// <summary>
        /// Formats both ends as short French times joined by '&gt;'; for example, 08:00 to 10:30
        /// gives "08:00&gt;10:30". Returns an empty string when Session is null.
        /// </summary>
        public string SessionDuration
        {
            get
            {
                CultureInfo culture = new CultureInfo("fr-FR");
                if (this.Session == null)
                {
                    return String.Empty;
                }
                else
                {
                    return this.Session.From.ToString("t", culture) + ">" + this.Session.To.ToString("t", culture);
                }
            }
        }

        private bool _validate { get; set; }
        public bool Validate
        {
            get => _validate;
            set
            {
                _validate = value;
                OnPropertyChanged("Validate");
            }
        }

        public bool NoNetwork
        {
            get => _isNetwork;
            set
            {
                _isNetwork = value;
                OnPropertyChanged(nameof(NoNetwork));
            }
        }

        public bool IsValidated => CurrentGradeSheet is not null && CurrentGradeSheet.IsValidated;
        
        private bool _SaveWithoutValidation { get; set; }
        public bool SaveWithoutValidation 
        {
            get => _SaveWithoutValidation;
            set
            {
                _SaveWithoutValidation = value;
                OnPropertyChanged(nameof(SaveWithoutValidation));
            }
        }
        /// <summary>
        /// CommentCharacterLimit renders this as "/1000", to be shown after the character count.
        /// </summary>
        public int CommentMaxLength => 1_000;
        public string CommentCharacterCount
        {
            get => _CommentCharacterCount;
            set
            {
                _CommentCharacterCount = value;
                OnPropertyChanged(nameof(CommentCharacterCount));
            }
        }

    
      public string MissingExerciseCharacterCount      
      {
        get => _MissingExerciseCharacterCount;
        set
        {
          _MissingExerciseCharacterCount = value;
          OnPropertyChanged(nameof(MissingExerciseCharacterCount));
        }
      }
      public string CommentCharacterLimit => "/" + CommentMaxLength.ToString();
      /// <summary>
      /// True only when both confirmations are ticked and the current sheet has a non-empty
      /// validation comment; both ticked with a null sheet gives false. JsonIgnore keeps this and
      /// the two confirmation flags out of serialization.
      /// </summary>
      [JsonIgnore]
      public bool CanBeValidate
      {
        get
        {
          if (ConfirmRequireManoeuvre && ConfirmReporting)
          {
            return !String.IsNullOrEmpty(this.CurrentGradeSheet?.ValidationComment);
          }
          else
          {
            return false;
          }
        }
      }
      /// <summary>
      /// Each confirmation setter also raises CanBeValidate, since that getter reads both flags.
      /// </summary>
      private bool _confirmRequireManoeuvre { get; set; }
      [JsonIgnore]
      public bool ConfirmRequireManoeuvre
      {
        get => _confirmRequireManoeuvre;
        set
        {
          _confirmRequireManoeuvre = value;
          OnPropertyChanged(nameof(ConfirmRequireManoeuvre));
          OnPropertyChanged(nameof(CanBeValidate));
        }
      }
      private bool _confirmReporting { get; set; }
      [JsonIgnore]
      public bool ConfirmReporting
      {
        get => _confirmReporting;
        set
        {
          _confirmReporting = value;
          OnPropertyChanged(nameof(ConfirmReporting));
          OnPropertyChanged(nameof(CanBeValidate));
        }
      }

        /// <summary>
        /// Requires a current sheet with at least one topic and IsBusy false.
        /// </summary>
        public bool ActionIsPossible => CurrentGradeSheet != null && CurrentGradeSheet.GradeSheetAssessmentsTopics != null && CurrentGradeSheet.GradeSheetAssessmentsTopics.Count > 0 && !IsBusy;

        /// <summary>
        /// Raises the notification without calling the setter, so bindings read the sheet again and
        /// no second handler is attached to it.
        /// </summary>
        public void RefreshCurrentGradeSheet()
        {
            OnPropertyChanged("CurrentGradeSheet");
        }

        public bool IsAdministrator => false;
        public int SelectedCardIndex { get; set; }
        /// <summary>
        /// Indexes the current sheet's topic list. Returns null when that list is null; otherwise
        /// SelectedCardIndex must lie within the list.
        /// </summary>
        public GradeSheetAssessmentTopicViewModel SelectedCardTopic => this.CurrentGradeSheet.GradeSheetAssessmentsTopics?[SelectedCardIndex];
    }
}
