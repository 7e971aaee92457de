using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A granted subscription on my profile page, with its personal data and its flight hour record export request.
    /// </summary>
    public class MyProfileSubscriptionViewModel : PageBaseViewModel
    {
        private bool _isSelected;
        private MyProfilePersonalDataViewModel _myProfilePersonalData;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyProfileSubscriptionViewModel"/> class.
        /// </summary>
        public MyProfileSubscriptionViewModel()
        {
            MyProfilePersonalData = new MyProfilePersonalDataViewModel();
            MyExportFhr = new MyExportFhrViewModel();
        }

        /// <summary>
        /// Gets or sets the subscriber id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the e-mail of the subscription.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the training centre code.
        /// </summary>
        public string TC { get; set; }

        /// <summary>
        /// Gets or sets the training centre name.
        /// </summary>
        public string TCName { get; set; }

        /// <summary>
        /// Gets or sets the profile as text.
        /// </summary>
        public string UserProfile { get; set; }

        /// <summary>
        /// Gets or sets the profile.
        /// </summary>
        public Enums.Profile Profile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the subscription is the selected one.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        /// <summary>
        /// Gets the icon of the profile.
        /// </summary>
        public ImageSource IconProfile
        {
            get { return ImageSource.FromFile(Profile == Enums.Profile.INS ? "instructor.png" : "trainee.png"); }
        }

        /// <summary>
        /// Gets the border colour: the selected subscription stands out.
        /// </summary>
        public Color BorderColor
        {
            get { return IsSelected ? (Color)Application.Current.Resources["MediumBlue"] : (Color)Application.Current.Resources["LightGray"]; }
        }

        /// <summary>
        /// Gets or sets the personal data.
        /// </summary>
        public MyProfilePersonalDataViewModel MyProfilePersonalData
        {
            get { return _myProfilePersonalData; }
            set
            {
                _myProfilePersonalData = value;
                OnPropertyChanged(nameof(MyProfilePersonalData));
            }
        }

        /// <summary>
        /// Gets the flight hour record export request.
        /// </summary>
        public MyExportFhrViewModel MyExportFhr { get; }
    }
}
