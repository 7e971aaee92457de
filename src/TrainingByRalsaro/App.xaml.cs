using System.Threading;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Services;
using Xamarin.Forms;

namespace TrainingByRalsaro
{
    /// <summary>
    /// The application: resources, environment, version and main page (phone menu or tablet tabs).
    /// </summary>
    public partial class App : Application
    {
        private CancellationTokenSource backgroundTokenSource;

        /// <summary>
        /// Initializes the application and its main page.
        /// </summary>
        public App()
        {
            InitializeComponent();

            BackendHelper.ApplicationEnvironment = Constants.ENVIRONMENT;
            VersionHelper.AppVersion = typeof(App).Assembly.GetName().Version.ToString();

            MainPage = DeviceHelper.IsPhone() ? (Page)new Views.Phone.MainPhonePage() : new Views.Tablet.MainTabletPage();
        }

        protected override void OnStart()
        {
            StartBackgroundTreatment();
        }

        protected override void OnSleep()
        {
            backgroundTokenSource?.Cancel();
        }

        protected override void OnResume()
        {
            StartBackgroundTreatment();
        }

        /// <summary>
        /// Starts the background treatment (connectivity, synchronisation of pending grade sheets and flights).
        /// </summary>
        private void StartBackgroundTreatment()
        {
            backgroundTokenSource?.Cancel();
            backgroundTokenSource = new CancellationTokenSource();
            BackendHelper.BackgroundTreatment(backgroundTokenSource.Token);
        }
    }
}
