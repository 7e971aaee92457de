/*
 * Holds the page state for one flight or simulator session: block times, a save state for each of
 * five parts, flight phase flags, the records and their entries, and the flags that enable the
 * page's buttons and switches. Setting DateTimeStart or DateTimeEnd also passes FlightTime, which
 * is recomputed on each read as end minus start. Each save-status setter also passes
 * HasPendingChanges, which is true when any of the five equals SavedLocally. CanAddEntryVisible is
 * computed from IsEditable, Validate, IsFlight, FhrSavedEntries and FlightTime, but none of their
 * setters passes its name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Flight (or simulator session) of a session: block times, save states and the flight hour record page state
    /// </summary>
    public class FlightViewModel : PageBaseViewModel
    {
        private DateTime _dateTimeStart;
        private DateTime _dateTimeEnd;
        private bool _isEditable;
        private bool _validate;
        private string _flightFHRComment;
        private ObservableCollection<FhrSavedEntryViewModel> _fhrSavedEntries;
        private FlightHourRecordViewModel _selectedFlightHourRecord;
        private PilotViewModel _selectedTrainee;
        private bool _displayMissionBlock;
        private bool _isAddEntryButtonEditable;
        private bool _isSaveEntryButtonEditable;
        private bool _areSwitchesEditable;
        private bool _singleOrMultiPilotSwitchToggle;
        private bool _isFlightPlanned;
        private bool _isFlightStarted;
        private bool _isFlightLanded;
        /// <summary>
        /// Each of the five save states starts at the enum's default value until set, and only the
        /// value SavedLocally counts toward HasPendingChanges.
        /// </summary>
        private Constants.FlightSaveStatus _blockOffSaveStatus;
        private Constants.FlightSaveStatus _blockOnSaveStatus;
        private Constants.FlightSaveStatus _physicalResourceSaveStatus;
        private Constants.FlightSaveStatus _flightHourRecordSaveStatus;
        private Constants.FlightSaveStatus _cancellationReasonSaveStatus;

        /// <summary>
        /// Ctor
        /// </summary>
        public FlightViewModel()
        {
            // Both collections are created here, so a new flight starts with empty lists rather
            // than null; the FhrSavedEntries setter still accepts null, which CanAddEntryVisible
            // tolerates.
            FlightHourRecords = new List<FlightHourRecordViewModel>();
            FhrSavedEntries = new ObservableCollection<FhrSavedEntryViewModel>();
        }

        public int Id { get; set; }
        public int SessionId { get; set; }
        public int SubscribedInstructorId { get; set; }
        public bool IsFlight { get; set; }
        public string RowVerStr { get; set; }
        public string PhysicalResourceCode { get; set; }
        public int? PhysicalResourceId { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Comment sent with the flight hour records when validating
        /// </summary>
        public string FlightFHRComment
        {
            get { return _flightFHRComment; }
            set
            {
                _flightFHRComment = value;
                OnPropertyChanged("FlightFHRComment");
            }
        }

        /// <summary>
        /// Block off (or start of the session)
        /// </summary>
        public DateTime DateTimeStart
        {
            get { return _dateTimeStart; }
            set
            {
                _dateTimeStart = value;
                OnPropertyChanged("DateTimeStart");
                // FlightTime has no field of its own, so each end of the span passes its name as
                // well. For example, a start of 10:00 and an end of 11:30 give 1:30, and an end
                // earlier than the start gives a negative span.
                OnPropertyChanged("FlightTime");
            }
        }

        /// <summary>
        /// Block on (or end of the session)
        /// </summary>
        public DateTime DateTimeEnd
        {
            get { return _dateTimeEnd; }
            set
            {
                _dateTimeEnd = value;
                OnPropertyChanged("DateTimeEnd");
                OnPropertyChanged("FlightTime");
            }
        }

        /// <summary>
        /// Duration between block off and block on
        /// </summary>
        public TimeSpan FlightTime => DateTimeEnd - DateTimeStart;

        /// <summary>
        /// These engine durations are plain nullable values and are not split from FlightTime here.
        /// </summary>
        public TimeSpan? SeDuration { get; set; }
        public TimeSpan? MeDuration { get; set; }

        /// <summary>
        /// Engine type of the equipment: true = multi engine, false = single engine, null = unknown
        /// </summary>
        public bool? SingleMultiEngine { get; set; }

        /// <summary>
        /// The flight hour record is validated
        /// </summary>
        public bool Validate
        {
            get { return _validate; }
            set
            {
                _validate = value;
                OnPropertyChanged("Validate");
            }
        }

        /// <summary>
        /// HasError is a plain flag that raises no notification when set.
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// The flight hour record can be modified
        /// </summary>
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        public Constants.FlightSaveStatus BlockOffSaveStatus
        {
            get { return _blockOffSaveStatus; }
            set
            {
                _blockOffSaveStatus = value;
                OnPropertyChanged("BlockOffSaveStatus");
                // HasPendingChanges is derived from all five states, so every save-status setter
                // passes its name. For example, BlockOffSaveStatus set to SavedLocally makes it
                // true whatever the other four hold.
                OnPropertyChanged("HasPendingChanges");
            }
        }

        public Constants.FlightSaveStatus BlockOnSaveStatus
        {
            get { return _blockOnSaveStatus; }
            set
            {
                _blockOnSaveStatus = value;
                OnPropertyChanged("BlockOnSaveStatus");
                OnPropertyChanged("HasPendingChanges");
            }
        }

        public Constants.FlightSaveStatus PhysicalResourceSaveStatus
        {
            get { return _physicalResourceSaveStatus; }
            set
            {
                _physicalResourceSaveStatus = value;
                OnPropertyChanged("PhysicalResourceSaveStatus");
                OnPropertyChanged("HasPendingChanges");
            }
        }

        public Constants.FlightSaveStatus FlightHourRecordSaveStatus
        {
            get { return _flightHourRecordSaveStatus; }
            set
            {
                _flightHourRecordSaveStatus = value;
                OnPropertyChanged("FlightHourRecordSaveStatus");
                OnPropertyChanged("HasPendingChanges");
            }
        }

        public Constants.FlightSaveStatus CancellationReasonSaveStatus
        {
            get { return _cancellationReasonSaveStatus; }
            set
            {
                _cancellationReasonSaveStatus = value;
                OnPropertyChanged("CancellationReasonSaveStatus");
                OnPropertyChanged("HasPendingChanges");
            }
        }

        /// <summary>
        /// Something is saved on the device only and waits to be sent to MyTeam
        /// </summary>
        public bool HasPendingChanges => BlockOffSaveStatus == Constants.FlightSaveStatus.SavedLocally
            || BlockOnSaveStatus == Constants.FlightSaveStatus.SavedLocally
            || PhysicalResourceSaveStatus == Constants.FlightSaveStatus.SavedLocally
            || FlightHourRecordSaveStatus == Constants.FlightSaveStatus.SavedLocally
            || CancellationReasonSaveStatus == Constants.FlightSaveStatus.SavedLocally;

        public bool IsFlightPlanned
        {
            get { return _isFlightPlanned; }
            set
            {
                _isFlightPlanned = value;
                OnPropertyChanged("IsFlightPlanned");
            }
        }

        public bool IsFlightStarted
        {
            get { return _isFlightStarted; }
            set
            {
                _isFlightStarted = value;
                OnPropertyChanged("IsFlightStarted");
            }
        }

        public bool IsFlightLanded
        {
            get { return _isFlightLanded; }
            set
            {
                _isFlightLanded = value;
                OnPropertyChanged("IsFlightLanded");
            }
        }

        /// <summary>
        /// The TimeEntry popup is opened for the block off (false: block on)
        /// </summary>
        public bool IsBlockOffSignal { get; set; }
        public string TimeEntryTitle { get; set; }
        public int? FlightCancellationReasonLabelId { get; set; }
        public DateTime? FlightCancellationDate { get; set; }

        /// <summary>
        /// FlightHourRecords is a List, so adding or removing records raises no collection change,
        /// unlike FhrSavedEntries.
        /// </summary>
        public List<FlightHourRecordViewModel> FlightHourRecords { get; set; }

        /// <summary>
        /// Entries (one per flight phase) shown in the flight hour record page
        /// </summary>
        public ObservableCollection<FhrSavedEntryViewModel> FhrSavedEntries
        {
            get { return _fhrSavedEntries; }
            set
            {
                _fhrSavedEntries = value;
                // Replacing the collection notifies bindings, and ObservableCollection reports its
                // own item changes, but neither notifies CanAddEntryVisible, so that value is
                // re-read only when a binding asks for it again.
                OnPropertyChanged("FhrSavedEntries");
            }
        }

        /// <summary>
        /// Record being entered or modified in the page
        /// </summary>
        public FlightHourRecordViewModel SelectedFlightHourRecord
        {
            get { return _selectedFlightHourRecord; }
            set
            {
                _selectedFlightHourRecord = value;
                OnPropertyChanged("SelectedFlightHourRecord");
            }
        }

        /// <summary>
        /// Pilot whose missions are shown
        /// </summary>
        public PilotViewModel SelectedTrainee
        {
            get { return _selectedTrainee; }
            set
            {
                _selectedTrainee = value;
                OnPropertyChanged("SelectedTrainee");
            }
        }

        public bool DisplayMissionBlock
        {
            get { return _displayMissionBlock; }
            set
            {
                _displayMissionBlock = value;
                OnPropertyChanged("DisplayMissionBlock");
            }
        }

        /// <summary>
        /// A new entry can be added: the record is editable, not validated and (for a flight) the entries do not yet cover the flight time
        /// </summary>
        public bool CanAddEntryVisible => IsEditable && !Validate
            && (!IsFlight || FhrSavedEntries == null || FhrSavedEntries.Sum(o => o.FlightTime.Ticks) < FlightTime.Ticks);

        /// <summary>
        /// Like the other button and switch flags below, this is set from outside and is not
        /// derived from IsEditable, Validate or CanAddEntryVisible, so it can disagree with them.
        /// </summary>
        public bool IsAddEntryButtonEditable
        {
            get { return _isAddEntryButtonEditable; }
            set
            {
                _isAddEntryButtonEditable = value;
                OnPropertyChanged("IsAddEntryButtonEditable");
            }
        }

        public bool IsSaveEntryButtonEditable
        {
            get { return _isSaveEntryButtonEditable; }
            set
            {
                _isSaveEntryButtonEditable = value;
                OnPropertyChanged("IsSaveEntryButtonEditable");
            }
        }

        public bool AreSwitchesEditable
        {
            get { return _areSwitchesEditable; }
            set
            {
                _areSwitchesEditable = value;
                OnPropertyChanged("AreSwitchesEditable");
            }
        }

        /// <summary>
        /// Multi pilot (true) or single pilot (false) entry
        /// </summary>
        public bool SingleOrMultiPilotSwitchToggle
        {
            get { return _singleOrMultiPilotSwitchToggle; }
            set
            {
                // The field is stored first so that a handler reading the toggle sees the new
                // choice.
                _singleOrMultiPilotSwitchToggle = value;
                OnPropertyChanged("SingleOrMultiPilotSwitchToggle");
            }
        }
    }
}
