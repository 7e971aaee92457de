/*
 * Groups assessment tasks under one code and name, ordered among sibling groups by AtaOrder; Tasks
 * is null until assigned.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AtaAssessmentHttpModel : IVersionControl
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int AtaOrder { get; set; }
        public List<AssessmentTraineeTaskHttpModel> Tasks { get; set; }
        public string AppVersion { get; set; }
    }
}
