using System.Collections.ObjectModel;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Views.Phone
{
    /// <summary>
    /// The phone side menu: its entries.
    /// </summary>
    public class MainPhonePageMasterViewModel : PageBaseViewModel
    {
        /// <summary>
        /// Initializes the menu from the subscriptions.
        /// </summary>
        public MainPhonePageMasterViewModel()
        {
            MenuItems = MenuItemStore.GetPhoneMenu();
        }

        /// <summary>
        /// Gets the menu entries.
        /// </summary>
        public ObservableCollection<MenuItemViewModel> MenuItems { get; }
    }
}
