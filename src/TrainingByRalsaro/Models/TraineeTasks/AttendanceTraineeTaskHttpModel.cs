/*
 * Attendance for one day: practical and theoretical hours missed and recovered, stored as doubles,
 * with optional sign and remedial dates.
 */
using System;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AttendanceTraineeTaskHttpModel : IVersionControl
    {
        public double RecoveryPract { get; set; }
        public double RecoveryTheo { get; set; }
        public DateTime Day { get; set; }
        public string DayStr { get; set; }
        public int Id { get; set; }
        public double MissingHoursPract { get; set; }
        public double MissingHoursTheo { get; set; }
        /// <summary>
        /// Null means no date was recorded; the Str companions are separate fields that must be
        /// filled on their own.
        /// </summary>
        public DateTime? SignedOn { get; set; }
        public string SignedOnStr { get; set; }
        public DateTime? RemedialOn { get; set; }
        public string RemedialOnStr { get; set; }
        public string AppVersion { get; set; }
    }
}
