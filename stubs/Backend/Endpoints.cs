// Stand-in for MyControlTower's routes (the paths BackendHelper builds) and its answers that need no token: echo,
// GlobalInfo, GetAirports, GetSurveyTemplates; and for the RSS-to-JSON service's probe.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The endpoints the app calls, under the paths that BackendHelper builds. Answers are MctResponseHttpModel-shaped:
    /// { ResponseType (0 Success, 1 UnauthorizedAccess, 2 TokenExpired, 3 Warning, 4 Error), Message, Data }.
    /// </summary>
    public static class Endpoints
    {
        /// <summary>The REST service prefixes (VAL and the others have "ws/", DEV has none).</summary>
        private static readonly string[] RestPrefixes = { "/ws/MyControlTowerService.svc/rest/", "/MyControlTowerService.svc/rest/" };

        public static void Map(WebApplication app, Store store)
        {
            foreach (var prefix in RestPrefixes)
            {
                // BackendHelper.IsReachable: any success status means reachable.
                app.MapGet(prefix + "LionelRichie", () => Results.Ok("echo"));
                app.MapPost(prefix + "GlobalInfo", async (HttpRequest request) => Answer(GlobalInfo(store, request, await ReadModel(request))));
                app.MapPost(prefix + "GetAirports", async (HttpRequest request) => Answer(Airports(store, await ReadModel(request))));
                app.MapPost(prefix + "Login", async (HttpRequest request) => Auth.Login(store, await ReadModel(request)));
                MapGet(app, store, prefix + "ResetPIN", Auth.ResetPin);
                MapGet(app, store, prefix + "Planning", Planning.Get);
                MapGet(app, store, prefix + "GetSessionConflicts", Planning.Conflicts);
                MapGet(app, store, prefix + "GetGradeSheetGlobalInfos", GradeSheets.GlobalInfos);
                MapPost(app, store, prefix + "GradeSheet", GradeSheets.Get);
                MapPost(app, store, prefix + "SaveGradeSheet", GradeSheets.Save);
                MapGet(app, store, prefix + "GetToDoList", Tasks.ToDoList);
                MapGet(app, store, prefix + "GetTraineeTasksHistory", Tasks.History);
                MapPost(app, store, prefix + "UpdateToDoList", Tasks.Update);
                MapPost(app, store, prefix + "SaveRegistration", Profile.SaveRegistration);
            }
            foreach (var prefix in new[] { "/WS/", "/" })
            {
                app.MapGet(prefix + "GetSurveyTemplates", (HttpRequest request) => Answer(Absolute(request, store.Data["surveyTemplates"].DeepClone(), "URL")));
                MapPost(app, store, prefix + "GetPersonalData", Profile.PersonalData);
                app.MapGet(prefix + "Trainee/{id:int}/Photo", (HttpRequest request, int id) => Auth.Guarded(store, request, grant => Profile.TraineePhoto(store, grant, id, request.Query["tc"])));
                app.MapGet(prefix + "Instructor/{code}/Photo", (HttpRequest request, string code) => Auth.Guarded(store, request, grant => Profile.InstructorPhoto(store, grant, code)));
                MapPost(app, store, prefix + "Abinitio/GetFlightGlobalInfos", Flights.GlobalInfos);
                MapPost(app, store, prefix + "Abinitio/GetFlights", Flights.Get);
                MapPost(app, store, prefix + "Abinitio/SaveFlightHourRecords", Flights.SaveRecords);
                MapPost(app, store, prefix + "Abinitio/CreateFlightObjectForSimu", Flights.CreateForSimulator);
                MapPost(app, store, prefix + "Abinitio/SaveFlightBlockOnOff", Flights.SaveBlock);
                MapPost(app, store, prefix + "Abinitio/SavePhysicalResourceFhr", Flights.SaveResource);
                MapPost(app, store, prefix + "Abinitio/SaveFlightCancellation", Flights.SaveCancellation);
                MapPost(app, store, prefix + "Abinitio/SaveMyExportFhr", Profile.SaveExportRequest);
            }

            // The RSS-to-JSON service the news page probes, and the news feed that the global info names.
            app.MapGet("/v1/api.json", () => Results.Ok(new { status = "ok" }));
            app.MapGet("/rss/news.xml", (HttpRequest request) => Results.Content(News.Feed(store, request), "application/rss+xml"));
        }

        /// <summary>Maps a GET that needs a token: the endpoint gets the request (its query) and the grant.</summary>
        private static void MapGet(WebApplication app, Store store, string path, Func<Store, HttpRequest, Grant, IResult> endpoint)
        {
            app.MapGet(path, (HttpRequest request) => Auth.Guarded(store, request, grant => endpoint(store, request, grant)));
        }

        /// <summary>Maps a POST that needs a token: the endpoint gets the grant and the posted model.</summary>
        private static void MapPost(WebApplication app, Store store, string path, Func<Store, Grant, JObject, IResult> endpoint)
        {
            app.MapPost(path, async (HttpRequest request) =>
            {
                var model = await ReadModel(request);
                return Auth.Guarded(store, request, grant => endpoint(store, grant, model));
            });
        }

        /// <summary>Reads the { Model: ... } body the app posts (sent as text/json).</summary>
        public static async Task<JObject> ReadModel(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : (JObject)Store.Parse(text);
            return body["Model"] as JObject ?? body["value"] as JObject ?? body;
        }

        public static IResult Answer(JToken data, int responseType = 0, string message = null)
        {
            var answer = new JObject { ["ResponseType"] = responseType, ["Message"] = message, ["Data"] = data };
            return Results.Content(answer.ToString(Formatting.None), "application/json");
        }

        /// <summary>
        /// The companies with their training centres; a site whose version the app already holds is left out
        /// (the app keeps its copy).
        /// </summary>
        public static JToken GlobalInfo(Store store, HttpRequest request, JObject model)
        {
            var known = (model["SiteVersions"] as JArray ?? new JArray())
                .ToDictionary(v => (string)v["SiteId"] ?? "", v => (int?)v["VersionNumber"] ?? 0);
            lock (store.Lock)
            {
                var companies = (JArray)store.Data["companies"].DeepClone();
                var code = (string)model["Company"];
                foreach (var company in companies.Where(c => code != null && (string)c["Code"] != code).ToList())
                {
                    company.Remove();
                }
                foreach (var sites in companies.SelectMany(c => c["TrainingCenters"]).Select(tc => tc["Sites"] as JArray).Where(s => s != null))
                {
                    foreach (var site in sites.Where(s => known.TryGetValue((string)s["Id"], out var version) && version == (int)s["VersionNumber"]).ToList())
                    {
                        site.Remove();
                    }
                }
                foreach (var company in companies)
                {
                    Absolute(request, company, "NewsUrl", "FeedbackUrl");
                }
                return companies;
            }
        }

        /// <summary>Makes the data's service-relative URLs ("/rss/news.xml") point at this service.</summary>
        public static JToken Absolute(HttpRequest request, JToken item, params string[] names)
        {
            foreach (var name in names)
            {
                var url = (string)item[name];
                if (url != null && url.StartsWith("/"))
                {
                    item[name] = $"{request.Scheme}://{request.Host}{url}";
                }
            }
            return item;
        }

        /// <summary>The airports changed since the row version the app sends (all when it sends none).</summary>
        public static JToken Airports(Store store, JObject model)
        {
            int.TryParse((string)model["LastRowVerStr"], out var since);
            lock (store.Lock)
            {
                var all = (JArray)store.Data["airports"];
                var changed = new JArray(all.Where(a => (int)a["RowVer"] > since).Select(a => new JObject { ["Id"] = a["Id"], ["Code"] = a["Code"], ["Name"] = a["Name"] }));
                var last = all.Count == 0 ? since : all.Max(a => (int)a["RowVer"]);
                return new JObject { ["LastRowVerStr"] = last.ToString(), ["Airports"] = changed };
            }
        }
    }
}
