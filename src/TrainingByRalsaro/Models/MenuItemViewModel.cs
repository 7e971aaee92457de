using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// An entry of the menu (phone side menu, tablet tab): its page, icon, order and counter.
    /// </summary>
    public class MenuItemViewModel : PageBaseViewModel
    {
        private int counter;

        /// <summary>
        /// Gets or sets the menu id (Constants.ID_MENU_*, Enums.MenuTagId).
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the icon file name.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets the icon as an image source.
        /// </summary>
        public ImageSource IconSource
        {
            get { return string.IsNullOrEmpty(Icon) ? null : ImageSource.FromFile(Icon); }
        }

        /// <summary>
        /// Gets or sets the page the entry opens.
        /// </summary>
        public Page Page { get; set; }

        /// <summary>
        /// Gets or sets the position in the menu.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the number of things to do shown beside the title.
        /// </summary>
        public int Counter
        {
            get { return counter; }
            set
            {
                counter = value;
                OnPropertyChanged(nameof(Counter));
                OnPropertyChanged(nameof(CounterStr));
                OnPropertyChanged(nameof(HasCounter));
            }
        }

        /// <summary>
        /// Gets the counter as shown beside the title.
        /// </summary>
        public string CounterStr
        {
            get { return string.Format("({0})", counter); }
        }

        /// <summary>
        /// Gets a value indicating whether there is something to do.
        /// </summary>
        public bool HasCounter
        {
            get { return counter > 0; }
        }
    }
}
