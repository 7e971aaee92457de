/*
 * Transfer shape for one session. It holds a time range, equipment and configuration codes,
 * grading and status flags, and the flight id it may belong to. It also lists the instructors and
 * trainees assigned to the session.
 */
using System;
using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    public class SessionHttpModel : IVersionControl
    {
        public SessionHttpModel()
        {
            // Both participant lists start empty rather than null, so callers can add participants
            // without checking for null first.
            ListOfInsts = new List<InstructorSessionHttpModel>();
            ListOfTrns = new List<TraineeSessionHttpModel>();
        }
        public int Id { get; set; }
        public String Eqps { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public String TU { get; set; }
        public bool HasGradeSheet { get; set; }
        public int GradeSheetStatus { get; set; }
        public bool IsFHR { get; set; }
        public String Remark { get; set; }
        /// <summary>
        /// IsConflict and IsConflicts are two separate properties. Nothing here ties one to the
        /// other, so each must be set on its own.
        /// </summary>
        public Boolean IsConflict { get; set; }
        public bool IsFlight { get; set; }
        public bool IsRemedial { get; set; }
        public bool IsSUP { get; set; }
        public int FlightId { get; set; }
        public int MissionStatusId { get; set; }
        public Boolean IsConflicts { get; set; }

        public List<InstructorSessionHttpModel> ListOfInsts { get; set; }
        public List<TraineeSessionHttpModel> ListOfTrns { get; set; }

        public string EquipmentConfCode { get; set; }
        public string EquipmentConfAcModel { get; set; }
        public string EquipmentConfEngineModel { get; set; }
        public string SystemUnitCode { get; set; }

        public bool TraineeSubscription { get; set; }
        public string GSIndicator { get; set; }
        public bool FHRValidated { get; set; }
        public string AppVersion { get; set; }
    }
}
