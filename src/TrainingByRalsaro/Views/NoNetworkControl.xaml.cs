using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    /// <summary>
    /// Banner shown by the pages while the backend cannot be reached (BaseContentPage toggles it).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoNetworkControl : ContentView
    {
        public NoNetworkControl()
        {
            InitializeComponent();
        }
    }
}
