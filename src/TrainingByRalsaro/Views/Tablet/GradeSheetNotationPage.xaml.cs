/*
 * Shows grade sheet notation cards bound to a GradeSheetPageViewModel and opens popups for a
 * tapped assessment topic. The tap handlers read a topic index from the gesture's parameter, look
 * the topic up in the view model's CurrentGradeSheet, and push an info or history popup built from
 * it. One shared _userTapped flag ignores taps on any handler while another is still awaiting
 * navigation.
 */
using System;
using System.Linq;
using TrainingByRalsaro.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetNotationPage : ContentPage
    {
        /// <summary>
        /// Set while a navigation await is running, so repeated taps on any handler are dropped
        /// until it finishes.
        /// </summary>
        bool _userTapped = false;
        public GradeSheetNotationPage(GradeSheetPageViewModel vm)
        {
            InitializeComponent();
            // The binding is set on Content rather than on the page, so the handlers read the view
            // model back from Content.BindingContext.
            Content.BindingContext = vm;
        }

        public void ScrollTo(int index)
        {
            // Moves to the card at index with no animation, placing it at the top; -1 means no
            // group.
            NotationCards.ScrollTo(index, -1, ScrollToPosition.Start, false);
        }

        async void CloseCurrentPage(object sender, EventArgs e)
        {
            if(_userTapped == true)
            {
                return;
            }
            _userTapped = true;
            await Navigation.PopModalAsync();
            _userTapped = false;
        }

        async void OpenGradeSheetInfoPage(object sender, EventArgs e)
        {
            if(_userTapped == true)
            {
                return;
            }
            _userTapped = true;
            var args = (TappedEventArgs)e;
            // The parameter is taken as a zero-based topic index here.
            int index = int.Parse(args.Parameter.ToString());

            var page = (GradeSheetPageViewModel)Content.BindingContext;

            page.CurrentGradeSheet.GradeSheetAssessmentsTopics[index].IsPerformanceIndicatorActive = false;
            var vm = page.CurrentGradeSheet.GradeSheetAssessmentsTopics[index];
            var gradeSheetInfoPage = new GradeSheetInfoPage(vm);
            await PopupNavigation.Instance.PushAsync(gradeSheetInfoPage);
            _userTapped = false;
        }

        async void OpenHistoryPage(object sender, EventArgs e)
        {
            if (_userTapped == true)
            {
                return;
            }
            _userTapped = true;
            var args = (TappedEventArgs)e;
            // Here the parameter is one-based, so a parameter of 3 selects topic 2.
            int index = int.Parse(args.Parameter.ToString())-1;

            var page = (GradeSheetPageViewModel)Content.BindingContext;

            var vm = page.CurrentGradeSheet.GradeSheetAssessmentsTopics[index];

            if (vm.DisplayHistoSessions != null && vm.DisplayHistoSessions.Count > 0)
            {
                vm.DisplayHistoSessions.Clear();
            }

            if (vm.HistoSessions != null && vm.HistoSessions.Count > 0)
            {
                // Sorts by start date, newest first, so each opening refills DisplayHistoSessions
                // in that order.
                var histo = vm.HistoSessions.OrderByDescending(f => f.SessionStartDate.Ticks).ToArray();
                foreach(var session in histo)
                {
                    vm.DisplayHistoSessions.Add(session);
                }
            }

            var gradeSheetHistoPage = new GradeSheetHistoryPage(vm);
            await PopupNavigation.Instance.PushAsync(gradeSheetHistoPage);
            _userTapped = false;
        }
    }
}
