/*
 * Tablet page showing one card of a grade sheet, with buttons that close it or open info or
 * history popups for that card's topic. The constructor stores the card index on the view model
 * before binding, and both popup handlers use that index to pick the topic from CurrentGradeSheet.
 * One _userTapped flag, shared by all three handlers, ignores taps until the awaited navigation
 * finishes.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetCardDetailPage : ContentPage
    {
        public GradeSheetCardDetailPage(GradeSheetPageViewModel vm, int cardIndex)
        {
            InitializeComponent();

            // Set before binding so bound content sees this card as selected from the start.
            vm.SelectedCardIndex = cardIndex;

            Content.BindingContext = vm;
        }

        private async void CloseCurrentPage(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;

            await Navigation.PopModalAsync();

            _userTapped = false;
        }

        private bool _userTapped = false;

        private async void OpenGradeSheetInfoPage(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;

            var vm = Content.BindingContext as GradeSheetPageViewModel;

            // The index comes from the constructor.
            var gsatVM = vm.CurrentGradeSheet.GradeSheetAssessmentsTopics[vm.SelectedCardIndex];

            gsatVM.IsPerformanceIndicatorActive = false;

            var gsif = new GradeSheetInfoPage(gsatVM);

            await PopupNavigation.Instance.PushAsync(gsif);

            _userTapped = false;
        }

        private async void OpenHistoryPage(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;

            var vm = Content.BindingContext as GradeSheetPageViewModel;
            var gsatVM = vm.CurrentGradeSheet.GradeSheetAssessmentsTopics[vm.SelectedCardIndex];

            // Emptied first so reopening the history does not add the same sessions twice.
            if (gsatVM.DisplayHistoSessions.Count > 0 && gsatVM.DisplayHistoSessions != null)
                gsatVM.DisplayHistoSessions.Clear();

            if (gsatVM.HistoSessions.Count > 0 && gsatVM.HistoSessions != null)
            {
                // Sorted newest first by start time: a session starting later in the day comes
                // before one starting earlier.
                var orderedHistoSessions = gsatVM.HistoSessions.OrderByDescending(f => f.SessionStartDate.Ticks).ToArray();

                foreach (var histoSession in orderedHistoSessions)
                {
                    gsatVM.DisplayHistoSessions.Add(histoSession);
                }
            }

            var gshp = new GradeSheetHistoryPage(gsatVM);

            await PopupNavigation.Instance.PushAsync(gshp);

            _userTapped = false;
        }
    }
}
