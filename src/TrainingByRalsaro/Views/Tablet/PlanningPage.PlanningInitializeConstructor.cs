/*
 * Builds the tablet planning page from its compiled XAML, then initializes its planning member.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TrainingByRalsaro.Resources.Strings;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Services.Statics;
using TrainingByRalsaro.Services.Communication;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanningPage : BaseContentPage
    {
        public PlanningPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the page's XAML content already exists when this
            // is called.
            this.planning.Initialize();
        }
    }
}
