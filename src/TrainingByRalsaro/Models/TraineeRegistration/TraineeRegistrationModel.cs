/*
 * Holds a trainee's registration: the course it belongs to, plus the personal, travel and licence
 * details to fill in. The nullable members let an unanswered field stay apart from a default
 * value.
 */
using System;

namespace TrainingByRalsaro.Models.TraineeRegistration
{
    /// <summary>
    /// Registration data of a trainee (AdditionalInfo of <see cref="TraineeHttpModel"/>).
    /// </summary>
    public class TraineeRegistrationModel
    {
        /// <summary>
        /// Non-nullable, so a course date that is never set stays at DateTime.MinValue.
        /// </summary>
        public DateTime CourseDateEnd { get; set; }
        public DateTime CourseDateFrom { get; set; }
        public string CourseDomain { get; set; }
        public string CourseLocation { get; set; }
        public string CourseNumber { get; set; }
        public string CourseType { get; set; }
        public string Crew { get; set; }

        /// <summary>
        /// Date of birth as "yyyy-MM-dd" (read) or "yyyy-MM-ddTHH:mm:ss" (sent)
        /// </summary>
        public string DateOfBirthStr { get; set; }
        /// <summary>
        /// This is the parsed counterpart of DateOfBirthStr, and nothing in this class keeps the
        /// two in step. Code that changes one must also set the other.
        /// </summary>
        public DateTime? DateOfBirth { get; set; }
        public int? GenderId { get; set; }
        public string BirthCity { get; set; }
        public string BirthCountryCode { get; set; }
        public string CitizenshipCode { get; set; }
        public string PassportNumber { get; set; }
        public string VisaNumber { get; set; }
        public string Email { get; set; }
        public string PersoPhone { get; set; }
        public string Hotel { get; set; }
        public string GroupLeadContact { get; set; }
        public string TraineeOrganization { get; set; }
        public string LicenseNumber { get; set; }
        public string LicenseNationalityCode { get; set; }
        /// <summary>
        /// Nullable, so that an unanswered declaration is not read as false.
        /// </summary>
        public bool? IsNotProhibited { get; set; }
        public int? PrefixRankId { get; set; }
    }
}
