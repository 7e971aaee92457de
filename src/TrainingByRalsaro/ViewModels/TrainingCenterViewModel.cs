using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A training centre of a company and its sites.
    /// </summary>
    public class TrainingCenterViewModel : PageBaseViewModel
    {
        private bool isSelected;

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the company code.
        /// </summary>
        public string CompanyCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether one can subscribe to the training centre.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the sites.
        /// </summary>
        public List<SiteViewModel> Sites { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the training centre is the one shown (tablet site info).
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(BoxColor));
                OnPropertyChanged(nameof(FlagSelectedColor));
            }
        }

        /// <summary>
        /// Gets the background colour of the list cell.
        /// </summary>
        [JsonIgnore]
        public Color BoxColor
        {
            get { return IsSelected ? (Color)Application.Current.Resources["LightGray"] : Color.White; }
        }

        /// <summary>
        /// Gets the colour of the selection flag of the list cell.
        /// </summary>
        [JsonIgnore]
        public Color FlagSelectedColor
        {
            get { return IsSelected ? (Color)Application.Current.Resources["MediumBlue"] : Color.White; }
        }
    }
}
