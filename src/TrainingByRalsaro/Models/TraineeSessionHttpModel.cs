/*
 * One trainee's place in a session: id, crew, role, an integer grade sheet status and whether the
 * seat is active.
 */
namespace TrainingByRalsaro.Models
{
    public class TraineeSessionHttpModel : IVersionControl
    {
        public int Id { get; set; }
        public string Crew { get; set; }
        public string Role { get; set; }
        public int GradeSheetStatus { get; set; }
        public bool IsSeatActive { get; set; }
        public string AppVersion { get; set; }
    }
}
