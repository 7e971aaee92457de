using System.Collections.Generic;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A course of my tasks, holding its groups of tasks.
    /// </summary>
    public class CourseTaskViewModel : OpenCloseViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CourseTaskViewModel"/> class.
        /// </summary>
        public CourseTaskViewModel()
        {
            ListGroupTasks = new List<GroupTaskViewModel>();
        }

        /// <summary>
        /// Gets or sets the course id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the seat id.
        /// </summary>
        public int SeatId { get; set; }

        /// <summary>
        /// Gets or sets the course code.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the KPI.
        /// </summary>
        public string KPI { get; set; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the groups of tasks.
        /// </summary>
        public List<GroupTaskViewModel> ListGroupTasks { get; set; }
    }
}
