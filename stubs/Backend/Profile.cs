// Stand-in for MyControlTower's subscriber data: rest/SaveRegistration, GetPersonalData, the trainee and instructor
// photos and Abinitio/SaveMyExportFhr.
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The subscriber's own data: trainee registration for a pending course, personal data, photos and the flight hour
    /// record export request.
    /// </summary>
    public static class Profile
    {
        /// <summary>
        /// POST rest/SaveRegistration {CourseId, TcCode, Id, FN, LN, AdditionalInfo}: the trainee's details are kept
        /// (date of birth as yyyy-MM-dd) and the course's pending registration is done.
        /// </summary>
        public static IResult SaveRegistration(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TcCode"];
            var traineeId = (int?)model["Id"] ?? 0;
            var course = store.Courses(tc).FirstOrDefault(c => (int)c["Id"] == ((int?)model["CourseId"] ?? 0));
            var registration = course?["Registrations"]?.FirstOrDefault(r => (int)r["TraineeId"] == traineeId);
            var trainee = store.Trainee(tc, traineeId);
            if (!grant.Ids(tc, 0).Contains(traineeId) || registration == null || trainee == null)
            {
                return Endpoints.Answer(null, Auth.Error, "No pending registration for this trainee on this course.");
            }
            var details = (JObject)(model["AdditionalInfo"]?.DeepClone() ?? new JObject());
            foreach (var name in details.Properties().Select(p => p.Name).Where(n => n.StartsWith("Course") || n == "Crew").ToList())
            {
                details.Remove(name);
            }
            var birth = Store.ReadDate(details["DateOfBirthStr"]);
            details["DateOfBirthStr"] = birth?.ToString("yyyy-MM-dd");
            details["DateOfBirth"] = Store.Iso(birth?.Date);
            trainee["FN"] = model["FN"] ?? trainee["FN"];
            trainee["LN"] = model["LN"] ?? trainee["LN"];
            trainee["AdditionalInfo"] = details;
            registration.Remove();
            return Endpoints.Answer($"Registration of {trainee["FN"]} {trainee["LN"]} on course {course["Code"]} saved.");
        }

        /// <summary>POST WS/GetPersonalData {ListOfPersonalDataRequest:[{Profile, SubcriberId, TrainingCenterCode}]}: the granted ones.</summary>
        public static IResult PersonalData(Store store, Grant grant, JObject model)
        {
            var items = new JArray();
            foreach (var asked in model["ListOfPersonalDataRequest"] ?? new JArray())
            {
                var tc = (string)asked["TrainingCenterCode"];
                var profile = (int?)asked["Profile"] ?? 0;
                var id = (int?)asked["SubcriberId"] ?? 0;
                var person = profile == 0 ? store.Trainee(tc, id) : store.InstructorById(tc, id);
                if (person == null || !grant.Ids(tc, profile).Contains(id))
                {
                    continue;
                }
                var sessions = store.Sessions(tc).Where(s => profile == 0
                    ? s["Trns"].Any(t => (int)t["Id"] == id)
                    : s["Insts"].Any(i => (string)i["Code"] == (string)person["Code"])).ToList();
                items.Add(new JObject
                {
                    ["SubcriberId"] = id, ["TrainingCenterCode"] = tc, ["Profile"] = profile,
                    ["FirstName"] = person["FN"], ["LastName"] = person["LN"],
                    ["HasGradeSheet"] = sessions.Any(s => (bool?)s["HasGradeSheet"] == true),
                    ["HasFHR"] = sessions.Any(s => (bool?)s["IsFHR"] == true),
                    ["ProfessionalEmail"] = person["Mail"] ?? person["ProfessionalEmail"], ["PersonalEmail"] = person["PersonalEmail"],
                    ["Code"] = person["Code"], ["IsPhoto"] = person["Photo"] != null,
                });
            }
            return Endpoints.Answer(new JArray(new JObject { ["ResponseItem"] = items }));
        }

        /// <summary>GET WS/Trainee/{id}/Photo?tc=: the photo's bytes (base64), or null.</summary>
        public static IResult TraineePhoto(Store store, Grant grant, int id, string tc)
        {
            var centres = string.IsNullOrEmpty(tc) || store.Centre(tc) == null ? grant.Centres() : new[] { tc };
            var trainee = centres.Select(c => store.Trainee(c, id)).FirstOrDefault(t => t != null);
            return Endpoints.Answer(trainee?["Photo"]);
        }

        /// <summary>GET WS/Instructor/{code}/Photo: the photo's bytes (base64), or null.</summary>
        public static IResult InstructorPhoto(Store store, Grant grant, string code)
        {
            var instructor = grant.Centres().Select(c => store.Instructor(c, code)).FirstOrDefault(i => i != null);
            return Endpoints.Answer(instructor?["Photo"]);
        }

        /// <summary>
        /// POST WS/Abinitio/SaveMyExportFhr: keeps the export request; false when the same person already has one pending.
        /// </summary>
        public static IResult SaveExportRequest(Store store, Grant grant, JObject model)
        {
            var tc = (string)model["TC"];
            var traineeId = (int?)model["TraineeId"];
            var instructorId = (int?)model["InstructorId"];
            var granted = traineeId.HasValue ? grant.Ids(tc, 0).Contains(traineeId.Value) : instructorId.HasValue && grant.Ids(tc, 1).Contains(instructorId.Value);
            if (!granted)
            {
                return Endpoints.Answer(false, Auth.UnauthorizedAccess, "No subscription for this person.");
            }
            var requests = store.List("exportRequests");
            var pending = requests.Any(r => (string)r["TC"] == tc && (int?)r["TraineeId"] == traineeId && (int?)r["InstructorId"] == instructorId && (int?)r["JobTaskStatusId"] == 1);
            if (!pending)
            {
                var request = (JObject)model.DeepClone();
                request["RequestedOn"] = Store.Iso(DateTime.Now);
                request["JobTaskStatusId"] = 1;
                requests.Add(request);
                Console.WriteLine($"EXPORT requested by {model["Email"]} ({tc}) from {model["StartDateTime"]} to {model["EndDateTime"]}");
            }
            return Endpoints.Answer(!pending);
        }
    }
}
