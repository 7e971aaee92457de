namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// A model that carries the version of the app that sends it.
    /// </summary>
    public interface IVersionControl
    {
        /// <summary>
        /// Gets or sets the app version.
        /// </summary>
        string AppVersion { get; set; }
    }
}
