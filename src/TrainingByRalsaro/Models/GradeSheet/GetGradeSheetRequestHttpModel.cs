/*
 * Request for grade sheets, made of a training center code, an instructor id and a list of
 * sessions identified only by Id; Session stays null until assigned.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.GradeSheet
{
    public class GetGradeSheetRequestHttpModel
    {
        public string TrainingCenterCode { get; set; }
        public int InstructorId { get; set; }
        public List<SessionGradeSheetRequestHttpModel> Session { get; set; }
    }

    public class SessionGradeSheetRequestHttpModel
    {
        public int Id { get; set; }
    }
}
