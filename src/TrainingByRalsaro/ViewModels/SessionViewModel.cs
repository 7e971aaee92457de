/*
 * Models one planning entry, either a ground session or a flight, in the shape serialized with
 * Newtonsoft.Json. Members marked JsonIgnore are derived or screen state and are not stored. The
 * inherited Title is recomputed by RefreshTitle whenever CourseType, TU, IsFlight, AirportFrom or
 * AirportTo is set, so it always follows the latest values. The two Refresh…PictoColor methods
 * read the grade sheets and flight hour record entries kept on the device and push status colours
 * into the session, its trainees and their missions. They must be called again after that local
 * data changes, since nothing here watches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models.GradeSheet;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A session (or a flight) of the planning. Kept in the Sessions file.
    /// </summary>
    public class SessionViewModel : PageBaseViewModel
    {
        private int _courseRealId;
        private string _courseType;
        private string _tu;
        private bool _isFlight;
        private bool _isFlightCancelled;
        private AirportViewModel _airportFrom;
        private AirportViewModel _airportTo;
        private AirportViewModel _selectedAirportFrom;
        private AirportViewModel _selectedAirportTo;
        private GradeSheetPictoColor _gradeSheetPictoColor;
        private FhrPictoColor _flightHourRecordPictoColor;
        private FlightViewModel _flight;
        private bool _isSelected;
        private bool _isVisible;
        private bool _isFirstSessiongroup;

        /// <summary>
        /// The lists start empty so that Pilots and the derived count and string properties can
        /// read them without a null check. IsSelected and IsVisible start true, so a new session is
        /// shown and not greyed out.
        /// </summary>
        public SessionViewModel()
        {
            Flight = new FlightViewModel();
            Instructors = new List<InstructorViewModel>();
            Trainees = new List<TraineeViewModel>();
            Customers = new List<string>();
            Equipments = new List<string>();
            Conflicts = new List<string>();
            Vias = new List<AirportViewModel>();
            IsSelected = true;
            IsVisible = true;
        }

        #region Keys
        /// <summary>
        /// "TC_id" of the session
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// SessionId keys the grade sheet lookup of a ground session and the local flight hour
        /// record entries of a non-flight. FlightId keys the local entries of a flight.
        /// </summary>
        public int SessionId { get; set; }
        public int FlightId { get; set; }

        /// <summary>
        /// "TC_id" of the course
        /// </summary>
        public string CourseId { get; set; }

        /// <summary>
        /// Id of the course in the training centre (taken from CourseId when not set)
        /// </summary>
        public int CourseRealId
        {
            get
            {
                // A zero backing value means the id was never set, so it is taken from the text
                // after the last underscore of CourseId. For example, "AB_C_42" gives 42, and a
                // non-numeric tail gives 0. The parse runs on each read and is not stored, so
                // setting 0 returns to this derived value.
                if (_courseRealId == 0 && !string.IsNullOrEmpty(CourseId) && CourseId.Contains("_"))
                {
                    int.TryParse(CourseId.Substring(CourseId.LastIndexOf('_') + 1), out int courseRealId);
                    return courseRealId;
                }
                return _courseRealId;
            }
            set { _courseRealId = value; }
        }

        public string TcCode { get; set; }
        public int SubscribedInstructorId { get; set; }
        #endregion

        #region Course
        public string CourseCode { get; set; }

        public string CourseType
        {
            get { return _courseType; }
            set
            {
                _courseType = value;
                OnPropertyChanged("CourseType");
                // The title falls back to CourseType when TU is empty, so it is rebuilt here.
                RefreshTitle();
            }
        }

        public string CourseTypeFamily { get; set; }
        public bool IsBooking { get; set; }
        public bool IsDigitalized { get; set; }
        public Enums.CourseProfile Profile { get; set; }

        /// <summary>
        /// The subscriber is a trainee of the session (no grade sheet access)
        /// </summary>
        public bool TraineeSubscription { get; set; }
        #endregion

        #region Time
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        [JsonIgnore]
        public DateTime FromDate => From.Date;

        /// <summary>
        /// Number of days between the start and the end
        /// </summary>
        public int DaysOffset { get; set; }

        /// <summary>
        /// Only a positive offset counts; 0 or less gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsDaysOffset => DaysOffset > 0;

        /// <summary>
        /// A value of 0 or 1 uses the singular form. For example, 1 gives "+1 day" and 3 gives "+3
        /// days".
        /// </summary>
        [JsonIgnore]
        public string DaysOffsetStr => DaysOffset > 1 ? $"+{DaysOffset} days" : $"+{DaysOffset} day";
        #endregion

        #region Content
        /// <summary>
        /// Teaching unit (with REM / SUP)
        /// </summary>
        public string TU
        {
            get { return _tu; }
            set
            {
                _tu = value;
                OnPropertyChanged("TU");
                // For a session, TU takes precedence over CourseType in the title.
                RefreshTitle();
            }
        }

        public string Location { get; set; }
        public string LocationStart { get; set; }
        public string LocationEnd { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// The flight's own comment counts only when IsFlight is true, and a null Flight is skipped
        /// through the null-conditional.
        /// </summary>
        [JsonIgnore]
        public bool IsComment => !string.IsNullOrEmpty(Comment) || (IsFlight && !string.IsNullOrEmpty(Flight?.Comment));

        public string Promo { get; set; }
        public bool IsRemedial { get; set; }
        public bool IsSUP { get; set; }
        public string EquipmentConfCode { get; set; }
        public string EquipmentConfAcModel { get; set; }
        public string EquipmentConfEngineModel { get; set; }
        public string SystemUnitCode { get; set; }
        public List<string> Equipments { get; set; }

        /// <summary>
        /// The equipments, or for a flight the aircraft chosen since
        /// </summary>
        [JsonIgnore]
        public string EquipmentsStr
        {
            get
            {
                // For a flight with a physical resource code, that code replaces the whole
                // Equipments list. HasEquipment can therefore be true on a flight with no
                // equipment listed.
                if (IsFlight && !string.IsNullOrEmpty(Flight?.PhysicalResourceCode))
                    return Flight.PhysicalResourceCode;
                return Equipments == null ? "" : string.Join(", ", Equipments);
            }
        }

        [JsonIgnore]
        public bool HasEquipment => !string.IsNullOrEmpty(EquipmentsStr);

        /// <summary>
        /// true multi-engine, false single-engine, null unknown or mixed
        /// </summary>
        public bool? SingleMultiEngine { get; set; }
        #endregion

        #region People
        public List<InstructorViewModel> Instructors { get; set; }
        /// <summary>
        /// Pilots requires both Trainees and Instructors to be non-null. Its Where predicate
        /// ignores each instructor and tests only IsFlightNoCursus, so all instructors or none are
        /// appended after the trainees.
        /// </summary>
        public List<TraineeViewModel> Trainees { get; set; }

        /// <summary>
        /// The pilots: the trainees, then on a flight without a course the instructors
        /// </summary>
        [JsonIgnore]
        public List<PilotViewModel> Pilots => Trainees.Cast<PilotViewModel>().Concat(Instructors.Where(o => IsFlightNoCursus)).ToList();

        [JsonIgnore]
        public bool HasTrainees => Trainees != null && Trainees.Count > 0;

        /// <summary>
        /// The instructor filling the flight hour record
        /// </summary>
        [JsonIgnore]
        public InstructorViewModel CurrentInstructor { get; set; }

        public List<string> Customers { get; set; }

        [JsonIgnore]
        public bool HasCustomers => Customers != null && Customers.Count > 0;

        /// <summary>
        /// These two split HasCustomers: a count of 1 sets only HasOneCustomer, 2 or more sets only
        /// HasMultiCustomers, and a null or empty list sets neither.
        /// </summary>
        [JsonIgnore]
        public bool HasOneCustomer => Customers != null && Customers.Count == 1;

        [JsonIgnore]
        public bool HasMultiCustomers => Customers != null && Customers.Count > 1;

        [JsonIgnore]
        public string CustomersStr => Customers == null ? "" : string.Join(", ", Customers);

        /// <summary>
        /// Code of the main instructor
        /// </summary>
        public string InstructorCode { get; set; }

        [JsonIgnore]
        public bool HasInstructorsMain => !string.IsNullOrEmpty(InstructorCode);

        public int InstructorNumber { get; set; }
        public int TraineeNumber { get; set; }
        public bool HasInactiveSeats { get; set; }
        #endregion

        #region Flags
        public bool HasGradeSheet { get; set; }
        public bool HasFlightHourRecord { get; set; }
        public bool IsConflict { get; set; }
        public List<string> Conflicts { get; set; }

        public bool IsFlight
        {
            get { return _isFlight; }
            set
            {
                _isFlight = value;
                OnPropertyChanged("IsFlight");
                // Switching between flight and session changes which title rule applies.
                RefreshTitle();
            }
        }

        /// <summary>
        /// Pilots reads this flag, but setting it raises no notification, so it should be set
        /// before Pilots is bound or read.
        /// </summary>
        public bool IsFlightNoCursus { get; set; }
        public bool IsFlightNoCursusWithTraineeMission { get; set; }

        public bool IsFlightCancelled
        {
            get { return _isFlightCancelled; }
            set
            {
                _isFlightCancelled = value;
                OnPropertyChanged("IsFlightCancelled");
                // Decoration is derived from this flag, so the strikethrough binding is refreshed
                // here.
                OnPropertyChanged("Decoration");
            }
        }
        #endregion

        #region Flight
        public FlightViewModel Flight
        {
            get { return _flight; }
            set
            {
                _flight = value;
                OnPropertyChanged("Flight");
            }
        }

        public AirportViewModel AirportFrom
        {
            get { return _airportFrom; }
            set
            {
                _airportFrom = value;
                OnPropertyChanged("AirportFrom");
                // The flight title needs both airports and stays "Flight" until both are set.
                RefreshTitle();
            }
        }

        public AirportViewModel AirportTo
        {
            get { return _airportTo; }
            set
            {
                _airportTo = value;
                OnPropertyChanged("AirportTo");
                RefreshTitle();
            }
        }

        /// <summary>
        /// The selected airports are kept apart from AirportFrom and AirportTo and do not affect
        /// the title.
        /// </summary>
        public AirportViewModel SelectedAirportFrom
        {
            get { return _selectedAirportFrom; }
            set
            {
                _selectedAirportFrom = value;
                OnPropertyChanged("SelectedAirportFrom");
            }
        }

        public AirportViewModel SelectedAirportTo
        {
            get { return _selectedAirportTo; }
            set
            {
                _selectedAirportTo = value;
                OnPropertyChanged("SelectedAirportTo");
            }
        }

        public List<AirportViewModel> Vias { get; set; }
        #endregion

        #region Pictos
        public GradeSheetPictoColor GradeSheetPictoColor
        {
            get { return _gradeSheetPictoColor; }
            set
            {
                _gradeSheetPictoColor = value;
                OnPropertyChanged("GradeSheetPictoColor");
            }
        }

        public FhrPictoColor FlightHourRecordPictoColor
        {
            get { return _flightHourRecordPictoColor; }
            set
            {
                _flightHourRecordPictoColor = value;
                OnPropertyChanged("FlightHourRecordPictoColor");
            }
        }

        /// <summary>
        /// Sets the grade sheet pictos of the session, its trainees and their missions from the grade sheets kept on the device
        /// </summary>
        public void RefreshGradeSheetPictoColor()
        {
            // Without a grade sheet the method returns at once and leaves every picto as it was,
            // including colours set earlier.
            if (!HasGradeSheet)
                return;

            // The local grade sheet data is read once here and shared by every lookup in the loop.
            GradeSheetHttpModel gradeSheets = GradeSheetHelper.GetGradeSheetLocalData();
            List<Color> traineeColors = new List<Color>();

            foreach (TraineeViewModel trainee in Trainees)
            {
                // The trainee's current colour, or Normal if it has none, is the fallback when no
                // local grade sheet matches.
                Color traineeColor = trainee.GradeSheetPictoColor?.Color ?? ColorHelper.Normal;

                // On a flight, each mission carries its own session id, so grade sheets are looked
                // up per mission rather than by the flight's SessionId.
                if (IsFlight && trainee.Missions != null && trainee.Missions.Count > 0)
                {
                    List<Color> missionColors = new List<Color>();
                    // Only missions with a grade sheet are coloured; the others keep their picto
                    // as it is.
                    foreach (FlightMissionViewModel mission in trainee.Missions.Where(o => o.HasGradeSheet))
                    {
                        Color missionColor = GetGradeSheetColor(gradeSheets, mission.SessionId, trainee.Id, mission.GradeSheetPictoColor?.Color ?? ColorHelper.Normal);
                        // The picto object is created on first use and afterwards only its Color
                        // is set, so bindings to an existing picto see a Color change.
                        if (mission.GradeSheetPictoColor == null)
                            mission.GradeSheetPictoColor = new GradeSheetTraineePictoColor();
                        mission.GradeSheetPictoColor.Color = missionColor;
                        missionColors.Add(missionColor);
                    }
                    // If no mission has a grade sheet, the trainee keeps its fallback colour and
                    // is not looked up by SessionId.
                    if (missionColors.Count > 0)
                        traineeColor = GetGlobalColor(missionColors);
                }
                else
                {
                    // A ground session, or a flight trainee without missions, is looked up with
                    // the session's own SessionId.
                    traineeColor = GetGradeSheetColor(gradeSheets, SessionId, trainee.Id, traineeColor);
                }

                if (trainee.GradeSheetPictoColor == null)
                    trainee.GradeSheetPictoColor = new GradeSheetTraineePictoColor();
                trainee.GradeSheetPictoColor.Color = traineeColor;
                traineeColors.Add(traineeColor);
            }

            // With no trainees, the session picto is left untouched. This also keeps
            // GetGlobalColor from receiving an empty list, where the All test would return
            // StatusOK.
            if (traineeColors.Count > 0)
            {
                if (GradeSheetPictoColor == null)
                    GradeSheetPictoColor = new GradeSheetPictoColor();
                GradeSheetPictoColor.Color = GetGlobalColor(traineeColors);
            }
        }

        /// <summary>
        /// Sets the flight hour record picto from the flight state and the entries kept on the device
        /// </summary>
        public void RefreshFlightHourRecordPictoColor()
        {
            // The picto object is created on the first call, so later calls only change its Color.
            if (FlightHourRecordPictoColor == null)
                FlightHourRecordPictoColor = new FhrPictoColor();

            // The checks run from strongest to weakest. A flight error gives StatusKO, and a
            // flight saved in the database gives StatusOK. Only after that is local data read: any
            // saved entry for this flight or session, or a flight saved locally, gives Orange.
            // Otherwise the colour stays Normal.
            Color color = ColorHelper.Normal;
            if (Flight != null && Flight.HasError)
            {
                color = ColorHelper.StatusKO;
            }
            else if (Flight != null && Flight.FlightHourRecordSaveStatus == Constants.FlightSaveStatus.SavedInDatabase)
            {
                color = ColorHelper.StatusOK;
            }
            else
            {
                List<FhrSavedEntryViewModel> fhrEntries = FlightHourRecordHelper.GetFHRSavedEntriesLocalData();
                // Entries are matched by FlightId for a flight and by SessionId otherwise, and a
                // null list counts as having no entries.
                bool hasEntries = fhrEntries != null && fhrEntries.Any(o => IsFlight ? o.FlightId == FlightId : o.SessionId == SessionId);
                // With a null Flight, only the local entries can make the picto Orange.
                if (hasEntries || (Flight != null && Flight.FlightHourRecordSaveStatus == Constants.FlightSaveStatus.SavedLocally))
                    color = ColorHelper.Orange;
            }

            FlightHourRecordPictoColor.Color = color;
        }

        private static Color GetGradeSheetColor(GradeSheetHttpModel gradeSheets, int sessionId, int traineeId, Color currentColor)
        {
            // If several local entries match the session and trainee, the last one in the list is
            // used. Null data or no match returns currentColor unchanged.
            GradeSheetInformation gradeSheet = gradeSheets?.GradeSheets?.LastOrDefault(o => o.SessionId == sessionId && o.TraineeId == traineeId);
            if (gradeSheet == null)
                return currentColor;
            // The order of the checks sets their priority: an error outranks validation, and
            // validation outranks the pending flags. A validated sheet that also has pending
            // changes therefore shows StatusOK.
            if (gradeSheet.HasError)
                return ColorHelper.StatusKO;
            if (gradeSheet.IsValidated)
                return ColorHelper.StatusOK;
            if (gradeSheet.Validate || gradeSheet.HasPendingChanges || gradeSheet.SaveWithoutValidation)
                return ColorHelper.Orange;
            return ColorHelper.Normal;
        }

        /// <summary>
        /// Any StatusKO gives StatusKO, all StatusOK gives StatusOK, all Normal gives Normal, and
        /// any other mix gives Orange. For example, StatusOK with Normal gives Orange, while two
        /// StatusOK give StatusOK. Callers pass a non-empty list only.
        /// </summary>
        private static Color GetGlobalColor(List<Color> colors)
        {
            if (colors.Any(o => o == ColorHelper.StatusKO))
                return ColorHelper.StatusKO;
            if (colors.All(o => o == ColorHelper.StatusOK))
                return ColorHelper.StatusOK;
            if (colors.All(o => o == ColorHelper.Normal))
                return ColorHelper.Normal;
            return ColorHelper.Orange;
        }
        #endregion

        #region UI
        /// <summary>
        /// Highlighted in the planning: true unless another session is the selected one
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                // BackColor reads IsSelected, so its binding is refreshed here.
                OnPropertyChanged("BackColor");
            }
        }

        /// <summary>
        /// Shown by the planning filters
        /// </summary>
        [JsonIgnore]
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// First session of its day in the planning: shows the day header
        /// </summary>
        [JsonIgnore]
        public bool IsFirstSessiongroup
        {
            get { return _isFirstSessiongroup; }
            set
            {
                _isFirstSessiongroup = value;
                OnPropertyChanged("IsFirstSessiongroup");
            }
        }

        /// <summary>
        /// Colour of the hours block
        /// </summary>
        [JsonIgnore]
        public Color BackColor
        {
            get
            {
                // An unselected session or a booking is grey whatever its type. Otherwise a flight
                // is StrongBlue and a session is Normal.
                if (!IsSelected)
                    return ColorHelper.MediumGray;
                if (IsBooking)
                    return ColorHelper.MediumGray;
                return IsFlight ? ColorHelper.StrongBlue : ColorHelper.Normal;
            }
        }

        [JsonIgnore]
        public TextDecorations Decoration => IsFlightCancelled ? TextDecorations.Strikethrough : TextDecorations.None;

        /// <summary>
        /// Rebuilds Title from the current values on every call, so the order in which the setters
        /// run does not matter. A flight with both airports gives "Flight" followed by their codes,
        /// and a flight missing either gives "Flight". A session uses TU, or CourseType when TU is
        /// null or empty.
        /// </summary>
        private void RefreshTitle()
        {
            if (IsFlight)
                Title = AirportFrom != null && AirportTo != null ? $"Flight {AirportFrom.Code} > {AirportTo.Code}" : "Flight";
            else
                Title = string.IsNullOrEmpty(TU) ? CourseType : TU;
        }
        #endregion
    }
}
