using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Messages RefreshPlanningGradeSheet / RefreshPlanningFHR: the sessions to refresh.
    /// </summary>
    public class SimplePlanningRefreshModel
    {
        /// <summary>
        /// Gets or sets the ids of the sessions.
        /// </summary>
        public List<int> ListSessionIds { get; set; }
    }
}
