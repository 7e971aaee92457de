/*
 * Trainee registration result holding a single IsOk flag.
 */
namespace TrainingByRalsaro.Models.TraineeRegistration
{
    public class TraineeRegistrationResult
    {
        public bool IsOk { get; set; }
    }
}
