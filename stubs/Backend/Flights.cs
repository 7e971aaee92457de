// Stand-in for MyControlTower's Abinitio service (WS/Abinitio/...): flights, flight hour records, block off/on,
// equipment and cancellation of a flight.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    /// <summary>
    /// The Abinitio endpoints (FlightHttpModel and the write models of AbInitioHelper): flight hour records of flights
    /// (kept on the course's flight, "Fhr") and of simulator sessions (kept on the session), block off/on, equipment
    /// and cancellation of a flight, the simulator's flight object.
    /// </summary>
    public static class Flights
    {
        /// <summary>The flight hour records kept on a flight or a simulator session.</summary>
        public static IEnumerable<JObject> Records(JObject holder)
        {
            return holder?["Fhr"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        /// <summary>POST WS/Abinitio/GetFlightGlobalInfos {Code}: the centre's physical resources and the cancellation reasons.</summary>
        public static IResult GlobalInfos(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["Code"];
            var resources = store.Centre(tc)?["PhysicalResources"] ?? new JArray();
            return Endpoints.Answer(new JObject
            {
                ["PhysicalResources"] = new JArray(resources.Select(r => new JObject
                {
                    ["Id"] = r["Id"], ["Code"] = r["Code"], ["Name"] = r["Name"], ["ResourceTypeCode"] = r["ResourceTypeCode"],
                    ["SingleMultiEngine"] = r["SingleMultiEngine"], ["TrainingCenterCode"] = tc,
                })),
                ["FlightCancellationReasons"] = store.List("flightCancellationReasons").DeepClone(),
            });
        }

        /// <summary>POST WS/Abinitio/GetFlights {TrainingCenterCode, InstructorId, ListOfSessionId}.</summary>
        public static IResult Get(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TrainingCenterCode"];
            if (!grant.Centres().Contains(tc))
            {
                return Endpoints.Answer(null, Auth.UnauthorizedAccess, "No subscription on this training centre.");
            }
            var ids = (model["ListOfSessionId"] ?? new JArray()).Select(s => (int)s).ToList();
            return Endpoints.Answer(Data(store, tc, ids, (int?)model["InstructorId"] ?? 0));
        }

        /// <summary>
        /// POST WS/Abinitio/SaveFlightHourRecords {TrainingCenterCode, InstructorId, SessionId, FlightHourRecords,
        /// FlightFHRComment}: adds, changes (by Id or InternalGuid) or deletes (ToBeDeleted) the records, each with a new
        /// row version and its missions' status code and teaching unit; a mission's status goes to its session.
        /// </summary>
        public static IResult SaveRecords(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TrainingCenterCode"];
            var sessionId = (int?)model["SessionId"] ?? 0;
            var session = store.Sessions(tc).FirstOrDefault(s => (int)s["Id"] == sessionId && (bool?)s["IsFHR"] == true);
            if (session == null || !grant.Centres().Contains(tc))
            {
                return Endpoints.Answer(null, Auth.Error, "Unknown session.");
            }
            var holder = store.FlightOf(session) ?? session;
            var records = holder["Fhr"] as JArray ?? (JArray)(holder["Fhr"] = new JArray());
            foreach (JObject record in model["FlightHourRecords"] ?? new JArray())
            {
                var id = (int?)record["Id"] ?? 0;
                var known = records.OfType<JObject>().FirstOrDefault(r => (id != 0 && (int)r["Id"] == id)
                    || (record["InternalGuid"]?.Type == JTokenType.String && (string)r["InternalGuid"] == (string)record["InternalGuid"]));
                known?.Remove();
                if ((bool?)record["ToBeDeleted"] == true)
                {
                    continue;
                }
                var saved = (JObject)record.DeepClone();
                saved["Id"] = known?["Id"] ?? (id != 0 ? id : store.NextId());
                saved["FlightId"] = FlightIdOf(store, session);
                saved["RowVerStr"] = store.NextRowVersion();
                saved["IsModified"] = false;
                foreach (var mission in saved["MissionValues"] ?? new JArray())
                {
                    SaveMission(store, tc, mission);
                }
                records.Add(saved);
            }
            holder["FlightFHRComment"] = model["FlightFHRComment"];
            holder["RowVerStr"] = store.NextRowVersion();
            return Endpoints.Answer(Data(store, tc, new List<int> { sessionId }, (int?)model["InstructorId"] ?? 0));
        }

        /// <summary>POST WS/Abinitio/CreateFlightObjectForSimu {TrainingCenterCode, SessionId, ...}: the session's flight id.</summary>
        public static IResult CreateForSimulator(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TrainingCenterCode"];
            var session = store.Sessions(tc).FirstOrDefault(s => (int)s["Id"] == ((int?)model["SessionId"] ?? 0) && (bool?)s["IsFHR"] == true);
            if (session == null || store.FlightOf(session) != null || !grant.Centres().Contains(tc))
            {
                return Endpoints.Answer(0, Auth.Error, "Not a simulator session with a flight hour record.");
            }
            if (session["SimFlightId"] == null)
            {
                session["SimFlightId"] = store.NextId();
                session["LocationStart"] = model["LocationStart"];
                session["LocationEnd"] = model["LocationEnd"];
                session["PhysicalResourceCode"] = string.IsNullOrEmpty((string)model["PhysicalResourceCode"]) ? null : model["PhysicalResourceCode"];
            }
            return Endpoints.Answer(session["SimFlightId"]);
        }

        /// <summary>POST WS/Abinitio/SaveFlightBlockOnOff {TrainingCenterCode, FlightId, DateTime, BlockOnOff "ON"|"OFF"}.</summary>
        public static IResult SaveBlock(Store store, Grant grant, JObject model)
        {
            var flight = FlightById(store, grant, model);
            var kind = (string)model["BlockOnOff"];
            var date = Store.ReadDate(model["DateTime"]);
            if (flight == null || date == null || (kind != "ON" && kind != "OFF"))
            {
                return Endpoints.Answer(false);
            }
            flight[kind == "OFF" ? "BlockOff" : "BlockOn"] = Store.Iso(date);
            return Endpoints.Answer(true);
        }

        /// <summary>POST WS/Abinitio/SavePhysicalResourceFhr {FlightId, TrainingCenterCode, PhysicalResourceCode}.</summary>
        public static IResult SaveResource(Store store, Grant grant, JObject model)
        {
            var flight = FlightById(store, grant, model);
            var code = (string)model["PhysicalResourceCode"];
            var known = store.Centre((string)model["TrainingCenterCode"])?["PhysicalResources"]?.Any(r => (string)r["Code"] == code) == true;
            if (flight == null || !known)
            {
                return Endpoints.Answer(false);
            }
            flight["Eqp"] = code;
            return Endpoints.Answer(true);
        }

        /// <summary>POST WS/Abinitio/SaveFlightCancellation {FlightId, TrainingCenterCode, FlightCancellationReasonLabelId, FlightCancellationDate}.</summary>
        public static IResult SaveCancellation(Store store, Grant grant, JObject model)
        {
            var flight = FlightById(store, grant, model);
            var reason = (int?)model["FlightCancellationReasonLabelId"] ?? 0;
            if (flight == null || !store.List("flightCancellationReasons").Any(r => (int)r["Id"] == reason))
            {
                return Endpoints.Answer(false);
            }
            flight["CancellationReasonId"] = reason;
            flight["CancellationDate"] = Store.Iso(Store.ReadDate(model["FlightCancellationDate"]) ?? DateTime.Now);
            return Endpoints.Answer(true);
        }

        /// <summary>The FlightHttpModel of the asked sessions that have a flight hour record.</summary>
        private static JObject Data(Store store, string tc, List<int> sessionIds, int subscriberId)
        {
            var sessions = store.Sessions(tc).Where(s => sessionIds.Contains((int)s["Id"]) && (bool?)s["IsFHR"] == true).ToList();
            var people = sessions.SelectMany(s => store.FlightOf(s) is JObject f ? Missions(store, s, f) : new[] { s }).Distinct().ToList();
            return new JObject
            {
                ["Sessions"] = new JArray(sessions.Select(s => Flight(store, tc, s, subscriberId))),
                ["Instructors"] = new JArray(people.SelectMany(s => s["Insts"]).Select(i => (string)i["Code"]).Distinct()
                    .Select(code => store.Instructor(tc, code)).Where(i => i != null).Select(i => new JObject
                    {
                        ["Id"] = i["InstructorId"], ["FirstName"] = i["FN"], ["LastName"] = i["LN"], ["Code"] = i["Code"], ["IsPhoto"] = i["Photo"] != null,
                    })),
                ["Trainees"] = new JArray(people.SelectMany(s => s["Trns"]).Select(t => (int)t["Id"]).Distinct()
                    .Select(id => store.Trainee(tc, id)).Where(t => t != null).Select(t => new JObject
                    {
                        ["TraineeId"] = t["Id"], ["FirstName"] = t["FN"], ["LastName"] = t["LN"], ["IsPhoto"] = t["Photo"] != null,
                    })),
                ["SeatRoles"] = store.List("seatRoles").DeepClone(),
            };
        }

        private static JObject Flight(Store store, string tc, JObject session, int subscriberId)
        {
            var flight = store.FlightOf(session);
            var holder = flight ?? session;
            var start = Store.ReadDate(flight?["BlockOff"]) ?? store.SessionStart(session);
            var end = Store.ReadDate(flight?["BlockOn"]) ?? store.SessionEnd(session);
            var resource = (string)(flight?["Eqp"] ?? session["PhysicalResourceCode"]) ?? ((string)session["Eqps"])?.Split(',')[0];
            var records = Records(holder).ToList();
            var cancelled = flight?["CancellationReasonId"] != null;
            int Saved(bool done) => done ? 3 : 0;
            var seats = (flight == null ? new[] { session } : Missions(store, session, flight))
                .SelectMany(s => s["Trns"].Select(t => (Trainee: (int)t["Id"], Instructor: MainInstructorId(store, tc, s)))).GroupBy(seat => seat.Trainee).Select(g => g.First());
            return new JObject
            {
                ["SessionId"] = session["Id"], ["SubscribedInstructorId"] = subscriberId, ["FlightId"] = FlightIdOf(store, session),
                ["DatetimeStart"] = Store.Iso(start), ["DatetimeEnd"] = Store.Iso(end),
                ["LocationStart"] = flight?["AirportFrom"] ?? session["LocationStart"], ["LocationEnd"] = flight?["AirportTo"] ?? session["LocationEnd"],
                ["CourseId"] = store.CourseOf(session)["Id"], ["PromotionId"] = PromotionIdOf(store, tc, flight),
                ["PhysicalResourceId"] = store.Centre(tc)["PhysicalResources"]?.FirstOrDefault(r => (string)r["Code"] == resource)?["Id"] ?? 0,
                ["PhysicalResourceCode"] = resource,
                ["FlightCancellationReasonLabelId"] = flight?["CancellationReasonId"], ["FlightCancellationDate"] = flight?["CancellationDate"],
                ["FlightDuration"] = (int)(end - start).TotalMinutes, ["FlightFHRComment"] = holder["FlightFHRComment"],
                ["IsFlight"] = flight != null, ["RowVerStr"] = holder["RowVerStr"] ?? "RV0",
                ["BlockOffSaveStatus"] = Saved(flight?["BlockOff"] != null), ["BlockOnSaveStatus"] = Saved(flight?["BlockOn"] != null),
                ["PhysicalResourceSaveStatus"] = Saved(flight?["Eqp"] != null), ["CancellationReasonSaveStatus"] = Saved(cancelled), ["FlightHourRecordSaveStatus"] = Saved(records.Count > 0),
                ["IsFlightPlanned"] = flight != null && !cancelled && flight["BlockOff"] == null && flight["BlockOn"] == null,
                ["IsFlightStarted"] = flight?["BlockOff"] != null && flight["BlockOn"] == null, ["IsFlightLanded"] = flight?["BlockOn"] != null,
                ["FlightHourRecord"] = new JArray(records.Select(r => r.DeepClone())),
                ["FlightListOfSeat"] = new JArray(seats.Select((seat, i) => new JObject
                {
                    ["Id"] = i + 1, ["FligthId"] = FlightIdOf(store, session), ["SeatNumber"] = i + 1, ["TraineeId"] = seat.Trainee, ["InstructorId"] = seat.Instructor,
                })),
                ["FlightListOfVia"] = new JArray(((string)flight?["Vias"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select((via, i) => new JObject
                {
                    ["Id"] = i + 1, ["FlightId"] = FlightIdOf(store, session), ["Via"] = via,
                })),
                ["HasPendingChanges"] = false, ["Validate"] = records.Count > 0, ["HasError"] = false,
            };
        }

        /// <summary>Puts a mission's status code and teaching unit on the saved value, and its status on the session.</summary>
        private static void SaveMission(Store store, string tc, JToken mission)
        {
            var status = store.List("missionStatus").FirstOrDefault(m => (int)m["Id"] == ((int?)mission["MissionStatusId"] ?? 0));
            var session = store.Sessions(tc).FirstOrDefault(s => (int)s["Id"] == ((int?)mission["SessionId"] ?? 0));
            mission["MissionStatusCode"] = status?["Code"];
            mission["TU"] = session?["TU"];
            if (session != null && status != null)
            {
                session["MissionStatusId"] = status["Id"];
            }
        }

        private static IEnumerable<JObject> Missions(Store store, JObject session, JObject flight)
        {
            return store.CourseOf(session)["Sessions"].OfType<JObject>().Where(s => (int?)s["FlightId"] == (int)flight["FlightId"]);
        }

        /// <summary>A flight's promotion id: the rank of its "Promo" among the promotions of the centre's flights (0 without one).</summary>
        private static int PromotionIdOf(Store store, string tc, JObject flight)
        {
            var promotions = store.Courses(tc).SelectMany(c => c["Flights"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                .Select(f => (string)f["Promo"]).Where(p => p != null).Distinct().ToList();
            return promotions.IndexOf((string)flight?["Promo"]) + 1;
        }

        /// <summary>The id of a session's main instructor (0 when it has none).</summary>
        private static int MainInstructorId(Store store, string tc, JObject session)
        {
            var main = session["Insts"]?.FirstOrDefault(i => (string)i["Role"] == "Main") ?? session["Insts"]?.FirstOrDefault();
            return (int?)store.Instructor(tc, (string)main?["Code"])?["InstructorId"] ?? 0;
        }

        private static int FlightIdOf(Store store, JObject session)
        {
            return (int?)store.FlightOf(session)?["FlightId"] ?? (int?)session["SimFlightId"] ?? 0;
        }

        /// <summary>The planned flight named by FlightId in a centre the token is granted.</summary>
        private static JObject FlightById(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TrainingCenterCode"];
            var flightId = (int?)model["FlightId"] ?? 0;
            return grant.Centres().Contains(tc)
                ? store.Courses(tc).SelectMany(c => c["Flights"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).FirstOrDefault(f => (int)f["FlightId"] == flightId)
                : null;
        }
    }
}
