// Stand-in for MyControlTower's planning: rest/Planning and rest/GetSessionConflicts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The planning of the token's subscribers (PlanningHttpModel): per training centre the courses where one of them
    /// is instructor or trainee, with their sessions and flights inside the time frames, and the session conflicts.
    /// </summary>
    public static class Planning
    {
        /// <summary>GET rest/Planning?tc=&amp;courseid=: all granted centres, or one course (time frames ignored).</summary>
        public static IResult Get(Store store, HttpRequest request, Grant grant)
        {
            var tc = (string)request.Query["tc"];
            int.TryParse(request.Query["courseid"], out var courseId);
            var frame = store.Data["timeframe"];
            DateTime Day(string name) => DateTime.Today.AddDays((int)frame[name]);
            var planning = new JObject
            {
                ["TCs"] = new JArray(grant.Centres().Where(c => string.IsNullOrEmpty(tc) || c == tc).Select(c => Centre(store, grant, c, courseId))),
                ["TimeframeBookingLow"] = Store.Iso(Day("BookingLow")),
                ["TimeframeBookingHigh"] = Store.Iso(Day("BookingHigh")),
                ["TimeframeCourseLow"] = Store.Iso(Day("CourseLow")),
                ["TimeframeCourseHigh"] = Store.Iso(Day("CourseHigh")),
                ["TimeframeSessionLow"] = Store.Iso(Day("SessionLow")),
                ["TimeframeSessionHigh"] = Store.Iso(Day("SessionHigh")),
            };
            var tasks = Tasks.Of(store, grant).ToList();
            planning["HasTask"] = tasks.Any(t => Tasks.PtrTasks(t).Any());
            planning["HasAttendance"] = tasks.Any(t => t["Attendance"]?["Days"]?.Any() == true);
            planning["HasAssessment"] = tasks.Any(t => Tasks.AssessmentTasks(t).Any());
            return Endpoints.Answer(planning);
        }

        /// <summary>GET rest/GetSessionConflicts?tc=&amp;sessionId=.</summary>
        public static IResult Conflicts(Store store, HttpRequest request, Grant grant)
        {
            var tc = (string)request.Query["tc"];
            int.TryParse(request.Query["sessionId"], out var sessionId);
            var session = store.Sessions(tc).FirstOrDefault(s => (int)s["Id"] == sessionId);
            if (session == null || !grant.Centres().Contains(tc))
            {
                return Endpoints.Answer(null, Auth.Error, "Unknown session.");
            }
            return Endpoints.Answer(new JObject { ["SessionId"] = sessionId, ["TcCode"] = tc, ["Conflicts"] = new JArray(ConflictsOf(store, tc, session)) });
        }

        private static JObject Centre(Store store, Grant grant, string tc, int courseId)
        {
            var who = new Participant(store, grant, tc);
            var frame = store.Data["timeframe"];
            bool Within(DateTime from, DateTime to, string low, string high) =>
                from < DateTime.Today.AddDays((int)frame[high] + 1) && to > DateTime.Today.AddDays((int)frame[low]);

            var courses = new JArray();
            foreach (var course in store.Courses(tc).Where(c => who.In(c) && (courseId == 0 || (int)c["Id"] == courseId)))
            {
                var booking = (int?)course["IsBooking"] == 1;
                var from = CourseFrom(course);
                var to = CourseTo(course);
                if (courseId == 0 && !Within(from, to, booking ? "BookingLow" : "CourseLow", booking ? "BookingHigh" : "CourseHigh"))
                {
                    continue;
                }
                var sessions = course["Sessions"].OfType<JObject>().Where(s => who.In(s)
                    && (courseId > 0 || Within(store.SessionStart(s), store.SessionEnd(s), "SessionLow", "SessionHigh"))).ToList();
                courses.Add(Course(store, tc, course, sessions, who));
            }

            var sessionsShown = courses.SelectMany(c => c["ListOfSessions"]).ToList();
            var instructorCodes = sessionsShown.SelectMany(s => s["ListOfInsts"]).Select(i => (string)i["Code"]).Distinct();
            var traineeIds = sessionsShown.SelectMany(s => s["ListOfTrns"]).Select(t => (int)t["Id"])
                .Concat(courses.Select(c => c["Registration"]).Where(r => r.Type != JTokenType.Null).Select(r => (int)r["TraineeId"])).Distinct();
            var centre = store.Centre(tc);
            return new JObject
            {
                ["Code"] = tc,
                ["Courses"] = courses,
                ["Instructors"] = new JArray(instructorCodes.Select(code => store.Instructor(tc, code)).Where(i => i != null).Select(i => new JObject
                {
                    ["InstructorId"] = i["InstructorId"], ["Code"] = i["Code"], ["FN"] = i["FN"], ["LN"] = i["LN"], ["Phone"] = i["Phone"], ["Mail"] = i["Mail"],
                })),
                ["Trainees"] = new JArray(traineeIds.Select(id => store.Trainee(tc, id)).Where(t => t != null).Select(t => new JObject
                {
                    ["Id"] = t["Id"], ["Cust"] = t["Cust"], ["FN"] = t["FN"], ["LN"] = t["LN"], ["AdditionalInfo"] = t["AdditionalInfo"]?.DeepClone(),
                })),
                ["Genders"] = store.Data["genders"]?.DeepClone(),
                ["Countries"] = store.Data["countries"]?.DeepClone(),
                ["PrefixRanks"] = store.Data["prefixRanks"]?.DeepClone(),
                ["MissionStatus"] = store.Data["missionStatus"]?.DeepClone(),
                ["Equipments"] = new JArray((centre?["PhysicalResources"] ?? new JArray()).Select(r => new JObject
                {
                    ["Code"] = r["Code"],
                    ["AircraftTypes"] = new JArray(new JObject { ["Code"] = r["AircraftType"], ["SingleMultiEngine"] = r["SingleMultiEngine"] }),
                })),
            };
        }

        private static JObject Course(Store store, string tc, JObject course, List<JObject> sessions, Participant who)
        {
            var asTrainee = course["Sessions"].OfType<JObject>().Any(s => who.AsTrainee(s)) && !course["Sessions"].OfType<JObject>().Any(s => who.AsInstructor(s));
            var registration = course["Registrations"]?.FirstOrDefault(r => who.TraineeIds.Contains((int)r["TraineeId"]));
            var flightIds = sessions.Select(s => (int?)s["FlightId"] ?? 0).Where(id => id > 0).Distinct().ToList();
            return new JObject
            {
                ["Id"] = course["Id"], ["Code"] = course["Code"], ["IsBooking"] = course["IsBooking"] ?? 0, ["IsNetwork"] = course["IsNetwork"] ?? false,
                ["NetworkPartner"] = course["NetworkPartner"], ["CT"] = course["CT"], ["CTRev"] = course["CTRev"], ["CTF"] = course["CTF"],
                ["DomainCode"] = course["DomainCode"], ["From"] = Store.Iso(CourseFrom(course)), ["To"] = Store.Iso(CourseTo(course)), ["Loc"] = course["Loc"],
                ["Profile"] = asTrainee || (registration != null && !who.InstructorCodes.Any()) ? 0 : 1,
                ["IsDigitalized"] = course["IsDigitalized"] ?? false,
                ["NbTrainees"] = course["Sessions"].SelectMany(s => s["Trns"]).Select(t => (int)t["Id"]).Distinct().Count(),
                ["Registration"] = registration == null ? null : new JObject { ["TraineeId"] = registration["TraineeId"], ["Crew"] = registration["Crew"] },
                ["ListOfSessions"] = new JArray(sessions.Select(s => Session(store, tc, s, who))),
                ["FlightInfos"] = new JArray(flightIds.Select(id => FlightInfo(store, tc, course, id, sessions, who))),
            };
        }

        private static JObject Session(Store store, string tc, JObject session, Participant who)
        {
            var grades = GradeSheets.StatusOf(store, tc, session);
            var flight = store.FlightOf(session);
            return new JObject
            {
                ["Id"] = session["Id"], ["Eqps"] = flight?["Eqp"] ?? session["Eqps"], ["TU"] = session["TU"],
                ["From"] = Store.Iso(store.SessionStart(session)), ["To"] = Store.Iso(store.SessionEnd(session)),
                ["HasGradeSheet"] = session["HasGradeSheet"] ?? false, ["GradeSheetStatus"] = grades.Status, ["GSIndicator"] = grades.Indicator,
                ["IsFHR"] = session["IsFHR"] ?? false, ["FHRValidated"] = flight == null && Flights.Records(session).Any(),
                ["Remark"] = session["Remark"], ["IsConflict"] = ConflictsOf(store, tc, session).Any(),
                ["IsFlight"] = flight != null, ["FlightId"] = flight?["FlightId"] ?? 0, ["MissionStatusId"] = session["MissionStatusId"] ?? 0,
                ["IsRemedial"] = session["IsRemedial"] ?? false, ["IsSUP"] = session["IsSUP"] ?? false,
                ["EquipmentConfCode"] = session["EquipmentConfCode"], ["EquipmentConfAcModel"] = session["EquipmentConfAcModel"],
                ["EquipmentConfEngineModel"] = session["EquipmentConfEngineModel"], ["SystemUnitCode"] = session["SystemUnitCode"],
                ["TraineeSubscription"] = who.AsTrainee(session) && !who.AsInstructor(session),
                ["ListOfInsts"] = new JArray(session["Insts"].Select(i => new JObject { ["Code"] = i["Code"], ["Role"] = i["Role"] })),
                ["ListOfTrns"] = new JArray(session["Trns"].Select(t => new JObject
                {
                    ["Id"] = t["Id"], ["Crew"] = t["Crew"], ["Role"] = t["Role"], ["IsSeatActive"] = t["IsSeatActive"] ?? true,
                    ["GradeSheetStatus"] = GradeSheets.TraineeStatus(store, tc, (int)session["Id"], (int)t["Id"]),
                })),
            };
        }

        private static JObject FlightInfo(Store store, string tc, JObject course, int flightId, List<JObject> sessions, Participant who)
        {
            var flight = course["Flights"].OfType<JObject>().First(f => (int)f["FlightId"] == flightId);
            var missions = sessions.Where(s => (int?)s["FlightId"] == flightId).ToList();
            var blockOff = Store.ReadDate(flight["BlockOff"]);
            var blockOn = Store.ReadDate(flight["BlockOn"]);
            var cancelled = flight["CancellationReasonId"] != null;
            var indicators = missions.Where(m => (bool?)m["HasGradeSheet"] == true).Select(m => GradeSheets.StatusOf(store, tc, m).Indicator).ToList();
            return new JObject
            {
                ["FlightId"] = flightId, ["Promo"] = flight["Promo"], ["AirportFrom"] = flight["AirportFrom"], ["AirportTo"] = flight["AirportTo"],
                ["Vias"] = flight["Vias"], ["Eqp"] = flight["Eqp"],
                ["InitialDatetimeStart"] = Store.Iso(Store.StartOf(flight)), ["InitialDatetimeEnd"] = Store.Iso(Store.EndOf(flight)),
                ["DatetimeStart"] = Store.Iso(blockOff ?? Store.StartOf(flight)), ["DatetimeEnd"] = Store.Iso(blockOn ?? Store.EndOf(flight)),
                ["IsValidated"] = Flights.Records(flight).Any(), ["IsNoCursus"] = flight["IsNoCursus"] ?? false,
                ["IsNoCursusWithTraineeMission"] = flight["IsNoCursusWithTraineeMission"] ?? false, ["IsFlight"] = true,
                ["IsFlightCancelled"] = cancelled, ["IsFlightPlanned"] = !cancelled && blockOff == null && blockOn == null,
                ["IsFlightStarted"] = blockOff != null && blockOn == null, ["IsFlightLanded"] = blockOn != null,
                ["TraineeSubscription"] = missions.All(m => who.AsTrainee(m) && !who.AsInstructor(m)),
                ["HasGradeSheet"] = indicators.Count > 0,
                ["GSIndicator"] = indicators.Count > 0 && indicators.All(i => i == "C") ? "C" : indicators.Any(i => i != null) ? "P" : null,
                ["Comment"] = flight["FlightFHRComment"],
            };
        }

        /// <summary>
        /// The other sessions of the centre overlapping this one in time that share an instructor or a trainee, one line
        /// each (missions of the same flight are not in conflict).
        /// </summary>
        public static IEnumerable<string> ConflictsOf(Store store, string tc, JObject session)
        {
            var from = store.SessionStart(session);
            var to = store.SessionEnd(session);
            var flightId = (int?)session["FlightId"] ?? 0;
            foreach (var other in store.Sessions(tc).Where(o => o != session && (flightId == 0 || (int?)o["FlightId"] != flightId)))
            {
                if (store.SessionStart(other) >= to || store.SessionEnd(other) <= from)
                {
                    continue;
                }
                var instructors = other["Insts"].Select(i => (string)i["Code"]).Intersect(session["Insts"].Select(i => (string)i["Code"]));
                var trainees = other["Trns"].Select(t => (int)t["Id"]).Intersect(session["Trns"].Select(t => (int)t["Id"]))
                    .Select(id => store.Trainee(tc, id)).Where(t => t != null).Select(t => $"{t["FN"]} {t["LN"]}");
                var people = instructors.Concat(trainees).ToList();
                if (people.Count > 0)
                {
                    var start = store.SessionStart(other);
                    var when = $"{start.ToString("dd MMM HH:mm", CultureInfo.InvariantCulture)}-{store.SessionEnd(other):HH:mm}";
                    yield return $"{store.CourseOf(other)["Code"]} {other["TU"]} {when}: {string.Join(", ", people)}";
                }
            }
        }

        public static DateTime CourseFrom(JObject course)
        {
            return DateTime.Today.AddDays((int)course["FromDay"]);
        }

        public static DateTime CourseTo(JObject course)
        {
            return DateTime.Today.AddDays((int)course["ToDay"]).AddHours(23).AddMinutes(59);
        }

        /// <summary>The token's subscribers in one centre, and how they take part in sessions and courses.</summary>
        private class Participant
        {
            public Participant(Store store, Grant grant, string tc)
            {
                TraineeIds = grant.Ids(tc, 0).ToList();
                InstructorCodes = grant.Ids(tc, 1).Select(id => (string)store.InstructorById(tc, id)?["Code"]).ToList();
            }

            public List<int> TraineeIds { get; }

            public List<string> InstructorCodes { get; }

            public bool AsTrainee(JObject session)
            {
                return session["Trns"].Any(t => TraineeIds.Contains((int)t["Id"]));
            }

            public bool AsInstructor(JObject session)
            {
                return session["Insts"].Any(i => InstructorCodes.Contains((string)i["Code"]));
            }

            public bool In(JObject sessionOrCourse)
            {
                if (sessionOrCourse["Sessions"] is JArray sessions)
                {
                    return sessions.OfType<JObject>().Any(In) || sessionOrCourse["Registrations"]?.Any(r => TraineeIds.Contains((int)r["TraineeId"])) == true;
                }
                return AsTrainee(sessionOrCourse) || AsInstructor(sessionOrCourse);
            }
        }
    }
}
