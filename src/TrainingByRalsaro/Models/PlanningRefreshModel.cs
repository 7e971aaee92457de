using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Message PlanningLoaded: the sessions to show.
    /// </summary>
    public class PlanningRefreshModel
    {
        /// <summary>
        /// Gets or sets the sessions.
        /// </summary>
        public List<SessionViewModel> ListSessions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the planning screen is shown.
        /// </summary>
        public bool IsRedirectPlanningScreen { get; set; }

        /// <summary>
        /// Gets or sets the course the planning is filtered on.
        /// </summary>
        public CourseViewModel SelectedCourse { get; set; }
    }
}
