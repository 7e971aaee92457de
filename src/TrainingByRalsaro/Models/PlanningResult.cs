/*
 * Bundles planning output as session and trainee registration lists plus three feature flags.
 */
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models
{
    public class PlanningResult
    {
        public PlanningResult()
        {
            // The lists start empty rather than null, so callers can add to them or enumerate them
            // at once. The flags start true, so a new result reports all three features as present
            // until a caller turns one off.
            Sessions = new List<SessionViewModel>();
            TraineeRegistrations = new List<TraineeRegistrationViewModel>();
            HasPtrTasks = true;
            HasAttendance = true;
            HasAssessment = true;
        }

        public List<SessionViewModel> Sessions { get; set; }
        public List<TraineeRegistrationViewModel> TraineeRegistrations { get; set; }

        public bool HasPtrTasks { get; set; }
        public bool HasAttendance { get; set; }
        public bool HasAssessment { get; set; }
    }
}
