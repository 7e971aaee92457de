using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Observable behavior of a version 2 topic, selectable in the grade sheet info popup.
    /// </summary>
    public class ObservableBehaviorInfoViewModel : PageBaseViewModel
    {
        private bool _isSelected;

        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the observable is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(BorderColor));
                OnPropertyChanged(nameof(TextColor));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the selection can no longer be changed (validated sheet).
        /// </summary>
        public bool IsNotEditable { get; set; }

        /// <summary>
        /// Gets the frame border colour: strong blue when selected.
        /// </summary>
        public Color BorderColor => IsSelected ? ColorHelper.StrongBlue : ColorHelper.MediumGray;

        /// <summary>
        /// Gets the code colour: strong blue when selected.
        /// </summary>
        public Color TextColor => IsSelected ? ColorHelper.StrongBlue : Color.Black;
    }
}
