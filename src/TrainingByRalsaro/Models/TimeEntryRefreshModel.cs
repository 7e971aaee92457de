using System;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Time or date validated in the TimeEntry popup, sent on RefreshTimePicker
    /// </summary>
    public class TimeEntryRefreshModel
    {
        public TimeSpan ValidatedTime { get; set; }
        public DateTime ValidatedDate { get; set; }
        public Constants.FlightTimePicker TimePickerType { get; set; }
    }
}
