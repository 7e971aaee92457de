/*
 * PTR courses grouped under one TC code, forming the PTR branch of TraineeTasksResult.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class PtrResultHttpModel : IVersionControl
    {
        public string TC { get; set; }
        public List<PtrCourseTraineeTaskHttpModel> Courses { get; set; }
        public string AppVersion { get; set; }
    }
}
