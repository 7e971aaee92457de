/*
 * Assessment variant of the course record. It adds the PTR code, its revision and the phases of
 * ATA task groups; Phases starts null.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AssessmentCourseTraineeTaskHttpModel : CourseTraineeTaskHttpModel
    {
        public string PTRCode { get; set; }
        public string PTRRevision { get; set; }
        public List<PhaseAssessmentHttpModel> Phases { get; set; }
    }
}
