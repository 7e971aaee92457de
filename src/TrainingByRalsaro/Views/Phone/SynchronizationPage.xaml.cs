/*
 * Shows a phone page listing two synchronization kinds and opens the matching detail page when one
 * is tapped. The constructor binds a busy placeholder view model. Each OnAppearing replaces it
 * with a list of grade sheet and flight hour record entries and records a page view. A tap handler
 * reads the tapped entry and pushes a page chosen by the entry's integer Type.
 */
using Android.Content;
using System;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationPage : BaseContentPage
    {
        public SynchronizationPage()
        {
            InitializeComponent();
            Title = "Synchronization";

            // The placeholder only marks the page busy until OnAppearing binds the real list.
            var viewModel = new ViewModels.PageSynchronizationViewModel { IsBusy = true };
            Content.BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            // The list is rebuilt on every appearance, so coming back from a pushed page binds a
            // new view model with IsBusy false.
            LoadSynchronizeType();
            base.OnAppearing();

            DependencyService.Get<Helpers.IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.Synchronization.GetStringValue());
        }

        private void LoadSynchronizeType()
        {
            try
            {
                var viewModel = new ViewModels.PageSynchronizationViewModel
                {
                    AvailableSynchronization = new System.Collections.Generic.List<ViewModels.SynchronizationViewModel>()
                    {
                        new ViewModels.SynchronizationViewModel
                        {
                            // Type stores the enum as an int so that OpenSynchronizationPage can
                            // switch on it, and FontName stores the string value of the image
                            // enum.
                            Title = "Grade sheet",
                            Type = (int)Enums.SynchronizationType.GradeSheet,
                            FontName = Enums.SynchronizationTypeImage.GradeSheet.GetStringValue()
                        },
                        new ViewModels.SynchronizationViewModel
                        {
                            Title = "Flight hour record",
                            Type = (int)Enums.SynchronizationType.FlightHourRecord,
                            FontName = Enums.SynchronizationTypeImage.FlightHourRecord.GetStringValue()
                        }
                    }
                };

                viewModel.IsBusy = false;
                Content.BindingContext = viewModel;
            }
            catch (Exception)
            {
                 
            }
        }

        private async System.Threading.Tasks.Task OpenSynchronizationPage(ViewModels.SynchronizationViewModel synchronizationViewModel)
        {
            // A Type that matches neither case pushes no page.
            switch(synchronizationViewModel.Type)
            {
                case (int)Enums.SynchronizationType.GradeSheet:
                    var gradeSheetSynchronizationPage = new GradeSheetSynchronizationPage();
                    await Navigation.PushAsync(gradeSheetSynchronizationPage);
                    break;

                case (int)Enums.SynchronizationType.FlightHourRecord:
                    var flightSynchronizationPage = new FlightSynchronizationPage();
                    await Navigation.PushAsync(flightSynchronizationPage);
                    break;
            }
        }

        private async void OnSynchronizeSelected(object sender, EventArgs e)
        {
            // Both casts throw if e is not TappedEventArgs or if Parameter is not a
            // SynchronizationViewModel, and a null Parameter fails later when Type is read.
            var tappedEventArgs = (TappedEventArgs)e;
            var synchronizationViewModel = (ViewModels.SynchronizationViewModel)tappedEventArgs.Parameter;
            await OpenSynchronizationPage(synchronizationViewModel);
        }
    }
}
