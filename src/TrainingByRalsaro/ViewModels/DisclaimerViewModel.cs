/*
 * Backs the legal notice modal. The agree command stores true under the DisclaimerOk key of
 * Application.Current.Properties and then closes the modal. FirstSynchroViewModel checks whether
 * that key is present before it opens the disclaimer.
 */
using System.Windows.Input;
using TrainingByRalsaro.Enums;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class DisclaimerViewModel : PageBaseViewModel
    {
        private INavigation _navigation;

        public string AppVersion { get; set; }

        private bool _lauchAppOk { get; set; }
        public bool LauchAppOk
        {
            get => _lauchAppOk;
            set
            {
                _lauchAppOk = value;
                OnPropertyChanged(nameof(LauchAppOk));
            }
        }
        
        public DisclaimerViewModel(INavigation navigation)
        {
            Title = "Training App - Legal Notice";
            _navigation = navigation;
            AgreeCommand = new Command(LaunchApp);
        }

        public ICommand AgreeCommand { get; }
        private void LaunchApp()
        {
            // The flag is written before the modal is popped, so it is already set for any later
            // check of the key.
            Xamarin.Forms.Application.Current.Properties[ApplicationProperties.DisclaimerOk.ToString()] = true;
            _navigation.PopModalAsync();
        }
    }
}
