using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AssessmentTaskValueWrite
    {
        public int SeatId { get; set; }
        public bool IsRemedial { get; set; }
        public int AssessmentTaskValueId { get; set; }
    }
    public class AttendanceTaskValueWrite
    {
        public int SeatId { get; set; }
        public int AttendanceValueId { get; set; }
    }
    public class PtrTaskValueWrite
    {
        public int SeatId { get; set; }
        public int PtrTaskValueId { get; set; }
    }
    public class ToDoListRequestHttpModel
    {
        public ToDoListRequestHttpModel()
        {
            ToDoListTrainingCenter = new List<ToDoListTrainingCenterWrite>();
        }
        public List<ToDoListTrainingCenterWrite> ToDoListTrainingCenter { get; set; }
    }
    public class ToDoListTrainingCenterWrite : ToDoListWrite
    {
        public string TrainingCenterCode { get; set; }
    }
    public class ToDoListWrite
    {
        public ToDoListWrite()
        {
            // The base constructor also runs for the training center subclass. Each entry
            // therefore starts with three empty lists, and only the kinds that have values need
            // filling.
            PtrTaskValue = new List<PtrTaskValueWrite>();
            AttendanceValue = new List<AttendanceTaskValueWrite>();
            AssessmentTaskValue = new List<AssessmentTaskValueWrite>();
        }
        public List<PtrTaskValueWrite> PtrTaskValue { get; set; }
        public List<AttendanceTaskValueWrite> AttendanceValue { get; set; }
        public List<AssessmentTaskValueWrite> AssessmentTaskValue { get; set; }
    }
}
