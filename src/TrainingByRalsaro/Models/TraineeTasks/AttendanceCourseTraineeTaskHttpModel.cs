/*
 * Attendance variant of the course record, adding per-day entries and an integer Kpi.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AttendanceCourseTraineeTaskHttpModel : CourseTraineeTaskHttpModel
    {
        public List<AttendanceTraineeTaskHttpModel> Days { get; set; }
        public int Kpi { get; set; }
    }
}
