/*
 * PTR variant of the course record, adding the PTR code, its revision and the phases; Phases
 * starts null.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class PtrCourseTraineeTaskHttpModel : CourseTraineeTaskHttpModel
    {
        public string PTRCode { get; set; }
        public string PTRRevision { get; set; }
        public List<PhasePtrHttpModel> Phases { get; set; }
    }
}
