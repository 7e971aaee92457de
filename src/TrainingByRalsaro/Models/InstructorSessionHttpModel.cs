namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// An instructor of a session and his role on it.
    /// </summary>
    public class InstructorSessionHttpModel : IVersionControl
    {
        public string Code { get; set; }
        public string Role { get; set; }
        public string AppVersion { get; set; }
    }
}
