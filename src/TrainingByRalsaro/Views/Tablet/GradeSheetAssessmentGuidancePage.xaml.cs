/*
 * A popup page that switches between two guidance sections through one view-model flag: the
 * constructor binds a new view model with the flag cleared, and each button handler reads that
 * view model back and sets the flag.
 */
using Rg.Plugins.Popup.Pages;
using System;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetAssessmentGuidancePage : PopupPage
    {
        private GradeSheetAssessmentGuidanceViewModel _viewModel;
        public GradeSheetAssessmentGuidancePage()
        {
            InitializeComponent();
            _viewModel = new GradeSheetAssessmentGuidanceViewModel()
            {
                IsOutcomeOfTemActive = false
            };
            // The view model is bound to Content, not to the page, and both handlers cast
            // Content.BindingContext back, so binding another type here makes them throw.
            Content.BindingContext = _viewModel;
        }

        private void CompetencyAssessmentButton_Clicked(Object sender, EventArgs args)
        {
            var b = (GradeSheetAssessmentGuidanceViewModel)Content.BindingContext;
            b.IsOutcomeOfTemActive = false;
        }

        private void OutcomeOfTemButton_Clicked(Object sender, EventArgs args)
        {
            var b = (GradeSheetAssessmentGuidanceViewModel)Content.BindingContext;
            b.IsOutcomeOfTemActive = true;
        }
    }
}
