using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Item of the drop-down popup (equipment or flight cancellation reason)
    /// </summary>
    public class DropDownViewModel : PageBaseViewModel
    {
        private bool _isSelected;

        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string TrainingCenterCode { get; set; }

        /// <summary>
        /// The item is the chosen one
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("BorderColor");
                OnPropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// Border of the item: highlighted when selected
        /// </summary>
        public Color BorderColor => IsSelected ? ColorHelper.Normal : ColorHelper.MediumGray;

        /// <summary>
        /// Text colour of the item: highlighted when selected
        /// </summary>
        public Color TextColor => IsSelected ? ColorHelper.Normal : Color.Black;
    }
}
