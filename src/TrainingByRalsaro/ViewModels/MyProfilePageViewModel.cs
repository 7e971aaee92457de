using System.Collections.ObjectModel;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// My profile page: the granted subscriptions and the selected one.
    /// </summary>
    public class MyProfilePageViewModel : PageBaseViewModel
    {
        private MyProfileSubscriptionViewModel _selectedSubscription;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyProfilePageViewModel"/> class.
        /// </summary>
        public MyProfilePageViewModel()
        {
            SubscriptionList = new ObservableCollection<MyProfileSubscriptionViewModel>();
        }

        /// <summary>
        /// Gets or sets the granted subscriptions.
        /// </summary>
        public ObservableCollection<MyProfileSubscriptionViewModel> SubscriptionList { get; set; }

        /// <summary>
        /// Gets or sets the selected subscription.
        /// </summary>
        public MyProfileSubscriptionViewModel SelectedSubscription
        {
            get { return _selectedSubscription; }
            set
            {
                _selectedSubscription = value;
                OnPropertyChanged(nameof(SelectedSubscription));
            }
        }
    }
}
