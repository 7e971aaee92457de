using System.Collections.ObjectModel;
using System.Windows.Input;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Flights and simulator sessions saved on the device and waiting to be sent to MyTeam
    /// </summary>
    public class PageFlightSynchronizationViewModel : PageBaseViewModel
    {
        private ObservableCollection<FlightSynchronizationViewModel> _fhrsToSynchronize;
        private bool _isRefreshing;

        /// <summary>
        /// Ctor
        /// </summary>
        public PageFlightSynchronizationViewModel()
        {
            FhrsToSynchronize = new ObservableCollection<FlightSynchronizationViewModel>();
            RefreshCommand = new Command(OnRefresh);
        }

        /// <summary>
        /// Flights to synchronize
        /// </summary>
        public ObservableCollection<FlightSynchronizationViewModel> FhrsToSynchronize
        {
            get { return _fhrsToSynchronize; }
            set
            {
                if (_fhrsToSynchronize != null)
                    _fhrsToSynchronize.CollectionChanged -= OnFhrsToSynchronizeChanged;
                _fhrsToSynchronize = value;
                if (_fhrsToSynchronize != null)
                    _fhrsToSynchronize.CollectionChanged += OnFhrsToSynchronizeChanged;
                OnPropertyChanged("FhrsToSynchronize");
                OnPropertyChanged("NoFlightHourRecords");
            }
        }

        /// <summary>
        /// Nothing to synchronize
        /// </summary>
        public bool NoFlightHourRecords => FhrsToSynchronize == null || FhrsToSynchronize.Count == 0;

        /// <summary>
        /// Pull to refresh is running
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Reloads the flights to synchronize from the local files
        /// </summary>
        public ICommand RefreshCommand { get; }

        private void OnFhrsToSynchronizeChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("NoFlightHourRecords");
        }

        private void OnRefresh()
        {
            IsRefreshing = true;
            FhrsToSynchronize = AbInitioHelper.LoadFlightsToSynchronize().FhrsToSynchronize;
            IsRefreshing = false;
        }
    }
}
