/*
 * Backs a help modal whose title and section are chosen by the caller. Each flag is false by
 * default and marks one help section to show. The close command pops the modal from the navigation
 * passed in.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class HelpViewModel : PageBaseViewModel
    {
        private INavigation _navigation;

        public bool IsHelpMyTasks { get; set; }
        public bool IsHelpPlanning { get; set; }
        public bool IsHelpTcf { get; set; }

        public HelpViewModel(INavigation navigation, string title, bool isHelpMyTasks = false, bool isHelpPlanning = false, bool isHelpTcf = false)
        {
            Title = title;
            _navigation = navigation;

            IsHelpMyTasks = isHelpMyTasks;
            IsHelpPlanning = isHelpPlanning;
            IsHelpTcf = isHelpTcf;

            CloseHelpCommand = new Command(CloseHelp);
        }

        public ICommand CloseHelpCommand { get; }
        private void CloseHelp()
        {
            _navigation.PopModalAsync();
        }
    }
}
