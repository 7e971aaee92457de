/*
 * Carries a trainee id with a crew string and an AppVersion.
 */
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models
{
    public class RegistrationHttpModel : IVersionControl
    {
        public int TraineeId { get; set; }
        public string Crew { get; set; }

        public string AppVersion { get; set; }
    }
}
