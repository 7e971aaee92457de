/*
 * Sync payload shapes. The first is a lightweight id, code and name entity, and the second is a
 * per-training-center bundle of courses, instructors, trainees, equipment and several lookup
 * lists.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    public class EntityLightHttpModel
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class TrainingCenterHttpModel : IVersionControl
    {
        public string Code { get; set; }
        public List<CourseHttpModel> Courses { get; set; }
        public List<InstructorHttpModel> Instructors { get; set; }
        /// <summary>
        /// Trainees and the lookup lists use fully qualified types from the TraineeRegistration and
        /// ViewModels namespaces. None of the lists is created here, so each is null unless filled.
        /// </summary>
        public List<Models.TraineeRegistration.TraineeHttpModel> Trainees { get; set; }
        public List<ViewModels.EntityLightViewModel> Genders { get; set; }
        public List<ViewModels.EntityLightViewModel> Countries { get; set; }
        public List<ViewModels.EntityLightViewModel> PrefixRanks { get; set; }
        public List<ViewModels.EntityLightViewModel> MissionStatus { get; set; }
        public List<EquipmentHttpModel> Equipments { get; set; }
        public string AppVersion { get; set; }
    }
}
