/*
 * Write payload for grade-sheet scores. The outer class names the training center, sessions, user
 * session and instructor, and carries two lists: per-trainee topic scores and trainees to
 * validate. No constructor creates these lists, so each stays null until a caller assigns it.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.GradeSheet
{
    public class GradeSheetAssessmentTopicValueWrite
    {
        public string TrainingCenterCode { get; set; }
        public List<int> ListOfSessionId { get; set; }
        public int UserSessionId { get; set; }
        public int InstructorId { get; set; }
        public bool IsValidate { get; set; }
        public List<GradeSheetAssessmentTopicValue> ListOfGradeSheetAssessmentTopicValues { get; set; }
        public List<TraineesToBeValidated> ListOfTraineesToBeValidated { get; set; }
    }

    public class GradeSheetAssessmentTopicValue
    {
        public int GradeSheetAssessmentTopicId { get; set; }
        public int TraineeId { get; set; }
        public int Value { get; set; }
        /// <summary>
        /// ToBeDeleted marks this score for removal; otherwise the entry carries a value to store.
        /// </summary>
        public bool ToBeDeleted { get; set; }
        public string RowVerStr { get; set; }
        public string Observables { get; set; }
    }

    public class TraineesToBeValidated
    {
        public int TraineeId { get; set; }
        public string Comment { get; set; }
        public string MissingMission { get; set; }
        public int GradeSheetId { get; set; }
        public int GradeSheetTypeId { get; set; }
        public bool NeedExtraTraining { get; set; }
        /// <summary>
        /// Held as a string rather than a DateTime, so its format is whatever the producer writes.
        /// </summary>
        public string ValidationDate { get; set; }
        /// <summary>
        /// Nullable, so the outcome has three states: passed, failed, or not set (null).
        /// </summary>
        public bool? IsPassed { get; set; }
        public bool SaveWithoutValidation { get; set; }
    }
}
