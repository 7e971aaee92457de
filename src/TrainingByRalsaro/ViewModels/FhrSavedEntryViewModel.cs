/*
 * Represents one saved entry: its flight, session, trainee and instructor ids, pilot and role
 * details, and dates and flight time both as values and as preformatted strings. It also carries
 * selection and edit state for display.
 */
using System;
using TrainingByRalsaro.Common;

namespace TrainingByRalsaro.ViewModels
{
    public class FhrSavedEntryViewModel : PageBaseViewModel
    {
        public FhrSavedEntryViewModel()
        {
        }

        public int Id { get; set; }
        public int? FlightId { get; set; }
        public int? SessionId { get; set; }

        public int? TraineeId { get; set; }
        public int? InstructorId { get; set; }

        public PilotType PilotType { get; set; }

        public int? TraineeRoleId { get; set; }
        public string TraineeRoleCode { get; set; }
        public string Pilot { get; set; }
        public string Role { get; set; }

        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public TimeSpan FlightTime { get; set; }

        /// <summary>
        /// These strings are set on their own and are not derived here from FromDate, ToDate or
        /// FlightTime.
        /// </summary>
        public string FromStr { get; set; }
        public string ToStr { get; set; }
        public string FlightTimeStr { get; set; }

        private bool _IsSelected;
        /// <summary>
        /// Setting IsSelected raises Opacity, which gives 1 when selected and 0.45 otherwise.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("Opacity");
            }
        }

        public double Opacity
        {
            get
            {
                if (IsSelected)
                    return 1;
                else
                    return 0.45;
            }
        }

        private bool _IsEditable { get; set; }
        public bool IsEditable
        {
            get { return _IsEditable; }
            set
            {
                _IsEditable = value;
                OnPropertyChanged("IsEditable");

            }
        }
        public Guid? InternalParentGuid { get; set; }

    }

}
