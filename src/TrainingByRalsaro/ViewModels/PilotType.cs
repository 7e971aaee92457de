namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Kind of pilot on a flight or a session
    /// </summary>
    public enum PilotType
    {
        Trainee,
        Instructor
    }
}
