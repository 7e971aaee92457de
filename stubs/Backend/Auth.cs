// Stand-in for MyControlTower's subscriptions and tokens: rest/Login, rest/ResetPIN and the tokenAuthent check of
// every other call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>What a token grants: the subscribers whose subscriptions were granted at login, until it expires.</summary>
    public class Grant
    {
        public DateTime Expires { get; set; }

        public List<JObject> Subscribers { get; } = new List<JObject>();

        /// <summary>The granted person ids of a profile (0 TRN, 1 INS) in a training centre.</summary>
        public IEnumerable<int> Ids(string tc, int profile)
        {
            return Subscribers.Where(s => (string)s["TC"] == tc && (int)s["Profile"] == profile).Select(s => (int)s["PersonId"]);
        }

        public IEnumerable<string> Centres()
        {
            return Subscribers.Select(s => (string)s["TC"]).Distinct();
        }
    }

    /// <summary>
    /// Login (subscriptions checked per training centre by e-mail and PIN, a token handed out), the token check every
    /// later call goes through, and the PIN reset.
    /// </summary>
    public static class Auth
    {
        public const int Success = 0, UnauthorizedAccess = 1, TokenExpired = 2, Error = 4;

        private const int Granted = 0, Refused = 1, Expired = 2, Unavailable = 3;

        /// <summary>Runs an endpoint for the token in header tokenAuthent: unknown 1 (UnauthorizedAccess), expired 2.</summary>
        public static IResult Guarded(Store store, HttpRequest request, Func<Grant, IResult> endpoint)
        {
            lock (store.Lock)
            {
                var token = request.Headers["tokenAuthent"].ToString();
                if (!store.Tokens.TryGetValue(token, out var grant) && (grant = Verify(store, token)) == null)
                {
                    return Endpoints.Answer(null, UnauthorizedAccess, "Unknown token.");
                }
                if (grant.Expires < DateTime.Now)
                {
                    return Endpoints.Answer(null, TokenExpired, "Token expired.");
                }
                return endpoint(grant);
            }
        }

        /// <summary>Answers each asked subscription (once per training centre, e-mail and PIN) and hands out a token.</summary>
        public static IResult Login(Store store, JObject model)
        {
            lock (store.Lock)
            {
                var grant = new Grant { Expires = DateTime.Now.AddHours((double?)store.Data["tokenHours"] ?? 8) };
                var answers = new JArray();
                var asked = (model["Subscriptions"] as JArray ?? new JArray())
                    .GroupBy(s => $"{(string)s["TC"]}|{((string)s["Login"] ?? "").ToLowerInvariant()}|{(string)s["PIN"]}").Select(g => g.First());
                foreach (var subscription in asked)
                {
                    foreach (var answer in Answer(store, (string)subscription["TC"], (string)subscription["Login"], (string)subscription["PIN"], grant))
                    {
                        answers.Add(answer);
                    }
                }
                var token = Sign(grant);
                store.Tokens[token] = grant;
                return Endpoints.Answer(new JObject { ["TokenAuthent"] = token, ["ExpirationDate"] = Store.Iso(grant.Expires), ["Subscriptions"] = answers });
            }
        }

        /// <summary>The answers to one asked subscription: one per profile the e-mail holds in the centre.</summary>
        private static IEnumerable<JObject> Answer(Store store, string tc, string login, string pin, Grant grant)
        {
            JObject Result(int status) => new JObject { ["TC"] = tc, ["Login"] = login, ["PIN"] = pin, ["Status"] = status };

            var centre = Centre(store, tc);
            var available = centre != null && ((bool?)centre["IsActive"] ?? false);
            var known = SubscribersOf(store, tc, login).ToList();
            var subscribers = known.Where(s => (string)s["PIN"] == pin).ToList();
            if (subscribers.Count == 0)
            {
                // A known e-mail is refused (or unavailable) once per profile it holds (as the app keeps a subscription it had).
                var status = available ? Refused : Unavailable;
                return known.Count == 0 ? new[] { Result(status) } : known.Select(s => { var r = Result(status); r["Profile"] = s["Profile"]; return r; }).ToArray();
            }
            return subscribers.Select(s =>
            {
                var expiration = DateTime.Today.AddDays((int)s["ExpiresInDays"]);
                var result = Result(!available ? Unavailable : expiration < DateTime.Today ? Expired : Granted);
                result["Profile"] = s["Profile"];
                result["ExpirationDate"] = Store.Iso(expiration);
                result["SubscriberId"] = s["PersonId"];
                result["Customer"] = Customer(store, s);
                result["LinkedId"] = StableGuid($"{tc}|{login.ToLowerInvariant()}");
                result["EntityId"] = StableGuid($"{tc}|{s["Profile"]}|{s["PersonId"]}");
                if ((int)result["Status"] == Granted)
                {
                    grant.Subscribers.Add(s);
                }
                return result;
            }).ToList();
        }

        /// <summary>
        /// Gives the subscriptions of an e-mail in a centre a new PIN (and e-mail), and renews them; the new PIN is
        /// "mailed" on the service's console.
        /// </summary>
        public static IResult ResetPin(Store store, HttpRequest request, Grant grant)
        {
            var query = request.Query;
            var tc = (string)query["tcCode"];
            var centre = Centre(store, tc);
            int.TryParse(query["profile"], out var profile);
            var linked = SubscribersOf(store, tc, query["oldEmail"]).ToList();
            var success = centre != null && ((bool?)centre["IsActive"] ?? false)
                && linked.Any(s => (int)s["Profile"] == profile && (string)s["PIN"] == (string)query["pin"]);
            if (success)
            {
                var pin = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
                var email = string.IsNullOrWhiteSpace(query["newEmail"]) ? (string)query["oldEmail"] : (string)query["newEmail"];
                foreach (var subscriber in linked)
                {
                    subscriber["PIN"] = pin;
                    subscriber["Email"] = email;
                    subscriber["ExpiresInDays"] = (int?)store.Data["renewDays"] ?? 365;
                }
                Console.WriteLine($"MAIL to {email}: your new PIN for training centre {tc} is {pin}");
            }
            return Endpoints.Answer(new JObject { ["Success"] = success });
        }

        /// <summary>
        /// A token names its expiry and granted subscribers, signed, so that the service still knows it after a restart
        /// (as a real service keeps its sessions).
        /// </summary>
        private static string Sign(Grant grant)
        {
            var payload = Convert.ToHexString(Encoding.UTF8.GetBytes(grant.Expires.Ticks + "|" + string.Join(",", grant.Subscribers.Select(s => $"{s["TC"]}:{s["Profile"]}:{s["PersonId"]}"))
                + "|" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8))));
            return payload + "." + Convert.ToHexString(HMACSHA256.HashData(TokenKey, Encoding.UTF8.GetBytes(payload)));
        }

        /// <summary>The grant of a token this service signed (null when it did not).</summary>
        private static Grant Verify(Store store, string token)
        {
            var parts = token.Split('.');
            if (parts.Length != 2 || parts[1] != Convert.ToHexString(HMACSHA256.HashData(TokenKey, Encoding.UTF8.GetBytes(parts[0]))))
            {
                return null;
            }
            var fields = Encoding.UTF8.GetString(Convert.FromHexString(parts[0])).Split('|');
            var grant = new Grant { Expires = new DateTime(long.Parse(fields[0])) };
            foreach (var granted in fields[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                grant.Subscribers.AddRange(store.List("subscribers").OfType<JObject>().Where(s => $"{s["TC"]}:{s["Profile"]}:{s["PersonId"]}" == granted));
            }
            store.Tokens[token] = grant;
            return grant;
        }

        private static readonly byte[] TokenKey = Encoding.UTF8.GetBytes("MyControlTower stand-in token key");

        private static JToken Centre(Store store, string tc)
        {
            return store.Data["companies"]?.SelectMany(c => c["TrainingCenters"]).FirstOrDefault(t => (string)t["Code"] == tc);
        }

        private static IEnumerable<JObject> SubscribersOf(Store store, string tc, string email)
        {
            return store.List("subscribers").OfType<JObject>()
                .Where(s => (string)s["TC"] == tc && string.Equals((string)s["Email"], email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A trainee's customer; an instructor's is the company running the centre.</summary>
        private static string Customer(Store store, JObject subscriber)
        {
            var tc = (string)subscriber["TC"];
            return (int)subscriber["Profile"] == 0
                ? (string)store.Trainee(tc, (int)subscriber["PersonId"])?["Cust"]
                : (string)Centre(store, tc)?["CompanyCode"];
        }

        private static string StableGuid(string text)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToString();
        }
    }
}
