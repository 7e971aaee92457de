// Stand-in for the MyControlTower web service's host: loads the data file (with RALSARO_BACKEND_DATA_PATCH merged
// over it) and maps the endpoints.
using System;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// Builds the service: the store loaded from the data file and the endpoints the app calls.
    /// </summary>
    public static class BackendServer
    {
        public static WebApplication Build(string[] args)
        {
            var store = Store.Load(Store.DataFileFromArgs(args));
            // RALSARO_BACKEND_DATA_PATCH: JSON merged over the data file (arrays item by item; e.g. {"tokenHours":0.001}), for runs that need other data.
            var patch = Environment.GetEnvironmentVariable("RALSARO_BACKEND_DATA_PATCH");
            if (!string.IsNullOrWhiteSpace(patch))
            {
                store.Data.Merge(Store.Parse(patch), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge, MergeNullValueHandling = MergeNullValueHandling.Merge });
            }

            var builder = WebApplication.CreateBuilder(args);
            // Requests are not logged one by one: the console keeps the start-up lines and what the service "mails".
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();

            // BackendHelper writes some URLs as "{0}/X" on a base that already ends in "/": the service takes "//" as "/".
            app.Use((context, next) =>
            {
                context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/"));
                return next();
            });
            app.UseRouting();

            Endpoints.Map(app, store);
            return app;
        }
    }
}
