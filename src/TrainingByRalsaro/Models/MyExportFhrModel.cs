/*
 * One export request, holding a date range, an optional trainee or instructor id (both nullable),
 * a recipient email, a TC code, the time it was requested and an integer job task status.
 */
using System;

namespace TrainingByRalsaro.Models
{
    public class MyExportFhrModel
    {
        public MyExportFhrModel()
        {
        }

        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public int? TraineeId { get; set; }
        public int? InstructorId { get; set; }
        public string Email { get; set; }
        public string TC { get; set; }
        public DateTime RequestedOn { get; set; }
        public int JobTaskStatusId { get; set; }
    }
}
