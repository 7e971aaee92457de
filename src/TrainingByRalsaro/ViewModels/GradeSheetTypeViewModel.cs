/*
 * Describes one grade sheet type with its flags, version and the assessment topics it contains.
 * Topics starts as an empty list so it can be filled without a null check.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.ViewModels
{
    public class GradeSheetTypeViewModel
    {
        public GradeSheetTypeViewModel()
        {
            Topics = new List<GradeSheetAssessmentTopicViewModel>();
        }

        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public bool IsGradeSheetTraining { get; set; }
        public bool IsGradeSheetCheck { get; set; }
        public bool IsNO { get; set; }
        public bool IsNA { get; set; }
        public List<GradeSheetAssessmentTopicViewModel> Topics { get; set; }

        public int Version { get; set; }
    }
}
