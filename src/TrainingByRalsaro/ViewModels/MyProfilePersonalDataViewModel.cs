using System.IO;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// The personal data of a subscription, with its photo.
    /// </summary>
    public class MyProfilePersonalDataViewModel : PageBaseViewModel
    {
        private byte[] _photoBytes;
        private bool _displayPhoto;

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the person has grade sheets.
        /// </summary>
        public bool HasGradeSheet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the person has flight hour records.
        /// </summary>
        public bool HasFHR { get; set; }

        /// <summary>
        /// Gets or sets the subscriber id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the professional e-mail.
        /// </summary>
        public string ProfessionalEmail { get; set; }

        /// <summary>
        /// Gets or sets the personal e-mail.
        /// </summary>
        public string PersonalEmail { get; set; }

        /// <summary>
        /// Gets or sets the profile.
        /// </summary>
        public Enums.Profile Profile { get; set; }

        /// <summary>
        /// Gets or sets the e-mail of the subscription.
        /// </summary>
        public string SubscriptionEmail { get; set; }

        /// <summary>
        /// Gets or sets the code (instructor code).
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the training centre code.
        /// </summary>
        public string TrainingCenterCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a photo exists.
        /// </summary>
        public bool IsPhoto { get; set; }

        /// <summary>
        /// Gets the URL of the photo: the instructor's by code, the trainee's by id and training centre (as TraineeViewModel).
        /// </summary>
        public string UrlPhoto
        {
            get
            {
                return Profile == Enums.Profile.INS
                    ? BackendHelper.UrlMCTWSBase + "Instructor/" + Code + "/Photo"
                    : BackendHelper.UrlMCTWSBase + "Trainee/" + Id + "/Photo?tc=" + TrainingCenterCode;
            }
        }

        /// <summary>
        /// Gets or sets the photo.
        /// </summary>
        public byte[] PhotoBytes
        {
            get { return _photoBytes; }
            set
            {
                _photoBytes = value;
                OnPropertyChanged(nameof(PhotoBytes));
                OnPropertyChanged(nameof(PhotoSource));
            }
        }

        /// <summary>
        /// Gets the photo as an image source.
        /// </summary>
        public ImageSource PhotoSource
        {
            get
            {
                var bytes = PhotoBytes;
                return bytes == null ? null : ImageSource.FromStream(() => new MemoryStream(bytes));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the photo is shown.
        /// </summary>
        public bool DisplayPhoto
        {
            get { return _displayPhoto; }
            set
            {
                _displayPhoto = value;
                OnPropertyChanged(nameof(DisplayPhoto));
            }
        }
    }
}
