using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Global info request: the company and the versions of the sites already known.
    /// </summary>
    public class GlobalInfoRequestHttpModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalInfoRequestHttpModel"/> class.
        /// </summary>
        public GlobalInfoRequestHttpModel()
        {
            SiteVersions = new List<SiteVersionHttpModel>();
        }

        /// <summary>
        /// Gets or sets the company code.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the versions of the sites known locally.
        /// </summary>
        public List<SiteVersionHttpModel> SiteVersions { get; set; }
    }
}
