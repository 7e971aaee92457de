// Stand-in for MyControlTower's database: the data file's content held in memory and changed by the app's saves, and
// the tokens handed out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// What the service holds: the data file's content, kept in memory and changed by the app's saves, and the tokens
    /// handed out. Dates in the data are offsets from today ("Day": days, "Start": "HH:mm", "Hours"), so a sample stays
    /// current; answers carry the real dates computed when asked.
    /// Sections: companies, airports, surveyTemplates, news (start-up data); subscribers (TC, Email, PIN, Profile 0 TRN
    /// or 1 INS, PersonId, ExpiresInDays); timeframe (day offsets); centres.{TC} (Instructors, Trainees,
    /// PhysicalResources, Courses with Sessions, Flights and pending Registrations); reference lists (genders, countries,
    /// prefixRanks, missionStatus, seatRoles, flightCancellationReasons, assessmentStates, gradeSheetTypes, gradeSheetTopics);
    /// gradeSheets, assessments, traineeTasks and exportRequests, which the app's saves change.
    /// </summary>
    public class Store
    {
        private int lastId = 100000;

        public JObject Data { get; private set; }

        public object Lock { get; } = new object();

        /// <summary>The tokens handed out by Login.</summary>
        public Dictionary<string, Grant> Tokens { get; } = new Dictionary<string, Grant>();

        public static string DataFileFromArgs(string[] args)
        {
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                {
                    return args[i + 1];
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "sample.json");
        }

        public static Store Load(string file)
        {
            return new Store { Data = (JObject)Parse(File.ReadAllText(file)) };
        }

        /// <summary>Parses JSON keeping date-like strings as they are (the app's strings are read back unchanged).</summary>
        public static JToken Parse(string text)
        {
            using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        /// <summary>A new id for what the app creates (grade sheets, flight hour records, flight objects).</summary>
        public int NextId()
        {
            return ++lastId;
        }

        /// <summary>A new row version string, as the service gives every saved row.</summary>
        public string NextRowVersion()
        {
            return "RV" + NextId();
        }

        /// <summary>The named list of the data (created empty when the file has none).</summary>
        public JArray List(string name)
        {
            return Data[name] as JArray ?? (JArray)(Data[name] = new JArray());
        }

        /// <summary>The data of a training centre: Instructors, Trainees, Courses, PhysicalResources.</summary>
        public JObject Centre(string tc)
        {
            return tc == null ? null : Data["centres"]?[tc] as JObject;
        }

        public IEnumerable<JObject> Courses(string tc)
        {
            return Centre(tc)?["Courses"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        public IEnumerable<JObject> Sessions(string tc)
        {
            return Courses(tc).SelectMany(c => c["Sessions"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>());
        }

        public JObject Instructor(string tc, string code)
        {
            return Centre(tc)?["Instructors"]?.OfType<JObject>().FirstOrDefault(i => (string)i["Code"] == code);
        }

        public JObject InstructorById(string tc, int id)
        {
            return Centre(tc)?["Instructors"]?.OfType<JObject>().FirstOrDefault(i => (int)i["InstructorId"] == id);
        }

        public JObject Trainee(string tc, int id)
        {
            return Centre(tc)?["Trainees"]?.OfType<JObject>().FirstOrDefault(t => (int)t["Id"] == id);
        }

        /// <summary>The course holding a session.</summary>
        public JObject CourseOf(JObject session)
        {
            return session.Parent?.Parent?.Parent as JObject;
        }

        /// <summary>The flight a mission session belongs to, if any.</summary>
        public JObject FlightOf(JObject session)
        {
            var flightId = (int?)session["FlightId"] ?? 0;
            return flightId == 0 ? null : CourseOf(session)["Flights"]?.OfType<JObject>().FirstOrDefault(f => (int)f["FlightId"] == flightId);
        }

        /// <summary>Start of an item placed by "Day" (offset from today) and "Start" (HH:mm).</summary>
        public static DateTime StartOf(JToken item)
        {
            return DateTime.Today.AddDays((int)item["Day"]).Add(TimeSpan.Parse((string)item["Start"] ?? "00:00", CultureInfo.InvariantCulture));
        }

        /// <summary>End of an item placed by "Day", "Start" and "Hours".</summary>
        public static DateTime EndOf(JToken item)
        {
            return StartOf(item).AddHours((double)item["Hours"]);
        }

        /// <summary>The time of a session (a flight mission takes its flight's planned time).</summary>
        public DateTime SessionStart(JObject session)
        {
            return StartOf(FlightOf(session) ?? session);
        }

        public DateTime SessionEnd(JObject session)
        {
            return EndOf(FlightOf(session) ?? session);
        }

        public static string Iso(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string Iso(DateTime? date)
        {
            return date.HasValue ? Iso(date.Value) : null;
        }

        /// <summary>Reads a date the app sent (ISO, or Microsoft's \/Date(ms)\/ form).</summary>
        public static DateTime? ReadDate(JToken value)
        {
            var text = (string)value;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<DateTime>(JsonConvert.ToString(text), new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local });
        }
    }
}
