using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    /// <summary>
    /// The legal notice the user accepts on first start.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisclaimerPage : ContentPage
    {
        public DisclaimerPage()
        {
            InitializeComponent();

            BindingContext = new DisclaimerViewModel(Navigation) { AppVersion = VersionHelper.AppVersion };

            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(TrackingPage.Disclaimer.GetStringValue());
        }

        /// <summary>
        /// The notice must be accepted: the back key does not close it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
