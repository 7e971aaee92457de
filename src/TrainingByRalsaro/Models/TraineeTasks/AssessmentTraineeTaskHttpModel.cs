/*
 * One assessment task on a seat, with its state, its ok flag, its order among tasks and a remedial
 * flag.
 */
using System;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AssessmentTraineeTaskHttpModel : IVersionControl
    {
        public int Id { get; set; }
        public string State { get; set; }
        public bool IsOk { get; set; }
        public int SeatId { get; set; }
        public string Subject { get; set; }
        public string Reference { get; set; }
        public int TaskOrder { get; set; }
        public bool IsRemedial { get; set; }
        /// <summary>
        /// SignedOn and RemedialOn are nullable, so null means no date was recorded. Each has its
        /// own string companion, and nothing here keeps the two in step.
        /// </summary>
        public DateTime? SignedOn { get; set; }
        public string SignedOnStr { get; set; }
        public DateTime? RemedialOn { get; set; }
        public string RemedialOnStr { get; set; }
        public string AppVersion { get; set; }
    }
}
