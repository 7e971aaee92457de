namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Airports request: the row version already known (null for all airports).
    /// </summary>
    public class GetAirportsRequestHttpModel
    {
        /// <summary>
        /// Gets or sets the row version of the airports known locally.
        /// </summary>
        public string LastRowVerStr { get; set; }
    }
}
