/*
 * Holds one trainee's registration entry for one course. It covers identity and course data,
 * contact and travel documents, and pairs of option lists with the chosen item for country of
 * birth, nationality, gender, prefix rank and license nationality.
 * TraineeRegistrationScreenViewModel validates these values, maps them into a save model and
 * copies the person-level ones into the next entry. All properties are plain auto-properties, so
 * changes made here raise no change notification.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class TraineeRegistrationViewModel : PageBaseViewModel
    {
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Four option lists start empty and IsNotProhibited starts false. Gender is not created
        /// here and stays null until it is assigned.
        /// </summary>
        public TraineeRegistrationViewModel()
        {
            BirthCountry = new ObservableCollection<EntityLightViewModel>();
            Citizenship = new ObservableCollection<EntityLightViewModel>();
            PrefixRank = new ObservableCollection<EntityLightViewModel>();
            LicenseNationality = new ObservableCollection<EntityLightViewModel>();
            IsNotProhibited = false;
        }

        public int TraineeId { get; set; }
        public int CourseId { get; set; }
        public string TcCode { get; set; }
        public string TraineeOrganization { get; set; }
        public string Company { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Nullable. The screen treats no value, or a date of today or later, as missing.
        /// </summary>
        public DateTime? DateOfBirth { get; set; }
        public string BirthCity { get; set; }
        public ObservableCollection<EntityLightViewModel> BirthCountry { get; set; }
        public EntityLightViewModel BirthCountrySelected { get; set; }
        public ObservableCollection<EntityLightViewModel> Citizenship { get; set; }
        public EntityLightViewModel CitizenshipSelected { get; set; }
        public ObservableCollection<EntityLightViewModel> Gender { get; set; }
        public EntityLightViewModel GenderSelected { get; set; }
        public string PassportNumber { get; set; }
        public string VisaNumber { get; set; }
        public string Email { get; set; }
        public string PersoPhone { get; set; }
        public string Hotel { get; set; }
        public string GroupLeadContact { get; set; }
        public string CourseNumber { get; set; }
        public string CourseType { get; set; }
        public DateTime CourseDateFrom { get; set; }
        public DateTime CourseDateEnd { get; set; }
        public string Crew { get; set; }
        public string CourseLocation { get; set; }
        public string CourseDomain { get; set; }
        public EntityLightViewModel PrefixRankSelected { get; set; }
        public ObservableCollection<EntityLightViewModel> PrefixRank { get; set; }
        public string LicenseNumber { get; set; }
        public EntityLightViewModel LicenseNationalitySelected { get; set; }
        public ObservableCollection<EntityLightViewModel> LicenseNationality { get; set; }
        /// <summary>
        /// Set by the screen's Yes and No buttons, and not sent for flight courses.
        /// </summary>
        public bool IsNotProhibited { get; set; }
    }
}
