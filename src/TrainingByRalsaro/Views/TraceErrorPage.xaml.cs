/*
 * Shows trace errors read from a local file. The constructor, the pull-to-refresh handler and the
 * clear button each rebuild a view model through TraceHelper and assign it as the binding context,
 * so the page shows the file as it stands after each of these actions.
 */
using System;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceErrorPage : ContentPage
    {
        public TraceErrorPage()
        {
            InitializeComponent();

            TraceErrorViewModel traceErrorModel = TraceHelper.GetTraceErrorViewModelFromFile();

            Title = "Trace error list";
            BindingContext = traceErrorModel;
        }

        private async void ListTraceError_Refreshing(object sender, EventArgs e)
        {
            TraceErrorViewModel traceErrorModel = TraceHelper.GetTraceErrorViewModelFromFile();

            // Replacing the whole binding context makes every binding re-read the newly loaded
            // model.
            BindingContext = traceErrorModel;
        }

        private async void ClearTraceErrorFile_Clicked(object sender, EventArgs e)
        {
            bool accept = await DisplayAlert("", "The TraceError local file will be cleaned. Are you sure to continue?", "Yes", "No");

            // Choosing No leaves both the file and the displayed list untouched.
            if (accept)
            {
                TraceHelper.ClearExistingTraceError();

                // Reloading after the clear shows the file's new state instead of the old list.
                TraceErrorViewModel traceErrorModel = TraceHelper.GetTraceErrorViewModelFromFile();

                BindingContext = traceErrorModel;
            }
        }

    }
}
