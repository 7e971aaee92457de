/*
 * Plain data carrier for one flight entry. It holds the flight's identity, its route endpoints,
 * two separate pairs of start and end times, a set of independent status flags, grade-sheet
 * markers, a comment and an AppVersion string. It has no behavior, so whoever builds or reads it
 * decides how the flags combine.
 */
using System;

namespace TrainingByRalsaro.Models
{
    public class FlightInfoHttpModel : IVersionControl
    {
        public int FlightId { get; set; }
        public string Promo { get; set; }
        public string AirportFrom { get; set; }
        public string AirportTo { get; set; }
        public string Vias { get; set; }
        public string Eqp { get; set; }
        public DateTime DatetimeStart { get; set; }
        public DateTime DatetimeEnd { get; set; }
        /// <summary>
        /// The initial times are a separate pair from DatetimeStart and DatetimeEnd, so the two
        /// pairs can differ; nothing in this class copies one into the other.
        /// </summary>
        public DateTime InitialDatetimeStart { get; set; }
        public DateTime InitialDatetimeEnd { get; set; }
        public bool IsValidated { get; set; }

        public bool IsNoCursus { get; set; }

        public bool IsNoCursusWithTraineeMission { get; set; }
        public bool IsFlight { get; set; }
        public bool IsFlightCancelled { get; set; }
        public bool IsFlightPlanned { get; set; }
        public bool IsFlightStarted { get; set; }
        public bool IsFlightLanded { get; set; }
        public bool TraineeSubscription { get; set; }
        public bool HasGradeSheet { get; set; }
        public string GSIndicator { get; set; }
        public string AppVersion { get; set; }
        public string Comment { get; set; }
    }
}
