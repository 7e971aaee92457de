/*
 * Adds a course id and a TcCode to the inherited trainee record.
 */
namespace TrainingByRalsaro.Models.TraineeRegistration
{
    public class TraineeRegistrationSaveModel : TraineeHttpModel
    {
        public int CourseId { get; set; }
        public string TcCode { get; set; }
    }
}
