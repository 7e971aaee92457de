using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A task of my tasks (a PTR task, an attendance day or an assessment task), ticked before confirm and sign.
    /// </summary>
    public class TaskViewModel : PageBaseViewModel
    {
        private bool _isChecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskViewModel"/> class.
        /// </summary>
        public TaskViewModel()
        {
            CheckCommand = new Command(Check);
        }

        /// <summary>
        /// Gets or sets the task value id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the first description line.
        /// </summary>
        public string Description1 { get; set; }

        /// <summary>
        /// Gets or sets the second description line.
        /// </summary>
        public string Description2 { get; set; }

        /// <summary>
        /// Gets or sets the colour of the first description line.
        /// </summary>
        public Color Description1Color { get; set; }

        /// <summary>
        /// Gets or sets the colour of the second description line.
        /// </summary>
        public Color Description2Color { get; set; }

        /// <summary>
        /// Gets or sets the font size of the first description line.
        /// </summary>
        public int Description1FontSize { get; set; }

        /// <summary>
        /// Gets or sets the font size of the second description line.
        /// </summary>
        public int Description2FontSize { get; set; }

        /// <summary>
        /// Gets or sets the state name (assessment).
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the state is OK.
        /// </summary>
        public bool IsOk { get; set; }

        /// <summary>
        /// Gets the colour of the state: OK or KO.
        /// </summary>
        [JsonIgnore]
        public Color StateColor
        {
            get { return (Color)Application.Current.Resources[IsOk ? "StatusOKColor" : "StatusKOColor"]; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the task is primary (false: remedial).
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the seat id.
        /// </summary>
        public int SeatId { get; set; }

        /// <summary>
        /// Gets or sets the signature text.
        /// </summary>
        public string SignedOn { get; set; }

        /// <summary>
        /// Gets or sets the group holding the task.
        /// </summary>
        [JsonIgnore]
        public GroupTaskViewModel ParentGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the task is ticked.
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
        /// Gets a value indicating whether the task is not ticked.
        /// </summary>
        [JsonIgnore]
        public bool IsNotChecked
        {
            get { return !IsChecked; }
        }

        /// <summary>
        /// Gets the command ticking or unticking the task.
        /// </summary>
        [JsonIgnore]
        public ICommand CheckCommand { get; }

        private void Check()
        {
            IsChecked = !IsChecked;
            if (ParentGroup != null)
            {
                ParentGroup.IsChecked = ParentGroup.ListTasks.TrueForAll(t => t.IsChecked);
            }
            MessagingCenter.Send<string>("", Enums.MessagingCenterKey.TaskChecked.ToString());
        }
    }
}
