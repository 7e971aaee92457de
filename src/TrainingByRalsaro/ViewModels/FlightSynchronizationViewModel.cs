using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A flight or simulator session waiting to be sent to MyTeam (its own change notification: Title is computed here)
    /// </summary>
    public class FlightSynchronizationViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isBusy;
        private List<string> _equipments = new List<string>();

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public int FlightId { get; set; }
        public int SessionId { get; set; }
        public bool IsFlight { get; set; }
        public string CourseCode { get; set; }
        public string CourseTypeFamilyCode { get; set; }
        public string TeachingUnitCode { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public List<TraineeViewModel> Trainees { get; set; }
        public List<InstructorViewModel> Instructors { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Equipments of the flight or session
        /// </summary>
        public List<string> Equipments
        {
            get { return _equipments; }
            set { _equipments = value ?? new List<string>(); }
        }

        /// <summary>
        /// Flight: its equipment; simulator session: its teaching unit
        /// </summary>
        public string Title => IsFlight ? "Flight " + string.Join(", ", Equipments) : TeachingUnitCode;

        /// <summary>
        /// Course code and course type family
        /// </summary>
        public string Code => CourseCode + (string.IsNullOrEmpty(CourseTypeFamilyCode) ? "" : " (" + CourseTypeFamilyCode + ")");

        /// <summary>
        /// Label before the dates
        /// </summary>
        public string SpanSession => IsFlight ? "Flight: " : "Session: ";

        /// <summary>
        /// The details (message) are shown
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// The flight is being sent
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
