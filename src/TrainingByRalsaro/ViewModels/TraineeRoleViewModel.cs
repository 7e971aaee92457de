/*
 * Holds a trainee role record: a numeric id, role text and an optional multi-role flag.
 */
namespace TrainingByRalsaro.ViewModels
{
    public class TraineeRoleViewModel : PageBaseViewModel
    {
        public int Id { get; set; }
        public string Role { get; set; }
        public bool? IsRoleMulti { get; set; }

        public TraineeRoleViewModel()
        {
        }
    }
}
