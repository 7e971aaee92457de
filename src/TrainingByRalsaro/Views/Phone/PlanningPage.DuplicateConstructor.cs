/*
 * Parameterless constructor for the XAML-compiled phone planning page; it just loads the page's
 * markup.
 */
using TrainingByRalsaro.ViewModels.Phone;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanningPage : BaseContentPage
    {
        public PlanningPage()
        {
            // Must run before any element named in the XAML is accessed.
            InitializeComponent();
        }
    }
}
