/*
 * Drives the retry screen shown while the first data load has not succeeded. Each retry asks
 * BackendHelper whether the backend is reachable. If it is not, nothing changes and the user can
 * try again. If it is, the first-data flag is recorded, data loading starts for the page, this
 * modal closes and the disclaimer may then be opened.
 */
using System.Linq;
using System.Windows.Input;
using TrainingByRalsaro.Enums;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class FirstSynchroViewModel : PageBaseViewModel
    {
        private INavigation _navigation;
        private Page _page;
        public string AppVersion { get; set; }
        public FirstSynchroViewModel(INavigation navigation, Page page)
        {
            Title = "Training App - Legal Notice";
            _navigation = navigation;
            _page = page;

            RetryCommand = new Command(Retry);
        }

        public ICommand RetryCommand { get; }
        private async void Retry()
        {
            bool result = await TrainingByRalsaro.Helpers.BackendHelper.IsReachable(null, true, true);
            if (result == true)
            {
                Xamarin.Forms.Application.Current.Properties[ApplicationProperties.FirstInitDataOK.ToString()] = true;
                TrainingByRalsaro.Helpers.InitHelper.LoadDataAsync(_page);

                await _navigation.PopModalAsync();

                // Only the presence of the key counts, not its value. The modal stack check keeps
                // a second DisclaimerPage from being pushed.
                if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(ApplicationProperties.DisclaimerOk.ToString()) && !_navigation.ModalStack.Any(o => o is Views.DisclaimerPage))
                {
                    await _navigation.PushModalAsync(new Views.DisclaimerPage());
                }
            }
        }
    }
}
