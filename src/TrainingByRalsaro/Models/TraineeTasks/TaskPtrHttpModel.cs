/*
 * PTR task as nested under an ATA group, holding release details plus optional sign and remedial
 * dates, each with a string companion.
 */
using System;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class TaskPtrHttpModel : IVersionControl
    {
        public string Equipment { get; set; }
        public int Id { get; set; }
        public string Reference { get; set; }
        public string ReleasedBy { get; set; }
        /// <summary>
        /// ReleasedOn falls back to DateTime.MinValue when unset, while SignedOn and RemedialOn use
        /// null to mean no value.
        /// </summary>
        public DateTime ReleasedOn { get; set; }
        public string ReleasedOnStr { get; set; }
        public int SeatId { get; set; }
        public string Subject { get; set; }
        public int TaskOrder { get; set; }
        public DateTime? SignedOn { get; set; }
        public string SignedOnStr { get; set; }
        public DateTime? RemedialOn { get; set; }
        public string RemedialOnStr { get; set; }
        public string AppVersion { get; set; }
    }
}
