using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A course of my tasks, holding its groups of tasks.
    /// </summary>
    public class CourseTaskViewModel : PageBaseViewModel
    {
        private bool _isVisible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CourseTaskViewModel"/> class.
        /// </summary>
        public CourseTaskViewModel()
        {
            ListGroupTasks = new List<GroupTaskViewModel>();
            OpenCloseCommand = new Command(() => IsVisible = !IsVisible);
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

        /// <summary>
        /// Gets or sets a value indicating whether the groups are shown.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(IsNotVisible));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the groups are hidden.
        /// </summary>
        [JsonIgnore]
        public bool IsNotVisible
        {
            get { return !IsVisible; }
        }

        /// <summary>
        /// Gets the command showing or hiding the groups.
        /// </summary>
        [JsonIgnore]
        public ICommand OpenCloseCommand { get; }
    }
}
