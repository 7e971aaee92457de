using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A group of tasks (an ATA, or the attendance days of a course).
    /// </summary>
    public class GroupTaskViewModel : OpenCloseViewModel
    {
        private bool _isChecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupTaskViewModel"/> class.
        /// </summary>
        public GroupTaskViewModel()
        {
            ListTasks = new List<TaskViewModel>();
            CheckCommand = new Command(Check);
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the KPI.
        /// </summary>
        public string KPI { get; set; }

        /// <summary>
        /// Gets or sets the tasks.
        /// </summary>
        public List<TaskViewModel> ListTasks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the whole group is ticked.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                OnPropertyChanged(nameof(IsNotChecked));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the group is not ticked.
        /// </summary>
        [JsonIgnore]
        public bool IsNotChecked
        {
            get { return !IsChecked; }
        }

        /// <summary>
        /// Gets the command ticking or unticking the group and all its tasks.
        /// </summary>
        [JsonIgnore]
        public ICommand CheckCommand { get; }

        private void Check()
        {
            IsChecked = !IsChecked;
            ListTasks.ForEach(t => t.IsChecked = IsChecked);
            MessagingCenter.Send<string>("", Enums.MessagingCenterKey.TaskChecked.ToString());
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            ListTasks.ForEach(t => t.ParentGroup = this);
        }
    }
}
