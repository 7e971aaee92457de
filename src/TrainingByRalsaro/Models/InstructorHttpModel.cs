/*
 * A plain data holder for one instructor, with the AppVersion that IVersionControl requires.
 */
namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// An instructor of a training centre.
    /// </summary>
    public class InstructorHttpModel : IVersionControl
    {
        public int InstructorId { get; set; }
        public string Code { get; set; }
        public string FN { get; set; }
        public string LN { get; set; }
        public string Phone { get; set; }
        public string Mail { get; set; }
        public string AppVersion { get; set; }
    }
}
