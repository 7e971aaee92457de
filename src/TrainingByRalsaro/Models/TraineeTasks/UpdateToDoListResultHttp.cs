/*
 * Response for a to-do update, giving per training center a general error string and one result
 * for each of the three task kinds.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class UpdateToDoListResultHttp
    {
        public string TrainingCenterCode { get; set; }
        public string GeneralError { get; set; }
        public UpdateToDoListResultValue ResultPtr { get; set; }
        public UpdateToDoListResultValue ResultAttendance { get; set; }
        public UpdateToDoListResultValue ResultAssessment { get; set; }
    }
    public class UpdateToDoListResultValue
    {
        public UpdateToDoListResultValue()
        {
            // Success and Errors start empty, but the three result properties on the outer class
            // are not created and stay null unless set.
            Success = new List<string>();
            Errors = new List<string>();
        }
        public List<string> Success { get; set; }
        public List<string> Errors { get; set; }
    }
}
