/*
 * Groups assessment courses and the available States under one TC code; unlike its attendance and
 * PTR siblings, it has no AppVersion.
 */
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AssessmentResultHttpModel
    {
        public string TC { get; set; }
        public List<AssessmentCourseTraineeTaskHttpModel> Courses { get; set; }
        public List<EntityLightViewModel> States { get; set; }
    }
}
