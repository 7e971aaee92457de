/*
 * Shows the About page and writes the running app version into its version label.
 */
using TrainingByRalsaro.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    /// <summary>
    /// About the application: name and version.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();

            // VersionLabel exists only after InitializeComponent has built the XAML, so this must
            // come after it.
            VersionLabel.Text = string.Format("Version {0}", VersionHelper.AppVersion);
        }
    }
}
