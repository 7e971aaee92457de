/*
 * Base course record shared by the assessment, attendance and PTR variants. It holds a code, a
 * type, a seat and a From/To range, and each date is paired with its own string field.
 */
using System;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class CourseTraineeTaskHttpModel : IVersionControl
    {
        public string Code { get; set; }
        public string CourseType { get; set; }
        public DateTime From { get; set; }
        public string FromStr { get; set; }
        public int Id { get; set; }
        public int SeatId { get; set; }
        public DateTime To { get; set; }
        public string ToStr { get; set; }
        public string AppVersion { get; set; }
    }
}
