using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// The airports (kept in the Airports file) and the row version of the last change.
    /// </summary>
    public class AirportsModel
    {
        /// <summary>
        /// Gets or sets the row version of the last change.
        /// </summary>
        public string LastRowVerStr { get; set; }

        /// <summary>
        /// Gets or sets the airports.
        /// </summary>
        public List<AirportInfo> Airports { get; set; }
    }

    /// <summary>
    /// An airport.
    /// </summary>
    public class AirportInfo
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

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
