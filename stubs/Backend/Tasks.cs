// Stand-in for MyControlTower's trainee tasks: rest/GetToDoList, rest/GetTraineeTasksHistory and rest/UpdateToDoList.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// A trainee's tasks (TraineeTasksResult): practical training record tasks, attendance days and assessment tasks of
    /// the data's "traineeTasks" (one item per trainee seat on a digitalized course). The to-do list holds the unsigned
    /// ones, the history the signed ones; UpdateToDoList signs them.
    /// </summary>
    public static class Tasks
    {
        private enum Kind { Ptr, Attendance, Assessment }

        /// <summary>The task seats of the token's trainee subscribers.</summary>
        public static IEnumerable<JObject> Of(Store store, Grant grant)
        {
            return store.List("traineeTasks").OfType<JObject>().Where(t => grant.Ids((string)t["TC"], 0).Contains((int)t["TraineeId"]));
        }

        public static IEnumerable<JObject> PtrTasks(JObject seat)
        {
            return TasksOf(seat["Ptr"]);
        }

        public static IEnumerable<JObject> AssessmentTasks(JObject seat)
        {
            return TasksOf(seat["Assessment"]);
        }

        /// <summary>GET rest/GetToDoList?getPtrTask=&amp;getAttendance=&amp;getAssessment=: the unsigned tasks.</summary>
        public static IResult ToDoList(Store store, HttpRequest request, Grant grant)
        {
            bool Asked(string name) => !bool.TryParse(request.Query[name], out var asked) || asked;
            var seats = Of(store, grant).ToList();
            return Endpoints.Answer(Result(store, seats, false, Asked("getPtrTask"), Asked("getAttendance"), Asked("getAssessment")));
        }

        /// <summary>GET rest/GetTraineeTasksHistory?tcCode=&amp;courseId=: the signed tasks of one course.</summary>
        public static IResult History(Store store, HttpRequest request, Grant grant)
        {
            int.TryParse(request.Query["courseId"], out var courseId);
            var seats = Of(store, grant).Where(t => (string)t["TC"] == request.Query["tcCode"] && (int)t["CourseId"] == courseId).ToList();
            return Endpoints.Answer(Result(store, seats, true, true, true, true));
        }

        /// <summary>
        /// POST rest/UpdateToDoList: signs each sent task found unsigned on the trainee's seat; per centre the ids signed
        /// and the ids refused, for each kind of task sent (null for a kind not sent).
        /// </summary>
        public static IResult Update(Store store, Grant grant, JObject model)
        {
            var results = new JArray();
            foreach (var centre in model["ToDoListTrainingCenter"] ?? new JArray())
            {
                var tc = (string)centre["TrainingCenterCode"];
                var seats = Of(store, grant).Where(t => (string)t["TC"] == tc).ToList();
                results.Add(new JObject
                {
                    ["TrainingCenterCode"] = tc,
                    ["GeneralError"] = null,
                    ["ResultPtr"] = Sign(seats, centre["PtrTaskValue"], "PtrTaskValueId", s => PtrTasks(s)),
                    ["ResultAttendance"] = Sign(seats, centre["AttendanceValue"], "AttendanceValueId", s => s["Attendance"]?["Days"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>()),
                    ["ResultAssessment"] = Sign(seats, centre["AssessmentTaskValue"], "AssessmentTaskValueId", s => AssessmentTasks(s)),
                });
            }
            return Endpoints.Answer(results);
        }

        private static JToken Sign(List<JObject> seats, JToken values, string idName, Func<JObject, IEnumerable<JObject>> tasksOf)
        {
            if (values == null || !values.Any())
            {
                return null;
            }
            var success = new JArray();
            var errors = new JArray();
            foreach (var value in values)
            {
                var id = (int)value[idName];
                var task = seats.Where(s => (int)s["SeatId"] == (int)value["SeatId"]).SelectMany(tasksOf).FirstOrDefault(t => (int)t["Id"] == id && SignedOn(t) == null);
                if (task == null)
                {
                    errors.Add(id.ToString());
                    continue;
                }
                task["SignedOn"] = Store.Iso(DateTime.Now);
                if ((bool?)value["IsRemedial"] == true)
                {
                    task["RemedialOn"] = task["SignedOn"];
                }
                success.Add(id.ToString());
            }
            return new JObject { ["Success"] = success, ["Errors"] = errors };
        }

        /// <summary>The TraineeTasksResult of seats: per centre and course, the signed (history) or unsigned tasks.</summary>
        private static JObject Result(Store store, List<JObject> seats, bool signed, bool ptr, bool attendance, bool assessment)
        {
            var centres = seats.Select(s => (string)s["TC"]).Distinct().ToList();
            // A centre with no course to show is left out (the app then says there is no task).
            JArray PerCentre(bool asked, Func<string, JObject> build) => asked ? new JArray(centres.Select(build).Where(c => c["Courses"].Any())) : new JArray();
            return new JObject
            {
                ["Ptr"] = PerCentre(ptr, tc => new JObject { ["TC"] = tc, ["Courses"] = Courses(store, seats, tc, s => Phases(s["Ptr"], s, signed, Kind.Ptr)) }),
                ["Attendance"] = PerCentre(attendance, tc => new JObject { ["TC"] = tc, ["Courses"] = Courses(store, seats, tc, s => AttendanceDays(s, signed)) }),
                ["Assessment"] = PerCentre(assessment, tc => new JObject
                {
                    ["TC"] = tc,
                    ["States"] = store.List("assessmentStates").DeepClone(),
                    ["Courses"] = Courses(store, seats, tc, s => Phases(s["Assessment"], s, signed, Kind.Assessment)),
                }),
            };
        }

        /// <summary>The courses of a centre's seats that have tasks to show, each with what <paramref name="content"/> adds.</summary>
        private static JArray Courses(Store store, List<JObject> seats, string tc, Func<JObject, JObject> content)
        {
            var courses = new JArray();
            foreach (var seat in seats.Where(s => (string)s["TC"] == tc))
            {
                var body = content(seat);
                if (body == null)
                {
                    continue;
                }
                var course = store.Courses(tc).FirstOrDefault(c => (int)c["Id"] == (int)seat["CourseId"]);
                var item = new JObject
                {
                    ["Id"] = seat["CourseId"], ["SeatId"] = seat["SeatId"], ["Code"] = course?["Code"], ["CourseType"] = course?["CT"],
                    ["From"] = course == null ? null : Store.Iso(Planning.CourseFrom(course)), ["FromStr"] = course == null ? null : Store.Iso(Planning.CourseFrom(course)),
                    ["To"] = course == null ? null : Store.Iso(Planning.CourseTo(course)),
                };
                item.Merge(body);
                courses.Add(item);
            }
            return courses;
        }

        private static JObject Phases(JToken phases, JObject seat, bool signed, Kind kind)
        {
            var result = new JArray();
            foreach (var phase in phases ?? new JArray())
            {
                var atas = new JArray();
                foreach (var ata in phase["Atas"])
                {
                    var tasks = ata["Tasks"].OfType<JObject>().Where(t => (SignedOn(t) != null) == signed).Select(t => TaskItem(t, seat, kind)).ToList();
                    if (tasks.Count > 0)
                    {
                        atas.Add(new JObject { ["Code"] = ata["Code"], ["Name"] = ata["Name"], ["AtaOrder"] = ata["AtaOrder"], ["Tasks"] = new JArray(tasks) });
                    }
                }
                if (atas.Count > 0)
                {
                    result.Add(new JObject { ["Code"] = phase["Code"], ["Atas"] = atas });
                }
            }
            return result.Count == 0 ? null : new JObject { ["Phases"] = result };
        }

        private static JObject TaskItem(JObject task, JObject seat, Kind kind)
        {
            var item = new JObject
            {
                ["Id"] = task["Id"], ["Reference"] = task["Reference"], ["Subject"] = task["Subject"], ["TaskOrder"] = task["TaskOrder"],
                ["SeatId"] = seat["SeatId"], ["SignedOnStr"] = SignedOn(task),
            };
            if (kind == Kind.Assessment)
            {
                item["State"] = task["State"];
                item["IsOk"] = task["IsOk"] ?? false;
                item["IsRemedial"] = task["IsRemedial"] ?? false;
                item["RemedialOnStr"] = task["RemedialOn"];
            }
            return item;
        }

        private static JObject AttendanceDays(JObject seat, bool signed)
        {
            var days = (seat["Attendance"]?["Days"] ?? new JArray()).Where(d => (SignedOn(d) != null) == signed).Select(d =>
            {
                var day = Store.Iso(DateTime.Today.AddDays((int)d["Day"]));
                return new JObject
                {
                    ["Id"] = d["Id"], ["Day"] = day, ["DayStr"] = day,
                    ["MissingHoursTheo"] = d["MissingHoursTheo"] ?? 0, ["MissingHoursPract"] = d["MissingHoursPract"] ?? 0,
                    ["RecoveryTheo"] = d["RecoveryTheo"] ?? 0, ["RecoveryPract"] = d["RecoveryPract"] ?? 0, ["SignedOnStr"] = SignedOn(d),
                };
            }).ToList();
            return days.Count == 0 ? null : new JObject { ["Kpi"] = seat["Attendance"]["Kpi"] ?? 100, ["Days"] = new JArray(days) };
        }

        /// <summary>When a task or day was signed: "SignedOn" once the app signed it, or the data's "SignedDay" (offset from today, 17:00).</summary>
        private static string SignedOn(JToken task)
        {
            var day = (int?)task["SignedDay"];
            return (string)task["SignedOn"] ?? (day.HasValue ? Store.Iso(DateTime.Today.AddDays(day.Value).AddHours(17)) : null);
        }

        private static IEnumerable<JObject> TasksOf(JToken phases)
        {
            return (phases ?? new JArray()).SelectMany(p => p["Atas"]).SelectMany(a => a["Tasks"]).OfType<JObject>();
        }
    }
}
