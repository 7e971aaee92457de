/*
 * Holds low and high DateTime bounds for three windows: bookings, courses and sessions. Nothing
 * here checks that each low comes before its high.
 */
using System;

namespace TrainingByRalsaro.Models
{
    public class TimeframeModel
    {
        public DateTime TimeframeBookingHigh { get; set; }
        public DateTime TimeframeBookingLow { get; set; }
        public DateTime TimeframeCourseHigh { get; set; }
        public DateTime TimeframeCourseLow { get; set; }
        public DateTime TimeframeSessionHigh { get; set; }
        public DateTime TimeframeSessionLow { get; set; }

    }
}
