namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A training centre as the subscription picker shows it.
    /// </summary>
    public class TrainingCenterLightViewModel
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }
}
