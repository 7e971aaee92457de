/*
 * Holds one flight hour record: the pilots and roles it links, its route, the start and end of its
 * phase, day and night counts of take-offs, landings and approaches, its durations and its
 * missions. Only the two phase times, the night, cross-country and IFR durations, and IsEditable
 * notify when set. The three duration setters also pass the name of their Str companion, which is
 * rebuilt on every read from the duration through AbInitioHelper.ConvertTimeSpanToString. Nothing
 * here checks that DatetimeEnd follows DatetimeStart or ties the durations to those times.
 */
using System;
using System.Collections.Generic;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Flight hour record of one pilot (trainee or instructor) for one entry of a flight or simulator session.
    /// Also stored as such in the local FHRs file.
    /// </summary>
    public class FlightHourRecordViewModel : PageBaseViewModel
    {
        /// <summary>
        /// Only these six properties keep a field here and call OnPropertyChanged on set; every
        /// other property is an auto-property whose changes raise nothing, so bound views do not
        /// refresh when they are assigned.
        /// </summary>
        private DateTime _datetimeStart;
        private DateTime _datetimeEnd;
        /// <summary>
        /// A null duration means no value was entered; it is passed as null to
        /// ConvertTimeSpanToString whenever the matching Str text is read.
        /// </summary>
        private TimeSpan? _nightDuration;
        private TimeSpan? _xcountryDuration;
        private TimeSpan? _ifrDuration;
        private bool _isEditable;

        /// <summary>
        /// Ctor
        /// </summary>
        public FlightHourRecordViewModel()
        {
        }

        public int Id { get; set; }
        public int? FlightId { get; set; }
        public int? PhysicalResourceId { get; set; }
        /// <summary>
        /// The trainee id and role are nullable while InstructorId and InstructorRoleId are plain
        /// ints, so a record with no instructor assigned reads 0 rather than null.
        /// </summary>
        public int? TraineeId { get; set; }
        public int InstructorId { get; set; }
        public int? TraineeRoleId { get; set; }
        public string TraineeRoleCode { get; set; }
        public int InstructorRoleId { get; set; }
        public string InstructorRoleCode { get; set; }
        public Guid? InternalGuid { get; set; }
        public Guid? InternalParentGuid { get; set; }
        public string RowVerStr { get; set; }

        public string LocationStart { get; set; }
        public string LocationEnd { get; set; }
        public int? AirportFromId { get; set; }
        public int? AirportToId { get; set; }

        /// <summary>
        /// Start of the flight phase
        /// </summary>
        public DateTime DatetimeStart
        {
            get { return _datetimeStart; }
            set
            {
                // The field is stored before OnPropertyChanged is called so that a handler reading
                // DatetimeStart gets the new value; no check keeps it earlier than DatetimeEnd.
                _datetimeStart = value;
                OnPropertyChanged("DatetimeStart");
            }
        }

        /// <summary>
        /// End of the flight phase
        /// </summary>
        public DateTime DatetimeEnd
        {
            get { return _datetimeEnd; }
            set
            {
                _datetimeEnd = value;
                OnPropertyChanged("DatetimeEnd");
            }
        }

        /// <summary>
        /// Nullable counts keep a blank entry apart from an entered zero; each manoeuvre has a
        /// separate day counter and night counter.
        /// </summary>
        public int? NumberOfTakeOffDay { get; set; }
        public int? NumberOfTakeOffNight { get; set; }
        public int? NumberOfLandingDay { get; set; }
        public int? NumberOfLandingNight { get; set; }
        public int? NumberOfApproach2dDay { get; set; }
        public int? NumberOfApproach2dNight { get; set; }
        public int? NumberOfApproach3dDay { get; set; }
        public int? NumberOfApproach3dNight { get; set; }
        public int? NumberOfApproachCatIIDay { get; set; }
        public int? NumberOfApproachCatIINight { get; set; }
        public int? NumberOfApproachCatIIIDay { get; set; }
        public int? NumberOfApproachCatIIINight { get; set; }

        /// <summary>
        /// Night duration
        /// </summary>
        public TimeSpan? NightDuration
        {
            get { return _nightDuration; }
            set
            {
                _nightDuration = value;
                OnPropertyChanged("NightDuration");
                // NightDurationStr has no field or setter and is rebuilt on every read, so its
                // name is passed here too; without this line the hh:mm button would keep showing
                // the old duration.
                OnPropertyChanged("NightDurationStr");
            }
        }

        /// <summary>
        /// X-country duration
        /// </summary>
        public TimeSpan? XcountryDuration
        {
            get { return _xcountryDuration; }
            set
            {
                _xcountryDuration = value;
                OnPropertyChanged("XcountryDuration");
                OnPropertyChanged("XcountryDurationStr");
            }
        }

        /// <summary>
        /// Ifr duration
        /// </summary>
        public TimeSpan? IfrDuration
        {
            get { return _ifrDuration; }
            set
            {
                _ifrDuration = value;
                OnPropertyChanged("IfrDuration");
                OnPropertyChanged("IfrDurationStr");
            }
        }

        /// <summary>
        /// Night duration as "hh:mm" (text of the time button)
        /// </summary>
        public string NightDurationStr => AbInitioHelper.ConvertTimeSpanToString(NightDuration);

        /// <summary>
        /// X-country duration as "hh:mm" (text of the time button)
        /// </summary>
        public string XcountryDurationStr => AbInitioHelper.ConvertTimeSpanToString(XcountryDuration);

        /// <summary>
        /// Ifr duration as "hh:mm" (text of the time button)
        /// </summary>
        public string IfrDurationStr => AbInitioHelper.ConvertTimeSpanToString(IfrDuration);

        public TimeSpan? SeDuration { get; set; }
        public TimeSpan? MeDuration { get; set; }
        public TimeSpan? PfDuration { get; set; }
        public TimeSpan? PmDuration { get; set; }
        public TimeSpan? FFSSessionDuration { get; set; }
        /// <summary>
        /// Unlike the other durations this one cannot be null and reads TimeSpan.Zero until set;
        /// nothing here derives it from DatetimeStart and DatetimeEnd.
        /// </summary>
        public TimeSpan TotalFlightDuration { get; set; }

        public bool? IsInstructorPilot { get; set; }
        public string PicName { get; set; }
        public string Comment { get; set; }
        public bool IsModified { get; set; }
        public bool ToBeDeleted { get; set; }

        /// <summary>
        /// Fields of the record can be modified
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

        /// <summary>
        /// The empty constructor creates no list, so Missions stays null until a caller assigns
        /// one.
        /// </summary>
        public List<FlightMissionViewModel> Missions { get; set; }

        public int SessionIdEntry { get; set; }
    }
}
