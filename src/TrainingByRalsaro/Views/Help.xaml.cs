/*
 * Shows a XAML page whose bindings come from a HelpViewModel built from this page's navigation, a
 * title and three flags.
 */
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Help : ContentPage
    {
        public Help(string title, bool isHelpMyTasks = false, bool isHelpPlanning = false, bool isHelpTcf = false)
        {
            InitializeComponent();

            // The binding context is set after InitializeComponent; any flag the caller omits
            // reaches the view model as false.
            BindingContext = new HelpViewModel(Navigation, title, isHelpMyTasks, isHelpPlanning, isHelpTcf);
        }

    }
}
