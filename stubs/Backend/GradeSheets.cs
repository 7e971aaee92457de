// Stand-in for MyControlTower's grade sheets: rest/GetGradeSheetGlobalInfos, rest/GradeSheet and rest/SaveGradeSheet.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// Grade sheets (GradeSheetHttpModel): the grade-sheet global infos, the sheets of asked sessions (with the earlier
    /// graded sessions of their course, for history), and their save. Saved sheets and assessments are kept in the
    /// data's "gradeSheets" and "assessments" lists, each tagged with its training centre ("TC").
    /// </summary>
    public static class GradeSheets
    {
        /// <summary>GET rest/GetGradeSheetGlobalInfos: every topic with its indicators, word pictures and observables.</summary>
        public static IResult GlobalInfos(Store store, HttpRequest request, Grant grant)
        {
            return Endpoints.Answer(new JObject
            {
                ["Topics"] = new JArray(store.List("gradeSheetTopics").Select(t => new JObject
                {
                    ["Id"] = t["Id"], ["Code"] = t["Code"], ["Name"] = t["Name"], ["Description"] = t["Description"],
                    ["GradeSheetTypeId"] = t["GradeSheetTypeId"], ["TotalNumberOfPoint"] = t["TotalNumberOfPoint"], ["Version"] = VersionOf(store, t),
                    ["PerformanceIndicators"] = t["PerformanceIndicators"]?.DeepClone() ?? new JArray(),
                    ["WordPictures"] = t["WordPictures"]?.DeepClone() ?? new JArray(),
                    ["Observables"] = t["Observables"]?.DeepClone() ?? new JArray(),
                })),
            });
        }

        /// <summary>POST rest/GradeSheet {TrainingCenterCode, InstructorId, Session:[{Id}]}.</summary>
        public static IResult Get(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TrainingCenterCode"];
            if (!grant.Ids(tc, 1).Contains((int?)model["InstructorId"] ?? 0))
            {
                return Endpoints.Answer(null, Auth.UnauthorizedAccess, "No instructor subscription on this training centre.");
            }
            return Endpoints.Answer(Data(store, tc, (model["Session"] ?? new JArray()).Select(s => (int)s["Id"])));
        }

        /// <summary>
        /// POST rest/SaveGradeSheet: upserts each trainee's sheet of the session (a type change drops its grades), upserts
        /// or deletes the grades sent, and answers the session's grade sheets as GradeSheet does; a grade of a topic it
        /// does not know is not kept and comes back with the Result "ERROR" (the app's per-topic error).
        /// </summary>
        public static IResult Save(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TrainingCenterCode"];
            var sessionIds = (model["ListOfSessionId"] ?? new JArray()).Select(s => (int)s).ToList();
            if (!grant.Ids(tc, 1).Contains((int?)model["InstructorId"] ?? 0))
            {
                return Endpoints.Answer(null, Auth.UnauthorizedAccess, "No instructor subscription on this training centre.");
            }
            var session = store.Sessions(tc).FirstOrDefault(s => sessionIds.Contains((int)s["Id"]) && (bool?)s["HasGradeSheet"] == true);
            if (session == null)
            {
                return Endpoints.Answer(null, Auth.Error, "Unknown session.");
            }
            var errors = new List<JObject>();
            foreach (var trainee in model["ListOfTraineesToBeValidated"] ?? new JArray())
            {
                var sheet = SaveSheet(store, tc, (int)session["Id"], trainee, model);
                var values = (model["ListOfGradeSheetAssessmentTopicValues"] ?? new JArray()).Where(v => (int)v["TraineeId"] == (int)trainee["TraineeId"]);
                foreach (var value in values)
                {
                    var error = SaveGrade(store, tc, sheet, value);
                    if (error != null)
                    {
                        errors.Add(error);
                    }
                }
            }
            var answer = Data(store, tc, sessionIds);
            ((JArray)answer["Assessments"]).Add(errors);
            return Endpoints.Answer(answer);
        }

        private static JObject SaveSheet(Store store, string tc, int sessionId, JToken trainee, JObject model)
        {
            var traineeId = (int)trainee["TraineeId"];
            var typeId = (int)trainee["GradeSheetTypeId"];
            var sheet = Sheet(store, tc, sessionId, traineeId);
            if (sheet == null)
            {
                sheet = new JObject { ["TC"] = tc, ["Id"] = store.NextId(), ["SessionId"] = sessionId, ["TraineeId"] = traineeId };
                store.List("gradeSheets").Add(sheet);
            }
            else if ((int?)sheet["GradeSheetTypeId"] != typeId)
            {
                foreach (var grade in Grades(store, tc).Where(a => (int)a["GradeSheetId"] == (int)sheet["Id"]).ToList())
                {
                    grade.Remove();
                }
            }
            var validated = (bool?)model["IsValidate"] == true && (bool?)trainee["SaveWithoutValidation"] != true;
            sheet["InstructorId"] = model["InstructorId"];
            sheet["GradeSheetTypeId"] = typeId;
            sheet["Version"] = store.List("gradeSheetTypes").FirstOrDefault(t => (int)t["Id"] == typeId)?["Ver"] ?? 1;
            sheet["IsValidated"] = validated;
            sheet["Validate"] = validated;
            sheet["ValidationComment"] = trainee["Comment"];
            sheet["ValidationDate"] = trainee["ValidationDate"];
            sheet["MissingMission"] = trainee["MissingMission"];
            sheet["NeedExtraTraining"] = trainee["NeedExtraTraining"] ?? false;
            sheet["IsPassed"] = trainee["IsPassed"];
            sheet["SaveWithoutValidation"] = trainee["SaveWithoutValidation"] ?? false;
            sheet["HasError"] = false;
            sheet["HasPendingChanges"] = false;
            sheet["SaveStatus"] = null;
            sheet["RowVerStr"] = store.NextRowVersion();
            return sheet;
        }

        /// <summary>Upserts or deletes a grade; a grade of an unknown topic is answered as an error row (null otherwise).</summary>
        private static JObject SaveGrade(Store store, string tc, JObject sheet, JToken value)
        {
            var topicId = (int)value["GradeSheetAssessmentTopicId"];
            var topic = store.List("gradeSheetTopics").FirstOrDefault(t => (int)t["Id"] == topicId);
            var grade = Grades(store, tc).FirstOrDefault(a => (int)a["GradeSheetId"] == (int)sheet["Id"] && (int)a["TopicId"] == topicId);
            if (topic == null)
            {
                return new JObject
                {
                    ["SessionId"] = sheet["SessionId"], ["TraineeId"] = sheet["TraineeId"], ["TopicId"] = topicId, ["AssessmentType"] = 0, ["GradeSheetId"] = sheet["Id"],
                    ["Value"] = value["Value"], ["Obs"] = value["Observables"], ["Result"] = "ERROR", ["RowVerStr"] = value["RowVerStr"], ["SaveStatus"] = null,
                };
            }
            if ((bool?)value["ToBeDeleted"] == true)
            {
                grade?.Remove();
                return null;
            }
            if (grade == null)
            {
                grade = new JObject { ["TC"] = tc, ["SessionId"] = sheet["SessionId"], ["TraineeId"] = sheet["TraineeId"], ["TopicId"] = topicId };
                store.List("assessments").Add(grade);
            }
            grade["TopicCode"] = topic["Code"];
            grade["AssessmentType"] = 0;
            grade["GradeSheetId"] = sheet["Id"];
            grade["Value"] = value["Value"];
            grade["Obs"] = value["Observables"];
            grade["Result"] = "success";
            grade["SaveStatus"] = null;
            grade["RowVerStr"] = store.NextRowVersion();
            return null;
        }

        /// <summary>The GradeSheetHttpModel of the asked sessions and of the earlier graded sessions of their courses.</summary>
        private static JObject Data(Store store, string tc, IEnumerable<int> askedIds)
        {
            var graded = store.Sessions(tc).Where(s => (bool?)s["HasGradeSheet"] == true).ToList();
            var asked = graded.Where(s => askedIds.Contains((int)s["Id"])).ToList();
            var sessions = graded.Where(s => asked.Contains(s)
                || asked.Any(a => store.CourseOf(a) == store.CourseOf(s) && store.SessionStart(s) < store.SessionStart(a))).ToList();
            var ids = sessions.Select(s => (int)s["Id"]).ToList();
            var types = store.List("gradeSheetTypes").Where(t => sessions.Any(s => s["GSTypes"].Any(id => (int)id == (int)t["Id"]))).ToList();
            var topics = store.List("gradeSheetTopics").Where(t => types.Any(ty => (int)ty["Id"] == (int)t["GradeSheetTypeId"])).ToList();
            var sheets = store.List("gradeSheets").Where(g => (string)g["TC"] == tc && ids.Contains((int)g["SessionId"])).ToList();
            var instructorIds = sessions.SelectMany(s => s["Insts"]).Select(i => (int?)store.Instructor(tc, (string)i["Code"])?["InstructorId"])
                .Concat(sheets.Select(g => (int?)g["InstructorId"])).Where(id => id.HasValue).Select(id => id.Value).Distinct();
            var seats = sessions.OrderByDescending(s => asked.Contains(s)).SelectMany(s => s["Trns"].Select((t, i) => (Trainee: t, Seat: i + 1)))
                .GroupBy(t => (int)t.Trainee["Id"]).Select(g => g.First());
            return new JObject
            {
                ["Sessions"] = new JArray(sessions.Select(s => new JObject
                {
                    ["SessionId"] = s["Id"],
                    ["Topics"] = new JArray(topics.Where(t => s["GSTypes"].Any(id => (int)id == (int)t["GradeSheetTypeId"])).Select(t => new JObject { ["Id"] = t["Id"] })),
                    ["EligibleGSTypes"] = new JArray(types.Where(t => s["GSTypes"].Any(id => (int)id == (int)t["Id"])).Select(t => new JObject { ["Id"] = t["Id"], ["Ver"] = t["Ver"] })),
                    ["Instructors"] = new JArray(s["Insts"].Select(i => store.Instructor(tc, (string)i["Code"])).Where(i => i != null).Select(i => new JObject { ["Id"] = i["InstructorId"] })),
                    ["Trainees"] = new JArray(s["Trns"].Select(t => new JObject { ["Id"] = t["Id"] })),
                })),
                ["SessionInformations"] = new JArray(sessions.Select(s => SessionInformation(store, tc, s))),
                ["CourseInformations"] = new JArray(sessions.Select(store.CourseOf).Distinct().Select(c => new JObject
                {
                    ["Id"] = c["Id"], ["Code"] = c["Code"], ["CourseTypeCode"] = c["CT"], ["CourseTypeFamilyCode"] = c["CTF"],
                })),
                ["Topics"] = new JArray(topics.Select(t => new JObject
                {
                    ["Id"] = t["Id"], ["Code"] = t["Code"], ["Name"] = t["Name"], ["Description"] = t["Description"], ["GradeSheetTypeId"] = t["GradeSheetTypeId"],
                    ["TotalNumberOfPoint"] = t["TotalNumberOfPoint"], ["Version"] = VersionOf(store, t), ["Order"] = t["Order"],
                })),
                ["Instructors"] = new JArray(instructorIds.Select(id => store.InstructorById(tc, id)).Where(i => i != null).Select(i => new JObject
                {
                    ["Id"] = i["InstructorId"], ["FirstName"] = i["FN"], ["LastName"] = i["LN"], ["Code"] = i["Code"], ["IsPhoto"] = i["Photo"] != null,
                })),
                ["Trainees"] = new JArray(seats.Select(s => (Seat: s, Person: store.Trainee(tc, (int)s.Trainee["Id"]))).Where(t => t.Person != null).Select(t => new JObject
                {
                    ["TraineeId"] = t.Person["Id"], ["FirstName"] = t.Person["FN"], ["LastName"] = t.Person["LN"], ["Crew"] = t.Seat.Trainee["Crew"],
                    ["SeatNumber"] = t.Seat.Seat, ["IsPhoto"] = t.Person["Photo"] != null, ["Position"] = t.Seat.Trainee["Role"], ["CustomerName"] = t.Person["Cust"],
                })),
                ["GradeSheetTypes"] = new JArray(types.Select(t => t.DeepClone())),
                ["GradeSheets"] = new JArray(sheets.Select(Untagged)),
                ["Assessments"] = new JArray(Grades(store, tc).Where(a => ids.Contains((int)a["SessionId"])).Select(Untagged)),
            };
        }

        private static JObject SessionInformation(Store store, string tc, JObject session)
        {
            var course = store.CourseOf(session);
            var check = (bool?)session["IsCheck"] == true;
            return new JObject
            {
                ["Id"] = session["Id"], ["TU"] = session["TU"], ["TeachingUnitName"] = session["TeachingUnitName"] ?? session["TU"],
                ["IsGradeSheetCheck"] = check, ["IsGradeSheetTraining"] = !check,
                ["IsRemedial"] = session["IsRemedial"] ?? false, ["IsSUP"] = session["IsSUP"] ?? false,
                ["CourseId"] = course["Id"], ["CourseCode"] = course["Code"],
                ["StartDateTime"] = Store.Iso(store.SessionStart(session)), ["EndDateTime"] = Store.Iso(store.SessionEnd(session)),
                ["TCCode"] = tc, ["NoNa"] = session["NoNa"],
                ["Trainees"] = new JArray(session["Trns"].Select(t => new JObject { ["Id"] = t["Id"] })),
            };
        }

        /// <summary>A trainee's sheet status in a session: 0 none, 1 saved not validated, 2 validated.</summary>
        public static int TraineeStatus(Store store, string tc, int sessionId, int traineeId)
        {
            var sheet = Sheet(store, tc, sessionId, traineeId);
            return sheet == null ? 0 : (bool?)sheet["IsValidated"] == true ? 2 : 1;
        }

        /// <summary>A session's status and indicator: every trainee validated (2, "C"), some sheets (1, "P"), none (0).</summary>
        public static (int Status, string Indicator) StatusOf(Store store, string tc, JObject session)
        {
            var statuses = session["Trns"].Select(t => TraineeStatus(store, tc, (int)session["Id"], (int)t["Id"])).ToList();
            if ((bool?)session["HasGradeSheet"] != true || statuses.All(s => s == 0))
            {
                return (0, null);
            }
            return statuses.All(s => s == 2) ? (2, "C") : (1, "P");
        }

        private static JObject Sheet(Store store, string tc, int sessionId, int traineeId)
        {
            return store.List("gradeSheets").OfType<JObject>()
                .FirstOrDefault(g => (string)g["TC"] == tc && (int)g["SessionId"] == sessionId && (int)g["TraineeId"] == traineeId);
        }

        private static IEnumerable<JObject> Grades(Store store, string tc)
        {
            return store.List("assessments").OfType<JObject>().Where(a => (string)a["TC"] == tc);
        }

        private static int VersionOf(Store store, JToken topic)
        {
            return (int?)store.List("gradeSheetTypes").FirstOrDefault(t => (int)t["Id"] == (int)topic["GradeSheetTypeId"])?["Ver"] ?? 1;
        }

        /// <summary>A kept sheet or grade as the app reads it (a data sheet's "ValidatedDay" gives its validation date).</summary>
        private static JObject Untagged(JToken item)
        {
            var copy = (JObject)item.DeepClone();
            copy.Remove("TC");
            if (copy["ValidatedDay"] != null)
            {
                copy["ValidationDate"] = DateTime.Today.AddDays((int)copy["ValidatedDay"]).AddHours(12).ToString("yyyy-MM-dd HH:mm:ss");
                copy.Remove("ValidatedDay");
            }
            return copy;
        }
    }
}
