/*
 * Attendance courses grouped under one TC code, forming the attendance branch of
 * TraineeTasksResult.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AttendanceResultHttpModel : IVersionControl
    {
        public string TC { get; set; }
        public List<AttendanceCourseTraineeTaskHttpModel> Courses { get; set; }
        public string AppVersion { get; set; }
    }
}
