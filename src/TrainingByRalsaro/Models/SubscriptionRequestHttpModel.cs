/*
 * Request carrying a training center code, a login and a PIN.
 */
namespace TrainingByRalsaro.Models
{
    public class SubscriptionRequestHttpModel
    {
        public string TC { get; set; }
        public string Login { get; set; }
        public string PIN { get; set; }
    }
}
