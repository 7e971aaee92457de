namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// An aircraft type of an equipment.
    /// </summary>
    public class AircraftTypeHttpModel : IVersionControl
    {
        public string Code { get; set; }

        /// <summary>
        /// true for a multi-engine aircraft
        /// </summary>
        public bool? SingleMultiEngine { get; set; }
        public string AppVersion { get; set; }
    }
}
