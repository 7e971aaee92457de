/*
 * Trainee record for transfer: Id, Cust, FN, LN, nested additional registration info and an
 * AppVersion. The save model inherits all of it.
 */
namespace TrainingByRalsaro.Models.TraineeRegistration
{
    public class TraineeHttpModel : IVersionControl
    {
        public int Id { get; set; }
        public string Cust { get; set; }
        public string FN { get; set; }
        public string LN { get; set; }
        public TraineeRegistrationModel AdditionalInfo { get; set; }
        public string AppVersion { get; set; }
    }
}
