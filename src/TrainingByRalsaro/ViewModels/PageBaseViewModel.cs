using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, busy state and title.
    /// </summary>
    public class PageBaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        private string title;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the page is busy.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(NotIsBusy));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the page is not busy.
        /// </summary>
        public bool NotIsBusy
        {
            get { return !isBusy; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
