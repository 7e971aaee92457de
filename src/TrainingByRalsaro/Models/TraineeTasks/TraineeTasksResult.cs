/*
 * Top of the to-do tree, with separate lists of assessment, attendance and PTR results, each kept
 * per training center.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class TraineeTasksResult
    {
        public List<AssessmentResultHttpModel> Assessment { get; set; }
        public List<AttendanceResultHttpModel> Attendance { get; set; }
        public List<PtrResultHttpModel> Ptr { get; set; }
    }
}
