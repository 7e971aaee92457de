using System.Collections.ObjectModel;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// The news page: the list of recent news.
    /// </summary>
    public class PageNewsViewModel : PageBaseViewModel
    {
        private ObservableCollection<NewsViewModel> _listNews = new ObservableCollection<NewsViewModel>();
        private NewsViewModel _selectedNews;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageNewsViewModel"/> class.
        /// </summary>
        public PageNewsViewModel()
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsBusy))
                {
                    OnPropertyChanged(nameof(HasNews));
                    OnPropertyChanged(nameof(NoNews));
                }
            };
        }

        /// <summary>
        /// Gets or sets the news.
        /// </summary>
        public ObservableCollection<NewsViewModel> ListNews
        {
            get { return _listNews; }
            set
            {
                _listNews = value;
                OnPropertyChanged(nameof(ListNews));
                OnPropertyChanged(nameof(HasNews));
                OnPropertyChanged(nameof(NoNews));
            }
        }

        /// <summary>
        /// Gets or sets the selected news.
        /// </summary>
        public NewsViewModel SelectedNews
        {
            get { return _selectedNews; }
            set
            {
                _selectedNews = value;
                OnPropertyChanged(nameof(SelectedNews));
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are news to show.
        /// </summary>
        public bool HasNews
        {
            get { return !IsBusy && ListNews != null && ListNews.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether there is no news to show (once loaded).
        /// </summary>
        public bool NoNews
        {
            get { return !IsBusy && !HasNews; }
        }
    }
}
