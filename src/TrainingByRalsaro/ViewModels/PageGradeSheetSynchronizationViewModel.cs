using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Page listing the grade sheets kept on the device that wait to be sent to MyTeam.
    /// </summary>
    public class PageGradeSheetSynchronizationViewModel : PageBaseViewModel
    {
        private bool _isRefreshing;

        public PageGradeSheetSynchronizationViewModel()
        {
            GradeSheetsToSynchronize = new ObservableCollection<GradeSheetSynchronizationViewModel>();
            GradeSheetsToSynchronize.CollectionChanged += GradeSheetsToSynchronizeChanged;
            RefreshCommand = new Command(Refresh);
        }

        /// <summary>
        /// Gets the grade sheets to synchronize.
        /// </summary>
        public ObservableCollection<GradeSheetSynchronizationViewModel> GradeSheetsToSynchronize { get; }

        /// <summary>
        /// Gets a value indicating whether there is no grade sheet to synchronize.
        /// </summary>
        public bool NoGradeSheets => GradeSheetsToSynchronize.Count == 0;

        /// <summary>
        /// Gets or sets a value indicating whether the list is being refreshed.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Gets the command that reloads the list from the device.
        /// </summary>
        public ICommand RefreshCommand { get; }

        private void Refresh()
        {
            IsRefreshing = true;
            var reloaded = GradeSheetHelper.LoadGradeSheetsToSynchronize();
            GradeSheetsToSynchronize.Clear();
            foreach (var gradeSheet in reloaded.GradeSheetsToSynchronize)
            {
                GradeSheetsToSynchronize.Add(gradeSheet);
            }
            IsRefreshing = false;
        }

        private void GradeSheetsToSynchronizeChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(NoGradeSheets));
        }
    }
}
