using System;
using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// A course of the planning with its sessions and flights.
    /// </summary>
    public class CourseHttpModel : IVersionControl
    {
        public CourseHttpModel()
        {
            ListOfSessions = new List<SessionHttpModel>();
            FlightInfos = new List<FlightInfoHttpModel>();
        }

        public int Id { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// 1 for a booking
        /// </summary>
        public int? IsBooking { get; set; }
        public bool IsNetwork { get; set; }
        public string NetworkPartner { get; set; }
        public string CT { get; set; }
        public string CTRev { get; set; }
        public string CTF { get; set; }
        public string DomainCode { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string Loc { get; set; }

        /// <summary>
        /// <see cref="Enums.CourseProfile"/> of the subscriber on the course
        /// </summary>
        public int Profile { get; set; }
        public bool IsDigitalized { get; set; }
        public int NbTrainees { get; set; }

        /// <summary>
        /// Registration the trainee still has to fill for this course (null if none)
        /// </summary>
        public CourseRegistrationHttpModel Registration { get; set; }
        public List<SessionHttpModel> ListOfSessions { get; set; }
        public List<FlightInfoHttpModel> FlightInfos { get; set; }
        public string AppVersion { get; set; }
    }

    /// <summary>
    /// Pending registration of a trainee on a course.
    /// </summary>
    public class CourseRegistrationHttpModel
    {
        public int TraineeId { get; set; }
        public string Crew { get; set; }
    }
}
