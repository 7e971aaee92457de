using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    /// <summary>
    /// Shown on a first start without network: retries the first synchronization.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstSynchroPage : ContentPage
    {
        public FirstSynchroPage()
        {
            InitializeComponent();

            BindingContext = new FirstSynchroViewModel(Navigation, this) { AppVersion = VersionHelper.AppVersion };
        }

        /// <summary>
        /// The data must be loaded first: the back key does not close the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
