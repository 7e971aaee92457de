/*
 * A coded phase grouping assessment ATA groups. The constructor starts Atas as an empty list, so
 * callers can add groups without a null check.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class PhaseAssessmentHttpModel : IVersionControl
    {
        public PhaseAssessmentHttpModel()
        {
            Atas = new List<AtaAssessmentHttpModel>();
        }
        public List<AtaAssessmentHttpModel> Atas { get; set; }
        public string Code { get; set; }
        public string AppVersion { get; set; }
    }
}
