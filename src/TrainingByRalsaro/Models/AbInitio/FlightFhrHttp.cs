/*
 * Holds the HTTP payload shapes for flight sessions and flight-hour records, and merges a newly
 * received FlightHttpModel into one already held. FlightHttpModel is the aggregate: it carries
 * lists of Flight, instructor, trainee and seat-role entries. AddData merges each list by its own
 * key, combining matched pairs through Copy and appending unmatched incoming entries as they are.
 * The *WriteModel classes are flat payloads of ids, codes and times with no behaviour. Flight
 * keeps several save statuses as ints cast from SaveStatus, and SaveLocally summarises them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Communication;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Services;

namespace TrainingByRalsaro.Models.AbInitio
{
    /// <summary>
    /// Bundles the physical resources and cancellation reasons in one payload. Neither list has an
    /// initialiser, so both stay null until set.
    /// </summary>
    public class FlightGlobalInfosHttpModel
    {
        public List<PhysicalResourceFhr> PhysicalResources { get; set; }
        public List<FlightCancellationReason> FlightCancellationReasons { get; set; }
    }

    public class PhysicalResourceFhr
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ResourceTypeCode { get; set; }
        public bool? SingleMultiEngine { get; set; }
        public string TrainingCenterCode { get; set; }
    }

    public class FlightCancellationReason
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// FlightCancellationDate is a non-nullable DateTime, so it reads as DateTime.MinValue if it is
    /// never assigned.
    /// </summary>
    public class FlightCancellationReasonWriteModel
    {
        public int FlightId { get; set; }
        public string TrainingCenterCode { get; set; }
        public int FlightCancellationReasonLabelId { get; set; }
        public DateTime FlightCancellationDate { get; set; }
    }

    public class PhysicalResourceFhrWriteModel
    {
        public int FlightId { get; set; }
        public string TrainingCenterCode { get; set; }
        public string PhysicalResourceCode { get; set; }
    }

    /// <summary>
    /// Keyed by SessionId, like FlightHourRecordWriteModel, whereas the cancellation, resource and
    /// block write models carry a FlightId.
    /// </summary>
    public class FlightStartEndTimeWriteModel
    {
        public string TrainingCenterCode { get; set; }
        public int SessionId { get; set; }
        public string LocationStart { get; set; }
        public string LocationEnd { get; set; }
        public string PhysicalResourceCode { get; set; }
    }

    public class FlightBlockOnOffWriteModel
    {
        public string TrainingCenterCode { get; set; }
        public int FlightId { get; set; }
        public DateTime DateTime { get; set; }
        public string BlockOnOff { get; set; }
    }

    /// <summary>
    /// Sends a batch of FlightHourRecord entries for one session and instructor, together with the
    /// flight comment. The list stays null unless the caller sets it.
    /// </summary>
    public class FlightHourRecordWriteModel
    {
        public string TrainingCenterCode { get; set; }
        public int InstructorId { get; set; }
        public int SessionId { get; set; }
        public List<FlightHourRecord> FlightHourRecords { get; set; }
        public string FlightFHRComment { get; set; }
    }

    /// <summary>
    /// Implements IVersionControl through AppVersion, which is stamped from
    /// VersionHelper.AppVersion on construction. The constructor gives every list an empty
    /// instance, but setters can put null back, which is why AddData guards each list.
    /// </summary>
    public class FlightHttpModel : IVersionControl
    {
        public FlightHttpModel()
        {
            Sessions = new List<Flight>();
            Instructors = new List<InstructorInformation>();
            Trainees = new List<TraineeInformation>();
            SeatRoles = new List<SeatRoleInformation>();
            AppVersion = VersionHelper.AppVersion;
        }
        public List<Flight> Sessions { get; set; }
        public List<InstructorInformation> Instructors { get; set; }
        public List<TraineeInformation> Trainees { get; set; }
        public List<SeatRoleInformation> SeatRoles { get; set; }
        public string AppVersion { get; set; }

        /// <summary>
        /// Add data into the current model
        /// </summary>
        /// <param name="data">Data to add</param>
        /// <param name="copyByRowVerStr">Copy result by row version string </param>
        public void AddData(FlightHttpModel data, bool copyByRowVerStr = true)
        {
            // Returns without merging anything when the incoming model or its Sessions list is
            // null, so instructors, trainees and seat roles sent without a sessions list are
            // dropped as well.
            if (data == null || data.Sessions == null) return;

            if (Sessions == null)
                Sessions = new List<Flight>();

            // Entries flagged IsFlight are matched on FlightId and all others on SessionId. Only
            // the first match in the current list is used, so any duplicate already in Sessions
            // stays beside the merged entry.
            foreach (var sessionB in data?.Sessions)
            {
                var sessionA = new Flight();
                if (sessionB.IsFlight)
                {
                    sessionA = Sessions.FirstOrDefault((s) => s.FlightId == sessionB.FlightId);
                }
                else
                {
                    sessionA = Sessions.FirstOrDefault((s) => s.SessionId == sessionB.SessionId);
                }
                // On a match, the old entry is removed and merged with the incoming one through
                // Copy (copyByRowVerStr passed through, third argument true). The result is
                // appended, so merged entries move to the end of the list, and the incoming
                // AppVersion overrides what Copy produced. Example: held [flight 10, session 7]
                // plus incoming [flight 10] gives [session 7, merged flight 10]. Unmatched entries
                // are appended as the very instance held in data.Sessions.
                if (sessionA != null)
                {
                    Sessions.Remove(sessionA);
                    sessionA = sessionA.Copy(sessionB, copyByRowVerStr, true);
                    sessionA.AppVersion = sessionB.AppVersion;
                    Sessions.Add(sessionA);
                }
                else
                    Sessions.Add(sessionB);
            }

            // The remaining lists follow the same remove, Copy and append pattern, and a null
            // incoming list is treated as empty.
            Instructors = Instructors ?? new List<InstructorInformation>();

            foreach (var instructorB in data.Instructors ?? new List<InstructorInformation>())
            {
                var instructorA = new InstructorInformation();
                // Instructors match on Id or on Code, taking whichever entry comes first in list
                // order. For example, a held Id 5 with Code "X" matches an incoming Id 9 with Code
                // "X". Two entries whose Code is null also match, because C# string equality
                // treats null == null as true.
                instructorA = Instructors.FirstOrDefault((s) => s.Id == instructorB.Id || (s.Code == instructorB.Code));
                if (instructorA != null)
                {
                    Instructors.Remove(instructorA);
                    instructorA = instructorA.Copy(instructorB, copyByRowVerStr, true);
                    Instructors.Add(instructorA);
                }
                else
                {
                    Instructors.Add(instructorB);
                }
            }

            Trainees = Trainees ?? new List<TraineeInformation>();

            foreach (var traineeB in data.Trainees ?? new List<TraineeInformation>())
            {
                var traineeA = new TraineeInformation();
                // Trainees match on TraineeId alone.
                traineeA = Trainees.FirstOrDefault((s) => s.TraineeId == traineeB.TraineeId);
                if (traineeA != null)
                {
                    Trainees.Remove(traineeA);
                    traineeA = traineeA.Copy(traineeB, copyByRowVerStr, true);
                    Trainees.Add(traineeA);
                }
                else
                {
                    Trainees.Add(traineeB);
                }
            }

            SeatRoles = SeatRoles ?? new List<SeatRoleInformation>();

            foreach (var seatRoleB in data.SeatRoles ?? new List<SeatRoleInformation>())
            {
                var seatRoleA = new SeatRoleInformation();
                // A seat role has only Code, so Code is the whole key.
                seatRoleA = SeatRoles.FirstOrDefault((s) => s.Code == seatRoleB.Code);
                if (seatRoleA != null)
                {
                    SeatRoles.Remove(seatRoleA);
                    seatRoleA = seatRoleA.Copy(seatRoleB, copyByRowVerStr, true);
                    SeatRoles.Add(seatRoleA);
                }
                else
                {
                    SeatRoles.Add(seatRoleB);
                }
            }
        }
    }

    /// <summary>
    /// AppVersion starts as VersionHelper.AppVersion, and AddData overwrites it with the incoming
    /// session's value after a merge. Both FlightId and SessionId are kept because AddData picks
    /// the match key from IsFlight.
    /// </summary>
    public class Flight : IVersionControl
    {
        public Flight()
        {
            AppVersion = VersionHelper.AppVersion;
        }
        public string AppVersion { get; set; }
        public int SessionId { get; set; }
        public int SubscribedInstructorId { get; set; }
        public int FlightId { get; set; }
        public DateTime DatetimeStart { get; set; }
        public DateTime DatetimeEnd { get; set; }
        public string LocationStart { get; set; }
        public string LocationEnd { get; set; }
        public int CourseId { get; set; }
        public int PromotionId { get; set; }
        public int PhysicalResourceId { get; set; }
        public string PhysicalResourceCode { get; set; }
        public int? FlightCancellationReasonLabelId { get; set; }
        public DateTime? FlightCancellationDate { get; set; }
        public int FlightDuration { get; set; }
        public string FlightFHRComment { get; set; }
        public bool IsFlight { get; set; }
        public string RowVerStr { get; set; }
        public Guid? InternalId { get; set; }
        /// <summary>
        /// The five *SaveStatus fields hold SaveStatus enum values cast to int, which is how
        /// SaveLocally compares them.
        /// </summary>
        public int BlockOffSaveStatus { get; set; }
        public int BlockOnSaveStatus { get; set; }
        public int PhysicalResourceSaveStatus { get; set; }
        public int CancellationReasonSaveStatus { get; set; }
        public int FlightHourRecordSaveStatus { get; set; }
        public bool IsFlightPlanned { get; set; }
        public bool IsFlightStarted { get; set; }
        public bool IsFlightLanded { get; set; }
        /// <summary>
        /// True when at least one of the five save statuses equals
        /// SaveStatus.SavingAndNotMandatory. For example, BlockOffSaveStatus at that value gives
        /// true whatever the other four hold. It is computed on every read and has no setter.
        /// </summary>
        public bool SaveLocally { get { return this.BlockOffSaveStatus == (int)SaveStatus.SavingAndNotMandatory || this.BlockOnSaveStatus == (int)SaveStatus.SavingAndNotMandatory || this.PhysicalResourceSaveStatus == (int)SaveStatus.SavingAndNotMandatory || this.CancellationReasonSaveStatus == (int)SaveStatus.SavingAndNotMandatory || this.FlightHourRecordSaveStatus == (int)SaveStatus.SavingAndNotMandatory; } }
        public List<FlightHourRecord> FlightHourRecord { get; set; }
        public List<FlightListOfSeat> FlightListOfSeat { get; set; }
        public List<FlightListOfVia> FlightListOfVia { get; set; }
        public bool HasPendingChanges { get; set; }
        public bool Validate { get; set; }
        public bool HasError { get; set; }
    }

    /// <summary>
    /// Counts and partial durations are nullable, so unset stays distinct from zero.
    /// TotalFlightDuration, DatetimeStart, DatetimeEnd and InstructorId are non-nullable and
    /// default to zero or DateTime.MinValue.
    /// </summary>
    public class FlightHourRecord
    {
        public int Id { get; set; }
        public int? FlightId { get; set; }
        public int? PhysicalResourceId { get; set; }
        public TimeSpan? FFSSessionDuration { get; set; }
        public int? TraineeId { get; set; }
        public int InstructorId { get; set; }
        public string LocationStart { get; set; }
        public string LocationEnd { get; set; }
        public int? AirportFromId { get; set; }
        public int? AirportToId { get; set; }
        public DateTime DatetimeStart { get; set; }
        public DateTime DatetimeEnd { get; set; }
        public bool? IsInstructorPilot { get; set; }
        public int? TraineeRoleId { get; set; }
        public string TraineeRoleCode { get; set; }
        public int InstructorRoleId { get; set; }
        public string InstructorRoleCode { get; set; }
        public string PicName { get; set; }
        public int? NumberOfTakeOffDay { get; set; }
        public int? NumberOfTakeOffNight { get; set; }
        public int? NumberOfLandingDay { get; set; }
        public int? NumberOfLandingNight { get; set; }
        public int? NumberOfApproach2dDay { get; set; }
        public int? NumberOfApproach2dNight { get; set; }
        public int? NumberOfApproach3dDay { get; set; }
        public int? NumberOfApproach3dNight { get; set; }
        public int? NumberOfApproachCatIIDay { get; set; }
        public int? NumberOfApproachCatIINight { get; set; }
        public int? NumberOfApproachCatIIIDay { get; set; }
        public int? NumberOfApproachCatIIINight { get; set; }
        public TimeSpan? NightDuration { get; set; }
        public TimeSpan? XcountryDuration { get; set; }
        public TimeSpan? IfrDuration { get; set; }
        public TimeSpan? SeDuration { get; set; }
        public TimeSpan? MeDuration { get; set; }
        public TimeSpan? PfDuration { get; set; }
        public TimeSpan? PmDuration { get; set; }
        public TimeSpan TotalFlightDuration { get; set; }
        public string Comment { get; set; }
        public int? ParentId { get; set; }
        public Guid? InternalParentGuid { get; set; }
        public string RowVerStr { get; set; }
        public Guid? InternalGuid { get; set; }
        public bool IsModified { get; set; }
        public bool ToBeDeleted { get; set; }
        public List<MissionValue> MissionValues { get; set; }
        public bool IsEditable { get; set; }
    }

    /// <summary>
    /// A separate type from the GradeSheet namespace's InstructorInformation, even though their
    /// members coincide, so the two cannot be assigned to each other.
    /// </summary>
    public class InstructorInformation
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Code { get; set; }
        public bool IsPhoto { get; set; }
    }

    /// <summary>
    /// Narrower than the GradeSheet namespace's TraineeInformation, which adds crew, seat, position
    /// and customer fields.
    /// </summary>
    public class TraineeInformation
    {
        public int TraineeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsPhoto { get; set; }
    }

    public class SeatRoleInformation
    {
        public string Code { get; set; }
    }

    public class FlightListOfSeat
    {
        public int Id { get; set; }
        public int FligthId { get; set; }
        public int SeatNumber { get; set; }
        public int TraineeId { get; set; }
        public int InstructorId { get; set; }
    }

    public class FlightListOfVia
    {
        public int Id { get; set; }
        public int FlightId { get; set; }
        public string Via { get; set; }
    }

    /// <summary>
    /// FhrInternalGuid is a non-nullable Guid, so it holds Guid.Empty if never set.
    /// </summary>
    public class MissionValue
    {
        public Guid FhrInternalGuid { get; set; }
        public int SessionId { get; set; }
        public int MissionStatusId { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string MissionStatusCode { get; set; }
        public string TU { get; set; }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. It lists session ids for one
    /// instructor at one training center.
    /// </summary>
    class GetFlightRequestHttpModel
    {
        public string TrainingCenterCode { get; set; }
        public int InstructorId { get; set; }
        public List<int> ListOfSessionId { get; set; }
    }
}
