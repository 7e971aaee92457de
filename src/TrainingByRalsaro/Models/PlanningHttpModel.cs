/*
 * Carries the planning answer. TCs is created empty in the constructor, so callers can add to it
 * without a null check. The rest are the low and high dates of the booking, course and session
 * time frames, and three flags.
 */
using System;
using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Answer of GetPlanning: the training centres with their courses, sessions and people, and the time frames.
    /// </summary>
    public class PlanningHttpModel : IVersionControl
    {
        public PlanningHttpModel()
        {
            TCs = new List<TrainingCenterHttpModel>();
        }

        public List<TrainingCenterHttpModel> TCs { get; set; }
        /// <summary>
        /// Each time frame is a Low/High pair of non-nullable dates, so an unset bound reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime TimeframeBookingHigh { get; set; }
        public DateTime TimeframeBookingLow { get; set; }
        public DateTime TimeframeCourseHigh { get; set; }
        public DateTime TimeframeCourseLow { get; set; }
        public DateTime TimeframeSessionHigh { get; set; }
        public DateTime TimeframeSessionLow { get; set; }
        public bool HasTask { get; set; }
        public bool HasAttendance { get; set; }
        public bool HasAssessment { get; set; }
        public string AppVersion { get; set; }
    }
}
