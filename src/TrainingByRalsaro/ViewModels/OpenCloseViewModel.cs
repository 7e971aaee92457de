using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Base of the my-tasks rows whose content can be shown or hidden (a course's groups, a group's tasks).
    /// </summary>
    public class OpenCloseViewModel : PageBaseViewModel
    {
        private bool _isVisible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenCloseViewModel"/> class.
        /// </summary>
        public OpenCloseViewModel()
        {
            OpenCloseCommand = new Command(() => IsVisible = !IsVisible);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the content is shown.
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
        /// Gets a value indicating whether the content is hidden.
        /// </summary>
        [JsonIgnore]
        public bool IsNotVisible
        {
            get { return !IsVisible; }
        }

        /// <summary>
        /// Gets the command showing or hiding the content.
        /// </summary>
        [JsonIgnore]
        public ICommand OpenCloseCommand { get; }
    }
}
